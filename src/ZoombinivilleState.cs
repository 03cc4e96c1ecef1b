using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

/// <summary>
/// Zoombiniville as the player has built it: the parties that arrived, in order, the buildings
/// earned (building n is the n-th award), and whether the end-of-game banner has been seen.
/// </summary>
public class ZoombinivilleState : ISaveable {
	private List<TravelParty> _parties = new List<TravelParty>();
	private List<ZoombinivilleAward> _awards = new List<ZoombinivilleAward>();

	public bool HasSeenBanner;

	public int BuildingAwardCount {
		get { return _awards.Count; }
	}

	public void AddNewParty(TravelParty party) {
		_parties.Add(party);
	}

	public int CountParties() {
		return _parties.Count;
	}

	public int CountOccupants() {
		int count = 0;
		foreach(TravelParty party in _parties) {
			count += party.CountParty();
		}
		return count;
	}

	/// <summary>
	/// Null before any party has arrived.
	/// </summary>
	public TravelParty GetMostRecentParty() {
		return _parties.Count > 0 ? _parties[_parties.Count - 1] : null;
	}

	/// <summary>
	/// The id of the first Zoombini that arrived, or -1 when none has.
	/// </summary>
	public int GetFirstZoombiniArrived() {
		foreach(TravelParty party in _parties) {
			if(party.CountParty() > 0) {
				return party.IDs[0];
			}
		}
		return -1;
	}

	/// <summary>
	/// Building ids start at 1.
	/// </summary>
	public ZoombinivilleAward GetAwardForBuilding(int buildingID) {
		return _awards[buildingID - 1];
	}

	/// <summary>
	/// A perfect run on a path at a level earns the next building, once per path and level. Returns
	/// the event to log for it, or null when that path and level already earned one.
	/// </summary>
	public ZMBLogData AwardEarned(int path, int level) {
		if(_awards.Exists(a => a.for_path == path && a.for_level == level)) {
			return null;
		}
		ZoombinivilleAward award = new ZoombinivilleAward();
		award.for_path = path;
		award.for_level = level;
		award.on_date = DateTime.Now.ToString("d", CultureInfo.InvariantCulture);
		_awards.Add(award);

		// Building n stands at log location 221 + n, as ZoombinivilleDirectionalView logs it.
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.ACHIEVEMENT_ZOOMBINIVILLE_BUILDING);
		data.eventData["achievementCount"] = DataManager.Instance.CurrentUserData.GetAchievementCount().ToString();
		data.eventData["objectID"] = "2";
		data.eventData["achievementName"] = ((ZMBLogLocation)(221 + _awards.Count)).ToString();
		data.eventData["instanceID"] = _awards.Count.ToString();
		return data;
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["parties"] = JSONLists.ToJSON(_parties);
		node["awards"] = JSONLists.ToJSON(_awards);
		node["hasSeenBanner"] = new JSONData(HasSeenBanner);
		return node;
	}

	public void FromJSON(JSONNode input) {
		_parties = JSONLists.SaveablesFromJSON<TravelParty>(input["parties"]);
		_awards = JSONLists.SaveablesFromJSON<ZoombinivilleAward>(input["awards"]);
		HasSeenBanner = input["hasSeenBanner"].AsBool;
	}
}
