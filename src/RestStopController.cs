using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Rest stop screen controller: ground zoombinis and cubby occupants can be dragged between spots,
/// and a full ground party unlocks the path arrows that break camp.
/// </summary>
public class RestStopController : ModuleControllerBase
{
	#region Constants 
	
	/// <summary>
	/// Upper bound on how many newly arrived zoombinis walk in rather than being snapped into
	/// place.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	
	#endregion
	
	#region SerializeFields
	
	[SerializeField]
	//An instance of an enum that should be mapped to this controller;
	private Module _thisRestStop;
	
	#endregion
	
	#region Member Variables
	
	//A reference to the datamanager.
	private DataManager _dm;
	
	//A reference to the zoombini pool.
	[SerializeField]
	private ZoombiniPool _zoombiniPool;
	
	//The spawn point for the first ground zoombini to go to.
	[SerializeField]
	private GameObject _zoombiniSpawnPoint;
	
	//The destination group for placing the zoombinis on the ground level.
	[SerializeField]
	private DestinationGroup _groundDestinationGroup;
	
	//A list for holding the zoombinis that won't fit in the
	//cubbies along with those that won't fit on the ground.
	private List<Zoombini> _groundOverflow;
	
	//The zoombini currently being dragged.
	private ZoombiniController _dragZoombini;
	
	//The ground layout node that was found when the
	//zoombini was picked up.
	private ZMBLogLocation _dataArcadePickupLocation;
	
	//The controller for the cubbies that the zoombinis will sit in.
	[SerializeField]
	private CubbyController _cubbyController;
	
	//The upper path arrow.
	[SerializeField]
	private Button _upperPath;
	
	[SerializeField]
	//The id of the upper path.
	private int _upperPathId;
	
	//The lower path arrow.
	[SerializeField]
	private Button _lowerPath;
	
	[SerializeField]
	//The id of the lower path.
	private int _lowerPathId;
	
	//The destination group on the upper exit.
	[SerializeField]
	private DestinationGroup _upperExitGroup;
	
	//The destination group on the lower exit.
	[SerializeField]
	private DestinationGroup _lowerExitGroup;
	
	//Indicates whether or not the exit sequence process is underway.
	private bool _exitInProcess;
	
	//The path that will be taken.
	private int _currentExitPath;
	
	//The saved state of this rest stop.
	private RestStopState _state;
	
	//A list of easter eggs that need to be tracked.
	[SerializeField]
	private EasterEggBase[] _easterEggs;
	
	//The cloud easter egg animation.
	[SerializeField]
	private EasterEggAnimation _cloudEasterEgg;
	
	//The lighting background to render above the scene.
	[SerializeField]
	private GameObject _cloudBackground;
	
	//Stores the original sorting layer name of the background sprite.
	private string _cloudBackgroundSortingLayer;
	
	//Stores the original sorting order of the background sprite.
	private int _cloudBackgroundSortingOrder;
	
	//The animations taking place in the background.
	[SerializeField]
	private SortedEntityAnimationController _backgroundAnimation;
	
	#endregion
	
	#region Properties
	
	//Indicates whether or not scrolling is allowed.
	public bool scrollingAllowed = true;
	
	#endregion
	
	#region Private Methods
	
	/// <summary>
	/// Setup happens only when the main scene and the DataManager exist; without them the screen
	/// stays inert and the path arrows keep their scene state.
	/// </summary>
	void Start()
	{
		if(CheckForMainScene())
		{
			_dm = DataManager.Instance;
			if(_dm != null)
			{
				_allZoombinis = new List<Zoombini>();
				
				// Ground must be initialised before the cubbies, because it fills _groundOverflow,
				// which InitCubbyZoombinis consumes and then clears.
				InitGroundZoombinis();
				InitCubbyZoombinis();
				InitEasterEggs();
				// _state defaults to the shelter rock state and is switched only for the shade
				// tree; any other module value reuses the shelter rock state.
				_state = _dm.CurrentUserData.shelterRockState;
				if(_thisRestStop == Module.ShadeTree)
				{
					_state = _dm.CurrentUserData.shadeTreeState;
				}
				
				//Play the narration corresponding to the last puzzle played
				//and the level of puzzle completed by the player.
				string narrationResource = this.GetNarration();
				// GetNarration never returns an empty string once a path has been played; it
				// returns the bare folder prefix when no file was picked.
				if(narrationResource != string.Empty)
				{
					SecondaryAudioController.PlayResource(narrationResource);
				}
				
				//Turn off the path arrows.
				DisablePathArrows();
			}
		}
	}
	
	void OnDestroy()
	{
	}
	
