using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// How often the player has entered each area, by play mode and level.
/// </summary>
public class VisitedModules : ISaveable {
	private class Visits {
		public Module module;
		public PuzzleMode mode;
		public int level;
		public int count;
	}

	private List<Visits> _visits = new List<Visits>();

	public void IncrementModuleVisitCount(Module module, int level, PuzzleMode mode) {
		Visits visits = _visits.Find(v => v.module == module && v.mode == mode && v.level == level);
		if(visits == null) {
			visits = new Visits { module = module, mode = mode, level = level };
			_visits.Add(visits);
		}
		visits.count++;
	}

	public int CountTotalVisits(Module module) {
		return Count(v => v.module == module);
	}

	public int CountVisitsJourneyMode(Module module) {
		return Count(v => v.module == module && v.mode == PuzzleMode.JOURNEY);
	}

	public bool GetModuleVisitedInJourneyMode(Module module) {
		return CountVisitsJourneyMode(module) > 0;
	}

	/// <summary>
	/// Journey visits at the second level (index 1), which pick the narration.
	/// </summary>
	public int CountLevel2Visits(Module module) {
		return Count(v => v.module == module && v.mode == PuzzleMode.JOURNEY && v.level == 1);
	}

	/// <summary>
	/// The highest level index at which the area was entered in either mode; -1 if never.
	/// </summary>
	public int HighestLevelForPuzzle(Module module) {
		int highest = -1;
		foreach(Visits v in _visits) {
			if(v.module == module && v.level > highest) {
				highest = v.level;
			}
		}
		return highest;
	}

	private int Count(System.Predicate<Visits> match) {
		int count = 0;
		foreach(Visits v in _visits.FindAll(match)) {
			count += v.count;
		}
		return count;
	}

	public JSONNode ToJSON() {
		JSONArray array = new JSONArray();
		foreach(Visits v in _visits) {
			JSONClass node = new JSONClass();
			node["module"] = v.module.ToString();
			node["mode"] = v.mode.ToString();
			node["level"] = new JSONData(v.level);
			node["count"] = new JSONData(v.count);
			array.Add(node);
		}
		return array;
	}

	public void FromJSON(JSONNode input) {
		_visits = new List<Visits>();
		for(int i = 0; i < input.Count; i++) {
			JSONNode node = input[i];
			_visits.Add(new Visits {
				module = (Module)System.Enum.Parse(typeof(Module), node["module"]),
				mode = (PuzzleMode)System.Enum.Parse(typeof(PuzzleMode), node["mode"]),
				level = node["level"].AsInt,
				count = node["count"].AsInt
			});
		}
	}
}
