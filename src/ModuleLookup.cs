using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which scene holds each area; the main scene gives it to DataManager (Resources "Main/ModuleLookup").
/// </summary>
public class ModuleLookup : ScriptableObject {
	[Serializable]
	public class Entry {
		public Module module;
		public string sceneName;
	}

	[SerializeField]
	private List<Entry> _scenes = new List<Entry>();

	/// <summary>
	/// Empty when the area has no scene, so MainController loads none.
	/// </summary>
	public string GetSceneNameForModule(Module module) {
		Entry entry = _scenes.Find(e => e.module == module);
		return entry != null ? entry.sceneName : string.Empty;
	}
}
