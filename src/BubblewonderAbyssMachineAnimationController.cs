using UnityEngine;

public class BubblewonderAbyssMachineAnimationController : SortedEntityAnimationController 
{
	private enum MachineAnimations
	{
		GridOn,
		Bubbles,
		Idle
	}

	private string[] _animationNames = new string[]
	{
		"gridOn",
		"bubbles",
		"idle"
	};

	/// <summary>
	/// Play the power up animation.
	/// </summary>
	public void PlayPowerUp()
	{
		string animation = _animationNames[(int)MachineAnimations.GridOn];
		GoToAndPlay(animation, animation + "_end", false, null);
	}

	/// <summary>
	/// Play the bubble burst animation.
	/// </summary>
	public void PlayBubbleAnimation()
	{
		string animation = _animationNames[(int)MachineAnimations.Bubbles];
		GoToAndPlay(animation, animation + "_end", false, null);
	}
}
