using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every achievement the game awards, loaded from Resources "Main/Achievements".
/// </summary>
public class Achievements : ScriptableObject {
	[SerializeField]
	private List<Achievement> _achievements = new List<Achievement>();

	/// <summary>
	/// Null when no achievement has the id.
	/// </summary>
	public Achievement GetAchievement(string id) {
		return _achievements.Find(a => a.id == id);
	}
}
