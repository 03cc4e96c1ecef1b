/*
 * Runs the mudball wall puzzle. It spawns the zoombinis into an intro queue and fills a catapult
 * of up to three seats from that queue. The player fires mudballs, and each ball's attribute
 * combination selects a wall tile. When a tile with a positive value is hit for the first time,
 * that many launches are queued. Update starts one boulder at a time, and the BoulderLanded and
 * ZoombiniLanded callbacks move each launched zoombini onto the wall and then refill the catapult.
 * Static entry points reach the controller through _instance, which Awake sets. Win, loss and exit
 * are decided from group occupancy and the _mudEmpty flag, and every step is logged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MudballWallController : ModuleControllerBase
{
	public const int HARD_MODE = 2;
	/// <summary>
	/// Number of zoombinis at the end of the list that walk into the intro line instead of being
	/// snapped into it.
	/// </summary>
	private const int	INTRO_WALKING_ZOOMBINIS = 3;
	/// <summary>
	/// Seat count of the catapult; MoveZoombinisOntoCatapult refills it up to this number.
	/// </summary>
	private const int MAX_CATAPULT_ZOOMBINIS = 3;
	private const string ZOOMBINI_LAUNCH_SOUND = "swf/MudballWall/audio/Seesaws/NEThit_roll_ascend";
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static methods below dereference it directly, so
	/// they may only be called while the controller exists.
	/// </summary>
	private static MudballWallController	_instance;

	public MudballWallConfigData			_mudballWallConfigData;
	public CustomZoombiniAnimations			_customAnimations;
	public MudballMachineController			_mudballMachineController;
	public MudballClipController			_mudballClipController;
	public MudballWallGridController		_gridController;
	public MudballCatapultController		_catapultController;
	public MudballHatchController			_hatchController;
	public MudballWallBoulderController		_boulderController;
	public DestinationGroup					_introGroup;
	public DestinationGroup					_preJumpGroup;
	public DestinationGroup					_catapultGroup;
	public DestinationGroup					_wallGroup;
	public DestinationGroup					_exitGroup;
	public GameObject						_zoombiniSpawnPoint;
	private List<ZoombiniController>		_zoombinis;
	private List<Zoombini>					_zoombiniData;
	private List<MultipartBodyController>	_successfulZoombinis;
	private int								_zoombiniCount;
	/// <summary>
	/// Set once the win or loss narration starts, so each plays once and ZoombiniSucceeded stops
	/// adding small celebrations.
	/// </summary>
	private bool							_finished=false;
	/// <summary>
	/// Set by MudEmpty; it blocks re-enabling the arrow button and drives the loss check and the
	/// exit reasons.
	/// </summary>
	private bool							_mudEmpty;
	/// <summary>
	/// Tells the first HUD arrow press (start leaving) apart from a later press (skip the exit).
	/// </summary>
	private bool							_zoombinisLeaving;
	private Coroutine						_exitCoroutine;
	/// <summary>
	/// Keeps ExitPuzzle to a single run when both the skip press and the exit sound or timer reach
	/// it.
	/// </summary>
	private bool							_puzzleExited;
	
	private MudballWallConfig				_currentMudballConfig;
	/// <summary>
	/// Tile picked by the last ArrowButtonPressed; MudballHitWall reads it and then clears it.
	/// </summary>
	private MudballWallTile					_mudballTile;
	private int								_boulderType;
	private int								_hatch;
	/// <summary>
	/// Launches still pending. LaunchZoombinis sets it, and each landing decrements it.
	/// </summary>
	private int								_zoombinisToLaunch;
	/// <summary>
	/// Zero-based index of the current launch within the batch, passed to the boulder and catapult
	/// animations.
	/// </summary>
	private int								_zoombinisLaunched;
	/// <summary>
	/// True while a boulder and its zoombini are in flight, so Update starts only one launch at a
	/// time.
	/// </summary>
	private bool							_zoombinisLaunching;
	/// <summary>
	/// Zoombinis sent toward the catapult in the current refill; _zoombinisMoved counts arrivals,
	/// and the two being equal means the batch is done.
	/// </summary>
	private int								_zoombinisMoving;
	private int								_zoombinisMoved;
	/// <summary>
	/// Every fired ball ID in firing order. It supplies the instance counts, and its last entry
	/// names the ball that just hit.
	/// </summary>
	private List<string>					_firedMudballIDs;
	/// <summary>
	/// Set by PuzzleInitComplete. Attribute-change events are not logged before that, so changes
	/// made during setup stay out of the log.
	/// </summary>
	private bool							_isInitialized=false;
	
    public static MudballWallController Instance
    {
        get
        {
            return _instance;
        }
    }
    //--------------------------------------
    // PROPERTIES
    //--------------------------------------
	public bool IsHardMode
	{
		get
		{
			int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
			// Example: level 2 or higher counts as hard mode, which adds the panel solution to the
			// start log.
			return puzzleLevel >= HARD_MODE;
		}
	}

    protected override void Awake()
    {
        _instance = this;
		_zoombinis = new List<ZoombiniController>();

        base.Awake();
    }
	
	void Start()
	{
		// Everything below runs only in the main scene; otherwise the lists, the config and the
		// fired-ID list stay unset.
		if(CheckForMainScene())
		{
			//Get Rid of the HUD
			HUDController.Instance.EnableArrow(false);
			// The arrow stays hidden until a launch batch finishes, when ZoombiniLanded shows it
			// again; this one handler serves both leaving and skipping.
			HUDController.Instance.onArrowButton += this.OnHUDArrow;

			_zoombiniData = DataManager.Instance.GetZoombinisForPuzzle((int)Module.MudballWall);
			_successfulZoombinis = new List<MultipartBodyController>();

			_zoombiniCount = _zoombiniData.Count;
			for(int zoombiniCounter = 0; zoombiniCounter < _zoombiniCount; zoombiniCounter++)
			{
				//make some zoombinis
				Object zoombinigoPrefab = Resources.Load("Main/ZoombiniController") as GameObject;
				ZoombiniController myZoombini = ((GameObject)Instantiate(zoombinigoPrefab)).GetComponent<ZoombiniController>();
				myZoombini.gameObject.transform.parent = this.gameObject.transform;
				myZoombini.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
				Zoombini data = _zoombiniData[zoombiniCounter];
				myZoombini.InitWithData(data, true);
				myZoombini.ReturnToDefaultSortLayer();
				myZoombini.Draggable = false;
				_introGroup.AddToNextAvailable(myZoombini);
				
				_zoombinis.Add(myZoombini);
				
				//Snap all Zoombinis into place except for the last 3 if there were more than 3 zoombinis in the test
				if(zoombiniCounter < (_zoombiniCount - INTRO_WALKING_ZOOMBINIS) || _zoombiniCount <= INTRO_WALKING_ZOOMBINIS)
				{
					_introGroup.SnapIntoPosition(myZoombini);
				}
			}
			
			
			
			// The config is chosen by zoombini count: n zoombinis use entry n-1, so the config
			// data needs an entry for each possible count.
			int configDataIndex = _zoombinis.Count - 1;
			//Set Up the Wall
			_currentMudballConfig = _mudballWallConfigData._data[configDataIndex];
			_gridController.SetupWall(_currentMudballConfig);

			_firedMudballIDs = new List<string>();
		}
	}
	
	override protected IEnumerator PostStart()
	{
		//Randomize the wall
		_gridController.RandomizeWall();
		// The handler unsubscribes itself, so the start event is logged once.
		_gridController.initComplete+=PuzzleInitComplete;

		_mudballMachineController.Initalize(_currentMudballConfig);

		_introGroup.AllZoombiniMoveIntoPositionSingleFile();

		foreach(ZoombiniController zc in _introGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		yield return StartCoroutine(base.PostStart());
	}

	public void PuzzleInitComplete()
	{
		_gridController.initComplete-=PuzzleInitComplete;
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.PUZZLE_START);
		eventData.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.MudballWall)+1).ToString();
		eventData.eventData["numZoombinisEntering"] = _zoombiniCount.ToString();
		eventData.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombiniData);
		eventData.eventData["Data1"] = _gridController.AttributeMap.GetSolutionStringForDimension(MudballDimensions.Row);
		eventData.eventData["Data2"] = _gridController.AttributeMap.GetSolutionStringForDimension(MudballDimensions.Column);
		// The panel solution is logged only in hard mode; slots without data are logged as ".".
		if(IsHardMode)
			eventData.eventData["Data3"] = _gridController.AttributeMap.GetSolutionStringForDimension(MudballDimensions.Panel);
		else
			eventData.eventData["Data3"] = ".";
		eventData.eventData["Data4"] = _gridController.GetDataArcadeShiftString();
		eventData.eventData["Data5"] = _gridController.GetTileLocationsWithDots(1);
		eventData.eventData["Data6"] = _gridController.GetTileLocationsWithDots(2);
		eventData.eventData["Data7"] = _gridController.GetTileLocationsWithDots(3);
		eventData.eventData["Data8"] = ".";
		eventData.eventData["Data9"] = ".";
		MainController.Instance.DataArcadeLog(eventData);
		_isInitialized=true;
	}


	protected override void Update()
	{
		//check if we are done
		base.Update();
		
		// Check for WIN CONDITIONS
		int occupantCount = _wallGroup.Occupants.Count;
		// Win: every spawned zoombini is on the wall.
		if(!_finished && occupantCount == _zoombinis.Count)
		{
			_finished = true;
			MainController.Instance.PlayNarratorSucceed();
			_mudballMachineController.DisableAllButtons();
			CelebrationController.Instance.DoCelebration(_successfulZoombinis, false, 0.15f, 0.4f);
		}

		//launch more zoombinis
		if(_zoombinisToLaunch > 0 && !_zoombinisLaunching)
		{
			//launch the boulder
			_boulderType = Random.Range(0, 3);
			_boulderController.LaunchBoulder(_hatch, _zoombinisLaunched, _boulderType, BoulderLanded);
			_hatchController.PlayHatchAnimation(_hatch);
			_zoombinisLaunching = true;
		}

		// check if mud is empty
		if(!_finished && _zoombinisToLaunch == 0 && _mudEmpty && occupantCount != _zoombiniCount)
		{
			_finished = true;
			MainController.Instance.PlayNarratorLose(Module.MudballWall);
		}

	}
	
	protected void OnDestroy()
	{
		_instance = null;

		// The HUD may already be destroyed during teardown, so it is checked before unsubscribing.
		if(HUDController.Instance != null)
			HUDController.Instance.onArrowButton -= this.OnHUDArrow;
	}

	private void OnHUDArrow()
	{
		CelebrationController.Instance.HaltCelebration();
		
		// The first press moves the wall occupants into the exit group and starts Exit; a later
		// press stops that coroutine and exits at once.
		if(!_zoombinisLeaving)
		{
			//We pressed the Arrow Button to leave and are now letting the zoombinis fall
			_exitGroup.TransferInEntireGroup(_wallGroup, true);
			_exitGroup.AllZoombiniMoveIntoPositionSingleFile();
			_mudballMachineController.DisableAllButtons();
			_zoombinisLeaving = true;
			_exitCoroutine = StartCoroutine(Exit());
		}
		else //We are here because we pressed the Skip Button and want to Skip the Animations and Dialog
		{
			//Stop any forward movement
			StopCoroutine(_exitCoroutine);

			ExitPuzzle();
		}
	}

	IEnumerator Exit()
	{
		// With sound on, the puzzle exits when the exit sound finishes; otherwise it exits after a
		// fixed 2-second wait.
		if (DataManager.Instance.CurrentUserData.sfx)
		{
			// Wait for the EQ!
			SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
		}
		else
		{
			yield return new WaitForSeconds(2.0f);
			ExitPuzzle();
		}
	}


	private void ExitPuzzle()
	{
		if(_puzzleExited)
			return;
		_puzzleExited = true;
		List<int> zoombiniIDsLeft = new List<int>();
		
		// Removing the wall and exit occupants from _zoombinis leaves only the zoombinis left
		// behind. This changes the list that Update's win check compares against.
		foreach(ZoombiniController zc in _wallGroup.Occupants)
		{
			if(zc != null)
			{
				_zoombinis.Remove(zc);
			}
		}
		
		foreach(ZoombiniController zc in _exitGroup.Occupants)
		{
			if(zc != null)
			{
				_zoombinis.Remove(zc);
			}
		}

		foreach(ZoombiniController wallZc in _zoombinis)
		{
			zoombiniIDsLeft.Add(wallZc.Data.id);
		}
		
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.PUZZLE_EXIT);
		// Example: 12 zoombinis with 9 on the wall or exit leave 3 behind, so departing is 9 and
		// the reason depends on whether the mud ran out.
		if(zoombiniIDsLeft.Count == 0)
			eventData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		else if (_mudEmpty)
			eventData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
		else
			eventData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		eventData.eventData["numZoombinisDeparting"] = (_zoombiniCount-zoombiniIDsLeft.Count).ToString();
		eventData.eventData["leftBehindCount"] = zoombiniIDsLeft.Count.ToString();
		eventData.eventData["ejectedCount"] = "0";
		MainController.Instance.DataArcadeLog(eventData);
		
		// DataManager receives the IDs of the zoombinis left behind.
		DataManager.Instance.PuzzleDone(zoombiniIDsLeft);
	}

	public override void LogLocationQuit(bool appQuit=false)
	{
		base.LogLocationQuit(appQuit);
		
		int totalCount = _zoombiniCount;
		// Pending launches count as out, because the tile hit has already earned them.
		int outCount = _wallGroup.CountFilledSlots() + _exitGroup.CountFilledSlots() + _zoombinisToLaunch;
		
		// && binds tighter than ||, so mode 0 always logs a plain quit; in other modes a quit is
		// logged when some zoombinis remain and mud is left. Example: 10 total, 6 out, mud left
		// logs leftBehind 10.
		if((int)DataManager.Instance.CurrentUserData.currentPuzzleMode == 0 || outCount < totalCount && !_mudEmpty)
		{
			//PUZZLE_EXIT
			ZMBLogData eventData;
			eventData = new ZMBLogData (ZMBLogEventType.PUZZLE_EXIT);
			eventData.eventData["numZoombinisDeparting"] = "0";
			eventData.eventData["leftBehindCount"] = totalCount.ToString();
			eventData.eventData["ejectedCount"] = "0";
			eventData.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
			if(appQuit)
				eventData.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
			MainController.Instance.DataArcadeLog(eventData);
		}
		else
		{
			ZMBLogData eventData;
			eventData = new ZMBLogData (ZMBLogEventType.PUZZLE_EXIT);
			eventData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			// Example: mud empty with 6 of 10 out gives RAN_OUT_OF_TURNS_MOVED_SOME, departing 6
			// and left 4; with mud left, this branch means all 10 are out.
			if (_mudEmpty)
			{
				if(outCount > 0)
					eventData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
				else
					eventData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_NONE.ToString();
			}
			eventData.eventData["numZoombinisDeparting"] = outCount.ToString();
			eventData.eventData["leftBehindCount"] = (totalCount-outCount).ToString();
			eventData.eventData["ejectedCount"] = "0";
			MainController.Instance.DataArcadeLog(eventData);
		}
	}
	
	
	private void BoulderLanded()
	{
		// The launched zoombini is the first catapult occupant; it stays first until
		// ZoombiniLanded removes it.
		ZoombiniController zc = (ZoombiniController)_catapultGroup.GetFirstZoombiniController();
		_catapultController.PlayLaunchAnimation(zc, _boulderType, _zoombinisLaunched, ZoombiniLanded);
		SecondaryAudioController.PlayResource("swf/MudballWall/audio/NEThit_roll_ascend", null);
	}
	
	private void ZoombiniLanded()
	{
		ZoombiniController zc = (ZoombiniController)_catapultGroup.GetFirstZoombiniController();
		zc.SetSortingLayer("Background", false);
		// Registered before the wall move starts. On completion the zoombini counts as successful.
		zc.zoombiniTweenComplete += delegate()
		{
			zc.SetOrientation(Orient.RIGHT);
			zc.ClearOnTweenCompleteEvent();
			_successfulZoombinis.Add(zc);
			ZoombiniSucceeded();
		};
		// Closing the gap moves the others forward, so the next launch again takes the first
		// occupant.
		_catapultGroup.RemoveAndCloseGap(zc);
		_wallGroup.AddToNextAvailable(zc);
		_wallGroup.OneZoombiniMoveIntoPosition(zc);
		
		_zoombinisToLaunch--;
		// Example: a tile value of 3 gives to-launch 2 and index 1 after the first landing, then 1
		// and index 2, then 0, which ends the batch.
		if(_zoombinisToLaunch > 0)
		{
			_zoombinisLaunched++;
		}
		else
		{
			// With the intro queue empty, no refill arrives to call ZoombiniMovedOntoCatapult, so
			// the arrow is enabled here instead.
			if(!_mudEmpty && _introGroup.CountFilledSlots() == 0)
				_mudballMachineController.EnableArrowButton();
			_zoombinisLaunched = 0;
			_zoombinisToLaunch = 0;
			HUDController.Instance.EnableArrow(true);
			_catapultGroup.AllZoombinisMoveIntoPosition();
			MoveZoombinisOntoCatapult();
		}
		// Cleared last, so Update can start the next boulder on a following frame.
		_zoombinisLaunching = false;
	}

	private void MoveZoombinisOntoCatapult()
	{
		int zoombinisAboutToLaunch = _catapultGroup.Occupants.Count;
		// Example: with one zoombini seated, two more are loaded.
		if(zoombinisAboutToLaunch < MAX_CATAPULT_ZOOMBINIS)
		{
			int numToLoad = MAX_CATAPULT_ZOOMBINIS - zoombinisAboutToLaunch;
			for(int i=0; i<numToLoad; i++)
			{
				ZoombiniController zc = (ZoombiniController)_introGroup.GetFirstZoombiniController();
				// Null once the intro queue is empty, so fewer than numToLoad may load.
				if(zc != null)
				{
					_zoombinisMoving++;
					_introGroup.Remove(zc);
					_preJumpGroup.AddToNextAvailable(zc);
					// The chain runs: pre-jump tween ends, the zoombini moves to a catapult slot,
					// the cross animation plays, the catapult tween ends, then
					// ZoombiniMovedOntoCatapult. Each handler is cleared before the next is added,
					// so an earlier one never fires again.
					zc.zoombiniTweenComplete += delegate() {
						_preJumpGroup.Remove(zc);
						_catapultGroup.AddToNextAvailable(zc);
						zc.ClearOnTweenCompleteEvent();
						System.Action catapultCrossAction = delegate() {
							zc.zoombiniTweenComplete += delegate() {
								zc.ClearOnTweenCompleteEvent();
								zc.SetOrientation(Orient.RIGHT);
								ZoombiniMovedOntoCatapult();
							};
							_catapultGroup.OneZoombiniMoveIntoPosition(zc);
						};
						_catapultController.PlayCrossAnimation(zc, catapultCrossAction);
					};
				}
			}
			// One call starts all the pre-jump tweens after every handler is registered.
			_preJumpGroup.AllZoombiniMoveIntoPositionSingleFile();
		}
	}

	private void ZoombiniMovedOntoCatapult()
	{
		_zoombinisMoved++;
		// Acts only once the whole refill batch has arrived.
		if(_zoombinisMoved == _zoombinisMoving)
		{
			if (!_mudEmpty)
			{
				_mudballMachineController.EnableArrowButton();
				_mudballMachineController.HighlightArrowButton();
			}
			
			ZMBLogData eventData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);

			// Logs at most three occupants, the catapult's seat limit.
			List<MultipartBodyController> zoombinis = _catapultGroup.Occupants;
			if(zoombinis.Count > 0)
			{
				ZoombiniController zc = zoombinis[0] as ZoombiniController;
				eventData.eventData["objectID"] = zc.Data.ToDataArcadeString();
				eventData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
				eventData.eventData["location"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
			}
			if(zoombinis.Count > 1)
			{
				ZoombiniController zc = zoombinis[1] as ZoombiniController;
				eventData.eventData["objectID2"] = zc.Data.ToDataArcadeString();
				eventData.eventData["instanceID2"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
				eventData.eventData["location2"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
			}
			if(zoombinis.Count > 2)
			{
				ZoombiniController zc = zoombinis[2] as ZoombiniController;
				eventData.eventData["objectID3"] = zc.Data.ToDataArcadeString();
				eventData.eventData["instanceID3"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
				eventData.eventData["location3"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
			}

			MainController.Instance.DataArcadeLog(eventData);

			_zoombinisMoving = 0;
			_zoombinisMoved = 0;
		}
	}
	
	private void ZoombiniSucceeded()
	{
		if(_finished)
			return;

		float rand = UnityEngine.Random.value;
		// About a 30% chance of a short celebration per landing, skipped for the last zoombini
		// because Update runs the full celebration.
		if(_successfulZoombinis.Count != _zoombinis.Count && rand < 0.3f)
		{
			CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
		}
	}
	
	private void LaunchZoombinis(int launchAmount, int hatch)
	{
		// Update picks this up on its next frame.
		_zoombinisToLaunch = launchAmount;
		_hatch = hatch;
	}
	
	public void OnMudContainerFilled()
	{
		MoveZoombinisOntoCatapult();
	}
	public static void ArrowButtonPressed(MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
	{
		// The tile is found from the three chosen attributes and kept for MudballHitWall.
		_instance._mudballTile = _instance._gridController.GetTileToShootAt(color, shape, fillColor);
		_instance._mudballMachineController.DisableAllButtons (); 
		_instance._mudballClipController.Hide();
		_instance._mudballMachineController.FireMudball(_instance._mudballTile, color, shape, fillColor, null);

		string ballID=_instance._mudballMachineController.BallToDataArcadeID();
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.LAUNCH_MUDBALL);
		eventData.eventData["objectID"] = ballID;
		// The ID is recorded only after logging, so the count plus one numbers this shot; two
		// earlier identical shots give instance 3.
		eventData.eventData["instanceID"] = (CountMatchingMudballs(ballID)+1).ToString();
		eventData.eventData["location"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
		MainController.Instance.DataArcadeLog(eventData);
		
		_instance._firedMudballIDs.Add(ballID);
	}
	
	/// <summary>
	/// The previous ball ID is read before the change and the new one after it; logging waits for
	/// initialization.
	/// </summary>
	public static void BallColorChanged(MudballWallColors color)
	{
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.SELECT_MUDBALL_ATTRIBUTE);
		eventData.eventData["previousObjectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["previousInstanceID"] = (CountMatchingMudballs(eventData.eventData["previousObjectID"].ToString())+1).ToString();
		_instance._mudballMachineController.ChangeBallColor(color);
		eventData.eventData["objectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["instanceID"] = (CountMatchingMudballs(eventData.eventData["objectID"].ToString())+1).ToString();
		eventData.eventData["location"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
		eventData.eventData["attributeType"] = MudballAttributes.Color.ToString();
		eventData.eventData["attributeValue"] = color.ToString();
		if(_instance._isInitialized)
			MainController.Instance.DataArcadeLog(eventData);
	}
	
	/// <summary>
	/// Same pattern as BallColorChanged, for the shape.
	/// </summary>
	public static void ShapeChanged(MudballWallShapes shape)
	{
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.SELECT_MUDBALL_ATTRIBUTE);
		eventData.eventData["previousObjectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["previousInstanceID"] = (CountMatchingMudballs(eventData.eventData["previousObjectID"].ToString())+1).ToString();
		_instance._mudballMachineController.ChangeShape(shape);
		eventData.eventData["objectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["instanceID"] = (CountMatchingMudballs(eventData.eventData["objectID"].ToString())+1).ToString();
		eventData.eventData["location"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
		eventData.eventData["attributeType"] = MudballAttributes.Shape.ToString();
		eventData.eventData["attributeValue"] = shape.ToString();
		if(_instance._isInitialized)
			MainController.Instance.DataArcadeLog(eventData);
	}
	
	/// <summary>
	/// Same pattern as BallColorChanged, for the fill color.
	/// </summary>
	public static void ShapeColorChanged(MudballWallColors color)
	{
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.SELECT_MUDBALL_ATTRIBUTE);
		eventData.eventData["previousObjectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["previousInstanceID"] = (CountMatchingMudballs(eventData.eventData["previousObjectID"].ToString())+1).ToString();
		_instance._mudballMachineController.ChangeShapeColor(color);
		eventData.eventData["objectID"] = _instance._mudballMachineController.BallToDataArcadeID();
		eventData.eventData["instanceID"] = (CountMatchingMudballs(eventData.eventData["objectID"].ToString())+1).ToString();
		eventData.eventData["location"] = ((int)ZMBLogLocation.MUDBALL_MACHINE).ToString();
		eventData.eventData["attributeType"] = MudballAttributes.FillColor.ToString();
		eventData.eventData["attributeValue"] = color.ToString();
		if(_instance._isInitialized)
			MainController.Instance.DataArcadeLog(eventData);
	}
	
	public static void MudballFormed()
	{
		// While launches are pending or in flight, ZoombiniLanded decides when the arrow returns.
		if(_instance._zoombinisToLaunch == 0 && !_instance._zoombinisLaunching)
		{
			_instance._mudballMachineController.EnableArrowButton();
		}
	}

	public static void FormMudball()
	{
		_instance._mudballMachineController.CreateMudball();
	}
	
	public static void MudballHitWall()
	{
		// The last fired ID is the ball that hit, so at least one shot must have been fired.
		string ballID=_instance._firedMudballIDs[_instance._firedMudballIDs.Count-1];
		ZMBLogData eventData;
		eventData = new ZMBLogData (ZMBLogEventType.HIT_EMPTY_TILE);
		eventData.eventData["objectID"] = ballID;
		// No +1 here, because this shot is already in the list.
		eventData.eventData["instanceID"] = CountMatchingMudballs(ballID).ToString();
		eventData.eventData["location"] = _instance._mudballTile.DataArcadeLocation.ToString();
		// The repeat check comes first, so a tile that was already targeted is logged as a repeat
		// even if it has dots.
		if (_instance._mudballTile._hasBeenTargeted)
		{
			eventData.eventType = ZMBLogEventType.HIT_REPEAT_TILE;
		}
		else if (_instance._mudballTile._value >0)
		{
			eventData.eventType = ZMBLogEventType.HIT_DOTS_TILE;
			eventData.eventData["dots"] = _instance._mudballTile._value.ToString();
		}
		else
		{
			//miss
			List<MudballAttributes> mismatches=new List<MudballAttributes>();
			
			// Each attribute axis that still holds valid targets for this ball is added; fill
			// color is considered only when the ID's third character is not '0'.
			if(_instance._gridController.AxisContainsValidTargets(MudballAttributes.Color, ballID))
				mismatches.Add(MudballAttributes.Color);
			if(_instance._gridController.AxisContainsValidTargets(MudballAttributes.Shape, ballID))
				mismatches.Add(MudballAttributes.Shape);
			if(ballID[2]!='0' && _instance._gridController.AxisContainsValidTargets(MudballAttributes.FillColor, ballID))
				mismatches.Add(MudballAttributes.FillColor);
			
			string reason=string.Empty;
			// Example: Color and Shape give "Mismatch_Color_OR_Shape"; no entries give
			// "Mismatch_ALL".
			switch (mismatches.Count)
			{
			case 0:
				reason = "Mismatch_ALL";
				break;
			case 1:
				reason = string.Format("Mismatch_{0}_ONLY",mismatches[0].ToString());
				break;
			case 2:
				reason = string.Format("Mismatch_{0}_OR_{1}",mismatches[0].ToString(),mismatches[1].ToString());
				break;
			case 3:
				reason = string.Format("Mismatch_{0}_OR_{1}_OR_{2}",mismatches[0].ToString(),mismatches[1].ToString(),mismatches[2].ToString());
				break;
			}
			eventData.eventData["reason"] = reason;
		}
		
		MainController.Instance.DataArcadeLog(eventData);
		
		// _hit makes a tile launch its zoombinis only once.
		if(_instance._mudballTile._value > 0 && !_instance._mudballTile._hit)
		{
			 _instance.LaunchZoombinis(_instance._mudballTile._value, _instance._mudballTile._hatch);
			_instance._mudballTile._hit = true;
		}
		// Marked after logging, so the first hit is not logged as a repeat.
		if(!_instance._mudballTile._hasBeenTargeted)
			_instance._mudballTile._hasBeenTargeted = true;
		// Cleared so each tile reference serves a single shot.
		_instance._mudballTile = null;
	}
	
	public static void MudEmpty()
	{
		// Update's loss check and the exit reasons read this flag.
		_instance._mudEmpty = true;
		_instance._mudballMachineController.DisableAllButtons();
	}
	
	public static int CountMatchingMudballs(string ballID)
	{
		// Linear count of exact matches among all fired IDs.
		List<string> matchingStrings = _instance._firedMudballIDs.FindAll (delegate (string s) {return s.Equals(ballID);});
		return matchingStrings.Count;
	}
}
