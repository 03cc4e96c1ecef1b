using System;
using UnityEngine;

/// <summary>
/// Plays one-off sounds and narration from Resources, each on a source of its own beside the
/// sound manager's effects and the music. A clip's caption shows while it plays, and its callback
/// runs when it ends.
/// </summary>
public static class SecondaryAudioController {

	public static SecondaryAudioSource PlayResource(string resourcePath, Action onComplete = null) {
		GameObject go = new GameObject("Secondary Audio: " + resourcePath);
		// Area unloads don't cut a sound short; StopAll does.
		UnityEngine.Object.DontDestroyOnLoad(go);
		SecondaryAudioSource source = go.AddComponent<SecondaryAudioSource>();
		source.Play(resourcePath, onComplete);
		return source;
	}

	/// <summary>
	/// Stops every sound playing; with runCallbacks their callbacks run as if they had ended.
	/// </summary>
	public static void StopAll(bool runCallbacks) {
		foreach(SecondaryAudioSource source in UnityEngine.Object.FindObjectsOfType<SecondaryAudioSource>()) {
			source.Stop(runCallbacks);
		}
	}
}
