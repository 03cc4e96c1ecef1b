using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Every Zoombini the player has made, by id. Ids count up and are never reused; at most two
/// Zoombinis may share a look.
/// </summary>
public class CreatedZoombinis : ISaveable {
	private const int MAX_PER_APPEARANCE = 2;

	private List<Zoombini> _zoombinis = new List<Zoombini>();
	private int _nextID = 0;

	/// <summary>
	/// Gives the Zoombini the next id, keeps it and returns the id.
	/// </summary>
	public int AddNewZoombini(Zoombini zoombini) {
		zoombini.id = _nextID++;
		_zoombinis.Add(zoombini);
		return zoombini.id;
	}

	public List<int> AddNewZoombinis(List<Zoombini> zoombinis) {
		List<int> ids = new List<int>();
		foreach(Zoombini zoombini in zoombinis) {
			// One kept already (saved waiting on the island) keeps its id.
			ids.Add(zoombini.id > -1 ? zoombini.id : AddNewZoombini(zoombini));
		}
		return ids;
	}

	/// <summary>
	/// Null when no Zoombini has the id.
	/// </summary>
	public Zoombini GetZoombiniByID(int id) {
		return _zoombinis.Find(z => z.id == id);
	}

	public void RemoveZoombini(int id) {
		_zoombinis.RemoveAll(z => z.id == id);
	}

	public int CountZoombinis() {
		return _zoombinis.Count;
	}

	/// <summary>
	/// Whether one more Zoombini may have this look (see Zoombini.EncodeAppearance).
	/// </summary>
	public bool CanMakeZoombini(int appearance) {
		return _zoombinis.FindAll(z => Zoombini.EncodeAppearance(z) == appearance).Count < MAX_PER_APPEARANCE;
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["nextID"] = new JSONData(_nextID);
		node["zoombinis"] = JSONLists.ToJSON(_zoombinis);
		return node;
	}

	public void FromJSON(JSONNode input) {
		_nextID = input["nextID"].AsInt;
		_zoombinis = JSONLists.SaveablesFromJSON<Zoombini>(input["zoombinis"]);
	}
}
