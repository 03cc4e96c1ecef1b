using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Each path's level (0 to 3), whether a party has reached its end at that level, and the perfect
/// runs (all sixteen arrived) made at that level. A perfect run raises the path's level.
/// </summary>
public class PathLevels : ISaveable {
	private const int NUM_PATHS = 4;
	private const int MAX_LEVEL = 3;
	private const int PERFECT_RUNS_PER_LEVEL = 1;

	private List<int> _levels = new List<int>(new int[NUM_PATHS]);
	private List<int> _perfectCounts = new List<int>(new int[NUM_PATHS]);
	private List<int> _completed = new List<int>(new int[NUM_PATHS]);

	public int GetLevelForPath(int path) {
		return _levels[path];
	}

	public bool GetPathCompleted(int path) {
		return _completed[path] != 0;
	}

	public void SetPathCompleted(int path) {
		_completed[path] = 1;
	}

	public void IncrementPerfectCountForPath(int path) {
		_perfectCounts[path]++;
	}

	/// <summary>
	/// Raises the path a level once enough perfect runs were made at its level, and returns the
	/// id of the achievement for the new level (e.g. "PATH_2_LEVEL_1"); empty when it stays. The
	/// path then counts as not yet completed at its new level.
	/// </summary>
	public string TryToLevelUpPath(int path) {
		if(_levels[path] >= MAX_LEVEL || _perfectCounts[path] < PERFECT_RUNS_PER_LEVEL) {
			return string.Empty;
		}
		_levels[path]++;
		_perfectCounts[path] = 0;
		_completed[path] = 0;
		return string.Format("PATH_{0}_LEVEL_{1}", path, _levels[path]);
	}

	/// <summary>
	/// For testers: the next level, back to 0 after the last.
	/// </summary>
	public void CheatIncrementPathLevel(int path) {
		_levels[path] = (_levels[path] + 1) % (MAX_LEVEL + 1);
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["levels"] = JSONLists.ToJSON(_levels);
		node["perfectCounts"] = JSONLists.ToJSON(_perfectCounts);
		node["completed"] = JSONLists.ToJSON(_completed);
		return node;
	}

	public void FromJSON(JSONNode input) {
		_levels = JSONLists.IntsFromJSON(input["levels"]);
		_perfectCounts = JSONLists.IntsFromJSON(input["perfectCounts"]);
		_completed = JSONLists.IntsFromJSON(input["completed"]);
	}
}
