using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Zoombinis' names, one a line, loaded from Resources "Main/ZoombiniNames". A Zoombini keeps
/// the index of its name.
/// </summary>
public class Names : ScriptableObject {
	[SerializeField][Multiline]
	private string _nameList;

	private List<string> _names;

	/// <summary>
	/// Splits the list into names; must run before any other member is used.
	/// </summary>
	public void InitNames() {
		_names = new List<string>();
		foreach(string line in _nameList.Split('\n')) {
			string name = line.Trim();
			if(name != string.Empty) {
				_names.Add(name);
			}
		}
	}

	public string GetNameByIndex(int index) {
		return _names[index];
	}

	/// <summary>
	/// A random name index that is not among those taken.
	/// </summary>
	public int GetRandomIndex(List<int> takenIndexes = null) {
		List<int> free = new List<int>();
		for(int i = 0; i < _names.Count; i++) {
			if(takenIndexes == null || !takenIndexes.Contains(i)) {
				free.Add(i);
			}
		}
		return free.GetRandomElement();
	}
}
