using SimpleJSON;

/// <summary>
/// A Zoombiniville building earned by bringing a whole party of sixteen along a path at a level.
/// </summary>
public class ZoombinivilleAward : ISaveable {
	public int for_path;
	public int for_level;
	/// <summary>
	/// The day it was earned, as the plaque shows it.
	/// </summary>
	public string on_date = string.Empty;
	public bool has_been_seen;

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["for_path"] = new JSONData(for_path);
		node["for_level"] = new JSONData(for_level);
		node["on_date"] = on_date;
		node["has_been_seen"] = new JSONData(has_been_seen);
		return node;
	}

	public void FromJSON(JSONNode input) {
		for_path = input["for_path"].AsInt;
		for_level = input["for_level"].AsInt;
		on_date = input["on_date"].Value;
		has_been_seen = input["has_been_seen"].AsBool;
	}
}
