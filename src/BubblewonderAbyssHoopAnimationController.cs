using UnityEngine;
using System;

public class BubblewonderAbyssHoopAnimationController : SortedEntityAnimationController 
{
	private const float HIDDEN_TRANSPARENCY_VALUE = 0.313f;

	public enum HoopDirection
	{
		Up,
		Right
	}

	public enum HoopOpacity
	{
		Full,
		Faded
	}

	private enum HoopAnimations
	{
		Show_Right,
		Close_Right,
		Show_Right_Mask,
		Show_Up,
		Close_Up,
		Show_Right_Underneath,
		Close_Right_Underneath
	}
	
	public HoopDirection _direction;
	public HoopOpacity _opacity;

	/// <summary>
	/// Entries are indexed by HoopAnimations, so both must keep the same order.
	/// </summary>
	private string[] _animationClipNames = new string[]
	{
		"show_right", 				// 0. Show the hoop in the right direction at full with
		"hide_right", 				// 1. Hide the hoop in the right direction at full opacity
		"show_right_mask",			// 2. Only show the mask, no need for any motion
		"show", 					// 3. Show the hoop in the upwards direction no matter what
		"hide", 					// 4. Hide the hoop in the upwards direction no matter what?
		"show_right_underneath", 	// 5. Show the underneath portion of the tile
		"hide_right_underneath"		// 6. Hide the underneath portion of the tile.
	};

	/// <summary>
	/// Jumps to the last frame of the matching close clip so the hoop starts hidden and not
	/// animating.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// Start in the correct position.
		string start = string.Empty;

		// If pointed up, we know where we are going.
		if(this._direction == HoopDirection.Up)
		{
			start = _animationClipNames[(int)HoopAnimations.Close_Up];
		}

		// If right, we will differentiate by opacity.
		if(this._direction == HoopDirection.Right)
		{
			// If the hoop is faded, use the hide version masks.
			if(this._opacity == HoopOpacity.Full)
			{
				start = _animationClipNames[(int)HoopAnimations.Close_Right];
			}
			else
			{
				start = _animationClipNames[(int)HoopAnimations.Close_Right_Underneath];
			}
		}

		// Each clip name with "_end" appended is expected as its end label.
		GoToAndStop(start + "_end");
	}

	/// <summary>
	/// Sets the start animation.
	/// </summary>
	private void SetStartAnimation()
	{
	}

	/// <summary>
	/// Show the hoop.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void ShowHoop(Action callback)
	{
		string hoop = string.Empty;

		// If the direction is up, show the upstairs version.
		if(this._direction == HoopDirection.Up)
		{
			hoop = _animationClipNames[(int)HoopAnimations.Show_Up];
		}

		// If the hoop is pointed to the right, get all that sorted.
		if(this._direction == HoopDirection.Right)
		{
			// If the hoop is faded, use the underneath version.
			if(this._opacity == HoopOpacity.Full)
			{
				hoop = _animationClipNames[(int)HoopAnimations.Show_Right];
			}
			else
			{
				hoop = _animationClipNames[(int)HoopAnimations.Show_Right_Underneath];
			}
		}

		// A direction matching neither case leaves an empty clip name here.
		GoToAndPlay(hoop, hoop + "_end", false, callback);
	}

	/// <summary>
	/// Shows the mask, used for hiding behind stuff.
	/// </summary>
	public void ShowHoopMask()
	{
		// Only right-facing hoops have a mask clip; up hoops do nothing.
		if(_direction == HoopDirection.Right)
		{
			string masky = _animationClipNames[(int)HoopAnimations.Show_Right_Mask];
			GoToAndPlay(masky, masky + "_end", false, null);
		}
	}

	/// <summary>
	/// Close the hoop.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void HideHoop(Action callback)
	{
		string hoop = string.Empty;

		// If the direction is up, then hide it.
		if(this._direction == HoopDirection.Up)
		{
			hoop = _animationClipNames[(int)HoopAnimations.Close_Up];
		}

		// If the hoop's direction is right, take that from there.
		if(this._direction == HoopDirection.Right)
		{
			// If the full color, 
			if(this._opacity == HoopOpacity.Full)
			{
				hoop = _animationClipNames[(int)HoopAnimations.Close_Right];
			}
			else
			{
				hoop = _animationClipNames[(int)HoopAnimations.Close_Right_Underneath];
			}
		}

		GoToAndPlay(hoop, hoop + "_end", false, callback);
	}
}
