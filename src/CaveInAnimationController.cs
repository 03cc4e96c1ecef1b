/*
 * Plays a rock-fall warning, then a cave-in whose completion holds the final frame and triggers
 * the losing narration.
 */
using UnityEngine;

public class CaveInAnimationController : SortedEntityAnimationController
{
	private string[] animations = { "small_rocks", "boulders" };
	protected override void Start () {
		base.Start();
	}
	
	public void PlayWarning()
	{
		GoToAndPlay(animations[0], animations[0] + "_end", false, null);
	}
	
	public void PlayCaveIn()
	{
		GoToAndPlay(animations[1], animations[1] + "_end", false, CaveInFinished);
	}
	
	/// <summary>
	/// Runs as the completion callback of the boulders clip.
	/// </summary>
	private void CaveInFinished()
	{
		GoToAndStop(animations[1] + "_end");
		MainController.Instance.PlayNarratorLose(Module.StoneColdCaves);
	}
}
