/*
 * Plays mirror beam animations: a short face beam, and a three-layer big beam kept in step, with a
 * one-shot halfway callback.
 */
using UnityEngine;

public class MirrorBeamsController : MonoBehaviour {

	[SerializeField]	SortedEntityAnimationController 	_faceBeamAnimation;

	[SerializeField]	SortedEntityAnimationController 	_platformBeam;
	[SerializeField]	SortedEntityAnimationController 	_overBeam;
	[SerializeField]	SortedEntityAnimationController 	_backgroundBeam;

	public void PlayFaceBeamAnimation(System.Action callback) {
		_faceBeamAnimation.GoToAndPlayByIndex(0, 14, false, callback);
	}

	public void PlayBigBeamAnimation(System.Action halfwayCallback, System.Action completeCallback) {

		int startingFrame = 0;
		int endingFrame = 31;
		int halfway = 25;

		// The frame-25 command fires the halfway callback and then removes itself, so a later play
		// of the platform beam does not fire it again.
		_platformBeam.AddFrameCommand(
			delegate() {
				if(halfwayCallback != null) {
					halfwayCallback();
				}
				_platformBeam.RemoveFrameCommand(halfway);
			},
			halfway
		);

		_platformBeam.GoToAndPlayByIndex(startingFrame, endingFrame, false, completeCallback);
		_overBeam.GoToAndPlayByIndex(startingFrame, endingFrame, false);
		_backgroundBeam.GoToAndPlayByIndex(startingFrame, endingFrame, false);

	}
}
