using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of slots, each at a marker object, that plain objects (e.g. the entrees in the pit) fill
/// in order: an object takes the first empty slot and is placed at its marker at once or slides
/// there.
/// </summary>
public class SlotController : MonoBehaviour {

	[SerializeField]
	private List<GameObject> _slotMarkers = new List<GameObject>();

	/// <summary>Seconds an object takes to slide to its slot.</summary>
	[SerializeField]
	private float _moveTime = 0.5f;

	private List<GameObject> _occupants = new List<GameObject>();

	public void SnapIntoPosition(GameObject go) {
		go.transform.position = TakeNextSlot(go);
	}

	public void OneGameObjectIntoPosition(GameObject go) {
		iTween.MoveTo(go, iTween.Hash("position", TakeNextSlot(go), "time", _moveTime, "easetype", iTween.EaseType.linear));
	}

	/// <summary>Gives the object the first empty slot and returns that slot's position, at the object's depth.</summary>
	private Vector3 TakeNextSlot(GameObject go) {
		_occupants.RemoveAll(o => o == null);
		Vector3 p = _slotMarkers[_occupants.Count].transform.position;
		_occupants.Add(go);
		return new Vector3(p.x, p.y, go.transform.position.z);
	}
}
