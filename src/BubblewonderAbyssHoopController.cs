using UnityEngine;
using System;

public class BubblewonderAbyssHoopController : MonoBehaviour 
{
	/*
	 * Bubble Offset is a measure of how much space to move the bubble so that it hits the right spot and "ding!"
	 */
	public Vector2 _bubbleOffset;


	/// <summary>
	/// The animation controllers.
	/// </summary>
	public BubblewonderAbyssHoopAnimationController[] _animationControllers;

	/// <summary>
	/// The mask animation controller.
	/// </summary>
	public BubblewonderAbyssHoopAnimationController _maskAnimationController;

	/// <summary>
	/// Show the hoop.
	/// </summary>
	public void Show(Action callback = null)
	{
		// The callback is passed only to the first controller so it fires once, not once per hoop.
		foreach(BubblewonderAbyssHoopAnimationController hoopAnimationController in _animationControllers)
		{
			hoopAnimationController.ShowHoop(callback);
			callback = null;
		}
	}

	/// <summary>
	/// Show the mask, revealing it from behind the tile.
	/// </summary>
	public void ShowMask()
	{
		// Hoops without a mask controller skip this.
		if(_maskAnimationController != null)
		{
			_maskAnimationController.ShowHoopMask();
		}
	}

	/// <summary>
	/// Hide the hoop.
	/// </summary>
	public void Hide(Action callback = null)
	{
		foreach(BubblewonderAbyssHoopAnimationController hoopAnimationController in _animationControllers)
		{
			hoopAnimationController.HideHoop(callback);
			callback = null;
		}
	}

	public void SetSortingLayerIndex(int index)
	{
		// Draws the hoops two orders below the given index, behind what is sorted at that index.
		int sortingIndex = index - 2;
		foreach(BubblewonderAbyssHoopAnimationController hoopAnimationController in _animationControllers)
		{
			hoopAnimationController._orderInLayer = sortingIndex;
			hoopAnimationController.UpdateLayerSorting();
		}
	}
}
