/*
 * Counts the groups (cohorts) and Zoombinis that arrived at and left each site, and saves and
 * loads those counts as JSON. The counts sit in four parallel arrays, and a site's index in SITES
 * picks its slot in each one. Each count method finds that index with Array.IndexOf. A module that
 * is not in SITES gives -1, so indexing with it throws.
 */
using System;
using SimpleJSON;

/// <summary>
/// How many groups (cohorts) and Zoombinis have arrived at and departed from each site: the
/// island, the two camps and Zoombiniville.
/// </summary>
public class CohortCounts : ISaveable {
	/// <summary>
	/// The order of SITES fixes each array's layout, from the island at 0 to Zoombiniville at 3,
	/// and saved arrays use the same order.
	/// </summary>
	private static readonly Module[] SITES = { Module.ZoombiniIsle, Module.ShelterRock, Module.ShadeTree, Module.Zoombiniville };

	private int[] _cohortsEntered = new int[SITES.Length];
	private int[] _cohortsDeparted = new int[SITES.Length];
	private int[] _zoombinisEntered = new int[SITES.Length];
	private int[] _zoombinisDeparted = new int[SITES.Length];

	/// <summary>
	/// The start of the cohort ids of a site's departures; DataManager appends the cohort number.
	/// </summary>
	public static string GetCohortNamePrefix(Module site) {
		// Any other site, the island included, falls through to "ZI".
		switch(site) {
			case Module.ShelterRock:
				return "SR";
			case Module.ShadeTree:
				return "ST";
			case Module.Zoombiniville:
				return "ZV";
			default:
				return "ZI";
		}
	}

	public void IncrementCohortCount(Module site, bool entered = true) {
		(entered ? _cohortsEntered : _cohortsDeparted)[Array.IndexOf(SITES, site)]++;
	}

	/// <summary>
	/// For example, IncrementZoombiniCount(ShadeTree, false, 4) adds 4 to _zoombinisDeparted[2].
	/// </summary>
	public void IncrementZoombiniCount(Module site, bool entered, int count) {
		(entered ? _zoombinisEntered : _zoombinisDeparted)[Array.IndexOf(SITES, site)] += count;
	}

	public int GetCohortCount(Module site, bool entered = true) {
		return (entered ? _cohortsEntered : _cohortsDeparted)[Array.IndexOf(SITES, site)];
	}

	public int GetZoombiniCount(Module site, bool entered = true) {
		return (entered ? _zoombinisEntered : _zoombinisDeparted)[Array.IndexOf(SITES, site)];
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["cohortsEntered"] = JSONLists.ToJSON(_cohortsEntered);
		node["cohortsDeparted"] = JSONLists.ToJSON(_cohortsDeparted);
		node["zoombinisEntered"] = JSONLists.ToJSON(_zoombinisEntered);
		node["zoombinisDeparted"] = JSONLists.ToJSON(_zoombinisDeparted);
		return node;
	}

	/// <summary>
	/// The keys match those that ToJSON writes, and each array takes the length of its saved list
	/// rather than of SITES.
	/// </summary>
	public void FromJSON(JSONNode input) {
		_cohortsEntered = JSONLists.IntsFromJSON(input["cohortsEntered"]).ToArray();
		_cohortsDeparted = JSONLists.IntsFromJSON(input["cohortsDeparted"]).ToArray();
		_zoombinisEntered = JSONLists.IntsFromJSON(input["zoombinisEntered"]).ToArray();
		_zoombinisDeparted = JSONLists.IntsFromJSON(input["zoombinisDeparted"]).ToArray();
	}
}
