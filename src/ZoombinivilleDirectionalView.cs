/*
 * Manages one compass-facing view of Zoombiniville. Init, called by the controller, activates
 * award buildings up to the award count, collects the unseen ones, shows the chosen houses, and
 * places the given Zoombinis into the view's destination group with drag handlers. Show
 * instantiates the direction's background prefab and, on first display only, snaps occupants into
 * place, marks new buildings as seen and logs them; Hide destroys that background. Building clicks
 * are forwarded through buildingInViewClicked, and each pick-up and drop of a Zoombini is logged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ZoombinivilleDirectionalView : MonoBehaviour {
	public delegate void BuildingInViewClicked(ZoombinivilleBuildingController building);
	/// <summary>
	/// Raised for a click on any activated building, letting the controller open its plaque.
	/// </summary>
	public event BuildingInViewClicked buildingInViewClicked;
	
	[SerializeField]
	private DestinationGroup _destinationGroup;
	[SerializeField]
	private Zoombiniville_Direction _direction;
	[SerializeField]
	private GameObject _noBuildingsIndicator;
	
	[SerializeField]
	private ZoombinivilleBuildingController[] _buildings;
	[SerializeField]
	private BuildingBase[] _offscreenBuildings;
	[SerializeField]
	private BuildingBase[] _houses;
	[SerializeField]
	private BuildingBase[] _offscreenHouses;
	/// <summary>
	/// Ensures the first-display work in Show runs only once.
	/// </summary>
	private bool _hasBeenShown;
	
	/// <summary>
	/// Buildings whose award has not been seen yet, collected by Init and consumed and cleared by
	/// the first Show.
	/// </summary>
	private List<ZoombinivilleBuildingController> _newBuildings;
	#pragma warning disable 414
	private ZoombinivilleState _state;
	#pragma warning restore 414
	
	/// <summary>
	/// Background instance created by each Show and destroyed by Hide.
	/// </summary>
	private GameObject _background;
	
	public Zoombiniville_Direction Direction { get { return _direction; } }

	/// <summary>
	/// Returns true when any activated building has an unseen award; buildings are numbered from 1,
	/// so with 3 awards IDs 1 to 3 are active and IDs from 4 up are hidden.
	/// </summary>
	public bool Init(ZoombinivilleState state, List<int> housesToShow, List<ZoombiniController> zoombinis = null) {
		
		_state = state;
		bool hasNewToDisplay = false;
		
		int numAwards = state.BuildingAwardCount;

		if(_noBuildingsIndicator != null) {
			// The indicator appears only when no award has been earned.
			_noBuildingsIndicator.SetActive(numAwards == 0);
		}

		_newBuildings = new List<ZoombinivilleBuildingController>();
		
		foreach(ZoombinivilleBuildingController b in _buildings) {
			if(b.ID <= numAwards) {
				b.gameObject.SetActive(true);
				
				ZoombinivilleAward award = state.GetAwardForBuilding(b.ID);
				if(!award.has_been_seen) {
					_newBuildings.Add(b);
					hasNewToDisplay = true;
				}
				
				// Only active buildings get a click handler.
				b.buildingClick += new ZoombinivilleBuildingController.BuildingClick(OnBuildingClick);
			}
			else {
				b.gameObject.SetActive(false);
			}
		}
		
		foreach(BuildingBase b in _offscreenBuildings) {
			b.gameObject.SetActive(b.ID <= numAwards);
		}
		
		
		foreach(BuildingBase b in _houses) {
			// Houses are shown by ID membership in housesToShow, which the controller builds
			// across all views.
			b.gameObject.SetActive((housesToShow.IndexOf(b.ID) > -1));
		}
		
		foreach(BuildingBase b in _offscreenHouses) {
			b.gameObject.SetActive((housesToShow.IndexOf(b.ID) > -1));
		}

		// The controller always passes a list here, empty when this view gets no Zoombinis.
		foreach(ZoombiniController zc in zoombinis) {
			_destinationGroup.AddToNextAvailable(zc);
			zc.zoombiniPickedUp += new ZoombiniController.ZoombiniControllerEvent(OnZoombiniPickedUp);
			zc.zoombiniDropped += new ZoombiniController.ZoombiniDroppedEvent(OnZoombiniDropped);
		}
		
		return hasNewToDisplay;
	}


	////////////////////////////////

	private void OnZoombiniPickedUp(ZoombiniController zc) {
		// Moves the Zoombini onto the drag layer and plays the dangle loop while it is held.
		zc.MoveToDragLayer(true);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);		
	
		// LOGGING: "Lift_object", "45", "177", ["Zoombini Tuple"]
		ZMBLogData d = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		d.eventData["objectID"] = zc.Data.ToDataArcadeString();
		// instanceID comes from Zoombini.CountDuplicates over the controller's static list of
		// every Zoombini in town.
		d.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, ZoombinivilleController.ZoombiniControllers).ToString();
		d.eventData["cohortID"] = zc.Data.GetCohortID();
		d.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIVILLE).ToString();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		d.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		d.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
		
		MainController.Instance.DataArcadeLog(d);
	}

	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt) {
		// A drop on a target keeps the Zoombini where it landed; a miss sends it home and resets
		// its sort layer, sort order and facing.
		if(dt != null) {
			zc.SetSortingLayer("Zoombini", true);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		else {
			zc.SendBackHome();
			zc.ReturnToDefaultSortLayer();
			zc.ReturnToDefaultSortOrder();
			zc.SetOrientation(Orient.RIGHT);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		// Re-sorts occupants by depth after either outcome.
		_destinationGroup.DepthSortOccupants();
		
		// LOGGING: "Drop_object", "46", "177", ["Zoombini Tuple"]
		ZMBLogData d = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		d.eventData["objectID"] = zc.Data.ToDataArcadeString();
		d.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, ZoombinivilleController.ZoombiniControllers).ToString();
		d.eventData["cohortID"] = zc.Data.GetCohortID();
		// Both the previous and the current location are logged as ZOOMBINIVILLE.
		d.eventData["previousLocation"] = ((int)ZMBLogLocation.ZOOMBINIVILLE).ToString();
		d.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIVILLE).ToString();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		d.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		d.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
		
		MainController.Instance.DataArcadeLog(d);
	}
	
	private void OnBuildingClick(ZoombinivilleBuildingController building) {
		if(buildingInViewClicked != null) {
			buildingInViewClicked(building);
		}
	}
	
	////////////////////////////////

	public void MakeOneZoombiniCelebrate() {
		// Picks one random occupant and skips the jump if that one is being dragged, so some calls
		// do nothing.
		List<MultipartBodyController> occupants = _destinationGroup.Occupants;
		if(occupants != null && occupants.Count > 0) {
			ZoombiniController zc = (ZoombiniController)occupants.GetRandomElement();
			if (!zc.Dragging) {
				zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
			}
		}
	}
	
	
	public bool Show() {
		gameObject.SetActive(true);
		
		// The prefab path is built from the direction name, for example
		// Zoombiniville/Zoombiniville_NORTH_BG.
		string view = string.Format("Zoombiniville/Zoombiniville_{0}_BG", _direction.ToString());
		_background = GameObject.Instantiate( Resources.Load<GameObject>(view) );
		_background.transform.SetParent(gameObject.transform);
		
		bool ret = false;
		// Only the first Show snaps occupants and reports new buildings, so the controller's
		// new-building fireworks trigger once per view.
		if(!_hasBeenShown) {
			_hasBeenShown = true;
			List<MultipartBodyController> occupants = _destinationGroup.Occupants;
			foreach(MultipartBodyController zc in occupants) {
				_destinationGroup.SnapIntoPosition(zc);
				// Reparenting ties the occupants to this view's object, so deactivating the view
				// hides them too.
				zc.gameObject.transform.parent = gameObject.transform;
			}

			if(_newBuildings != null && _newBuildings.Count > 0) {
				foreach(ZoombinivilleBuildingController b in _newBuildings) {
					ZoombinivilleAward award = _state.GetAwardForBuilding(b.ID);
					award.has_been_seen = true;
					b.DisplayNewState();
					
					// LOGGING: 196 - "New_building_appears", "0", ["ZMBLogLocation awardLocation"]
					ZMBLogData d = new ZMBLogData(ZMBLogEventType.NEW_BUILDING_APPEARS);
					// The log location is the building ID offset by 221, so building 3 maps to
					// 224.
					ZMBLogLocation awardLocation = (ZMBLogLocation)(221 + b.ID);
					d.eventData["objectID"] = ((int)awardLocation).ToString();
					
					d.eventData["achievementObjectID"] = "2";	// 2 is the type that ALL zmbville awards use
					d.eventData["achievementName"] = awardLocation.ToString();

					// The total award count, the same for every building logged in this pass.
					d.eventData["achievementInstanceID"] = _state.BuildingAwardCount.ToString();
										
					MainController.Instance.DataArcadeLog(d);
				}
				ret = true;
			}
			
			// Clearing the list means later calls to Show return false.
			_newBuildings = null;
		}
		
		
		return ret;
	}
	
	public void Hide() {
		// Destroys only the background; the Zoombinis and buildings stay under the deactivated
		// view.
		if(_background != null) {
			GameObject.Destroy(_background);
			Resources.UnloadUnusedAssets();
		}
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Returns a new list on each call, so the caller may remove entries freely.
	/// </summary>
	public List<int> GetHouseIDs() {
		List<int> ids = new List<int>();
		foreach(BuildingBase b in _houses) {
			ids.Add(b.ID);
		}
		
		return ids;
	}
}
