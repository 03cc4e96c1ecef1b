using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A row of slots, each at a marker object, that bodies (Zoombinis, Fleens, shards) are placed in.
/// A body is added to a slot, then snapped or walked to the slot's marker; unless the group's
/// SortingType is NONE, the slot's sorting order becomes its own. A body with no home slot
/// (LastSlot -1) takes the slot it is given as its LastSlot, the slot it is returned to; callers
/// clear LastSlot when a body leaves its home group for good. Slot indices follow the order of the slots list.
/// </summary>
public class DestinationGroup : MonoBehaviour {

	[Serializable]
	public class Slot {
		public GameObject marker;
		/// <summary>The sorting order a body takes in this slot, where the area asks for it.</summary>
		public int customSortOrder;
		[NonSerialized]
		public MultipartBodyController occupant;
	}

	/// <summary>How a body placed in a slot is sorted: by the slot's customSortOrder, or left as it is.</summary>
	public enum SortingType {
		NONE,
		SLOT
	}

	[SerializeField]
	private List<Slot> _slots = new List<Slot>();

	[SerializeField]
	private SortingType _sortingType = SortingType.SLOT;

	/// <summary>The bodies in the slots, in slot order (a new list).</summary>
	public List<MultipartBodyController> Occupants {
		get {
			List<MultipartBodyController> occupants = new List<MultipartBodyController>();
			foreach(Slot s in _slots) {
				if(s.occupant != null) {
					occupants.Add(s.occupant);
				}
			}
			return occupants;
		}
	}

	/// <summary>Orders bodies from the back of the screen (higher) to the front (lower).</summary>
	public static int SortByPosition(MultipartBodyController a, MultipartBodyController b) {
		return b.transform.position.y.CompareTo(a.transform.position.y);
	}

	#region Slots

	public int CountAllSlots() {
		return _slots.Count;
	}

	public int CountFilledSlots() {
		return Occupants.Count;
	}

	public Slot SlotAtIndex(int index) {
		return _slots[index];
	}

	public bool SlotIsOccupied(int index) {
		return _slots[index].occupant != null;
	}

	public int SortOrderOfSlotIndex(int index) {
		return _slots[index].customSortOrder;
	}

	public Vector3 GetSlotPosition(int index) {
		return _slots[index].marker.transform.position;
	}

	public List<int> GetOpenSlotIndices() {
		List<int> open = new List<int>();
		for(int i = 0; i < _slots.Count; i++) {
			if(_slots[i].occupant == null) {
				open.Add(i);
			}
		}
		return open;
	}

	/// <summary>The empty slot nearest to the transform and its distance; -1 and infinity when none is empty.</summary>
	public int FindNearestEmptySlot(Transform from, out float distance) {
		int nearest = -1;
		distance = Mathf.Infinity;
		foreach(int i in GetOpenSlotIndices()) {
			float d = Vector2.Distance(from.position, GetSlotPosition(i));
			if(d < distance) {
				distance = d;
				nearest = i;
			}
		}
		return nearest;
	}

	/// <summary>The way to the first empty slot.</summary>
	public Vector3[] GetPathToNextAvailableSpot() {
		return new Vector3[] { GetSlotPosition(GetOpenSlotIndices()[0]) };
	}

	public void RemoveSlot(int index) {
		_slots.RemoveAt(index);
	}

	#endregion

	#region Occupants

	public bool Contains(MultipartBodyController body) {
		return GetIndexOfController(body) > -1;
	}

	public int GetIndexOfController(MultipartBodyController body) {
		return _slots.FindIndex(s => s.occupant != null && s.occupant == body);
	}

	public MultipartBodyController GetControllerAtIndex(int index) {
		return _slots[index].occupant;
	}

	public MultipartBodyController GetFirstZoombiniController() {
		List<MultipartBodyController> occupants = Occupants;
		return occupants.Count > 0 ? occupants[0] : null;
	}

	public MultipartBodyController GetLastZoombiniController() {
		List<MultipartBodyController> occupants = Occupants;
		return occupants.Count > 0 ? occupants[occupants.Count - 1] : null;
	}

	public List<MultipartBodyController> GetControllersForAll() {
		return Occupants;
	}

	public List<Zoombini> GetDataForAll() {
		return Occupants.ConvertAll(o => o.Data);
	}

	public List<int> GetIdsForAll() {
		return Occupants.ConvertAll(o => o.Data.id);
	}

	/// <summary>True when no body here has the same look as the Zoombini.</summary>
	public bool IsZoombiniUnique(Zoombini z) {
		return Zoombini.CountDuplicates(z, GetDataForAll()) == 0;
	}

	/// <summary>Puts the body in the slot (leaving any slot it held here); the slot becomes its LastSlot if it had none.</summary>
	public void AddToSlot(MultipartBodyController body, int index) {
		Remove(body);
		_slots[index].occupant = body;
		if(body.LastSlot < 0) {
			body.LastSlot = index;
		}
		if(_sortingType == SortingType.SLOT) {
			body.SetSortingOrder(_slots[index].customSortOrder, true);
		}
	}

	public void SetSortingType(SortingType sortingType) {
		_sortingType = sortingType;
	}

