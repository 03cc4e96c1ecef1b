using UnityEngine;
using System;

/// <summary>
/// Plays a CustomZoombiniAnimationSync at a frame rate of its own, on an object that lasts as long
/// as the animation: the last frame is shown, the object removed, then onComplete runs.
/// </summary>
public class CustomAnimationUpdate : MonoBehaviour {

	private CustomZoombiniAnimationSync _sync;
	private float _secondsPerFrame;
	private float _elapsed;
	private Action _onComplete;

	public static void StartCustomAnimationUpdateObject(CustomZoombiniAnimationSync sync, int framesPerSecond, Action onComplete = null) {
		CustomAnimationUpdate update = new GameObject("CustomAnimationUpdate").AddComponent<CustomAnimationUpdate>();
		update._sync = sync;
		update._secondsPerFrame = 1f / framesPerSecond;
		update._onComplete = onComplete;
		sync.Begin();
		sync.ApplyFrame(0);
	}

	private void Update() {
		_elapsed += Time.deltaTime;
		int frame = (int)(_elapsed / _secondsPerFrame);
		_sync.ApplyFrame(frame);
		if(frame < _sync.FrameCount - 1) {
			return;
		}
		Destroy(gameObject);
		if(_onComplete != null) {
			_onComplete();
		}
	}
}