	#region INIT
	
	/// <summary>
	/// Sixteen is both the default and the cap; this is the number of filled ground slots needed
	/// before the path arrows become interactable.
	/// </summary>
	private int _requiredPartySize = 16;
	
	/// <summary>
	/// Lowers the required party only when every zoombini is owned and none has reached a puzzle
	/// yet, so the first departure can leave with whatever this stop holds.
	/// </summary>
	private void CalculateRequiredPartySize()
	{
		//Check to see if the zoombinis currently on the ground will be the first
		//ones to leave this rest stop.
		
		//Reset the party size to the maximum.
		_requiredPartySize = 16;
		
		//Find out how many zoombinis are in your party and in your cubbies.
		int totalZoombinis = (_dm.CurrentUserData.creatorParty.CountParty() +
		                      _dm.CurrentUserData.shelterRockParty.CountParty() +
		                      _dm.CurrentUserData.shadeTreeParty.CountParty() +
		                      _dm.CurrentUserData.shelterRockCubbies.CountZoombinis() +
		                      _dm.CurrentUserData.shadeTreeCubbies.CountZoombinis() +
		                      _dm.CurrentUserData.zoombinivilleState.CountOccupants());
		
		//If the player has reached the max number of zoombinis allowed.
		bool playerHasAll = _dm.MAX_ZOOMBINIS == totalZoombinis;
		
		//If the player has not been to any puzzle yet.
		bool playerHasNoZoombinis = _dm.CurrentUserData.creatorParty.CountParty() == 0;
		
		if(playerHasAll && playerHasNoZoombinis)
		{
			if(_thisRestStop == Module.ShelterRock)
			{
				//This is the first rest stop the player has encountered.
				//The ground could be filled with zoombinis and there could be zoombinis
				//in the cubbies already.
				int groundCount = _groundDestinationGroup.CountFilledSlots();
				// Example: 10 on the ground plus 4 in cubbies gives 14; 12 plus 9 is capped at 16.
				_requiredPartySize = Mathf.Min(16,
				                               groundCount + _dm.CurrentUserData.shelterRockCubbies.CountZoombinis());
			}
			else
			{
				//This is the second rest stop the player has encountered.
				//Check to see if the user has already passed through the first stop.
				bool playerHasNoZoombinisAtFirstStop = _dm.CurrentUserData.shelterRockParty.CountParty() == 0 &&
					_dm.CurrentUserData.shelterRockCubbies.CountZoombinis() == 0;
				
				if(playerHasNoZoombinisAtFirstStop)
				{
					//First ground and cubbies could be filled.
					int groundCount = _groundDestinationGroup.CountFilledSlots();
					_requiredPartySize = Mathf.Min(16,
					                               groundCount + _dm.CurrentUserData.shadeTreeCubbies.CountZoombinis());
				}
				//Otherwise there are zoombinis in the first stop so the ground is still full.
			}
		}
		
		//If no zoombinis are available here, fall back to the full party size.
		if(_requiredPartySize <= 0)
		{
			// Guards against a zero requirement, which would otherwise enable the arrows with an
			// empty ground.
			_requiredPartySize = 16;
		}
		
	}
	
	//A list of new zoombinis arriving.
	private List<Zoombini> newZoombinis;
	
	//A count of the newZoombinis.
	private int newArrivalCount;
	
	//A list of all the zoombinis that have come through this restArea;
	private List<Zoombini> _allZoombinis;
	
	//A list of logging events that will be sent to DataArcade after the start event.
	private List<ZMBLogData> eventsToLogAfterStart;
	
