/*
 * Runs the mirror machine puzzle scene and gives the rest of its components static access to one
 * shared instance. Awake stores that instance, and OnDestroy clears it. In the main scene, Start
 * hides every level and hooks the HUD arrow and the switch. PostStart then shows and initialises
 * one level, plays the intro sound (whose callback starts the music), starts the cart generator
 * and crystal sparkle, and logs the start once the base coroutine finishes. The switch submits or
 * resets the active level. The HUD arrow ends the puzzle by queueing exit animations, a cheer and
 * a sound or delay, then reporting sent and lost zoombinis to DataManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MirrorMachineController : ModuleControllerBase
{
	/// <summary>
	/// Assigned in Awake and set to null in OnDestroy. Every static accessor dereferences it, so
	/// they work only while an instance is alive, and a later instance's Awake replaces an earlier
	/// one.
	/// </summary>
	private static MirrorMachineController _singleton;
	
	[SerializeField]
	private GameObject _smallShardPrefab;
	
	[SerializeField]
	private GameObject _largeShardPrefab;
	
	[SerializeField]
	private MirrorSwitchController _mirrorSwitchController;
	
	[SerializeField]
	private MirrorMachineCartGenerator _mirrorCartGenerator;
	
	[SerializeField]
	private GameObject _mirrorLevelTypeA;
	
	[SerializeField]
	private GameObject _mirrorLevelTypeB;
	
	[SerializeField]
	private MirrorLevel _mirrorLevel0;
	
	[SerializeField]
	private MirrorLevel _mirrorLevel1;
	
	[SerializeField]
	private MirrorLevel _mirrorLevel2;
	
	[SerializeField]
	private MirrorLevel _mirrorLevel3;
	
	[SerializeField]
	private CustomZoombiniAnimations _customMirrorAnimations;
	
	[SerializeField]
	private MirrorCrystalController _crystalController;
	
	[SerializeField]
	private MirrorBeamsController _beamsController;
	
	/// <summary>
	/// Set by PreparePuzzle to the single active level; switch clicks and the start log are sent to
	/// it. It stays null when the puzzle level is outside 0 to 3.
	/// </summary>
	private MirrorLevel _currentLevel;
	private List<Zoombini> _zoombinis;
	private List<MirrorShard> _shards;
	/// <summary>
	/// Holds ids reported through ReportLostZoombini. In non-practice exits, the ids of zoombinis
	/// still in the puzzle are appended before the list goes to DataManager.PuzzleDone. It is
	/// created in Start only inside the main-scene branch.
	/// </summary>
	private List<int> _lostZoombinis;
	private EventSequencer _mainEventSequencer;
	/// <summary>
	/// Read by index alongside _cartsSent in PuzzleComplete, so entry i belongs with cart i.
	/// </summary>
	private List<ZoombiniController> _successfulZoombiniControllers = new List<ZoombiniController>();
	private List<MirrorMachineCartAnimationController> _cartsSent = new List<MirrorMachineCartAnimationController>();
	
	/// <summary>
	/// Separates the first arrow press, which queues the exit sequence, from any later press, which
	/// finishes the exit at once.
	/// </summary>
	private bool hasClickedArrow;
	private bool isPuzzleBusy;
	
	private int _successfulZoombinis;
	
	public static List<ZoombiniController> SentZoombiniControllers { get { return _singleton._successfulZoombiniControllers; } }
	public static List<MirrorMachineCartAnimationController> CartsSent { get { return _singleton._cartsSent; } }
	public static int SuccessfulZoombinis { get { return _singleton._successfulZoombinis; } set { _singleton._successfulZoombinis = value; } }
	public static bool IsPuzzleBusy { get { return _singleton.isPuzzleBusy; } set { _singleton.isPuzzleBusy = value; } }
	/// <summary>
	/// Loaded on the first read, and later reads return that same list. IsPuzzleFinished and the
	/// exit logs therefore see any removals made to it.
	/// </summary>
	public static List<Zoombini> PuzzleZoombinis
	{
		get
		{
			if(_singleton._zoombinis == null)
			{
				_singleton._zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
			}
			
			return _singleton._zoombinis;
		}
	}
	
	public static List<MirrorShard> MirrorShards { get { return _singleton._shards; } set { _singleton._shards = value; } }
	public static MirrorSwitchController Switch { get { return _singleton._mirrorSwitchController; } }
	
	public static bool IsPuzzleFinished { get { return PuzzleZoombinis.Count == 0; } }
	/// <summary>
	/// Polled every frame by Update to enable the HUD arrow. It needs the puzzle not to be busy and
	/// at least one zoombini already sent.
	/// </summary>
	public static bool CanExitPuzzle { get { return !IsPuzzleBusy && SuccessfulZoombinis > 0;} }
	
	public static CustomZoombiniAnimations CustomMirrorAnimations { get { return _singleton._customMirrorAnimations; } }
	public static MirrorMachineCartGenerator CartGenerator { get { return _singleton._mirrorCartGenerator; } }
	public static MirrorBeamsController BeamsController { get { return _singleton._beamsController; } }
	public static MirrorCrystalController CrystalController { get { return _singleton._crystalController; } }
	
	/// <summary>
	/// Each call instantiates a new copy parented under this controller. The caller sets its
	/// position and keeps the returned object.
	/// </summary>
	public static GameObject GetSmallShard()
	{
		GameObject shard = (GameObject) Instantiate(_singleton._smallShardPrefab);
		shard.transform.parent = _singleton.transform;
		return shard;
	}
	
	public static GameObject GetLargeShard()
	{
		GameObject shard = (GameObject) Instantiate(_singleton._largeShardPrefab);
		shard.transform.parent = _singleton.transform;
		return shard;
	}
	
	protected override void Awake()
	{
		// Assigned before base.Awake runs, so the static accessors already resolve during base
		// initialisation.
		_singleton = this;
		base.Awake();		
	}
	
	private void Start()
	{
		// Outside the main scene nothing here runs, leaving _lostZoombinis and _mainEventSequencer
		// null and neither event subscribed.
		if(CheckForMainScene())
		{
			// Every level root starts hidden; PreparePuzzle re-enables only the layout type and
			// level chosen for the current puzzle level.
			_mirrorLevelTypeA.SetActive(false);
			_mirrorLevelTypeB.SetActive(false);
			_mirrorLevel0.gameObject.SetActive(false);
			_mirrorLevel1.gameObject.SetActive(false);
			_mirrorLevel2.gameObject.SetActive(false);
			_mirrorLevel3.gameObject.SetActive(false);
			
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
			_mainEventSequencer = EventSequencer.GetNewSequencer();
			_lostZoombinis = new List<int>();
			Switch.IsEnabled = false;
			Switch.OnSwitchClicked += OnSwitchClicked;
		}
	}
	
	protected override IEnumerator PostStart()
	{
		PreparePuzzle();
		
		// Music track numbers start at 1 while puzzle levels start at 0, so level 2 plays
		// MirrorMachineL3a, and only when the intro sound's callback fires.
		int musicLevel = DataManager.Instance.CurrentPuzzleLevel + 1;
		
		MirrorSoundController.PlayIntro(
			() =>
			{
				MusicController.Instance.PlayMusic("audio/music/MirrorMachineL" + musicLevel + "a"); 
			}
		);
		
		CartGenerator.InitCartGenerator();
		CrystalController.PlayCrystalSparkle();
		
		// The start is logged on _currentLevel only after the base coroutine completes, and
		// PreparePuzzle must have set that level first.
		yield return StartCoroutine(base.PostStart());
		_currentLevel.LogPuzzleStart();
	}
	
	protected override void Update()
	{
		HUDController.Instance.EnableArrow(CanExitPuzzle);
		base.Update();
	}
	
	private void OnDestroy()
	{
		if(HUDController.Instance != null)
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}
		Switch.OnSwitchClicked -= OnSwitchClicked;
		// Cleared so static accessors stop reaching a destroyed instance.
		_singleton = null;
	}
	
	private void PreparePuzzle()
	{
		// Levels 0 and 1 use layout type A, levels 2 and 3 use type B, and any other value
		// activates nothing.
		int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
		
		// If it's the last Zoombini, use mirrors A	     
        if(PuzzleZoombinis.Count == 1) {
	        puzzleLevel = 1;
	    }

		// Example: CurrentPuzzleLevel 3 with one zoombini left becomes 1, so type A and
		// _mirrorLevel1 are shown instead of type B and _mirrorLevel3.
		switch(puzzleLevel) 
		{
			case 0:
				_mirrorLevelTypeA.SetActive(true);
				InitLevel(_mirrorLevel0);
				break;
			case 1:
				_mirrorLevelTypeA.SetActive(true);
				InitLevel(_mirrorLevel1);
				break;
			case 2:
				_mirrorLevelTypeB.SetActive(true);
				InitLevel(_mirrorLevel2);
				break;
			case 3:
				_mirrorLevelTypeB.SetActive(true);
				InitLevel(_mirrorLevel3);
				break;
			default:
				break;
		}
	}
	
	private void InitLevel(MirrorLevel currentLevel)
	{
		_currentLevel = currentLevel;
		// The level object is activated before Init so Init runs on an active object.
		_currentLevel.gameObject.SetActive(true);
		_currentLevel.Init();
	}
	
	public static void ReportLostZoombini(Zoombini zmb)
	{
		// Depends on Start having created the list, which happens only in the main scene.
		_singleton._lostZoombinis.Add(zmb.id);
	}
	
	public static void PlayZoombiniCheer(bool playSFX)
	{
		List<MultipartBodyController> bodiesToCelebrate = new List<MultipartBodyController>();
		for(int i = 0; i < SentZoombiniControllers.Count; i++)
		{
			// The as cast yields null for any controller that is not a MultipartBodyController,
			// and that null is passed on in the list.
			bodiesToCelebrate.Add(SentZoombiniControllers[i] as MultipartBodyController);
		}
		
		CelebrationController.Instance.DoCelebration(bodiesToCelebrate, playSFX, 0.15f, 0.4f);
	}
	
	public static void StopZoombiniCheer()
	{
		CelebrationController.Instance.HaltCelebration();
	}
	
	private void OnHUDArrow()
	{
		if(!hasClickedArrow)
		{
			MusicController.Instance.StopMusic();

			Switch.IsEnabled = false;
			hasClickedArrow = true;

			// Released by the exit sound's completion callback inside action, so with sound
			// effects on, lastAction waits for that sound to end.
			EventSequence_PauseUntilEvent esp = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			esp.name = "PauseUntilSoundIsDone";
			
			EventSequence_TimeDelay timeDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			timeDelay.delay = 2f;
			
			EventSequence_Action action = EventSequence_Action.GetNewAction();
			action.actionToExecute = () => 
			{
				// PuzzleComplete and the cheer start in the same frame as the exit sound, not
				// after it.
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", esp.ContinueExecution);
				
				PuzzleComplete();
				MirrorMachineController.PlayZoombiniCheer(true);
			};
			
			EventSequence_Action lastAction = EventSequence_Action.GetNewAction();
			lastAction.name = "CallPuzzleDoneInDataManager";
			lastAction.actionToExecute = () => 
			{
				LogPuzzleExit();
				
				if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
				{
					DataManager.Instance.PuzzleDone();
				}
				else
				{
					for(int i = 0; i < PuzzleZoombinis.Count; i++)
					{
						_lostZoombinis.Add(PuzzleZoombinis[i].id);
					}
					DataManager.Instance.PuzzleDone(_lostZoombinis);
				}
			};
			
			// With sound effects off no completion callback would ever come, so a fixed 2 second
			// timeDelay takes esp's place between action and lastAction.
			if(DataManager.Instance.CurrentUserData.sfx)
			{
				_mainEventSequencer.AddDataToQueue(action);
				_mainEventSequencer.AddDataToQueue(esp);
				_mainEventSequencer.AddDataToQueue(lastAction);
			}
			else
			{
				_mainEventSequencer.AddDataToQueue(action);	
				_mainEventSequencer.AddDataToQueue(timeDelay);
				_mainEventSequencer.AddDataToQueue(lastAction);
			}
			
			_mainEventSequencer.StartQueue();
		}
		else
		{
			// A later press calls DestroySequencer on the queued exit sequence and then performs
			// the same logging and reporting as lastAction directly.
			_mainEventSequencer.DestroySequencer();
			LogPuzzleExit();
			
			if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
			{
				DataManager.Instance.PuzzleDone();
			}
			else
			{
				// Outside practice mode, zoombinis never sent are reported as lost together with
				// those already reported.
				for(int i = 0; i < PuzzleZoombinis.Count; i++)
				{
					_lostZoombinis.Add(PuzzleZoombinis[i].id);
				}
				DataManager.Instance.PuzzleDone(_lostZoombinis);
			}
		}
	}
	
	private void LogPuzzleExit()
	{
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		
		// The exit counts as all moved only when nobody is left in the puzzle and none were
		// ejected.
		if(PuzzleZoombinis.Count == 0 && _lostZoombinis.Count == 0)
		{
			logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		}
		else
		{
			logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		
		logData.eventData["numZoombinisDeparting"] = SuccessfulZoombinis.ToString();
		logData.eventData["leftBehindCount"] = PuzzleZoombinis.Count.ToString();
		logData.eventData["ejectedCount"] = _lostZoombinis.Count.ToString();
		
		MainController.Instance.DataArcadeLog(logData);
	}
	
	/// <summary>
	/// In practice mode, or with zoombinis still in the puzzle, a quit record is written with zero
	/// departing, and those already sent are counted as left behind. Example: 5 remaining plus 3
	/// successful gives leftBehindCount 8. Otherwise the ordinary exit record is logged.
	/// </summary>
	public override void LogLocationQuit(bool appQuit = false)
	{
		base.LogLocationQuit(appQuit);
		
		if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || PuzzleZoombinis.Count != 0)
		{
			ZMBLogData _logDataMirror = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			_logDataMirror.eventData["numZoombinisDeparting"] = "0";
			_logDataMirror.eventData["leftBehindCount"] = (PuzzleZoombinis.Count + SuccessfulZoombinis).ToString();
			_logDataMirror.eventData["ejectedCount"] = _lostZoombinis.Count.ToString();
			_logDataMirror.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
				
			if(appQuit)
			{
				_logDataMirror.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
			}
			
			MainController.Instance.DataArcadeLog(_logDataMirror);
		}
		else
		{
			LogPuzzleExit();
		}
	}
	
	/// <summary>
	/// Switch on submits the current arrangement; switch off resets the level.
	/// </summary>
	private void OnSwitchClicked(bool isSwitchOn)
	{
		if (isSwitchOn) _currentLevel.Submit();
		else _currentLevel.Reset();
		
	}
	
	private void PuzzleComplete()
	{
		// At most the first three carts animate, each paired with the sent controller at the same
		// index. Example: i 0 uses frames position3_1_exit to position3_1_exit_end.
		for (int i = 0; i < CartsSent.Count && i < 3; i++)
		{
			MirrorMachineCartAnimationController cart = CartsSent[i];
			ZoombiniController zmb = SentZoombiniControllers[i];
			
			string beginName = "position3_" + (i + 1) + "_exit";
			string endName = beginName + "_end";
			
			if(zmb != null)
			{
				CustomZoombiniAnimationSync syncedAnims = new CustomZoombiniAnimationSync();
				syncedAnims.SetSyncedZoombiniController(zmb);
				syncedAnims.SetAnimationController(cart);
				syncedAnims.SetAnimationBeginFrameName(beginName, endName);
				
				// The animation name comes from the zoombini's feet trait, so each feet type uses
				// its own exit animation.
				string animName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];
				syncedAnims.LoadDataForAnimation(animName, beginName, true, CustomMirrorAnimations);
				
				syncedAnims.SyncAndPlay();
			}
			else if(cart != null)
			{
				cart.GoToAndPlay(beginName, endName);				
			}
		}
	}
}
