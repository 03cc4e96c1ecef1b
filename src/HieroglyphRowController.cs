using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A row of five hieroglyphs over the Lion's Lair tiles: glyph k shows the trait value at index k
/// of TraitValues for the row's body part (its clip goes to the trait's name, e.g. "nose3"). A
/// value of -1, or no values at all, shows the blank glyph ("none"); a row with no body part is
/// hidden.
/// </summary>
public class HieroglyphRowController : MonoBehaviour {

	private const int BLINK_COUNT = 3;
	private const float BLINK_TIME = 0.3f;

	[SerializeField]
	private EntityAnimationController[] _glyphs;

	private ZoombiniAttributes _attribute = ZoombiniAttributes.NONE;
	private List<int> _traitValues;

	public ZoombiniAttributes Attribute {
		set { _attribute = value; }
	}

	public List<int> TraitValues {
		set { _traitValues = value; }
	}

	public void UpdateDisplay() {
		gameObject.SetActive(_attribute != ZoombiniAttributes.NONE);
		if(_attribute == ZoombiniAttributes.NONE) {
			return;
		}
		for(int k = 0; k < _glyphs.Length; k++) {
			int value = (_traitValues == null) ? -1 : _traitValues[k];
			_glyphs[k].GoToAndStop(Zoombini.GetTraitName(_attribute, value));
		}
	}

	/// <summary>Blinks the glyphs off and on a few times to draw the eye to them.</summary>
	public IEnumerator BlinkSequence() {
		for(int i = 0; i < BLINK_COUNT; i++) {
			SetGlyphsVisible(false);
			yield return new WaitForSeconds(BLINK_TIME);
			SetGlyphsVisible(true);
			yield return new WaitForSeconds(BLINK_TIME);
		}
	}

	private void SetGlyphsVisible(bool visible) {
		foreach(EntityAnimationController glyph in _glyphs) {
			glyph.Clip.visible = visible;
		}
	}
}