	/// <summary>
	/// The returned list has the new arrivals at its end, so the range below takes exactly the last
	/// newArrivalCount entries.
	/// </summary>
	private void InitGroundZoombinis()
	{
		newArrivalCount = 0;
		
		//Retrieve the zoombinis that will go on the ground at this rest stop.
		List<Zoombini> localZoombinis = _dm.GetZoombinisForNonPuzzle(_thisRestStop,
		                                                             true,
		                                                             out newArrivalCount,
		                                                             out eventsToLogAfterStart);
		//Store the new arrival zoombinis in another list.
		newZoombinis = localZoombinis.GetRange(localZoombinis.Count - newArrivalCount, newArrivalCount);
		
		//Find out how many zoombinis this destination group accepts.
		int maxCount = _groundDestinationGroup.CountAllSlots();
		
		//If there are too many zoombinis for the ground, store the rest of the zoombinis in cubbies.
		if(localZoombinis.Count > maxCount)
		{
			// Overflow is taken from the front of the list, so the newest arrivals at the end stay
			// on the ground. Example: 20 zoombinis and 16 slots move the first 4 to cubbies.
			int overflowCount = localZoombinis.Count - maxCount;
			_groundOverflow = new List<Zoombini>();
			for(int i = 0; i < overflowCount; i++)
			{
				_groundOverflow.Add(localZoombinis[i]);
			}
			localZoombinis.RemoveRange(0, overflowCount);
		}
		
		
		//Determine the maximum number of stragglers required.
		//The upper bound is three.
		_stragglers = Mathf.Min(INTRO_WALKING_ZOOMBINIS, newArrivalCount);
		
		//Add and position zoombinis in the ground spots.
		GameObject groundEntryPoint = _zoombiniSpawnPoint;
		int index = 0;
		foreach(Zoombini zoombini in localZoombinis)
		{
			_allZoombinis.Add(zoombini);
			ZoombiniController zc = _zoombiniPool.GetZoombini();
			zc.gameObject.transform.position = groundEntryPoint.transform.position;
			zc.InitWithData(zoombini, true);
			zc.ReturnToDefaultSortLayer();
			zc.zoombiniPickedUp += OnZoombiniPickedUp;
			zc.zoombiniDropped += OnZoombiniDropped;
			_groundDestinationGroup.AddToNextAvailable(zc);
			// The last _stragglers zoombinis are not snapped; they walk in and stay undraggable
			// until GroundStragglerArrived runs.
			if(index < localZoombinis.Count - _stragglers)
			{
				_groundDestinationGroup.SnapIntoPosition(zc);
			}
			else
			{
				zc.Draggable = false;
				zc.zoombiniWalking += GroundStragglerArrived;
			}
			index++;
		}
		
		// Must follow ground placement, because the party size reads the count of filled ground
		// slots.
		CalculateRequiredPartySize();
		UpdateDropTargetStates();
		UpdatePathArrows();
		
		//Hack: Save data after placing straggler at the rest so they don't get erased.
		if(newArrivalCount > 0)
		{
			_dm.SaveCurrentUserData();
		}
	}
	
	//The number of stragglers walking in.
	private int _stragglers;
	
	//The number of stragglers who have reached their destination.
	private int _stragglersArrived;
	
	/// <summary>
	/// Called on each walking state change; only the stop (isWalking false) counts. The
	/// end-of-animation event is logged once, when the final straggler lands.
	/// </summary>
	public void GroundStragglerArrived(ZoombiniController zc, bool isWalking)
	{
		if(!isWalking)
		{
			zc.zoombiniWalking -= GroundStragglerArrived;
			zc.Draggable = true;
			_stragglersArrived++;
			
			//Final straggler has arrived.
			if(_stragglersArrived == _stragglers)
			{
				ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
				MainController.Instance.DataArcadeLog(logData);
			}
		}
	}
	
	//Instantiates the zoombinis according to the contents in the CubbyData.
	private void InitCubbyZoombinis()
	{
		//Retrieve the saved cubby data from Datamanager.
		CubbyData cubbyData = _dm.GetCubbyZoombinisForRestArea(_thisRestStop);
		
		//If there is overflow from the ground, find empty spaces in cubby and place the zoombinis.
		if(_groundOverflow != null && _groundOverflow.Count > 0)
		{
			foreach(Zoombini zoombini in _groundOverflow)
			{
				CubbyDataLocation location = cubbyData.FindFirstAvailableLocation();
				//The overflow of zoombinis will be stored in the open space locations that were found.
				cubbyData.PutZoombiniInCubby(location.column, location.row, zoombini.id);
			}
		}
		
		//Pass the cubby data to the controller.
		_cubbyController.InitWithCubbyData(cubbyData, this, _thisRestStop);
		// Cleared so the overflow is placed into cubbies only once.
		_groundOverflow = null;
		
		//Hack: Save the ground zoombinis before leaving to make sure they don't disappear.
		_dm.UpdateTravelPartyFromCamp(_thisRestStop, _groundDestinationGroup.GetIdsForAll());
		
		//Get the list of zoombinis in the cubbies and store them in the property list.
		List<int> ids = cubbyData.GetAllZoombiniIds();
		// Cubby ids are added after the ground ones so _allZoombinis covers every zoombini here
		// for duplicate counting in logs.
		foreach(int id in ids)
		{
			_allZoombinis.Add(_dm.GetZoombiniByID(id));
		}
	}
	
	#endregion
	
