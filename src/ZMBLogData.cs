using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// One event for the Data Arcade log: its type, the level string that MainController fills in,
/// the time spent in the puzzle so far, and the named values the callers set in eventData.
/// </summary>
public class ZMBLogData : IDALogData {
	public ZMBLogEventType eventType;
	public Dictionary<string, object> eventData;
	public string level = string.Empty;
	/// <summary>
	/// Seconds since the puzzle started, or -1 when no puzzle is being timed.
	/// </summary>
	public double puzzleTime = -1;

	public ZMBLogData(ZMBLogEventType type, Dictionary<string, object> data = null) {
		eventType = type;
		eventData = data != null ? data : new Dictionary<string, object>();
	}

	/// <summary>
	/// The area's puzzle code (ZMBLogPuzzle, e.g. Module.AllergicCliffs gives 6), followed by the
	/// one-based level for puzzle areas, e.g. "6.2" for level index 1. A level below 0 gives the code
	/// alone; an area without a code gives its module name.
	/// </summary>
	public static string GenerateLevelString(Module module, int level) {
		string code = module.ToString();
		ZMBLogPuzzle puzzle;
		if(Enum.TryParse(Regex.Replace(code, "(?<=[a-z])(?=[A-Z])", "_").ToUpperInvariant(), out puzzle)) {
			code = ((int)puzzle).ToString();
		}
		return level < 0 ? code : code + "." + (level + 1);
	}

	public Dictionary<string, string> ToDictionary() {
		Dictionary<string, string> log = new Dictionary<string, string>();
		log["EventType"] = ((int)eventType).ToString();
		log["Level"] = level;
		log["PuzzleTime"] = puzzleTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		foreach(KeyValuePair<string, object> kvp in eventData) {
			log[kvp.Key] = kvp.Value != null ? kvp.Value.ToString() : string.Empty;
		}
		return log;
	}
}
