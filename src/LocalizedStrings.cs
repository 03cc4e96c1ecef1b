using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data asset of texts by id, each in English and Spanish. GameStrings, CaptionStrings and Hints
/// are kinds of it.
/// </summary>
public abstract class LocalizedStrings : ScriptableObject {
	[Serializable]
	public class Entry {
		public string id;
		public string english;
		public string spanish;
	}

	[SerializeField]
	private List<Entry> _strings = new List<Entry>();

	private Dictionary<string, Entry> _byID;

	/// <summary>
	/// The text for the id in the language, or null when the asset has no such id.
	/// </summary>
	protected string Find(string id, Language language) {
		if(_byID == null) {
			_byID = new Dictionary<string, Entry>();
			foreach(Entry e in _strings) {
				_byID[e.id] = e;
			}
		}
		Entry entry;
		if(!_byID.TryGetValue(id, out entry)) {
			return null;
		}
		return language == Language.SPANISH ? entry.spanish : entry.english;
	}
}
