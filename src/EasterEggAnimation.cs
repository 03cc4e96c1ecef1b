/*
 * Plays a clicked animation once from its first frame and announces the start and end through its
 * own event and the base class events. Clicks are ignored while it plays or while the game is
 * paused, and OnAnimationDone clears the flag.
 */
using UnityEngine;

public class EasterEggAnimation : EasterEggBase 
{
	public delegate void EasterEggAnimationPlaying(bool playing); //If during playback is true, once it's finished it's false

	public event EasterEggAnimationPlaying easterEggAnimationPlaying;

	[SerializeField]
	private SortedEntityAnimationController _animation = null;

	private bool _isPlaying;

	private void OnMouseUpAsButton()
	{
		if(!_isPlaying && !DataManager.Instance.GameIsPaused)
		{
			_isPlaying = true;
			_animation.GoToAndPlayByIndex(0, _animation.Clip.totalFrames, false, OnAnimationDone);
			if(easterEggAnimationPlaying != null)
			{
				easterEggAnimationPlaying(true);
			}
			OnEasterEggStarted();
		}
	}

	private void OnAnimationDone()
	{
		_isPlaying = false;
		if (easterEggAnimationPlaying != null)
		{
			easterEggAnimationPlaying(false);
		}
		OnEasterEggEnded();
	}
}
