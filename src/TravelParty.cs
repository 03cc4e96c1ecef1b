using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The ids of the Zoombinis travelling or waiting together (at a camp, or on the current path).
/// </summary>
public class TravelParty : ISaveable {
	private List<int> _ids = new List<int>();

	public List<int> IDs {
		get { return _ids; }
	}

	public void AddToParty(int id) {
		_ids.Add(id);
	}

	public void RemoveFromParty(int id) {
		_ids.Remove(id);
	}

	public int CountParty() {
		return _ids.Count;
	}

	public TravelParty Clone() {
		TravelParty clone = new TravelParty();
		clone._ids.AddRange(_ids);
		return clone;
	}

	public JSONNode ToJSON() {
		return JSONLists.ToJSON(_ids);
	}

	public void FromJSON(JSONNode input) {
		_ids = JSONLists.IntsFromJSON(input);
	}
}
