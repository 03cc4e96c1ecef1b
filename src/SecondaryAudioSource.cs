using System;
using UnityEngine;

/// <summary>
/// One sound played by SecondaryAudioController, on an object of its own that is destroyed when
/// the sound ends or is stopped.
/// </summary>
public class SecondaryAudioSource : MonoBehaviour {

	private AudioSource _source;
	private string _resourcePath;
	private Action _onComplete;
	private bool _captioned;
	private bool _stopped;

	public void Play(string resourcePath, Action onComplete) {
		_source = gameObject.AddComponent<AudioSource>();
		_resourcePath = resourcePath;
		_onComplete = onComplete;
		_source.clip = Resources.Load<AudioClip>(resourcePath);
		_source.Play();
		_captioned = MainController.Instance.CheckForClosedCaptioning(resourcePath);
	}

	private void Update() {
		// A clip that is missing or has ended no longer plays.
		if(!_stopped && !_source.isPlaying) {
			Stop(true);
		}
	}

	/// <summary>
	/// Stops the sound and hides its caption; the callback runs only with runCallback.
	/// </summary>
	public void Stop(bool runCallback) {
		if(_stopped) {
			return;
		}
		_stopped = true;
		_source.Stop();
		if(_captioned) {
			MainController.Instance.HideClosedCaptioning(_resourcePath);
		}
		Destroy(gameObject);

		if(runCallback && _onComplete != null) {
			_onComplete();
		}
	}

	public void DestroySource() {
		Stop(false);
	}
}
