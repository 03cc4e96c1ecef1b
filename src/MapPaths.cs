using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The paths of the journey, each from a camp through its puzzles to the next camp; the main scene
/// gives it to DataManager (Resources "Main/MapPaths").
/// </summary>
public class MapPaths : ScriptableObject {
	[Serializable]
	public class MapPath {
		public int id;
		public string displayName;
		public Module start;
		public Module end;
		public List<Module> puzzles = new List<Module>();
		/// <summary>
		/// GameStrings ids of the plaque line for a Zoombiniville building earned on this path, by
		/// level.
		/// </summary>
		public string[] plaqueText;
	}

	public List<MapPath> paths = new List<MapPath>();

	/// <summary>
	/// Null when no path has the id (e.g. -1, no current path).
	/// </summary>
	public MapPath GetPathByID(int id) {
		return paths.Find(p => p.id == id);
	}
}
