using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes Zoombini controllers from the "Main/ZoombiniController" prefab under its own object and
/// keeps released ones for reuse.
/// </summary>
public class ZoombiniPool : MonoBehaviour {

	private const string PREFAB_PATH = "Main/ZoombiniController";

	private List<ZoombiniController> _released = new List<ZoombiniController>();

	/// <summary>A released controller (shown again) or a new one; InitWithData readies it.</summary>
	public ZoombiniController GetZoombini() {
		if(_released.Count > 0) {
			ZoombiniController zc = _released[_released.Count - 1];
			_released.RemoveAt(_released.Count - 1);
			zc.transform.SetParent(transform);
			zc.gameObject.SetActive(true);
			return zc;
		}
		GameObject go = (GameObject)Instantiate(Resources.Load(PREFAB_PATH), transform);
		return go.GetComponent<ZoombiniController>();
	}

	/// <summary>Takes the controller back: it stops walking and forgets its walk handlers; hide takes it off screen until reused.</summary>
	public void ReleaseZoombini(ZoombiniController zc, bool hide) {
		zc.StopTweening();
		zc.ClearOnTweenCompleteEvent();
		zc.transform.SetParent(transform);
		zc.gameObject.SetActive(!hide);
		_released.Add(zc);
	}
}
