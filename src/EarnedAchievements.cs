using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The ids of the achievements the player has earned (see Achievements).
/// </summary>
public class EarnedAchievements : ISaveable {
	private List<string> _ids = new List<string>();

	public int Count {
		get { return _ids.Count; }
	}

	public bool IsAchievementEarned(string id) {
		return _ids.Contains(id);
	}

	/// <summary>
	/// True when the achievement is new to the player.
	/// </summary>
	public bool SetAchievementAsEarned(string id) {
		if(_ids.Contains(id)) {
			return false;
		}
		_ids.Add(id);
		return true;
	}

	public JSONNode ToJSON() {
		return JSONLists.ToJSON(_ids);
	}

	public void FromJSON(JSONNode input) {
		_ids = JSONLists.StringsFromJSON(input);
	}
}
