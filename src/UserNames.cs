using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The names of the saved games on this device, and whether the intro film has been shown here.
/// Saved under "usernames".
/// </summary>
public class UserNames : ISaveable {
	private List<string> _names = new List<string>();

	public bool havePlayedIntro;

	public UserNames() {
	}

	public UserNames(JSONNode input) {
		FromJSON(input);
	}

	public List<string> Names {
		get { return _names; }
	}

	public bool ContainsName(string name) {
		return _names.Contains(name);
	}

	public void AddName(string name) {
		_names.Add(name);
	}

	public void RemoveName(string name) {
		_names.Remove(name);
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["names"] = JSONLists.ToJSON(_names);
		node["havePlayedIntro"] = new JSONData(havePlayedIntro);
		return node;
	}

	public void FromJSON(JSONNode input) {
		_names = JSONLists.StringsFromJSON(input["names"]);
		havePlayedIntro = input["havePlayedIntro"].AsBool;
	}
}
