/*
 * Runs the ferryboat puzzle scene. It spawns the puzzle's zoombinis onto a dock and lets the
 * player drag them into boat seats. Each placement is checked against the seats listed as adjacent
 * on the drop target's marker. A rejected zoombini goes back to the dock through a chain of
 * captain animation, tween and coroutine callbacks, by one of three sequences: dock, water or
 * fishing. Dragging is switched off while the intro, a rejection or the exit runs, and the
 * callback that ends each one turns it back on. The HUD arrow starts the exit, which carries the
 * seated zoombinis away with the boat and reports who was left behind, and each pickup, drop,
 * verdict and exit is logged through MainController.DataArcadeLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;

public class FerryboatController : ModuleControllerBase
{


	/// <summary>
	/// Count of zoombinis at the end of the spawn list that are not snapped into their dock slots
	/// and instead walk in during PostStart.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 4;

	/// <summary>
	/// Every zoombini entering this puzzle, in spawn order; also the list that duplicate counts and
	/// departure totals are computed from.
	/// </summary>
	private List<Zoombini> _zoombinis;

	[SerializeField] private GameObject _zoombiniSpawnPoint;

	/// <summary>
	/// _introDestinationGroup holds zoombinis in the dock's fixed slots; _otherZoombinisOnDock
	/// holds those dropped on the "Dock" target away from those slots.
	/// </summary>
	[SerializeField] private DestinationGroup _introDestinationGroup;
	[SerializeField] private DestinationGroup _otherZoombinisOnDock;

	/// <summary>
	/// Dragging is enabled only once both the walk-in and the intro sound have ended, by whichever
	/// of OnWalkInComplete or OnIntroDone runs last.
	/// </summary>
	private bool _walkingIn = false;
	private bool _introSFXPlaying = false;

	/// <summary>
	/// One configuration per puzzle level, indexed by _puzzleLevel; Start keeps only the current
	/// level's configuration active.
	/// </summary>
	[SerializeField] private List<BoatConfiguration> _boatConfigurations;
	private DestinationGroup _seatsDestinationGroup;
    private BoatConfiguration _boatConfiguration;

    [SerializeField] private SortedEntityAnimationController _ripplesAnimation;
    [SerializeField] private SortedEntityAnimationController _backgroundRipplesAnimations;
    [SerializeField] private CaptainAnimationController _captain;
    [SerializeField] private SortedEntityAnimationController _splashAnimation;

	private int _puzzleLevel;

	/// <summary>
	/// Accepted placements still to pass silently before the captain reacts again; a rejection
	/// resets it to 0 so the next acceptance gets a response.
	/// </summary>
	private int _numCorrectBeforeNextResponse = 0;


	/// <summary>
	/// The rejected zoombini and the seat index it was rejected from, set in OnZoombiniDropped and
	/// read by every step of the ejection chain.
	/// </summary>
	private ZoombiniController _incorrectZoombini = null;
	private int _incorrectSeatIndex;

	private enum IncorrectSequenceType
	{
		WATER,
		DOCK,
		FISHING
	}

	/// <summary>
	/// Chosen per rejection in PlayIncorrectSequence; FlyUp uses it to pick the flight path and
	/// FlyUpDone to pick the landing.
	/// </summary>
	private IncorrectSequenceType _currentIncorrectSequenceType;

	[SerializeField] private GameObject _shorePoint;
	[SerializeField] private GameObject _exitPoint;
	[SerializeField] private GameObject _fishingStartPoint;
	[SerializeField] private GameObject _fishingMidPoint;
	[SerializeField] private GameObject _boatContainer;

	/// <summary>
	/// Compared with the distance from FindNearestEmptySlot; a loose dock zoombini nearer than this
	/// to an empty dock slot is moved into that slot.
	/// </summary>
	private float _acceptableDistanceFromSlot = 50.0f;

	/// <summary>
	/// _rejectionInProgress holds off the exit until the ejection ends. _exitAnimationInProgress
	/// records an arrow press, so IncorrectSequenceComplete can start the deferred exit and a
	/// second press goes straight to ExitPuzzle.
	/// </summary>
	private bool _rejectionInProgress = false;
	private bool _exitAnimationInProgress = false;

	/// <summary>
	/// While _boatIsMoving is true, Update adds _boatTravelSpeed to the boat container's x every
	/// frame, so the speed is per frame and not per second.
	/// </summary>
	private bool _boatIsMoving = false;
	private float _boatTravelSpeed = 1.5f;

	/// <summary>
	/// Where the zoombini being dragged was picked up from; drop logs send it as previousLocation,
	/// and each drop resets it to 0.
	/// </summary>
	ZMBLogLocation _dataArcadePickupLocation;

	void Start()
	{
		// Setup runs only when CheckForMainScene passes; otherwise Start does nothing.
		if (CheckForMainScene())
		{
			_puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;


			// Only the configuration for the current level stays active. With _puzzleLevel 2, the
			// third one is kept and its seat group becomes the seats checked on every drop.
			// _puzzleLevel must be a valid index into this list.
			for (int i = 0; i < _boatConfigurations.Count; ++i)
			{
				BoatConfiguration boat = _boatConfigurations[i];
				boat.gameObject.SetActive((i == _puzzleLevel));
			}
			_seatsDestinationGroup = _boatConfigurations[_puzzleLevel].destinationGroup;
            _boatConfiguration = _boatConfigurations[_puzzleLevel];

            _captain.onSpokenTextStart += OnShowCaption;
            _captain.onSpokenTextStop += OnHideCaption;

			// SPAM ALL ZOOMBINIS CODE!!
			_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);

			int len = _zoombinis.Count;
			// Each zoombini gets its own controller made from this prefab, placed at the spawn
			// point and wired to the pickup and drop handlers.
			GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;

			for (int i = 0; i < len; i++)
			{
				GameObject ob = Instantiate(prefab);
				ZoombiniController zc = ob.GetComponent<ZoombiniController>();
				zc.gameObject.transform.parent = this.gameObject.transform;
				zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

				Zoombini zb = _zoombinis[i];

				zc.InitWithData(zb, true);

                zc.SetSortingLayer("Midground", true);

				zc.zoombiniPickedUp += OnZoombiniPickedUp;
				zc.zoombiniDropped += OnZoombiniDropped;

				// Every zoombini takes a dock slot, but only those before the last
				// INTRO_WALKING_ZOOMBINIS are snapped there. With 16 zoombinis, indices 0 to 11
				// appear in place and 12 to 15 stay at the spawn point until PostStart walks them
				// in.
				_introDestinationGroup.AddToNextAvailable(zc);
				if (i < len - INTRO_WALKING_ZOOMBINIS)
				{
					_introDestinationGroup.SnapIntoPosition(zc);
				}
				// Only the last zoombini's tween completion is treated as the end of the walk-in.
				if (i == len - 1)
				{
					zc.zoombiniTweenComplete += () =>
					{
						OnWalkInComplete();
						zc.ClearOnTweenCompleteEvent();
					};
				}


				// End of Spam all Zoombinis
			}

			// Parks the splash on its final frame so nothing shows until DoSplashAnimation plays
			// it.
			_splashAnimation.SetFrameAndStop(_splashAnimation.Clip.totalFrames - 1);

			// Dragging stays off until OnWalkInComplete and OnIntroDone have both run.
			_walkingIn = true;

			EnableDragging(false);
			PlayIntroSequence();
		}
		else
		{

		}
	}

    protected override IEnumerator PostStart()
    {
        // Sends the zoombinis that were not snapped single file to their slots; the last one's
        // tween completion leads to OnWalkInComplete.
        _introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile();

        foreach (ZoombiniController zc in _introDestinationGroup.Occupants)
        {
            zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
        }

        _ripplesAnimation.SetFrameAndPlay(1);
        _backgroundRipplesAnimations.SetFrameAndPlay(1);

        // The puzzle-start log is sent only after the base PostStart has finished.
        yield return StartCoroutine(base.PostStart());

        ZMBLogData d = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
        // The logged level is one above the highest level recorded for this puzzle, and Data1 to
        // Data9 are all sent as ".".
        d.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.Ferryboat) + 1).ToString();
        d.eventData["numZoombinisEntering"] = _zoombinis.Count.ToString();
        d.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);

        d.eventData["Data1"] = ".";
        d.eventData["Data2"] = ".";
        d.eventData["Data3"] = ".";
        d.eventData["Data4"] = ".";
        d.eventData["Data5"] = ".";
        d.eventData["Data6"] = ".";
        d.eventData["Data7"] = ".";
        d.eventData["Data8"] = ".";
        d.eventData["Data9"] = ".";

        MainController.Instance.DataArcadeLog(d);
    }

    protected override void Update()
	{
		base.Update();

		// Boat movement is driven here each frame once BeginBoatMotion sets the flag.
		if (_boatIsMoving)
		{
			Vector3 pos = _boatContainer.transform.position;
			pos.x += _boatTravelSpeed;
			_boatContainer.transform.position = pos;
		}
	}


    void OnDestroy()
    {
        // The HUD may already be destroyed at teardown, so its arrow handler is removed only while
        // an instance exists.
        if (HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;            
        }

        _captain.onSpokenTextStart -= OnShowCaption;
        _captain.onSpokenTextStop -= OnHideCaption;

		StopAllCoroutines();
	}

	void OnHUDArrow()
	{
		// On the first press the exit is marked. If a rejection is still playing, the exit waits
		// for IncorrectSequenceComplete; any later press skips the exit animation and calls
		// ExitPuzzle directly.
		if (!_exitAnimationInProgress)
		{
			_exitAnimationInProgress = true;

			if (!_rejectionInProgress)
			{
				EnableDragging(false);
				BeginExitSequence();
			}
		}
		else
		{
			ExitPuzzle();
		}
	}

    private void ExitPuzzle()
    {
		// collect ids of left behind zoombini
		List<int> leftBehindIds = _introDestinationGroup.GetIdsForAll();
		List<int> ids = _otherZoombinisOnDock.GetIdsForAll();
		leftBehindIds.AddRange(ids);

		// and any that might be in the inconsistent incorrect state
		if (_rejectionInProgress)
		{
			int idOfIncorrectZoombini = _incorrectZoombini.Data.id;
			if (leftBehindIds.IndexOf(idOfIncorrectZoombini) == -1)
			{
				leftBehindIds.Add(idOfIncorrectZoombini);
			}
		}


		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);

		if (leftBehindIds.Count == 0)
		{
			zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		}
		else
		{
			zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		zmbLogData.eventData["numZoombinisDeparting"] = (_zoombinis.Count - leftBehindIds.Count).ToString();
		zmbLogData.eventData["leftBehindCount"] = leftBehindIds.Count.ToString();
		zmbLogData.eventData["ejectedCount"] = "0"; //0 because either all zoombinis made it through to the other side or weren't moved.

		MainController.Instance.DataArcadeLog(zmbLogData);

		// The left-behind ids go to PuzzleDone after the exit is logged.
		DataManager.Instance.PuzzleDone(leftBehindIds);
    }

    public override void LogLocationQuit(bool appQuit = false)
    {
        base.LogLocationQuit(appQuit);
        
        // if this was a practice level, we won't count it as progress
        // for scoring purposes, but it's still an incomplete exit.
        
        int totalZoombinisEntering = _zoombinis.Count;

        // A quit is logged as full success only outside practice mode and only when every entering
        // zoombini fills a seat. With 16 entering and 15 seated it logs all 16 as left behind,
        // with reason QUIT_TO_MAP, or QUIT_GAME when appQuit is true.
        int placedZoombinisCount = _seatsDestinationGroup.CountFilledSlots();

        if (DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE
            || placedZoombinisCount < totalZoombinisEntering)
        {
            ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            zmbLogData.eventData["numZoombinisDeparting"] = "0";
            zmbLogData.eventData["leftBehindCount"] = totalZoombinisEntering.ToString();
            zmbLogData.eventData["ejectedCount"] = "0";
            zmbLogData.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();

            if (appQuit)
            {
                zmbLogData.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
            }

            MainController.Instance.DataArcadeLog(zmbLogData);
        }
        else
        {
		    ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		    zmbLogData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		    zmbLogData.eventData["numZoombinisDeparting"] = _zoombinis.Count.ToString();
		    zmbLogData.eventData["leftBehindCount"] = "0";
		    zmbLogData.eventData["ejectedCount"] = "0";

		    MainController.Instance.DataArcadeLog(zmbLogData);
        }
    }

	private void EnableDragging(bool enable)
	{
		// All three groups are toggled together, so no zoombini can be dragged from anywhere while
		// a sequence runs.
		_introDestinationGroup.SetAllDraggable(enable);
		_otherZoombinisOnDock.SetAllDraggable(enable);
		_seatsDestinationGroup.SetAllDraggable(enable);

	}

	private void UpdateDropTargetStates()
	{
		// Assumes the i-th DropTargetController under the seat group belongs to seat slot i; a
		// target accepts drops only while its slot is empty.
		DropTargetController[] allBoatSpots = _seatsDestinationGroup.gameObject.GetComponentsInChildren<DropTargetController>();

		for (int i = 0; i < allBoatSpots.Length; ++i)
		{
			DropTargetController dt = allBoatSpots[i];
			dt.DropEnabled = !_seatsDestinationGroup.SlotIsOccupied(i);
		}
	}

	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		zmbLogData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		// instanceID is the result of Zoombini.CountDuplicates for this zoombini against the
		// entering list.
		zmbLogData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
		zmbLogData.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		zmbLogData.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		zmbLogData.eventData["Zoombini_Y"] = preciseLocation.y.ToString();

		// The location defaults to the start area. A zoombini lifted from a seat takes its
		// location from that seat's marker and is removed from the seat at once, so the seat's
		// drop target reopens during the drag.
		_dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
		if (_seatsDestinationGroup.Contains(zc))
		{
			int index = _seatsDestinationGroup.GetIndexOfController(zc);
			DestinationGroup.Slot slot = _seatsDestinationGroup.SlotAtIndex(index);
			BoatSpotMarker marker = slot.marker.GetComponent<BoatSpotMarker>();
			_dataArcadePickupLocation = (ZMBLogLocation)marker.dataArcadeLocationID;

			_seatsDestinationGroup.Remove(zc);
			UpdateDropTargetStates();

		}

        // Raised to the foreground at order 100 so it draws above the scene while dangling.
        zc.SetSortingLayer("Foreground", false);
		zc.SetSortingOrder(100, false);

		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

		zmbLogData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
		MainController.Instance.DataArcadeLog(zmbLogData);
	}

	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		// Set when a zoombini from either dock group lands on a drop target; loose dock zoombinis
		// then get a chance to settle into free dock slots.
		bool hasBeenOnDock = false;

		ZMBLogData zmbLogData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		zmbLogData.eventData["objectID"] = zc.Data.ToDataArcadeString();
		zmbLogData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
		zmbLogData.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		zmbLogData.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		zmbLogData.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
		zmbLogData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();

		// A non-null dt means the zoombini was released over a drop target; a null dt is handled
		// in the else branch below.
		if (dt != null)
		{
			if (_introDestinationGroup.Contains(zc))
			{
				_introDestinationGroup.Remove(zc);
				hasBeenOnDock = true;
			}
			else if (_otherZoombinisOnDock.Contains(zc))
			{
				_otherZoombinisOnDock.Remove(zc);
				hasBeenOnDock = true;
			}

			BoatSpotMarker marker = dt.gameObject.GetComponent<BoatSpotMarker>();
			// A BoatSpotMarker on the target means it is a seat.
			if (marker != null)
			{
				_seatsDestinationGroup.AddToSlot(zc, marker.index);
				_seatsDestinationGroup.SnapIntoPosition(zc);

                zc.SetSortingLayer(InteractableBase.SORTING_LAYER_FIELD_FRONT);

				// Dragging stays off until PlayCorrectSequence, or the end of the rejection chain,
				// turns it back on.
				EnableDragging(false);
				zc.SetOrientation(Orient.RIGHT);
				zc.PlayAnimation(ZoombiniAnimations.FRONT34);

				zmbLogData.eventData["location"] = marker.dataArcadeLocationID.ToString();
				MainController.Instance.DataArcadeLog(zmbLogData);
				// A seat drop is logged here, and clearing the variable stops the generic drop log
				// at the end of the method from sending it again.
				zmbLogData = null;

				// A placement is rejected if any occupied adjacent seat holds a zoombini that
				// differs in all four of hair, eyes, nose and feet; sharing one trait with each
				// neighbour is enough. A neighbour with the same eyes passes, one that differs in
				// all four fails and has its marker's location ID recorded, and empty seats are
				// ignored.
				bool correct = true;
				List<int> adjacentIndices = new List<int>();
				foreach (int i in marker.adjacentIndices)
				{
					Zoombini zOne = zc.Data;
					ZoombiniController zc2 = (ZoombiniController)_seatsDestinationGroup.GetControllerAtIndex(i);
					if (zc2 != null)
					{
						Zoombini zTwo = zc2.Data;

						if (zTwo.hair != zOne.hair
							&& zTwo.eyes != zOne.eyes
							&& zTwo.nose != zOne.nose
							&& zTwo.feet != zOne.feet)
						{
							correct = false;
							DestinationGroup.Slot slot = _seatsDestinationGroup.SlotAtIndex(i);
							BoatSpotMarker otherMarker = slot.marker.GetComponent<BoatSpotMarker>();

							adjacentIndices.Add(otherMarker.dataArcadeLocationID);
						}
					}
				}

				if (correct)
				{
					// Closes this seat's drop target now that it is taken.
					dt.DropEnabled = false;

					PlayCorrectSequence();

					ZMBLogData zmbLogDataAccepted = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
					zmbLogDataAccepted.eventData["objectID"] = zc.Data.ToDataArcadeString();
					zmbLogDataAccepted.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
					zmbLogDataAccepted.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
					zmbLogDataAccepted.eventData["location"] = marker.dataArcadeLocationID.ToString();
					zmbLogDataAccepted.eventData["cohortID"] = zc.Data.GetCohortID();
					MainController.Instance.DataArcadeLog(zmbLogDataAccepted);
				}
				else
				{
					// The zoombini stays in the seat group until DoZoombiniEject removes it.
					_incorrectZoombini = zc;
					_incorrectSeatIndex = marker.index;
					PlayIncorrectSequence();

					_numCorrectBeforeNextResponse = 0;

					_incorrectZoombini.IdleAllowed = false;

					ZMBLogData zmbLogDataRejected = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
					zmbLogDataRejected.eventData["objectID"] = zc.Data.ToDataArcadeString();
					zmbLogDataRejected.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
					zmbLogDataRejected.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
					zmbLogDataRejected.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_REJECTION_AREA).ToString();
					zmbLogDataRejected.eventData["cohortID"] = zc.Data.GetCohortID();
					// The reason lists the sorted location IDs of each mismatching neighbour;
					// neighbours with IDs 7 and 3 give "Mismatch_Grid3_Grid7".
					string reason = "Mismatch";
					adjacentIndices.Sort();
					foreach (int i in adjacentIndices)
					{
						reason += "_Grid" + i.ToString();
					}
					zmbLogDataRejected.eventData["reason"] = reason;
					MainController.Instance.DataArcadeLog(zmbLogDataRejected);
				}
			}
			else
			{
				// Of the non-seat targets, only one named "Dock" places the zoombini, by adding it
				// to the loose dock group.
				if (dt.gameObject.name == "Dock")
				{
					_otherZoombinisOnDock.AddToNextAvailable(zc);

					zc.ReturnToDefaultSortLayer();
					zc.SetOrientation(Orient.RIGHT);
					zc.PlayAnimation(ZoombiniAnimations.FRONT34);
				}
			}
		}
		else
		{
			// Raycasting with a zero direction finds any DropTarget-layer collider under the
			// zoombini. If that is a rest-stop target with drops disabled, the captain plays
			// GOODBYE; placement is not affected.
			RaycastHit2D dropTargetCheck = Physics2D.Raycast(zc.gameObject.transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
			if (dropTargetCheck)
			{
				GameObject target = dropTargetCheck.collider.gameObject;
				RestStopDropTargetController restStop = target.GetComponent<RestStopDropTargetController>();
				if (restStop != null && !restStop.DropEnabled)
				{
					_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.GOODBYE);
				}
			}

			// A zoombini from a dock slot snaps back to that slot, a loose dock zoombini is sent
			// home, and any other, such as one lifted from a seat, goes into a random free dock
			// slot.
			if (_introDestinationGroup.Contains(zc))
			{
				_introDestinationGroup.SnapIntoPosition(zc);
				zc.ReturnToDefaultSortOrder();
			}
			else if (_otherZoombinisOnDock.Contains(zc))
			{
				zc.SendBackHome();
				zc.ReturnToDefaultSortOrder();
			}
			else
			{
				List<int> openIndices = _introDestinationGroup.GetOpenSlotIndices();
				int index = openIndices.GetRandomElement();
				_introDestinationGroup.AddToSlot(zc, index);
				_introDestinationGroup.SnapIntoPosition(zc);
			}

            zc.ReturnToDefaultSortLayer();
			zc.SetOrientation(Orient.RIGHT);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34);
		}

		int filledSlotCount = _seatsDestinationGroup.CountFilledSlots();
		// The exit arrow is shown only while at least one seat is filled.
		HUDController.Instance.EnableArrow(filledSlotCount > 0);

		if (hasBeenOnDock)
		{
			MoveUnsortedZoombinisToDestinationGroup();
		}

		DepthSortAllZoombinisOnDock();

		// Only drops that did not land on a seat still have this log, and it records their
		// location as the rejection area.
		if (zmbLogData != null)
		{
			zmbLogData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_REJECTION_AREA).ToString();
			MainController.Instance.DataArcadeLog(zmbLogData);
		}

		_dataArcadePickupLocation = 0;
	}

	/// <summary>
	/// Runs when the base class reports a timeout; the captain plays his waiting animation.
	/// </summary>
	protected override void DoTimeout()
	{
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.WAITING);
	}

	private void PlayIntroSequence()
	{
		// With sound effects on, OnIntroDone waits for the intro sound to finish; with them off it
		// runs at once.
		if (DataManager.Instance.CurrentUserData.sfx)
		{
			SecondaryAudioController.PlayResource("audio/sfx/EnterEQ", OnIntroDone);
			_introSFXPlaying = true;
		}
		else
		{
			OnIntroDone();
		}
	}

	private void OnIntroDone()
	{
		_introSFXPlaying = false;

		// Dragging is enabled here only if the walk-in has already ended; otherwise
		// OnWalkInComplete enables it.
		if (!_walkingIn)
		{
			EnableDragging(true);
		}

		PlayWelcome();
	}

    public void OnWalkInComplete()
    {
        // this gets called when the last zoombini hits his mark
        _walkingIn = false;

        if (!_introSFXPlaying)
        {
            EnableDragging(true);
        }


    }

	private void PlayWelcome()
	{
		// On the first visit of this launch the flag is cleared and INTRO is played with an extra
		// argument of 0; later visits play INTRO without it.
		if (DataManager.Instance.CurrentUserData.ferryboatFirstTimeThisLaunch == true)
		{
			DataManager.Instance.CurrentUserData.ferryboatFirstTimeThisLaunch = false;
			_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.INTRO, WelcomeComplete, 0);
		}
		else
		{
			_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.INTRO, WelcomeComplete);
		}
	}

	private void WelcomeComplete()
	{
		// Logs ANIMATION_END when the captain's welcome finishes.
		ZMBLogData arcadeData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
		MainController.Instance.DataArcadeLog(arcadeData);
	}

	private void PlayCorrectSequence()
	{
		// The captain reacts, then a countdown of 3 or 4 is set, since the integer Random.Range
		// excludes its upper bound. From 3 the next three accepts count down 2, 1, 0 silently, and
		// the fourth gets a reaction. A count of one filled seat means this was the first zoombini
		// seated.
		if (_numCorrectBeforeNextResponse <= 0)
		{
			if (_seatsDestinationGroup.CountFilledSlots() == 1)
			{
				_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.ACCEPT_FIRST);
			}
			else
			{
				_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.ACCEPT);
			}

			_numCorrectBeforeNextResponse = UnityEngine.Random.Range(3, 5);
		}
		else
		{
			_numCorrectBeforeNextResponse--;
		}
		//else ignore this so we don't get boring repetitious responses
		EnableDragging(true);
	}

	private void PlayIncorrectSequence()
	{
		_rejectionInProgress = true;

		// The default is DOCK. A roll of 0 gives FISHING if dock slot 17 or 19 is free, and rolls
		// of 7 to 9 give WATER if slot 18 or 19 is free. When the needed slots are full it rolls
		// again, and rolls 1 to 6 always end the loop as DOCK.
		bool rerollSequence = true;
		_currentIncorrectSequenceType = IncorrectSequenceType.DOCK;
		while (rerollSequence)
		{
			int seed = UnityEngine.Random.Range(0, 10);
			rerollSequence = false;

			switch (seed)
			{
				case 0:
				if (!_introDestinationGroup.SlotIsOccupied(17) || !_introDestinationGroup.SlotIsOccupied(19))
				{
					_currentIncorrectSequenceType = IncorrectSequenceType.FISHING;
				}
				else
				{
					rerollSequence = true;
				}
				break;
				case 7: case 8: case 9:
				if (!_introDestinationGroup.SlotIsOccupied(18) || !_introDestinationGroup.SlotIsOccupied(19))
				{
					_currentIncorrectSequenceType = IncorrectSequenceType.WATER;
				}
				else
				{
					rerollSequence = true;
				}
				break;
			}
		}

		// The rejection chain runs REJECT, then OnRejectDone, the captain's eject animation,
		// DoZoombiniEject, FlyUp, FlyUpDone and the chosen landing.
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.REJECT, OnRejectDone);
	}

	private void OnRejectDone()
	{
		_captain.PlayEjectAnimation(DoZoombiniEject);
	}

	private void DoZoombiniEject()
	{
        // The seat's eject animation is told whether this is the water sequence, and the zoombini
        // leaves the seat group only at this point.
        _boatConfiguration.PlayEjectAnimation(_incorrectSeatIndex, _currentIncorrectSequenceType == IncorrectSequenceType.WATER);
        _seatsDestinationGroup.Remove(_incorrectZoombini);
		FlyUp();
	}

	private void FlyUp(bool tiltRight = false)
	{
		// The zoombini rises 1536 units. The fishing sequence also shifts it 1000 to the right and
		// tilts it -30 degrees over 1.25 s; the others go straight up in 1 s. iTween calls
		// FlyUpDone on this object by name.
		_incorrectZoombini.ShowSingleFrame(ZoombiniAnimations.FLY);
        _incorrectZoombini.SetSortingLayer("Foreground", false);

		Vector3 destination = new Vector3();

		if (_currentIncorrectSequenceType == IncorrectSequenceType.FISHING)
		{
			destination.x = _incorrectZoombini.gameObject.transform.position.x + 1000.0f;
			destination.y = _incorrectZoombini.gameObject.transform.position.y + 1536.0f;
			destination.z = _incorrectZoombini.gameObject.transform.position.z;

			_incorrectZoombini.gameObject.transform.eulerAngles = new Vector3(0, 0, -30);
			iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", destination, "time", 1.25f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "FlyUpDone", "oncompletetarget", this.gameObject));

		}
		else
		{
			destination.x = _incorrectZoombini.gameObject.transform.position.x;
			destination.y = _incorrectZoombini.gameObject.transform.position.y + 1536.0f;
			destination.z = _incorrectZoombini.gameObject.transform.position.z;

			iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", destination, "time", 1f, "easetype", iTween.EaseType.easeOutExpo, "oncomplete", "FlyUpDone", "oncompletetarget", this.gameObject));
		}


	}

	private void FlyUpDone()
	{
		// Each sequence type leads to its own landing.
		switch (_currentIncorrectSequenceType)
		{
			case IncorrectSequenceType.DOCK:
				FallOntoDock();
				break;
			case IncorrectSequenceType.WATER:
			FallIntoWater();
			break;
			case IncorrectSequenceType.FISHING:
			DoFishingSequence();
			break;
		}
	}

	private void FallIntoWater()
	{
		// The zoombini restarts 1536 units above the splash point, flipped vertically by a
		// negative y scale, and falls onto it.
		Vector3 destination = _splashAnimation.gameObject.transform.position;
		Vector3 startPoint = new Vector3();
		startPoint.x = destination.x;
		startPoint.y = destination.y + 1536.0f;
		startPoint.z = _incorrectZoombini.gameObject.transform.position.z;
		_incorrectZoombini.gameObject.transform.position = startPoint;

		_incorrectZoombini.gameObject.transform.localScale = new Vector3(1, -1, 1);

		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", destination, "time", 1f, "easeType", iTween.EaseType.easeInExpo, "oncomplete", "FallIntoWaterDone", "oncompletetarget", this.gameObject));
	}

	private void FallIntoWaterDone()
	{
        // It is parked at the spawn point and takes slot 18, or else 19, one of which
        // PlayIncorrectSequence checked was free before choosing WATER. Its scale is set back
        // after the splash starts.
        _incorrectZoombini.transform.position = _zoombiniSpawnPoint.transform.position;

		if (!_introDestinationGroup.SlotIsOccupied(18))
		{
			_introDestinationGroup.AddToSlot(_incorrectZoombini, 18);
		}
		else
		{
			_introDestinationGroup.AddToSlot(_incorrectZoombini, 19);
		}

		DoSplashAnimation();
		_captain.PlayAnimationOfType(CaptainAnimationController.AnimationType.SPLASH);

		_incorrectZoombini.gameObject.transform.localScale = new Vector3(1, 1, 1);
	}

	private void DoSplashAnimation()
	{
		_splashAnimation.GoToAndPlay("splash", "splash_end", false, OnSplashDone);
	}

	private void OnSplashDone()
	{
		// After the splash the zoombini appears at the shore point.
		_incorrectZoombini.gameObject.transform.position = _shorePoint.transform.position;
		WalkOffscreen();
	}

	private void WalkOffscreen()
	{
		// It walks from the shore to the exit; WalkOffscreenDone then removes its own handler so
		// later tweens do not run it again.
		Vector3[] path = new Vector3[] { _shorePoint.transform.position, _exitPoint.transform.position };
		_incorrectZoombini.TweenAlongPath(path, -1, -1);

		_incorrectZoombini.zoombiniTweenComplete += WalkOffscreenDone;
	}

	private void WalkOffscreenDone()
	{
		_incorrectZoombini.zoombiniTweenComplete -= WalkOffscreenDone;

		// The zoombini walks back from the spawn point into the dock slot reserved in
		// FallIntoWaterDone, and dragging resumes.
		_incorrectZoombini.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
		_incorrectZoombini.ReturnToDefaultSortLayer();
		_introDestinationGroup.OneZoombiniMoveIntoPosition(_incorrectZoombini, -1);
		EnableDragging(true);

		IncorrectSequenceComplete();
		_incorrectZoombini.IdleAllowed = true;
	}

	private void FallOntoDock()
	{
		// The zoombini takes a random free dock slot with that slot's sort order, starts 1536
		// units above the slot marker and falls onto it.
		List<int> openIndices = _introDestinationGroup.GetOpenSlotIndices();
		int index = openIndices.GetRandomElement();
		_introDestinationGroup.AddToSlot(_incorrectZoombini, index);
		DestinationGroup.Slot slot = _introDestinationGroup.SlotAtIndex(index);
		_incorrectZoombini.ReturnToDefaultSortLayer();
		_incorrectZoombini.SetSortingOrder(slot.customSortOrder, true);

        Vector3 destination = slot.marker.transform.position;
		Vector3 startPoint = new Vector3();
		startPoint.x = destination.x;
		startPoint.y = destination.y + 1536.0f;
		startPoint.z = _incorrectZoombini.gameObject.transform.position.z;
		_incorrectZoombini.gameObject.transform.position = startPoint;

		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("position", destination, "time", 1f, "easeType", iTween.EaseType.easeInExpo, "oncomplete", "FallOntoDockComplete", "oncompletetarget", this.gameObject));
	}

	private void FallOntoDockComplete()
	{
		// Shared ending of the dock and fishing landings.
		StartCoroutine(SitOnButt());
	}

	private IEnumerator SitOnButt()
	{
		// Re-sorts the dock and clears any tilt left from the flight, then holds the fall-on-butt
		// pose for 1.5 s before idling and re-enabling dragging.
		DepthSortAllZoombinisOnDock();

		_incorrectZoombini.gameObject.transform.localEulerAngles = Vector3.zero;
		_incorrectZoombini.PlayAnimation(ZoombiniAnimations.FALL_ON_BUTT, false);
		ZoombiniSoundController.PlaySound(_incorrectZoombini, ZoombiniSound.Ouch);
		yield return new WaitForSeconds(1.5f);
		_incorrectZoombini.PlayAnimation(ZoombiniAnimations.FRONT34, false);

		EnableDragging(true);

		IncorrectSequenceComplete();
		_incorrectZoombini.IdleAllowed = true;
	}

	private void DoFishingSequence()
	{
		// The zoombini waits rotated -90 degrees at the fishing start point until the captain's
		// fish-out animation calls BeginZoombiniFishOut.
		_incorrectZoombini.gameObject.transform.localEulerAngles = new Vector3(0, 0, -90);
		_incorrectZoombini.gameObject.transform.position = _fishingStartPoint.transform.position;

		_captain.PlayFishOutAnimation(BeginZoombiniFishOut);
	}

	private void BeginZoombiniFishOut()
	{
		int slotIndex;
		// Slot 17 is used if free, otherwise 19, matching the check made before FISHING was
		// chosen.
		if (!_introDestinationGroup.SlotIsOccupied(17))
		{
			slotIndex = 17;
		}
		else
		{
			slotIndex = 19;
		}

		_introDestinationGroup.AddToSlot(_incorrectZoombini, slotIndex);

		DestinationGroup.Slot slot = _introDestinationGroup.SlotAtIndex(slotIndex);
		_incorrectZoombini.ReturnToDefaultSortLayer();
		_incorrectZoombini.SetSortingOrder(slot.customSortOrder, true);

		Vector3 dockSlotPos = slot.marker.transform.position;

		Vector3[] path = new Vector3[] { _fishingStartPoint.transform.position, _fishingMidPoint.transform.position, dockSlotPos };

		// Travels start point, mid point, dock slot in 0.4 s, then lands through
		// FallOntoDockComplete.
		iTween.MoveTo(_incorrectZoombini.gameObject, iTween.Hash("path", path, "movetopath", true, "time", 0.4f, "easeType", iTween.EaseType.easeInCirc, "oncomplete", "FallOntoDockComplete", "oncompletetarget", this.gameObject));
	}

	private void IncorrectSequenceComplete()
	{
		// Ends the rejection; if the arrow was pressed during it, the deferred exit starts here.
		_rejectionInProgress = false;

		if (_exitAnimationInProgress)
		{
			EnableDragging(false);
			BeginExitSequence();
		}
	}

	private void BeginExitSequence()
	{
        // Seated zoombinis are parented to the boat container so they move with it; empty seats
        // give null occupants, which are skipped.
        List<MultipartBodyController> occupants = _seatsDestinationGroup.Occupants;

        foreach (MultipartBodyController controller in occupants)
		{
			if (controller != null)
			{
				controller.gameObject.transform.parent = _boatContainer.transform;
			}
		}

		// The captain's exit animation takes two callbacks, BeginBoatMotion to start the boat and
		// ExitPuzzle to report the result.
		_captain.PlayExitAnimation(BeginBoatMotion, ExitPuzzle);
	}

	private void BeginBoatMotion()
	{
		_boatIsMoving = true;
	}


	private void MoveUnsortedZoombinisToDestinationGroup()
	{
		// Each loose dock zoombini is checked against its nearest empty dock slot. At a distance
		// of 30 it moves into that slot with the slot's sort order; at 60 it stays loose.
		float distance = -1;
		int occupantCount = _otherZoombinisOnDock.CountAllSlots();
		for (int i = 0; i < occupantCount; ++i)
		{
			if (_otherZoombinisOnDock.SlotIsOccupied(i))
			{
				ZoombiniController zc = (ZoombiniController)_otherZoombinisOnDock.GetControllerAtIndex(i);
				int emptyIndex = _introDestinationGroup.FindNearestEmptySlot(zc.gameObject.transform, out distance);

				if (distance < _acceptableDistanceFromSlot)
				{
					_otherZoombinisOnDock.Remove(zc);

					_introDestinationGroup.AddToSlot(zc, emptyIndex);

					DestinationGroup.Slot slot = _introDestinationGroup.SlotAtIndex(emptyIndex);
					zc.SetSortingOrder(slot.customSortOrder, true);
				}
			}
		}

		DepthSortAllZoombinisOnDock();
	}

	private void DepthSortAllZoombinisOnDock()
	{
        // Both dock groups are merged and sorted with DestinationGroup.SortByPosition, and sort
        // orders 0 to n-1 are assigned in that order.
        List<MultipartBodyController> allPossible = _introDestinationGroup.GetControllersForAll();
        List<MultipartBodyController> extra = _otherZoombinisOnDock.GetControllersForAll();
		allPossible.AddRange(extra);

		allPossible.Sort(DestinationGroup.SortByPosition);

		for (int i = 0; i < allPossible.Count; ++i)
		{
            MultipartBodyController zc = allPossible[i];
			zc.SetSortingOrder(i, true);
		}
	}

    /// <summary>
    /// Captions follow the captain's spoken text, passed on by filename to MainController.
    /// </summary>
    void OnShowCaption(string filename)
    {
        MainController.Instance.CheckForClosedCaptioning(filename);
    }

    void OnHideCaption(string filename)
    {
        MainController.Instance.HideClosedCaptioning(filename);
    }
};
