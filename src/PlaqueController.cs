using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A building's plaque: what the building honours, the path and level it was earned for, and the
/// date. It stays over the town until its close button calls Hide.
/// </summary>
public class PlaqueController : MonoBehaviour {

	public delegate void PlaqueEvent();
	public event PlaqueEvent plaqueHasAppeared;
	public event PlaqueEvent plaqueHasDisappeared;

	[SerializeField]
	private Text _inspectionText;
	[SerializeField]
	private Text _levelText;
	[SerializeField]
	private Text _dateText;
	[SerializeField]
	private Text _date;

	public void Show(string inspectionText, string levelText, string dateText, string date) {
		_inspectionText.text = inspectionText;
		_levelText.text = levelText;
		_dateText.text = dateText;
		_date.text = date;

		gameObject.SetActive(true);
		if(plaqueHasAppeared != null) {
			plaqueHasAppeared();
		}
	}

	public void Hide() {
		// Only a plaque that was showing reports that it has gone.
		bool wasShowing = gameObject.activeSelf;
		gameObject.SetActive(false);
		if(wasShowing && plaqueHasDisappeared != null) {
			plaqueHasDisappeared();
		}
	}
}
