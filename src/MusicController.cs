/*
 * Plays background music clips through the attached AudioSource at the inspector volume, but only
 * when a user is loaded and has music turned on. Instance is assigned in Start, so it is null
 * before then.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicController : MonoBehaviour {

	public static MusicController Instance;
	[Range(0, 1)]
	[SerializeField]
	private float _volume = 1f;

	private AudioSource _source;
	
	void Start () {

		Instance = this;
		_source = GetComponent<AudioSource>();

	}
	
	public void PlayMusic(Module m, int level) {

		string resource = string.Empty;

		switch (m) {
			case(Module.ZoombiniIsle):
				break;
			case(Module.LionsLair):
				break;
			default:
				break;
		}

		if(resource != string.Empty) {
			PlayMusic(resource);
		}

	}

	public void PlayMusic(string resourceURI) {

		if(DataManager.Instance.CurrentUserData == null || !DataManager.Instance.CurrentUserData.music) {
			return;
		}

		AudioClip clip = Resources.Load(resourceURI, typeof(AudioClip)) as AudioClip;

		this._source.volume = _volume;
		this._source.clip = clip;
		this._source.Play();

	}

	public AudioSource GetAudioSource() {
		return _source;
	}

	public void StopMusic() {
		_source.Stop();
	}

}
