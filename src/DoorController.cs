/*
 * Holds one door's entry criteria, a map from attribute to required trait, plus its animation,
 * occupant slots, bars, interiors and masks. Grid logic writes the criteria and tests Zoombinis
 * with checkZoombiniAgainstCriteria and GetMismatches. Admitted Zoombinis go into the destination
 * group, whose slots give their positions and sort orders. Clicking an open, occupied door
 * restores any Zoombini still on show, then starts a coroutine that lifts the next occupant for
 * 2.5 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class DoorController : MonoBehaviour
{
	/***************/
	/** VARIABLES **/

	private Dictionary<ZoombiniAttributes,int>  _criteria;

	[SerializeField]
	private DoorAnimationController     _doorAnimation;
	public DoorAnimationController doorAnimation
	{
		get { return _doorAnimation; }
	}

	[SerializeField]
	private GameObject _doormatMarker;

    [SerializeField]
    private DestinationGroup _destinationGroup;
	private bool       _doorIsBarred;
	public bool        DoorIsBarred
	{
		get { return _doorIsBarred; }
		// Barring removes the 2D collider, which stops OnMouseUp clicks; setting false afterwards
		// does not bring the collider back.
		set 
		{ 
			_doorIsBarred = value;

			if (value)
				Destroy(gameObject.GetComponent<BoxCollider2D>());
		}
    }

    public bool        doorIsOpen;

	[SerializeField]
	private List<GameObject> _interiors;
	[SerializeField]
	private List<GameObject> _bars;

	public int                 rowIndex = -1;
	public int                 columnIndex = -1;
	public int                 hallwayIndex = -1;
	
	/// <summary>
	/// Round-robin cursor into the destination slots; it persists across clicks so each click shows
	/// the next occupant.
	/// </summary>
	private int                _nextZoombiniToInspect;
	private ZoombiniController _zoombiniBeingInspected;

	[SerializeField]
	private GameObject          _sideMask;
	[SerializeField]
	private GameObject          _lowerMask;
	
	private bool       _inspectionEnabled   = true;
    public bool        InspectionEnabled
    {
    	get { return _inspectionEnabled; }
    	set { _inspectionEnabled = value; }
	}

	/********************/
	/** PUBLIC METHODS **/

	void Start()
	{
		_criteria = new Dictionary<ZoombiniAttributes,int>();

		MakeSideMaskActive(false);
		MakeLowerMaskActive(false);

		foreach(GameObject go in _interiors)
			go.SetActive(false);
	}

	public void InitAppearance()
	{
		// -1 matches no loop index, so an unbarred door hides every bar; a barred one shows
		// exactly one, chosen at random.
		int barIndex = -1;

		if (_doorIsBarred)
			barIndex = UnityEngine.Random.Range(0,_bars.Count);

		for (int i = 0; i < _bars.Count; i++)
		{
			GameObject go = _bars[i];

			go.SetActive(i == barIndex);
		}

		// Only doors outside a hallway (hallwayIndex -1) get a random door type; hallway doors
		// always use type 1.
		_doorAnimation.InitAppearance(rowIndex,(hallwayIndex == -1));
	}

	public void ShowInterior()
	{
		int interiorIndex = UnityEngine.Random.Range(0,_interiors.Count);

		GameObject interior = _interiors[interiorIndex];

		interior.SetActive(true);
	}

	public void SetCriterion(ZoombiniAttributes attribute, int trait)
	{
		// Overwrites any trait already set for the attribute.
		_criteria[attribute] = trait;
	}

	public int GetCriterion(ZoombiniAttributes attribute)
	{
		int val = -1;

		if (_criteria.ContainsKey(attribute))
			val = _criteria[attribute];

		return val;
	}

	public bool checkZoombiniAgainstCriteria(Zoombini z)
	{
		// With no criteria the loop never runs and the result is true.
		bool matches = true;

		foreach(KeyValuePair<ZoombiniAttributes,int> entry in _criteria)
		{
			if (entry.Value != z.GetTraitValue(entry.Key))
			{
				matches = false;
				break;
			} 
		}

		return matches;
	}

	public List<ZoombiniAttributes> GetMismatches(Zoombini z)
	{
		// Lists each attribute whose required trait differs from the Zoombini's, in the map's
		// iteration order; empty when every criterion matches.
		List<ZoombiniAttributes> mismatchList = new List<ZoombiniAttributes>();

		foreach(KeyValuePair<ZoombiniAttributes,int> entry in _criteria)
		{
			if (entry.Value != z.GetTraitValue(entry.Key))
			{
				mismatchList.Add(entry.Key);
			} 
		}

		return mismatchList;
	}

	public Vector2 GetDoormatPosition()
	{
		// Returns the zero vector when no doormat marker is assigned.
		Vector2 pos = new Vector2();

		if (_doormatMarker != null)
		{
			pos.x = _doormatMarker.transform.position.x;
			pos.y = _doormatMarker.transform.position.y;
		}

		return pos;
	}

	public void PlayZoombiniFallDown(ZoombiniController zc,System.Action callback=null)
	{
		_doorAnimation.PlayZoombiniFallDown(zc,doorIsOpen,callback);
	}

    public void AddZoombiniToDoor(ZoombiniController zc)
    {
        _destinationGroup.AddToNextAvailable(zc);
    }

    public int CountOccupants()
    {
    	return _destinationGroup.CountFilledSlots();
    }

    public int GetIndexOfZoombini(ZoombiniController zc)
    {
    	return _destinationGroup.GetIndexOfController(zc);
    }

    public Vector3 GetTargetPositionOfZoombini(ZoombiniController zc)
    {
    	// The slot is looked up by the Zoombini's index, so the Zoombini must already have been
    	// added to this door.
    	int index = GetIndexOfZoombini(zc);

    	DestinationGroup.Slot s = _destinationGroup.SlotAtIndex(index);

    	return s.marker.gameObject.transform.position;
    }

    public int GetSortingOrderOfZoombini(ZoombiniController zc)
    {
    	int index = GetIndexOfZoombini(zc);

    	return _destinationGroup.SortOrderOfSlotIndex(index);
    }

    public void RetractPlatform()
    {
    	_doorAnimation.RetractPlatform(doorIsOpen);
   	}

   	public void ReextendPlatform()
   	{
    	_doorAnimation.ReextendPlatform(doorIsOpen);
   	}

	/*************************/
	/** INPUT EVENT METHODS **/

	void OnMouseUp()
	{
		// Restoring the currently shown Zoombini first stops its running coroutine before a new
		// one starts.
		if(InspectionEnabled && doorIsOpen && CountOccupants() > 0)
		{
			PutBackZoombinis();

			StartCoroutine("InspectNextZoombini");
		}
	}

	private IEnumerator InspectNextZoombini()
	{
		// Skips empty slots and wraps to 0 past the last slot; with 4 slots a cursor of 3 reads
		// slot 3 and then becomes 0. The CountOccupants check in OnMouseUp keeps this loop from
		// spinning over an all-empty group.
		do
		{
			_zoombiniBeingInspected = (ZoombiniController)_destinationGroup.GetControllerAtIndex(_nextZoombiniToInspect);

			_nextZoombiniToInspect ++;

			if (_nextZoombiniToInspect > _destinationGroup.CountAllSlots() - 1)
				_nextZoombiniToInspect = 0;
		}
		while (_zoombiniBeingInspected == null);

		// The Zoombini is raised onto the "Zoombini" sorting layer to dangle above the door, then
		// after 2.5 seconds it returns to its default layer and its FRONT34 pose.
		_zoombiniBeingInspected.SetSortingLayer("Zoombini",false);
		_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.DANGLE,true);

		yield return new WaitForSeconds(2.5f);

		_zoombiniBeingInspected.ReturnToDefaultSortLayer();
		_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.FRONT34);

		_zoombiniBeingInspected = null;
	}

	public void PutBackZoombinis()
	{
	    if (_zoombiniBeingInspected != null)
	    {
		    // Stopped by name, matching the string form used by StartCoroutine, so it can be
		    // cancelled partway through.
		    StopCoroutine("InspectNextZoombini");

			_zoombiniBeingInspected.ReturnToDefaultSortLayer();
			_zoombiniBeingInspected.PlayAnimation(ZoombiniAnimations.FRONT34);

			_zoombiniBeingInspected = null;
		}
	}

	public void MakeSideMaskActive(bool active)
	{
		if (_sideMask != null)
			_sideMask.SetActive(active);
	}

	public float GetSideMaskZ()
	{
		// Returns 0 when no side mask is assigned.
		float z = 0f;

		if (_sideMask != null)
			z = _sideMask.transform.position.z;

		return z;
	}

	public bool HasSideMask()
	{
	    return (_sideMask != null);
	}

	public void MakeLowerMaskActive(bool active)
	{
		if (_lowerMask != null)
			_lowerMask.SetActive(active);
	}

	public float GetLowerMaskZ()
	{
		// Returns 0 when no lower mask is assigned.
		float z = 0f;

		if (_lowerMask != null)
			z = _lowerMask.transform.position.z;

		return z;
	}

	public bool HasLowerMask()
	{
	    return (_lowerMask != null);
	}
}