	/// <summary>
	/// Cubby zoombinis get the same pickup and drop handlers as ground ones, so either can be
	/// dragged to either kind of target.
	/// </summary>
	public ZoombiniController CreateZoombiniForCubby(int id)
	{
		ZoombiniController zc = _zoombiniPool.GetZoombini();
		Zoombini zdata = _dm.GetZoombiniByID(id);
		zc.InitWithData(zdata, true);
		zc.zoombiniPickedUp += OnZoombiniPickedUp;
		zc.zoombiniDropped += OnZoombiniDropped;
		
		//Hack: Set the sort layer
		zc.SetSortingLayer("Background", true);
		return zc;
	}
	
	/// <summary>
	/// Handlers are removed before the pool release so a reused controller does not fire into this
	/// screen twice.
	/// </summary>
	public void ReleaseCubbyZoombini(ZoombiniController zc)
	{
		zc.zoombiniPickedUp -= OnZoombiniPickedUp;
		zc.zoombiniDropped -= OnZoombiniDropped;
		_zoombiniPool.ReleaseZoombini(zc, true);
	}
	
	#endregion
	
	#region Inherited Behavior
	
	protected override IEnumerator PostStart()
	{
		//Play animations.
		foreach(ZoombiniController zc in _groundDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		// Ground zoombinis placed in the setup step walk into their slots one after another here.
		_groundDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, -1.0f, null, null);
		
		//Turn on the path arrows is appropriate.
		UpdatePathArrows();
		
		//Animate the cubby zoombinis.
		_cubbyController.TurnZoombinisToSide();
		
		//Turn on the background animations.
		if(_backgroundAnimation != null)
		{
			_backgroundAnimation.GoToAndPlay(0, _backgroundAnimation.Clip.totalFrames, true);
		}
		
		//Do masking animations.
		yield return StartCoroutine(base.PostStart());
		
		//Add logging event for performance tracking
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		if(_thisRestStop == Module.ShadeTree)
		{
			logData.eventData["puzzleName"] = ZMBLogPuzzle.SHADE_TREE.ToString();
		}
		logData.eventData["numCohortsDeparted"] = _dm.CurrentUserData.cohortCounts.GetCohortCount(_thisRestStop, false).ToString();
		logData.eventData["numCohortsEntered"] = _dm.CurrentUserData.cohortCounts.GetCohortCount(_thisRestStop).ToString();
		logData.eventData["numZoombinisEntered"] = _dm.CurrentUserData.cohortCounts.GetZoombiniCount(_thisRestStop).ToString();
		logData.eventData["numZoombinisEntering"] = newArrivalCount.ToString();
		// Always present in the event; it stays empty when nobody new arrived.
		logData.eventData["zoombinisEntering"] = string.Empty;
		if(newArrivalCount > 0)
		{
			//Only list the new arrivals.
			logData.eventData["zoombinisEntering"] = Zoombini.GetListAsString(newZoombinis);
			print(logData.eventData["zoombinisEntering"]);
		}
		MainController.Instance.DataArcadeLog(logData);
		
		//Log any event needed for DataArcade stats.
		if(eventsToLogAfterStart != null && eventsToLogAfterStart.Count > 0)
		{
			foreach(ZMBLogData ed in eventsToLogAfterStart)
			{
				MainController.Instance.DataArcadeLog(ed);
			}
		}
	}
	
	/// <summary>
	/// Departure counts are logged, but zero departing, since leaving by the map sends no one out.
	/// </summary>
	public override void LogLocationQuit (bool appQuit = false)
	{
		base.LogLocationQuit (appQuit);
		
		//Record the zoombinis leaving this rest stop.
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		logData.eventData["reason"] = ZMBLogExitReason.RETURNED_TO_MAP.ToString();
		if(appQuit)
		{
			logData.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
		}
		logData.eventData["numCohortsDeparted"] = _dm.CurrentUserData.cohortCounts.GetCohortCount(_thisRestStop, false).ToString();
		logData.eventData["numZoombinisDeparted"] = _dm.CurrentUserData.cohortCounts.GetZoombiniCount(_thisRestStop, false).ToString();
		logData.eventData["numZoombinisDeparting"] = "0";
		logData.eventData["cohortID"] = ".";
		MainController.Instance.DataArcadeLog(logData);
	}
	
	#endregion
	
	#region Event Handlers
	
	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
		zc.MoveToDragLayer(true);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		_dragZoombini = zc;
		UpdateDropTargetStates();
		
