// Stand-in for the sound manager (SoundManager): a component that keeps its settings (mute flags,
// the most sounds at once) and the clips it was asked to play, and plays nothing.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {

	/// <summary>The most sound effects that would sound at once; kept, as nothing sounds.</summary>
	public static int MAX_ACTIVE = 8;

	private static SoundManager _instance;

	/// <summary>The latest one woken; if there is none, one is made on an object of its own that outlasts scene loads.</summary>
	public static SoundManager instance {
		get {
			if(_instance == null) {
				GameObject go = new GameObject("SoundManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<SoundManager>();
			}
			return _instance;
		}
	}

	private readonly Dictionary<string, AudioClip> _cache = new Dictionary<string, AudioClip>();

	public bool sfxMuted { get; private set; }
	public bool musicMuted { get; private set; }

	private void Awake() { _instance = this; }

	public void setSfxMuted(bool muted) { sfxMuted = muted; }
	public void setMusicMuted(bool muted) { musicMuted = muted; }

	/// <summary>Loads the (blank) clip into the cache, as a play would.</summary>
	public void PlaySfxStr(string path) {
		if(!_cache.ContainsKey(path)) _cache[path] = Resources.Load<AudioClip>(path);
	}

	/// <summary>Forgets the loaded clips (nothing is playing to stop).</summary>
	public void clearCache() { _cache.Clear(); }
}