	public void AddToNextAvailable(MultipartBodyController body) {
		AddToSlot(body, GetOpenSlotIndices()[0]);
	}

	public void AddToRandomAvailable(MultipartBodyController body) {
		AddToSlot(body, GetOpenSlotIndices().GetRandomElement());
	}

	/// <summary>Empties the body's slot; the body keeps its LastSlot.</summary>
	public void Remove(MultipartBodyController body) {
		int index = GetIndexOfController(body);
		if(index > -1) {
			_slots[index].occupant = null;
		}
	}

	public void RemoveAll() {
		foreach(Slot s in _slots) {
			s.occupant = null;
		}
	}

	/// <summary>Removes the body, and each body after it moves up one slot.</summary>
	public void RemoveAndCloseGap(MultipartBodyController body) {
		int index = GetIndexOfController(body);
		Remove(body);
		for(int i = index + 1; i < _slots.Count; i++) {
			MultipartBodyController next = _slots[i].occupant;
			if(next != null) {
				AddToSlot(next, i - 1);
			}
		}
	}

	/// <summary>Moves every body by amount slots; those moved past either end leave the group and are returned, in slot order.</summary>
	public List<MultipartBodyController> IncrementAll(int amount) {
		List<MultipartBodyController> occupants = new List<MultipartBodyController>();
		List<int> indices = new List<int>();
		for(int i = 0; i < _slots.Count; i++) {
			if(_slots[i].occupant != null) {
				occupants.Add(_slots[i].occupant);
				indices.Add(i);
			}
		}
		RemoveAll();
		List<MultipartBodyController> removed = new List<MultipartBodyController>();
		for(int i = 0; i < occupants.Count; i++) {
			int index = indices[i] + amount;
			if(index < 0 || index >= _slots.Count) {
				removed.Add(occupants[i]);
			}
			else {
				AddToSlot(occupants[i], index);
			}
		}
		return removed;
	}

	/// <summary>Takes in every body of the other group, in its slot order, into this group's next empty slots.</summary>
	public void TransferInEntireGroup(DestinationGroup other, bool depthSort = false) {
		foreach(MultipartBodyController body in other.Occupants) {
			other.Remove(body);
			AddToNextAvailable(body);
		}
		if(depthSort) {
			DepthSortOccupants();
		}
	}

	public void SetAllDraggable(bool draggable) {
		foreach(MultipartBodyController body in Occupants) {
			body.Draggable = draggable;
		}
	}

	public void SetAllLastSlots(int lastSlot) {
		foreach(MultipartBodyController body in Occupants) {
			body.LastSlot = lastSlot;
		}
	}

	/// <summary>Bodies lower on screen are drawn in front.</summary>
	public void DepthSortOccupants() {
		List<MultipartBodyController> occupants = Occupants;
		occupants.Sort(SortByPosition);
		for(int i = 0; i < occupants.Count; i++) {
			occupants[i].SetSortingOrder(i, true);
		}
	}

	#endregion

	#region Moving

	/// <summary>The body's slot position, at the body's own depth.</summary>
	private Vector3 SlotPositionFor(MultipartBodyController body) {
		Vector3 p = GetSlotPosition(GetIndexOfController(body));
		return new Vector3(p.x, p.y, body.transform.position.z);
	}

	public void SnapIntoPosition(MultipartBodyController body) {
		body.transform.position = SlotPositionFor(body);
	}

	/// <summary>Walks the body to its slot, in tweenDuration seconds or at its speed when that is not above 0.</summary>
	public void OneZoombiniMoveIntoPosition(MultipartBodyController body, float tweenDuration = -1f) {
		body.TweenAlongPath(new Vector3[] { SlotPositionFor(body) }, GetIndexOfController(body), tweenDuration);
	}

	public void AllZoombinisMoveIntoPosition() {
		foreach(MultipartBodyController body in Occupants) {
			OneZoombiniMoveIntoPosition(body);
		}
	}

	/// <summary>
	/// Walks the bodies that are not at their slots to them, one after another in slot order,
	/// each setting off delay seconds after the one before. onAllStarted runs once the last has
	/// set off, onComplete once all have arrived.
	/// </summary>
	public void AllZoombiniMoveIntoPositionSingleFile(float delay = 1f, float tweenDuration = -1f, Action onComplete = null, Action onAllStarted = null) {
		StartCoroutine(MoveSingleFile(delay, tweenDuration, onComplete, onAllStarted));
	}

	private IEnumerator MoveSingleFile(float delay, float tweenDuration, Action onComplete, Action onAllStarted) {
		List<MultipartBodyController> walkers = Occupants.FindAll(b => b.transform.position != SlotPositionFor(b));
		for(int i = 0; i < walkers.Count; i++) {
			if(i > 0) {
				yield return new WaitForSeconds(delay);
			}
			// A body taken out of the group meanwhile stays where it is.
			if(Contains(walkers[i])) {
				OneZoombiniMoveIntoPosition(walkers[i], tweenDuration);
			}
		}
		if(onAllStarted != null) {
			onAllStarted();
		}
		while(walkers.Exists(b => b != null && b.IsTweening)) {
			yield return null;
		}
		if(onComplete != null) {
			onComplete();
		}
	}

	#endregion
}
