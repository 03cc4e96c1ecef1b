using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// One place on the map: the area it leads to, its name and one view per display mode.
/// </summary>
public class MapLocationController : MonoBehaviour {

	[SerializeField]	Module				_correspondingModule;
	[SerializeField]	List<GameObject>	_displayModeViews;	// in MapLocationDisplayMode order
	[SerializeField]	Text				_nameText;

	public Module CorrespondingModule { get { return _correspondingModule; } }

	/// <summary>
	/// Shows only the view of the given mode; the flashing view's fader loops while it shows.
	/// </summary>
	public void SetDisplayMode(MapLocationDisplayMode mode) {
		for(int i = 0; i < _displayModeViews.Count; i++) {
			_displayModeViews[i].SetActive(i == (int)mode);
		}

		SpriteFader fader = _displayModeViews[(int)mode].GetComponent<SpriteFader>();
		if(mode == MapLocationDisplayMode.FLASHING && fader != null) {
			fader.StartFadeLoop();
		}
	}

	public void SetName(string name) {
		_nameText.text = name;
	}
}
