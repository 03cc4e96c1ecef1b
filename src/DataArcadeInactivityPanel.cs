using UnityEngine;

/// <summary>
/// Warns the player that the Data Arcade session is about to end for inactivity. It stays up until
/// its button (which passes a string, as a button's persistent call can) or an abort hides it.
/// </summary>
public class DataArcadeInactivityPanel : MonoBehaviour {

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide(string result) {
		gameObject.SetActive(false);
	}
}
