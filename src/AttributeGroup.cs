using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The creator's choices for one trait, one per value. Clicking a value chooses it; clicking the
/// chosen one again clears the choice (-1).
/// </summary>
public class AttributeGroup : MonoBehaviour {
	public delegate void AttributeChanged(int newValue);
	public event AttributeChanged attributeChanged;

	/// <summary>
	/// The choices' part images in value order; the scene wires each choice's click to
	/// OnChoiceClick with its value.
	/// </summary>
	[SerializeField] private Image[] _choices;
	/// <summary>
	/// Shown on the chosen value only, in the same order.
	/// </summary>
	[SerializeField] private GameObject[] _highlights;

	private int _currentSelection = -1;

	/// <summary>
	/// Setting it shows the choice without raising attributeChanged.
	/// </summary>
	public int CurrentSelection {
		get { return _currentSelection; }
		set {
			_currentSelection = value;
			for(int i = 0; i < _highlights.Length; i++) {
				_highlights[i].SetActive(i == value);
			}
		}
	}

	/// <summary>
	/// Puts each part image on its choice, moved up by offsetY so that the part sits in the middle
	/// (the images are drawn where the part sits on a whole Zoombini).
	/// </summary>
	public void InitWithImages(Sprite[] parts, float offsetY) {
		for(int i = 0; i < _choices.Length; i++) {
			_choices[i].sprite = parts[i];
			Vector3 position = _choices[i].transform.localPosition;
			position.y += offsetY;
			_choices[i].transform.localPosition = position;
		}
	}

	public void OnChoiceClick(int value) {
		CurrentSelection = value == _currentSelection ? -1 : value;
		if(attributeChanged != null) {
			attributeChanged(_currentSelection);
		}
	}
}
