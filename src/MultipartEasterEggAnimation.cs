/*
 * Plays one section of an animation per click, from a label in _startFrames to that label with
 * "_end" appended, wrapping to the first after the last. Clicks are ignored until the section
 * ends, and the base events mark its start and finish.
 */
using UnityEngine;

public class MultipartEasterEggAnimation : EasterEggBase
{
	[SerializeField]
	private SortedEntityAnimationController _animation = null;

	private bool _isPlaying;

	[SerializeField]
	private string[] _startFrames = null;

	private int _currentIndex;  // sequential animations

	private void OnMouseUpAsButton()
	{
		if (!_isPlaying)
		{
			_isPlaying = true;
			var startFrame = _startFrames[_currentIndex];
			var endFrame = startFrame + "_end";
			_animation.GoToAndPlay(startFrame, endFrame, false, OnAnimationDone);
			_currentIndex = (_currentIndex + 1) % _startFrames.Length;
			OnEasterEggStarted();
		}
	}

	private void OnAnimationDone()
	{
		_isPlaying = false;
		OnEasterEggEnded();
	}
}
