using UnityEngine;

/// <summary>
/// The image of a Zoombini drawn in a mirror crystal or on a shard. Its clip holds a child part per
/// trait value (named as Zoombini.TRAIT_NAMES); of each trait only the part of the image's value
/// shows, none for -1. A cycling trait steps through its values until stopped. The deformers draw
/// the parts blurred by blurAmount (0 sharp, 0.01 fully blurred, as the callers fade it) and grey
/// when the image is not available.
/// </summary>
public class MirrorSpriteController : MonoBehaviour {

	private const float FULL_BLUR = 0.01f;
	private const float CYCLE_SECONDS = 0.5f;

	[SerializeField]
	private EntityAnimationController _animation;

	public float blurAmount;

	private int[] _shownValues = new int[(int)ZoombiniAttributes.NUM_ATTRIBUTES];
	private ZoombiniAttributes _cyclingAttribute = ZoombiniAttributes.NONE;
	private bool _cycling;
	private float _nextCycleTime;

	public void InitWithData(Zoombini data, bool isAvailable) {
		for(int a = 0; a < _shownValues.Length; a++) {
			ShowValue((ZoombiniAttributes)a, data.GetTraitValue((ZoombiniAttributes)a));
		}
		UpdateDeformers(isAvailable);
	}

	/// <summary>Steps the trait through its values from traitValue (from the first for -1); NONE cycles nothing.</summary>
	public void StartCyclingAttribute(ZoombiniAttributes attrib, int traitValue) {
		_cyclingAttribute = attrib;
		_cycling = attrib != ZoombiniAttributes.NONE;
		if(!_cycling) {
			return;
		}
		ShowValue(attrib, Mathf.Max(traitValue, 0));
		_nextCycleTime = Time.time + CYCLE_SECONDS;
	}

	/// <summary>Stops on what the shard makes of the value it inherits: the next value.</summary>
	public void StopCyclingAttribute(int traitValueInherited) {
		_cycling = false;
		ShowValue(_cyclingAttribute, Zoombini.GetIncrementedTraitValue(traitValueInherited));
	}

	public void UpdateDeformers(bool isAvailable) {
		float shade = isAvailable ? 1f : 0.5f;
		foreach(SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true)) {
			r.color = new Color(shade, shade, shade, 1f - Mathf.Clamp01(blurAmount / FULL_BLUR));
		}
	}

	public void UpdateLayerName(string layerName) {
		foreach(Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.sortingLayerName = layerName;
		}
	}

	private void Update() {
		if(_cycling && Time.time >= _nextCycleTime) {
			ShowValue(_cyclingAttribute, Zoombini.GetIncrementedTraitValue(_shownValues[(int)_cyclingAttribute]));
			_nextCycleTime = Time.time + CYCLE_SECONDS;
		}
	}

	private void ShowValue(ZoombiniAttributes attrib, int value) {
		_shownValues[(int)attrib] = value;
		for(int v = 0; v < Zoombini.TRAIT_NAMES.GetLength(1); v++) {
			_animation.Clip.getChildByName(Zoombini.TRAIT_NAMES[(int)attrib, v]).visible = v == value;
		}
	}
}