		//Prepare a new data arcade event to log.
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		logData.eventData["objectID"] = _dragZoombini.Data.ToDataArcadeString();
		// instanceID counts zoombinis here that look identical to this one, telling apart
		// same-looking zoombinis.
		logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _allZoombinis).ToString();
		
		//Determine whether the zoombini being picked up is in the ground or the cubby.
		if(_cubbyController.Contains(zc))
		{
			//If it's a cubby, find out which cubby number it is.
			_dataArcadePickupLocation = (ZMBLogLocation)_cubbyController.GetDataArcadeCellNumberForZoombini(zc);
			logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
		}
		else if(_groundDestinationGroup.Contains(zc))
		{
			//If it's on the ground, send the node location for ground depending
			//on which stop this is.
			_dataArcadePickupLocation = _thisRestStop == Module.ShelterRock
				? ZMBLogLocation.GROUND_TWO : ZMBLogLocation.GROUND_ONE;
			logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
		}
		logData.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 position = zc.GetPreciseLocation();
		logData.eventData["Zoombini_X"] = position.x.ToString();
		logData.eventData["Zoombini_Y"] = position.y.ToString();
		MainController.Instance.DataArcadeLog(logData);
	}
	
	/// <summary>
	/// Only an unoccupied cubby or ground spot accepts the drop; otherwise the zoombini returns to
	/// its last position.
	/// </summary>
	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		bool success = false;
		
		//Prepare a new data arcade event to log.
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		logData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _allZoombinis).ToString();
		
		//Determine which zoombini being dropped
		logData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
		// Starts at the pickup location, so a failed drop logs the zoombini as not having moved.
		logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
		
		logData.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 position = zc.GetPreciseLocation();
		logData.eventData["Zoombini_X"] = position.x.ToString();
		logData.eventData["Zoombini_Y"] = position.y.ToString();
		
		//Determine the destination of the zoombini.
		CubbySpotMarker cubbyMarker = null;
		GroundSpotMarker groundMarker = null;
		if(dt != null)
		{
			cubbyMarker = dt.GetComponent<CubbySpotMarker>();
			groundMarker = dt.GetComponent<GroundSpotMarker>();
		}
		
		if(cubbyMarker != null)
		{
			//If the target is a cubby, check to see if the cubby spot is taken already.
			if(!_cubbyController.SpotIsOccupied(cubbyMarker.col, cubbyMarker.row))
			{
				//Remove the zoombini from ground or cubby before placing it in the new one.
				if(_groundDestinationGroup.Contains(zc))
				{
					_groundDestinationGroup.Remove(zc);
				}
				if(_cubbyController.Contains(zc))
				{
					_cubbyController.Remove(zc);
				}
				_cubbyController.AddZoombiniToSpot(cubbyMarker.col, cubbyMarker.row, zc, true);
				zc.SetSortingLayer("Background", true);
				
				success = true;
				
				//Add to logData
				int location = _cubbyController.ConvertColumnAndRowToIndex(cubbyMarker.col, cubbyMarker.row);
				logData.eventData["location"] = location.ToString();
			}
		}
		else if(groundMarker != null)
		{
			//Check on the index number to see if the zoombini is already there
			if(!_groundDestinationGroup.SlotIsOccupied(groundMarker.index))
			{
				//Find out whether the controller came from ground or cubby.
				if(_groundDestinationGroup.Contains(zc))
				{
					_groundDestinationGroup.Remove(zc);
				}
				if(_cubbyController.Contains(zc))
				{
					_cubbyController.Remove(zc);
				}
				
				//Add to ground group.
				_groundDestinationGroup.AddToSlot(zc, groundMarker.index);
				zc.SetSortingLayer("Zoombini", true);
				_groundDestinationGroup.SnapIntoPosition(zc);
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
				success = true;
				
				//Add to logData by looking for the destination.
				ZMBLogLocation location = _thisRestStop == Module.ShelterRock
					? ZMBLogLocation.GROUND_TWO : ZMBLogLocation.GROUND_ONE;
				logData.eventData["location"] = ((int)location).ToString();
			}
		}
		
		//If the zoombini was dropped successfully...
		if(success)
		{
			//Update the travel party list.
			_dm.UpdateTravelPartyFromCamp(_thisRestStop, _groundDestinationGroup.GetIdsForAll());
			UpdatePathArrows();
		}
		else
		{
			//Otherwise, send it back to its last position and fix its z-position.
			zc.SendBackHome();
			zc.ReturnToDefaultSortLayer();
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		// Cleared before the drop targets refresh, so the temporary enable of the source slot is
		// undone.
		_dragZoombini = null;
		UpdateDropTargetStates();
		
		MainController.Instance.DataArcadeLog(logData);
	}
	
	#endregion
	
	#region Drop Target and Path Arrows
	
	//Updates the states of the drop targets.
	private void UpdateDropTargetStates()
	{
		RestStopDropTargetController[] targets = _groundDestinationGroup.gameObject.GetComponentsInChildren<RestStopDropTargetController>();
		for(int i = 0; i < targets.Length; i++)
		{
			RestStopDropTargetController rsdt = targets[i];
			// Assumes child drop targets are in the same order as the group's slot indices.
			rsdt.DropEnabled = !_groundDestinationGroup.SlotIsOccupied(i);
		}
		
		//Hack: Temporarily enable the drag target that the dragged zoombini came from.
		if(_dragZoombini != null)
		{
			// The dragged zoombini still holds its ground slot, so that slot is re-enabled to
			// allow dropping it back.
			int index = _groundDestinationGroup.GetIndexOfController(_dragZoombini);
			if(index > -1)
			{
				RestStopDropTargetController rsdt = targets[index];
				rsdt.DropEnabled = true;
			}
		}
	}
	
	//Turn on and off the exit arrows.
	//For now, the arrows don't go away and if the arrow is pressed, it performs the exit sequence.
	private void UpdatePathArrows()
	{
		bool showPaths = _groundDestinationGroup.CountFilledSlots() >= _requiredPartySize;
		if(_upperPath != null) _upperPath.interactable = showPaths;
		if(_lowerPath != null) _lowerPath.interactable = showPaths;
	}
	
	//Turns off path arrows.
	private void DisablePathArrows()
	{
		if(_upperPath != null) _upperPath.interactable = false;
		if(_lowerPath != null) _lowerPath.interactable = false;
	}
	
	#endregion
	
	#region Exit Sequence
	
	/// <summary>
	/// A second press during the exit skips the wait and breaks camp at once.
	/// </summary>
	public void OnUpperPath()
	{
		if(_exitInProcess)
		{
			ExitSequenceComplete();
		}
		else
		{
			_currentExitPath = _upperPathId;
			StartCoroutine(DoExitSequence());
		}
	}
	
	public void OnLowerPath()
	{
		if(_exitInProcess)
		{
			ExitSequenceComplete();
		}
		else
		{
			_currentExitPath = _lowerPathId;
			StartCoroutine(DoExitSequence());
		}
	}
	
	//Moves the zoombinis from the ground onto the select exit.
	private IEnumerator DoExitSequence()
	{
		_exitInProcess = true;
		
		DestinationGroup exitGroup = null;
		bool isLowerPath = _currentExitPath == _lowerPathId;
		
		if(isLowerPath)
		{
			exitGroup = _lowerExitGroup;
		}
		else
		{
			exitGroup = _upperExitGroup;
		}
		// Slots are read by index up to the filled count; if there are gaps, zoombinis in slots
		// past that count stay behind.
		int numZoombinis = _groundDestinationGroup.CountFilledSlots();
		for(int i = 0; i < numZoombinis; i++)
		{
			ZoombiniController zc = (ZoombiniController)_groundDestinationGroup.GetControllerAtIndex(i);
			if(zc != null)
			{
				_groundDestinationGroup.Remove(zc);
				// Clearing LastSlot stops SendBackHome from returning the zoombini to its old
				// ground slot.
				zc.LastSlot = -1;
				exitGroup.AddToSlot(zc, i);
				zc.Draggable = false;
			}
		}
		
		//Disable all cubby zoombini dragging.
		_cubbyController.DisableAllZoombiniDragging();
		
		//Disable further screen scrolling.
		scrollingAllowed = false;
		
		//Move the ground and cubby zoombinis onto the exit.
		exitGroup.AllZoombiniMoveIntoPositionSingleFile(1.0f, 4.0f, null, null);
		exitGroup.DepthSortOccupants();
		
		//Play sound effect. Continue when complete.
		if(DataManager.Instance.CurrentUserData.sfx)
		{
			// With sound on, completion waits for the sound effect; with sound off, a fixed
			// two-second delay stands in.
			SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitSequenceComplete);
		}
		else
		{
			yield return new WaitForSeconds(2.0f);
			ExitSequenceComplete();
		}
	}
	
	//Check to see what the chosen path was and move on accordingly.
	private void ExitSequenceComplete()
	{
		_dm.BreakCamp(_thisRestStop, _currentExitPath);
	}
	
	//Gets the narration resource path for the narrator about to come over the PA.
	//This function needs to be run before the last puzzle array is cleared.
	private string GetNarration()
	{
		string narrationFile = string.Empty;
		
		//Get the last puzzle and last path.
		int lastPath = _dm.CurrentUserData.currentPath;
		// currentPath is -1 when no path has been played yet.
		if(lastPath == -1) return narrationFile; //Fresh start. Don't play a narration.
		
		NarrationType narration = NarrationTypes.GetNarrationTypeForModule(_thisRestStop, lastPath);
		int level = _dm.CurrentUserData.pathLevels.GetLevelForPath(lastPath);
		
		//Special handling for shelter rock only.
		switch(_thisRestStop)
		{
		case Module.ShelterRock:
			//Hack: Here, check to see if the player has never been to any puzzle on
			//either path. If so, force the narration to play "this path" and not
			//"these paths".
			if(narration == NarrationType.LEVEL2_FIRST)
			{
				MapPaths.MapPath path1 = _dm.mapPaths.GetPathByID(1);
				MapPaths.MapPath path2 = _dm.mapPaths.GetPathByID(2);
				Module module1 = path1.puzzles[0];
				Module module2 = path2.puzzles[0];
				if(_dm.CurrentUserData.visitedModules.CountVisitsJourneyMode(module1) == 0 &&
				   _dm.CurrentUserData.visitedModules.CountVisitsJourneyMode(module2) == 0)
				{
					narration = NarrationType.LEVEL1;
				}
			}
			
			//Only let the player hear the prompt if they have can go onto another puzzle.
			if(_requiredPartySize == 16)
			{
				switch(narration)
				{
				case NarrationType.GENERIC:
					//Include the L2 narrations in the second level generic selection pool.
					int max = level >= 1 ? 6 : 4;
					int selection = UnityEngine.Random.Range(0, max);
					switch(selection)
					{
					case 0:
						narrationFile = "NARrockOP1L1";
						break;
					case 1:
						narrationFile = "NARrockOP2L1a";
						break;
					case 2:
						narrationFile = "NARrockOP3L1";
						break;
					case 3:
						narrationFile = "NARrockOP4L1b";
						break;
					case 4:
						narrationFile = "NARrockOP1L2";
						break;
					case 5:
						narrationFile = "NARrockOP2L2";
						break;
					}
					break;
				case NarrationType.LEVEL1:
					narrationFile = "NARrockOP1L1";
					break;
				case NarrationType.LEVEL2_FIRST:
					narrationFile = "NARrockOP1L2";
					break;
				case NarrationType.LEVEL2_SECOND:
					narrationFile = "NARrockOP2L2";
					break;
				}
			}
			else
			{
				switch(UnityEngine.Random.Range(0, 3))
				{
				case 0:
					narrationFile = "NARrockOP2L1a";
					break;
				case 1:
					narrationFile = "NARrockOP3L1";
					break;
				case 2:
					narrationFile = "NARrockOP4L1b";
					break;
				}
			}
			break;
		case Module.ShadeTree:
			//Hack: Here, check to see if the player has never been to any puzzle on
			//either path. If so, force the narration to play "this path" and not
			//"these paths".
			if(narration == NarrationType.LEVEL2_FIRST)
			{
				MapPaths.MapPath path = _dm.mapPaths.GetPathByID(3);
				Module module = path.puzzles[0];
				if(_dm.CurrentUserData.visitedModules.CountVisitsJourneyMode(module) == 0)
				{
					narration = NarrationType.LEVEL1;
				}
			}
			
			switch(narration)
			{
			case NarrationType.GENERIC:
				//Include the L2 narrations in the second level generic selection pool.
				int max = level >= 1 ? 4 : 3;
				int selection = UnityEngine.Random.Range(0, max);
				switch(selection)
				{
				case 0:
					narrationFile = "NARtreeOP2L1";
					break;
				case 1:
					narrationFile = "NARtreeOP3L1";
					break;
				case 2:
					narrationFile = "NARtreeOP1L1";
					break;
				case 3:
					narrationFile = "NARtreeOP1L2";
					break;
				}
				break;
			case NarrationType.LEVEL1:
				narrationFile = "NARtreeOP1L1";
				break;
			case NarrationType.LEVEL2_FIRST:
			case NarrationType.LEVEL2_SECOND:
				narrationFile = "NARtreeOP1L2";
				break;
			}
			break;
		default:
			break;
		}
		
		return "audio/narrator/" + narrationFile;
	}
	
	#endregion
	
	#region Easter Eggs
	
	//Initializes the easter eggs placed at the stop.
	private void InitEasterEggs()
	{
		//Assign easter egg ids and listen for completion.
		int i = 0;
		foreach(EasterEggBase ee in _easterEggs)
		{
			// Ids follow the serialized array order, and found-egg state and log ids depend on
			// that order.
			ee.id = i;
			ee.easterEggCompleted += OnEasterEggCompleted;
			ee.easterEggBegun += OnEasterEggBegun;
			i++;
		}
		
		if(_cloudEasterEgg != null)
		{
			_cloudEasterEgg.easterEggAnimationPlaying += OnCloudEasterEggPlaying;
		}
	}
	
	private void OnEasterEggBegun(int id)
	{
		LogEasterEgg(id, true);
	}
	
	private void OnEasterEggCompleted(int id)
	{
		//Add the easter egg count if not already completed.
		if(_state.UserFoundEasterEgg(id))
		{
			int eggCount = _state.GetFoundEasterEggCount();
			
			//Give achievements if all easter eggs are found.
			if(eggCount >= _easterEggs.Length)
			{
				//Check the achievement data to see if easter eggs for this rest stop
				//have already been found.
				string achievementKey = "SHELTER_ROCK_EASTER_EGGS";
				if(_thisRestStop == Module.ShadeTree)
				{
					achievementKey = "SHADE_TREE_EASTER_EGGS";
				}
				
				bool isNew = _dm.CurrentUserData.earnedAchievements.SetAchievementAsEarned(achievementKey);
				
				//If this achievement is new...
				if(isNew)
				{
					//Alert the player via the hud.
					HUDController.Instance.ShowAchievementPopup(_dm.AchievementData.GetAchievement(achievementKey));
					//Save
					_dm.SaveCurrentUserData();
					
					//Send event to Data Arcade log for achievement recording.
					ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ACHIEVEMENT_OTHER);
					logData.eventData["achievementCount"] = _dm.CurrentUserData.GetAchievementCount().ToString();
					logData.eventData["objectID"] = "3";
					if(_thisRestStop == Module.ShelterRock)
					{
						logData.eventData["location"] = ((int)ZMBLogLocation.SHELTER_ROCK).ToString();
					}
					else
					{
						logData.eventData["location"] = ((int)ZMBLogLocation.SHADE_TREE).ToString();
					}
					logData.eventData["achievementName"] = _dm.AchievementData.GetAchievement(achievementKey).name_en;
					//Calculate how many eggs earned for both stops.
					int count = 0;
					if(_dm.CurrentUserData.earnedAchievements.IsAchievementEarned("SHELTER_ROCK_EASTER_EGGS"))
					{
						count++;
					}
					if(_dm.CurrentUserData.earnedAchievements.IsAchievementEarned("SHADE_TREE_EASTER_EGGS"))
					{
						count++;
					}
					logData.eventData["instanceID"] = count.ToString();
					MainController.Instance.DataArcadeLog(logData);
				}
			}
		}
		//Log the end of the easter egg sequence.
		LogEasterEgg(id, false);
	}
	
	//Log the easter egg as started or ended.
	private void LogEasterEgg(int id, bool start)
	{
		//The array stored is 0-based but the actual ids from the data arcade are 1-based.
		id++;
		
		//The easter eggs at stop 2 go from zero and need an offset modifier of 9.
		if(_thisRestStop == Module.ShadeTree)
		{
			id += 9;
		}
		
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.EASTER_EGG_START);
		if(!start)
		{
			logData.eventType = ZMBLogEventType.EASTER_EGG_END;
		}
		logData.eventData["objectID"] = id.ToString().PadLeft(2, '0');
		logData.eventData["location"] = ((int)ZMBLogLocation.SHELTER_ROCK).ToString();
		if(_thisRestStop == Module.ShadeTree)
		{
			logData.eventData["location"] = ((int)ZMBLogLocation.SHADE_TREE).ToString();
		}
		
		MainController.Instance.DataArcadeLog(logData);
	}
	
	//Responds to the cloud easter egg playing by lowering or restoring the cloud background.
	private void OnCloudEasterEggPlaying(bool playing)
	{
		SpriteRenderer renderer = _cloudBackground.GetComponent<SpriteRenderer>();
		if(playing)
		{
			// The original layer and order are saved so they can be restored; a stop event without
			// a prior start restores unset values.
			_cloudBackgroundSortingLayer = renderer.sortingLayerName;
			_cloudBackgroundSortingOrder = renderer.sortingOrder;
			renderer.sortingLayerName = "Below";
			renderer.sortingOrder = 0;
			scrollingAllowed = false;
			_cubbyController.ShowOffscreenZoombinis(false);
		}
		else
		{
			renderer.sortingLayerName = _cloudBackgroundSortingLayer;
			renderer.sortingOrder = _cloudBackgroundSortingOrder;
			scrollingAllowed = true;
			_cubbyController.ShowOffscreenZoombinis(true);
		}
	}
	
	#endregion
}
