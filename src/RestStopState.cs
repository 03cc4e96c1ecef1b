using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// What a player left behind at a camp: where the cubby wall was scrolled to and which easter eggs
/// have been found there.
/// </summary>
public class RestStopState : ISaveable {
	/// <summary>
	/// The cubby wall's first data column on screen; -1 shows column 0 in the first visible slot.
	/// </summary>
	public int scrollPosition = -1;

	private List<int> _foundEasterEggs = new List<int>();

	/// <summary>
	/// True when the egg had not been found before.
	/// </summary>
	public bool UserFoundEasterEgg(int id) {
		if(_foundEasterEggs.Contains(id)) {
			return false;
		}
		_foundEasterEggs.Add(id);
		return true;
	}

	public int GetFoundEasterEggCount() {
		return _foundEasterEggs.Count;
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["scrollPosition"] = new JSONData(scrollPosition);
		node["foundEasterEggs"] = JSONLists.ToJSON(_foundEasterEggs);
		return node;
	}

	public void FromJSON(JSONNode input) {
		scrollPosition = input["scrollPosition"].AsInt;
		_foundEasterEggs = JSONLists.IntsFromJSON(input["foundEasterEggs"]);
	}
}
