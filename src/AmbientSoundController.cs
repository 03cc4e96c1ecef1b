using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loops the background sound of the area that is loaded. The scene lists the areas that have one,
/// each with the resource of its loop at the same index.
/// </summary>
public class AmbientSoundController : SingletonBehavior<AmbientSoundController> {

	[SerializeField]
	private List<Module> _modules = new List<Module>();
	[SerializeField]
	private List<string> _resources = new List<string>();

	private AudioSource _source;

	protected override void Awake() {
		base.Awake();
		_source = gameObject.AddComponent<AudioSource>();
		_source.loop = true;
	}

	public void BeginForModule(Module module) {
		StopModule();

		int index = _modules.IndexOf(module);
		// Like the other sounds, nothing plays without a loaded player or with effects turned off.
		if(index < 0 || DataManager.Instance.CurrentUserData == null || !DataManager.Instance.CurrentUserData.sfx) {
			return;
		}

		_source.clip = Resources.Load<AudioClip>(_resources[index]);
		_source.Play();
	}

	public void StopModule() {
		_source.Stop();
		_source.clip = null;
	}
}
