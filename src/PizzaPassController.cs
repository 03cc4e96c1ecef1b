/*
 * Runs one delivery puzzle in which the player builds pizza and sundae entrees for one to three
 * trolls. It spawns the player's zoombinis, deals random toppings to the active trolls for the
 * current level, and plays an intro. It then loops delivery rounds until every active troll holds
 * its preferred entree. Each round starts when TriggerEntreeDelivery receives a built entree: the
 * entree lands, the current zoombini walks it to the rock, GenerateTrollReactions builds the
 * trolls' responses and penalties, and QueueNextZoombini either brings a zoombini forward or
 * returns the ending sequence. Nearly every step runs as a queued item on the one shared
 * _mainEventSequencer, so queue order is play order. Log events go through
 * MainController.Instance.DataArcadeLog at start, at each reaction and ejection, and at exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Controller for the Zoombini Arcade Station module: "Pizza Pass"
/// </summary>
public class PizzaPassController : ModuleControllerBase {

	/// <summary>
	/// Set in Start only when CheckForMainScene passes, and cleared in OnDestroy, so it is null
	/// outside the main scene or after teardown.
	/// </summary>
	public static PizzaPassController Instance { get { return _instance; } }
	/// <summary>
	/// Read-only view of the flag that SetAllowPuzzleInput writes; it stays false once
	/// isPuzzleComplete is true.
	/// </summary>
	public bool AllowPuzzleInput { get { return _allowPuzzleInput; } }

	/// <summary>
	/// Raised by SetAllowPuzzleInput with the effective value, after the completion override is
	/// applied; OnDestroy drops all subscribers.
	/// </summary>
	public event Action<bool> OnInputToggle;

	/// <summary>
	/// How many of the last-spawned zoombinis LoadZoombinis leaves unsnapped, so that they walk
	/// into the intro group instead of appearing in place.
	/// </summary>
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	private static PizzaPassController _instance;

	/// <summary>
	/// Each StartLevel method overwrites this inspector value. GenerateTrollReactions gives a soft
	/// warning punch when the failed-try count equals it, and ejects the zoombini once the count
	/// exceeds it.
	/// </summary>
	[SerializeField]
	private int _triesBeforePenalty = 6;
	/// <summary>
	/// Raised by one for every delivery that no troll accepts, and compared against
	/// _triesBeforePenalty.
	/// </summary>
	private int _currentTries; // number of tries for the current zoombini 
	/// <summary>
	/// Ids of ejected zoombinis, added while the eject sequence is being built. It feeds
	/// RemainingZoombinis, the exit logs and, outside practice mode, DataManager.PuzzleDone.
	/// </summary>
	private List<int> _lostZoombinis = new List<int>();
	/// <summary>
	/// Compared with RemainingZoombinis in CheckForPuzzleComplete; once the remaining count drops
	/// to this value or below, the failure path is taken.
	/// </summary>
	private int _puzzleFailureZoombiniCount;
	private bool _allowPuzzleInput;

	/// <summary>
	/// Start count minus ejections, e.g. 16 loaded and 3 ejected gives 13; the zoombini now
	/// delivering still counts.
	/// </summary>
	private int RemainingZoombinis { get { return _puzzleStartZoombiniCount - _lostZoombinis.Count; } }

	/* OBJECT REFERENCES */
	// All of the following reference actual instances of objects in the Unity editor
	[SerializeField]
	private GameObject _zoombiniSpawnPoint;
	/// <summary>
	/// Group the zoombinis spawn into and wait in. QueueNextZoombini pulls from its end, its
	/// occupants are the ones that cheer, and on completion they move to the main exit group.
	/// </summary>
	[SerializeField]
	private DestinationGroup _introDestinationGroup;
	/// <summary>
	/// Spot where the current zoombini stands before delivering. SendDeliveryZoombini takes its
	/// first occupant, and QueueNextZoombini puts the zoombini back here after each round.
	/// </summary>
	[SerializeField]
	private DestinationGroup _deliveryStartDestintionGroup;
	/// <summary>
	/// Holds the zoombini while it delivers; the zoombini leaves this group when it returns to the
	/// start or is ejected.
	/// </summary>
	[SerializeField]
	private DestinationGroup _deliveryEndDestinationGroup;		// rock destination
	/// <summary>
	/// Emptied into the delivery exit group when the puzzle is complete.
	/// </summary>
	[SerializeField]
	private DestinationGroup _deliveryReturnDestintionGroup;	// really for keep proper spacing, not for puzzle usage
	/// <summary>
	/// Receives the intro group's zoombinis on completion; OnHUDArrow then walks its occupants off.
	/// </summary>
	[SerializeField]
	private DestinationGroup _exitDestinationGroup;				// pit destination
	/// <summary>
	/// Receives the occupants of every delivery group on completion and is walked off with its own
	/// spacing and delay values.
	/// </summary>
	[SerializeField]
	private DestinationGroup _exitDestinationGroupForDelivery;	// pit destination for delivery troll; so they can spread out
	/// <summary>
	/// Slot group holding rejected entrees; AddToRejectPile either lerps entrees into it or snaps
	/// them.
	/// </summary>
	[SerializeField]
	private SlotController rejectGroup;
	/// <summary>
	/// Position matters: only the first _activeTrolls entries take part, and
	/// GenerateInitialRejectEntrees reads indexes 0 to 2 directly.
	/// </summary>
	[SerializeField]
	private List<PizzaPassTroll> _trolls;//up to 3 trolls so we need the thing.
	private int _activeTrolls;//count of up to 3 active trolls from the list of the trolls.
	/// <summary>
	/// Extra troll that also receives toppings below level 3 and can lend them in BalanceToppings;
	/// ActivateTrolls switches it on and BalanceToppings switches it off again.
	/// </summary>
	[SerializeField]
	private PizzaPassTroll _otherTroll;
	/// <summary>
	/// Builds the topping buttons, reports entree instance ids and the previous-entree list, and
	/// records the pre-placed reject entrees at level 3.
	/// </summary>
	[SerializeField]
	private PizzaPassEntreeMachineController _entreeMachineController;
	/// <summary>
	/// Position the working entree jumps to just before the toss animation in ThrowToStone.
	/// </summary>
	[SerializeField]
	private GameObject _rockPizzaTossStartPosition;
	/// <summary>
	/// Data list from DataManager; its count becomes _puzzleStartZoombiniCount and the whole list
	/// is logged at puzzle start.
	/// </summary>
	private List<Zoombini> _zoombinis;
	[SerializeField]
	private GameObject deliverEntreeLocation;
	/// <summary>
	/// Entree of the current round. TriggerEntreeDelivery sets it, and queued actions,
	/// GenerateTrollReactions and BuildPizzaSync read it later, so a new delivery replaces what any
	/// pending action sees.
	/// </summary>
	private PizzaPassEntreeViewSWF _workingEntree;
	/// <summary>
	/// The one queue for troll intros, rounds and the exit. It is created in Start, so the
	/// ActivateTrolls call reached from PostStart depends on Start having run in the main scene.
	/// </summary>
	private EventSequencer _mainEventSequencer;
	/// <summary>
	/// The first arrow press starts the exit sequence; any later press skips straight to finishing.
	/// </summary>
	private bool hasClickedArrow;
	[SerializeField]
	private ZoombiniController _currentZoombini;
	/// <summary>
	/// Recomputed on every CheckForPuzzleComplete call; while it is true, SetAllowPuzzleInput
	/// forces input off.
	/// </summary>
	private bool isPuzzleComplete;
	/* /OBJECT REFERENCES */

	#region Entree creation vars
	private bool _isPlayingIntro;
	/// <summary>
	/// Narration queue for the intro; Update destroys it if the player clicks during the intro.
	/// </summary>
	private EventSequencer _introSequencer;

	/// <summary>
	/// Lower bound used by BalanceToppings, set per level to 2, 3, 3 and 4.
	/// </summary>
	private int _minToppings;
	/// <summary>
	/// Also bounds the flag search in BalanceToppings, where k from 0 up to this value maps to the
	/// flags 1, 2, 4 and so on.
	/// </summary>
	private int _maxPizzaToppings; //max available pizza toppings
	/// <summary>
	/// Set to -1 at level 0, so the sundae loops in BalanceToppings run no iterations.
	/// </summary>
	private int _maxSundaeToppings; //max available sundae toppings
	#endregion

	/// <summary>
	/// Number of zoombinis loaded at start; the base for RemainingZoombinis and for the exit logs.
	/// </summary>
	private int _puzzleStartZoombiniCount;

	// End logging variables
	private bool _isComplete;
	/// <summary>
	/// Set when CheckForPuzzleComplete takes the failure path; together with _isComplete it decides
	/// which LogLocationQuit branch runs.
	/// </summary>
	private bool _isFailed;
	/// <summary>
	/// Makes the ANIMATION_END event go out only once, when the first zoombini reaches the delivery
	/// start.
	/// </summary>
	private bool _animationEndLogged;
	// End end logging

	//initial start function for gathering instance, setup non-returning sequences, etc.
	void Start() {
		// Outside the main scene nothing is set up: no instance, no sequencer and no arrow
		// handler.
		if (CheckForMainScene()) {
			_instance = this;

			// Created here because ActivateTrolls queues the troll intros on it during PostStart.
			_mainEventSequencer = EventSequencer.GetNewSequencer();

			// The exit arrow stays hidden until PuzzleComplete enables it.
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
		} else {
		}
	}

	/// <summary>
	/// Begin Setup of the puzzle, called by HUDController after generation of the puzzle has completed.
	/// </summary>
	protected override IEnumerator PostStart() {
		// The zoombinis must already be in the intro group before the FRONT34 loop below.
		// PreparePuzzle then deals toppings and queues the troll intros without starting the main
		// queue.
		LoadZoombinis();
		PreparePuzzle();
		// Input stays off until the tween handler in QueueNextZoombini turns it on.
		SetAllowPuzzleInput(false);

		foreach (ZoombiniController zc in _introDestinationGroup.Occupants) {
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		_isPlayingIntro = true;
		// base.PostStart runs only from the last action of this intro or from the click skip in
		// Update.
		_introSequencer = BuildIntroDialogSequence(DataManager.Instance.CurrentPuzzleLevel);
		_introSequencer.StartQueue();

		yield return null;

		// Puzzle Start Log
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		// The value from HighestLevelForPuzzle is logged plus one, e.g. 2 is logged as "3".
		data.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.PizzaPass) + 1).ToString();
		data.eventData["numZoombinisEntering"] = _puzzleStartZoombiniCount.ToString();
		data.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
		data.eventData["Data1"] = "ARNO_" + _trolls[0].PreferedEntree.ToDataArcadeString(); //_trolls has to have at least 1 element in it
		// Slots for absent trolls are written as ".", so all four data keys are always present in
		// the log.
		if (_activeTrolls > 1) {
			data.eventData["Data2"] = "WILLA_" + _trolls[1].PreferedEntree.ToDataArcadeString();
		} else {
			data.eventData["Data2"] = ".";
		}
		data.eventData["Data3"] = ".";
		if (_activeTrolls > 2) {
			data.eventData["Data3"] = "SHYLER_" + _trolls[2].PreferedEntree.ToDataArcadeString();
		}
		data.eventData["Data4"] = ".";
		// Only level 3 fills Data4, using the machine's list of previous entrees.
		if (DataManager.Instance.CurrentPuzzleLevel == 3) {
			data.eventData["Data4"] = _entreeMachineController.PreviousEntrees; //CSV list of previous entree
		}
		MainController.Instance.DataArcadeLog(data);
	}

	/// <summary>
	/// Builds the narration queue. Level 0 always plays the same two clips, and every other level
	/// picks one of four scripts at random. Each delay is a fixed length that lets the clip before
	/// it finish. Every script ends with the same action, which releases the zoombinis and hands
	/// control to the main queue.
	/// </summary>
	private EventSequencer BuildIntroDialogSequence(int currentLevel) {
		EventSequencer seq = EventSequencer.GetNewSequencer();

		if (currentLevel == 0) {
			// Let them know the puzzle won't start until they click
			EventSequence_Action action0 = EventSequence_Action.GetNewAction();
			action0.actionToExecute = () => {
				SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen6");
			};

			EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
			delay.delay = 2f;
			
			EventSequence_Action action1 = EventSequence_Action.GetNewAction();
			action1.actionToExecute = () => {
				SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen7");
			};

			// Wait until narration done
			EventSequence_TimeDelay delay2 = EventSequence_TimeDelay.GetNewTimeDelay();
			delay2.delay = 2.1f;

			seq.AddDataToQueue(action0);
			seq.AddDataToQueue(delay);
			seq.AddDataToQueue(action1);
			seq.AddDataToQueue(delay2);
		} else {
			// With int arguments the upper bound is excluded, so r is 0 to 3 and exactly one of
			// the four branches below runs.
			int r = UnityEngine.Random.Range(0, 4);
			if (r == 0) {
				// October 9 - New script for Problem 2-4
				EventSequence_Action action1 = EventSequence_Action.GetNewAction();
				action1.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen1");
				};

				EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
				delay.delay = 2.6f;

				EventSequence_Action action2 = EventSequence_Action.GetNewAction();
				action2.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen2");
				};

				// Wait until narration done
				EventSequence_TimeDelay delay2 = EventSequence_TimeDelay.GetNewTimeDelay();
				delay2.delay = 2.1f;

				seq.AddDataToQueue(action1);
				seq.AddDataToQueue(delay);
				seq.AddDataToQueue(action2);
				seq.AddDataToQueue(delay2);
			}
			if (r == 1) {
				//number 3
				EventSequence_Action action1 = EventSequence_Action.GetNewAction();
				action1.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen3");
				};

				// Wait until narration done
				EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
				delay.delay = 8.7f;

				seq.AddDataToQueue(action1);
				seq.AddDataToQueue(delay);
			}
			if (r == 2) {
				// October 9 - New script for Problem 3-5
				EventSequence_Action action1 = EventSequence_Action.GetNewAction();
				action1.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen4");
				};

				EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
				delay.delay = 2.9f;

				EventSequence_Action action2 = EventSequence_Action.GetNewAction();
				action2.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen5");
				};

				// Wait until narration done
				EventSequence_TimeDelay delay2 = EventSequence_TimeDelay.GetNewTimeDelay();
				delay2.delay = 2.7f;

				seq.AddDataToQueue(action1);
				seq.AddDataToQueue(delay);
				seq.AddDataToQueue(action2);
				seq.AddDataToQueue(delay2);
			}
			// Plays the same pair as r == 2, followed by the pair that level 0 plays.
			if (r == 3) {
				// October 9 -- Both parts of 628 now in script
				EventSequence_Action action1 = EventSequence_Action.GetNewAction();
				action1.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen4");
				};

				EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
				delay.delay = 2.9f;

				EventSequence_Action action2 = EventSequence_Action.GetNewAction();
				action2.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen5");
				};

				// Wait until narration done
				EventSequence_TimeDelay delay2 = EventSequence_TimeDelay.GetNewTimeDelay();
				delay2.delay = 2.7f;

				EventSequence_Action action3 = EventSequence_Action.GetNewAction();
				action3.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen6");
				};

				EventSequence_TimeDelay delay3 = EventSequence_TimeDelay.GetNewTimeDelay();
				delay3.delay = 2f;

				EventSequence_Action action4 = EventSequence_Action.GetNewAction();
				action4.actionToExecute = () => {
					SecondaryAudioController.PlayResource("audio/PizzaPassOpen/aropen7");
				};

				// Wait until narration done
				EventSequence_TimeDelay delay4 = EventSequence_TimeDelay.GetNewTimeDelay();
				delay4.delay = 2.1f;

				seq.AddDataToQueue(action1);
				seq.AddDataToQueue(delay);
				seq.AddDataToQueue(action2);
				seq.AddDataToQueue(delay2);
				seq.AddDataToQueue(action3);
				seq.AddDataToQueue(delay3);
				seq.AddDataToQueue(action4);
				seq.AddDataToQueue(delay4);
			}
		}

		// Set the zoombini out
		EventSequence_Action actionn = EventSequence_Action.GetNewAction();
		// Same steps as the click skip in Update, so an edit to one should be matched in the
		// other. Clearing _isPlayingIntro stops a later click from repeating them.
		actionn.actionToExecute = () => {
			_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, null, null);
			// Starts the troll intros and the first next-zoombini step that ActivateTrolls queued.
			_mainEventSequencer.StartQueue();//Troll introduction sequence
			GenerateDebugText();

			_isPlayingIntro = false;
			StartCoroutine(base.PostStart());
		};
		seq.AddDataToQueue(actionn);

		return seq;
	}

	/// <summary>
	/// A left click during the intro skips it: the narration queue is destroyed, audio is stopped,
	/// and the same release steps as the intro's last action run. Clearing _isPlayingIntro makes
	/// this happen only once.
	/// </summary>
	protected override void Update() {
		if (Input.GetMouseButtonDown(0) && _isPlayingIntro) {
			_introSequencer.DestroySequencer();
			SecondaryAudioController.StopAll(false); // Backup just in case
			_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, null, null);
			_mainEventSequencer.StartQueue();
			GenerateDebugText();

			_isPlayingIntro = false;
			StartCoroutine(base.PostStart());
		}

		base.Update();
	}

	/// <summary>
	/// Loads the zoombinis from dataarc
	/// </summary>
	private void LoadZoombinis() {
		// Asks DataManager for the puzzle's zoombinis with the argument 16. Each one is
		// instantiated from the Main/ZoombiniController resource, parented under this object and
		// placed at the spawn point.
		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
		_puzzleStartZoombiniCount = _zoombinis.Count;

		int count = _zoombinis.Count;

		for (int i = 0; i < count; i++) {
			GameObject newZoombini = Resources.Load("Main/ZoombiniController") as GameObject;
			ZoombiniController newZoombiniController = GameObject.Instantiate(newZoombini).GetComponent<ZoombiniController>();
			newZoombiniController.gameObject.transform.parent = gameObject.transform;
			newZoombiniController.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
			Zoombini newZoombiniData = _zoombinis[i];
			newZoombiniController.InitWithData(newZoombiniData, true);
			// Dragging is off, so these zoombinis move only under puzzle control.
			newZoombiniController.Draggable = false;
			_introDestinationGroup.AddToNextAvailable(newZoombiniController);

			// Snaps every zoombini except the last INTRO_WALKING_ZOOMBINIS, which walk in once the
			// intro ends. With 16 zoombinis, indexes 0 to 12 snap and 13 to 15 walk. With 2, both
			// snap because the count is under 3. With exactly 3, none snap.
			if (i < count - INTRO_WALKING_ZOOMBINIS || count < INTRO_WALKING_ZOOMBINIS) {
				_introDestinationGroup.SnapIntoPosition(newZoombiniController);
			}

			newZoombiniController.SetOrientation(Orient.RIGHT);
		}
	}

	private void PreparePuzzle() {
		Debug.Log("Pizza Pass Level: " + DataManager.Instance.CurrentPuzzleLevel);
		// Init must run before the level's Add*Toppings calls, because those add buttons to the
		// machine.
		_entreeMachineController.Init();

		switch (DataManager.Instance.CurrentPuzzleLevel) {
			case 0: StartLevel0(); break;
			case 1: StartLevel1(); break;
			case 2: StartLevel2(); break;
			case 3: StartLevel3(); break;
			// An unknown level only logs an error: no trolls are activated, no toppings are dealt
			// and nothing is queued on the main sequencer.
			default: Debug.LogError("Invalid Difficulty: " + DataManager.Instance.CurrentPuzzleLevel); break;
		}

	}

	/// <summary>
	/// Lists each active troll's preferred entree on DebugText, skipping missing trolls and trolls
	/// without a preference.
	/// </summary>
	private void GenerateDebugText() {
		string debugMessage = string.Empty;
		for (int i = 0; i < _activeTrolls; ++i) {
			if(_trolls[i] == null || _trolls[i].PreferedEntree == null) {
				continue;
			}

			debugMessage += _trolls[i].name + " wants: " + _trolls[i].PreferedEntree.ToString() + Environment.NewLine;
		}
		DebugText.Instance.SetText(debugMessage);
	}


	#region LEVEL GENERATION
	/// <summary>
	/// Each StartLevel method sets the try limit and minimum toppings, activates trolls, deals
	/// pizza toppings, deals sundae toppings, and then balances. The order matters: Add*Toppings
	/// reads the _activeTrolls value that ActivateTrolls sets, and BalanceToppings reads the
	/// maximum counts that Add*Toppings sets.
	/// </summary>
	private void StartLevel0() {
		//1 Troll //2 Toppings min // 6 Tries
		_triesBeforePenalty = 6;
		_minToppings = 2;
		ActivateTrolls(1);
		AddPizzaToppings(5);
		// -1 deals no sundae toppings; at level 0 BalanceToppings moves only pizza toppings
		// anyway.
		AddSundaeToppings(-1);
		BalanceToppings();
	}

	private void StartLevel1() {
		//2 Trolls //3 Toppings min // 7 Tries
		_triesBeforePenalty = 7;
		_minToppings = 3;
		ActivateTrolls(2);
		AddPizzaToppings(4);
		AddSundaeToppings(2);
		BalanceToppings();
	}

	private void StartLevel2() {
		//3 Trolls same amount toppings as level 1
		_triesBeforePenalty = 7;
		_minToppings = 3;
		ActivateTrolls(3);
		AddPizzaToppings(5);
		AddSundaeToppings(2);
		BalanceToppings();
	}

	private void StartLevel3() {
		//3 Trolls - // 4 Toppings //7 tries - 8 toppings 5 pizza, 3 sundae

		_triesBeforePenalty = 7;
		_minToppings = 4;
		ActivateTrolls(3);
		AddPizzaToppings(5);
		AddSundaeToppings(3);
		BalanceToppings();
		// Only level 3 pre-fills the reject pile, and that step needs three active trolls.
		GenerateInitialRejectEntrees();
	}

	// Attempts to balance out the toppings so that each active toppings has at least _minToppings
	private void BalanceToppings() {
		// Moves toppings one at a time toward trolls that have fewer, until the count reaches
		// _minToppings. A new System.Random is seeded from the tick count, as in the Add*Toppings
		// methods.
		System.Random rnd = new System.Random(Environment.TickCount);
		List<PizzaPassTroll> toppingLenders = new List<PizzaPassTroll>();
		for (int i = 0; i < _activeTrolls; ++i) {
			toppingLenders.Add(_trolls[i]);
		}

		// Sums the topping counts of all active trolls. If any active troll has none, the sum is
		// reset to 0, so the loop below runs whenever _minToppings is positive.
		int count = 0;
		for (int i = 0; i < toppingLenders.Count; ++i) {
			count += toppingLenders[i].GetTotalToppingCount;
			if (toppingLenders[i].GetTotalToppingCount == 0) {
				count = 0;
				break; // No need to run balance, because a troll has zero toppings
			}
		}

		while (count < _minToppings) {
			// _otherTroll is appended last. The i loop stops one short of the end, so this troll
			// never receives a topping and can only lend one as j. Because j runs down from the
			// end, it is the first lender tried.
			toppingLenders.Add(_otherTroll);
			bool toppingMoved = false; // Stop searching once one topping has been moved
			for (int i = 0; i < toppingLenders.Count - 1 && !toppingMoved; ++i) {
				for (int j = toppingLenders.Count - 1; j >= 0 && !toppingMoved; --j) {
					if (j == i) { //Ignore same object
						continue;
					}
					// A troll lends only when it has toppings and at least as many as the
					// receiver; e.g. a receiver with 1 and a lender with 3 qualifies, but a
					// receiver with 2 and a lender with 1 does not.
					if (toppingLenders[i].GetTotalToppingCount <= toppingLenders[j].GetTotalToppingCount && toppingLenders[j].GetTotalToppingCount != 0) {

						bool toppingFound = false; // Sundae or pizza topping found

						int toppingToMove = 0;

						//Prefer to remove pizza toppings for level 1
						if (DataManager.Instance.CurrentPuzzleLevel == 0) {
							// Scans flags from the lowest up, with k = 0, 1, 2 mapping to 1, 2, 4,
							// and moves the first flag the lender has.
							for (int k = 0; k < _maxPizzaToppings && !toppingFound; ++k) {
								toppingToMove = k;
								toppingFound = (toppingLenders[j].HasPizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove)));
							}

							if (toppingFound) {
								toppingLenders[j].RemovePizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove));
								toppingLenders[i].AddPizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove));
								toppingMoved = true;
							}


						} else {
							//Attempt to randomly select a type of topping to remove
							int typeToRemove = rnd.Next(0, 2); // 0 pizza topping, 1 sundae topping

							if (typeToRemove == 0) {
								for (int k = 0; k < _maxPizzaToppings && !toppingFound; ++k) {
									toppingToMove = k;
									toppingFound = (toppingLenders[j].HasPizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove)));
								}

								if (toppingFound) {
									toppingLenders[j].RemovePizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove));
									toppingLenders[i].AddPizzaTopping((PizzaPass_PizzaToppings)(int)Mathf.Pow(2, toppingToMove));
									toppingMoved = true;
								}


							} else {
								for (int k = 0; k < _maxSundaeToppings && !toppingFound; ++k) {
									toppingToMove = k;
									toppingFound = (toppingLenders[j].HasSundaeTopping((PizzaPass_SundaeToppings)(int)Mathf.Pow(2, toppingToMove)));
								}

								if (toppingFound) {
									toppingLenders[j].RemoveSundaeTopping((PizzaPass_SundaeToppings)(int)Mathf.Pow(2, toppingToMove));
									toppingLenders[i].AddSundaeTopping((PizzaPass_SundaeToppings)(int)Mathf.Pow(2, toppingToMove));
									toppingMoved = true;
								}
							}

						}

					}
				}

			}

			// Taken out again so that the next pass appends it exactly once.
			toppingLenders.Remove(_otherTroll); // Remove from the loop

			// Recalculate the count
			for (int i = 0; i < toppingLenders.Count; ++i) {
				count += toppingLenders[i].GetTotalToppingCount;
				if (toppingLenders[i].GetTotalToppingCount == 0) {
					count = 0;
					break; // No need to run balance, because a troll has zero toppings
				}
			}
		}

		// ActivateTrolls switched it on earlier in every level, and this switches it off again.
		_otherTroll.Active = false; // So if we aren't at level 3, he won't move around
	}

	/// <summary>
	/// Adds one machine button per topping and deals each topping flag to one random donor. Flags
	/// are powers of two, so 5 toppings give 1, 2, 4, 8 and 16. Below level 3 the donor list also
	/// holds _otherTroll; e.g. level 1 deals 4 toppings among 3 donors, so a troll can end up with
	/// none.
	/// </summary>
	private void AddPizzaToppings(int numberOfToppings) {
		_maxPizzaToppings = numberOfToppings;
		System.Random rnd = new System.Random(Environment.TickCount);
		_entreeMachineController.AddPizzaToppingButtons(numberOfToppings);

		List<PizzaPassTroll> toppingsDoners = new List<PizzaPassTroll>();

		for (int i = 0; i < _activeTrolls; ++i) {
			toppingsDoners.Add(_trolls[i]);
		}

		// Only Level 3 needs all the toppings
		if (DataManager.Instance.CurrentPuzzleLevel != 3) {
			toppingsDoners.Add(_otherTroll);
		}

		for (int i = 0; i < numberOfToppings; ++i) {
			// Mathf.Pow returns a float, and the cast gives the exact power of two for these small
			// exponents.
			int bitwiseIndex = (int)Mathf.Pow(2, i);

			int rndIndex = rnd.Next(0, toppingsDoners.Count);
			toppingsDoners[rndIndex].AddPizzaTopping((PizzaPass_PizzaToppings)bitwiseIndex);
		}
	}

	/// <summary>
	/// Deals sundae flags the same way AddPizzaToppings deals pizza flags; a count of 0 or less
	/// deals nothing.
	/// </summary>
	private void AddSundaeToppings(int numberOfToppings) {
		_maxSundaeToppings = numberOfToppings;
		System.Random rnd = new System.Random(Environment.TickCount);
		_entreeMachineController.AddSundaeToppingButtons(numberOfToppings);

		List<PizzaPassTroll> toppingsDoners = new List<PizzaPassTroll>();

		for (int i = 0; i < _activeTrolls; ++i) {
			toppingsDoners.Add(_trolls[i]);
		}

		// Only Level 3 needs all the toppings
		if (DataManager.Instance.CurrentPuzzleLevel != 3) {
			toppingsDoners.Add(_otherTroll);
		}

		for (int i = 0; i < numberOfToppings; ++i) {
			int bitwiseIndex = (int)Mathf.Pow(2, i);

			int rndIndex = rnd.Next(0, toppingsDoners.Count);
			toppingsDoners[rndIndex].AddSundaeTopping((PizzaPass_SundaeToppings)bitwiseIndex);
		}
	}

	/// <summary>
	/// Switches every troll off, then switches on the first count entries. It queues on the main
	/// sequencer a zero-length start delay, each troll's intro in order, and the first
	/// QueueNextZoombini step; only the last troll's intro is passed true. _otherTroll is switched
	/// on here for the topping deal.
	/// </summary>
	private void ActivateTrolls(int count) {
		DeactivateTrolls();

		_activeTrolls = count;

		// Begin by introducing each troll
		// Add a start delay

		EventSequence_TimeDelay delay = EventSequence_TimeDelay.GetNewTimeDelay();
		delay.name = "Start Time Delay";
		delay.delay = 0f;
		_mainEventSequencer.AddDataToQueue(delay);

		for (int i = 0; i < _activeTrolls; ++i) {
			_trolls[i].Active = true;
			// Give the last troll the introZoombiniData.
			_mainEventSequencer.AddSequenceToSequencer(_trolls[i].GetIntroSequence(i == _activeTrolls - 1)); 
		}

		// QueueNextZoombini runs its completion check now, at setup, not when this step plays.
		_mainEventSequencer.AddSequenceToSequencer(QueueNextZoombini());
		_otherTroll.Active = true;
	}

	/// <summary>
	/// Resets the count and every troll's flag, including trolls beyond the count the next level
	/// will use.
	/// </summary>
	private void DeactivateTrolls() {
		_activeTrolls = 0;
		for (int i = 0; i < _trolls.Count; i++) {
			_trolls[i].Active = false;
		}
	}
	#endregion

	/// <summary>
	/// Generates the initial reject entree.
	/// </summary>
	/// We should end up with 1 entree that all 3 trolls don't want. 3 entree that each only 2 trolls don't want
	private void GenerateInitialRejectEntrees() {
		// Builds four two-topping entrees. A and B are two liked toppings of the troll with the
		// most toppings, and C and E are one liked topping each from the other two trolls. The
		// pairs are {A,C}, {A,E}, {B,C} and {B,E}. Liked toppings come back as ints, positive for
		// pizza flags and negative for sundae flags, and the sign checks below undo that.
		List<PizzaPassEntree> entreesToGenerate = new List<PizzaPassEntree>()
		{
			new PizzaPassEntree(), new PizzaPassEntree(), new PizzaPassEntree(), new PizzaPassEntree()
		};

		//Determine which is most complex
		int toppingA = 0;
		int toppingB = 0;
		int toppingC = 0;
		int toppingE = 0;

		// Picks the index of the troll with the most toppings, with ties going to the lower index;
		// e.g. counts 3,3,2 give 0, and counts 2,3,3 give 1.
		int complexType = 0;
		if (_trolls[1].GetTotalToppingCount > _trolls[0].GetTotalToppingCount) {
			complexType = 1;
			if (_trolls[2].GetTotalToppingCount > _trolls[1].GetTotalToppingCount) {
				complexType = 2;
			}
		} else {
			if (_trolls[2].GetTotalToppingCount > _trolls[0].GetTotalToppingCount) {
				complexType = 2;
			}
		}

		switch (complexType) {
			case 0:
				toppingA = _trolls[0].GetRandomLikedTopping();
				toppingB = toppingA;
				// Redraws until B differs from A, so the chosen troll needs at least two distinct
				// liked toppings for this loop to end.
				while (toppingA == toppingB) {
					toppingB = _trolls[0].GetRandomLikedTopping();
				}
				toppingC = _trolls[1].GetRandomLikedTopping();
				toppingE = _trolls[2].GetRandomLikedTopping();
				break;
			case 1:
				toppingA = _trolls[1].GetRandomLikedTopping();
				toppingB = toppingA;
				while (toppingA == toppingB) {
					toppingB = _trolls[1].GetRandomLikedTopping();
				}
				toppingC = _trolls[0].GetRandomLikedTopping();
				toppingE = _trolls[2].GetRandomLikedTopping();
				break;
			case 2:
				toppingA = _trolls[2].GetRandomLikedTopping();
				toppingB = toppingA;
				while (toppingA == toppingB) {
					toppingB = _trolls[2].GetRandomLikedTopping();
				}
				toppingC = _trolls[0].GetRandomLikedTopping();
				toppingE = _trolls[1].GetRandomLikedTopping();
				break;
		}

		if (toppingA > 0) {
			entreesToGenerate[0].AddPizzaTopping((PizzaPass_PizzaToppings)toppingA);
		} else {
			entreesToGenerate[0].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingA));
		}
		if (toppingC > 0) {
			entreesToGenerate[0].AddPizzaTopping((PizzaPass_PizzaToppings)toppingC);
		} else {
			entreesToGenerate[0].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingC));
		}

		if (toppingA > 0) {
			entreesToGenerate[1].AddPizzaTopping((PizzaPass_PizzaToppings)toppingA);
		} else {
			entreesToGenerate[1].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingA));
		}
		if (toppingE > 0) {
			entreesToGenerate[1].AddPizzaTopping((PizzaPass_PizzaToppings)toppingE);
		} else {
			entreesToGenerate[1].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingE));
		}

		if (toppingB > 0) {
			entreesToGenerate[2].AddPizzaTopping((PizzaPass_PizzaToppings)toppingB);
		} else {
			entreesToGenerate[2].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingB));
		}
		if (toppingC > 0) {
			entreesToGenerate[2].AddPizzaTopping((PizzaPass_PizzaToppings)toppingC);
		} else {
			entreesToGenerate[2].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingC));
		}

		if (toppingB > 0) {
			entreesToGenerate[3].AddPizzaTopping((PizzaPass_PizzaToppings)toppingB);
		} else {
			entreesToGenerate[3].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingB));
		}
		if (toppingE > 0) {
			entreesToGenerate[3].AddPizzaTopping((PizzaPass_PizzaToppings)toppingE);
		} else {
			entreesToGenerate[3].AddSundaeTopping((PizzaPass_SundaeToppings)(-toppingE));
		}

		// The shuffle means the pairs appear in no fixed order. Each view gets its shuffled index
		// as its sorting order, is snapped into the reject pile, and has its data string recorded
		// with the machine.
		ListEx.Randomize(entreesToGenerate);
		for (int i = 0; i < entreesToGenerate.Count; ++i) {
			PizzaPassEntree entree = entreesToGenerate[i];
			PizzaPassEntreeViewSWF entreeView = PizzaPassEntreeViewFactory.GenerateEntreeView(entree, true);
			entreeView._orderInLayer = i;
			entreeView.UpdateLayerSorting();
			AddToRejectPile(entreeView.gameObject, false);
			_entreeMachineController.AddPreexistingPitEntree(entree.ToDataArcadeString());
		}
	}

	/// <summary>
	/// Lerps by default; the initial reject entrees snap instead.
	/// </summary>
	private void AddToRejectPile(GameObject entreeView, bool lerp = true) {
		if (lerp) {
			rejectGroup.OneGameObjectIntoPosition(entreeView);
		} else {
			rejectGroup.SnapIntoPosition(entreeView);
		}
	}

	/// <summary>
	/// Removes the arrow handler only if the HUD still exists, then clears the static instance and
	/// all input subscribers.
	/// </summary>
	private void OnDestroy() {
		if (HUDController.Instance != null) {
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}

		_instance = null;
		OnInputToggle = null;
	}

	/// <summary>
	/// Both branches end the same way. The first press queues the exit walk and then the finishing
	/// step on the main sequencer. A later press stops the celebration, destroys that sequencer and
	/// finishes at once. Finishing logs the exit and calls DataManager.PuzzleDone, passing the lost
	/// ids except in practice mode.
	/// </summary>
	private void OnHUDArrow() {
		// if this is the first time the arrow is pressed, play the puzzle end stuff
		if (!hasClickedArrow) {
			MainController.Instance.StopNarration(); //stop anything that's still playing
			hasClickedArrow = true;

			EventSequence_PauseUntilEvent PauseUntilSwooshSoundLoaded = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			PauseUntilSwooshSoundLoaded.name = "PauseUntilSoundIsDone";

			EventSequence_TimeDelay puzzleEndDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			puzzleEndDelay.delay = 2f;

			EventSequence_Action swooshSoundAction = EventSequence_Action.GetNewAction();
			swooshSoundAction.actionToExecute = () => {
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", PauseUntilSwooshSoundLoaded.ContinueExecution);
				_exitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.5f, 5f, null, null);
				_exitDestinationGroupForDelivery.AllZoombiniMoveIntoPositionSingleFile(1f, 3f, null, null);
			};

			EventSequence_Action signalDataManagerPuzzleDone = EventSequence_Action.GetNewAction();
			signalDataManagerPuzzleDone.name = "CallPuzzleDoneInDataManager";
			signalDataManagerPuzzleDone.actionToExecute = () => {
				LogPuzzleExit();
				if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
					DataManager.Instance.PuzzleDone();
				else
					DataManager.Instance.PuzzleDone(_lostZoombinis);
			};

			// With sound effects on, finishing waits for the callback passed to PlayResource; with
			// them off, it waits a fixed 2 seconds.
			if (DataManager.Instance.CurrentUserData.sfx) {
				_mainEventSequencer.AddDataToQueue(swooshSoundAction);
				_mainEventSequencer.AddDataToQueue(PauseUntilSwooshSoundLoaded);
				_mainEventSequencer.AddDataToQueue(signalDataManagerPuzzleDone);
			} else {
				_mainEventSequencer.AddDataToQueue(swooshSoundAction);
				_mainEventSequencer.AddDataToQueue(puzzleEndDelay);
				_mainEventSequencer.AddDataToQueue(signalDataManagerPuzzleDone);
			}

			_mainEventSequencer.StartQueue();
		} else {
			CelebrationController.Instance.HaltCelebration();
			_mainEventSequencer.DestroySequencer();
			LogPuzzleExit();

			if (DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
				DataManager.Instance.PuzzleDone();
			else
				DataManager.Instance.PuzzleDone(_lostZoombinis);
		}
	}

	/// <summary>
	/// Sets the entree on every troll in the list, whether active or not.
	/// </summary>
	private void UpdateAllPizzas(PizzaPassEntree entreeView) {
		for (int i = 0; i < _trolls.Count; ++i) {
			_trolls[i].SetCustomEntree(entreeView);
		}
	}

	/// <summary>
	/// Entry point for a new delivery. It stores the entree, shares it with the trolls, and queues
	/// the entree's "newpizza" animation, whose end calls PizzaLanded.
	/// </summary>
	public void TriggerEntreeDelivery(PizzaPassEntreeViewSWF workingEntree) {
		_workingEntree = workingEntree;
		UpdateAllPizzas(_workingEntree.Entree);

		EventSequence_Action zoombiniReadyAction = EventSequence_Action.GetNewAction();
		zoombiniReadyAction.name = "Launch Pizza After Zoombini Ready";
		zoombiniReadyAction.actionToExecute = () => {
			_workingEntree.PlayAnimation("newpizza", PizzaLanded);
		};
		_mainEventSequencer.AddDataAndStart(zoombiniReadyAction);
	}

	/// <summary>
	/// Both calls queue onto the main sequencer, and the walk pause goes in first, so the toss
	/// waits for the walk animation to end.
	/// </summary>
	private void PizzaLanded() {
		SendDeliveryZoombini(_workingEntree.gameObject);
		ThrowToStone(_workingEntree.gameObject);
	}

	/// <summary>
	/// Returns the ending sequence if CheckForPuzzleComplete builds one. Otherwise it returns one
	/// action that brings a zoombini to the delivery start and waits. The current zoombini goes
	/// back from the delivery end; if there is none, as in the first round or after an ejection,
	/// the last zoombini of the intro group is taken.
	/// </summary>
	public EventSequencer QueueNextZoombini() {
		EventSequencer potentialEnd = CheckForPuzzleComplete();
		if (potentialEnd != null) {
			return potentialEnd;
		}

		EventSequencer seq = EventSequencer.GetNewSequencer();

		EventSequence_Action action1 = EventSequence_Action.GetNewAction();
		action1.name = "QueueNextZoombini";
		action1.actionToExecute = () => {
			if(_currentZoombini != null) {
				_deliveryEndDestinationGroup.Remove(_currentZoombini);
				_deliveryStartDestintionGroup.AddToNextAvailable(_currentZoombini);
				_deliveryStartDestintionGroup.OneZoombiniMoveIntoPosition(_currentZoombini, 0.8f);
			}
			else {
				_currentZoombini = _introDestinationGroup.GetLastZoombiniController() as ZoombiniController;
				_introDestinationGroup.Remove(_currentZoombini);
				_deliveryStartDestintionGroup.AddToNextAvailable(_currentZoombini);
				_deliveryStartDestintionGroup.OneZoombiniMoveIntoPosition(_currentZoombini, 0.8f);
			}

			// With autoContinue false, the main queue holds until this tween handler calls
			// ContinueExecution, and only then is input enabled for the next entree.
			_currentZoombini.zoombiniTweenComplete += () => {
				action1.ContinueExecution();
				_currentZoombini.SetOrientation(Orient.RIGHT);
				// Clears the handlers so this one does not run again on the zoombini's next tween.
				_currentZoombini.ClearOnTweenCompleteEvent();
				SetAllowPuzzleInput(true);
				if (!_animationEndLogged) {
					ZMBLogData newData = new ZMBLogData (ZMBLogEventType.ANIMATION_END);
					MainController.Instance.DataArcadeLog(newData);
					_animationEndLogged = true;
				}
			};
		};

		action1.autoContinue = false;
		seq.AddDataToQueue(action1);
		return seq;
	}

	/// <summary>
	/// Queues the toss: the entree jumps to the toss start and plays "pizzaToss" in step with the
	/// zoombini's own "pizzaToss". When the entree animation ends, a short delay, a possible walk
	/// and the troll reactions are queued, and the queue is restarted.
	/// </summary>
	public void ThrowToStone(GameObject entreeToAttach) {
		EventSequence_Action zoombiniReadyAction = EventSequence_Action.GetNewAction();
		zoombiniReadyAction.name = "Throw Entree To Rock";
		zoombiniReadyAction.actionToExecute = () => {
			_workingEntree.transform.position = _rockPizzaTossStartPosition.transform.position;

			CustomZoombiniAnimationSync pizzaFlySync = BuildPizzaSync("pizzaToss");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(pizzaFlySync, 20, () => {
				// Every troll gets a new bout of enthusiasm with the new entree
				EventSequence_TimeDelay trollEnthusasitcDelay = EventSequence_TimeDelay.GetNewTimeDelay();
				trollEnthusasitcDelay.delay = 0.1f;

				EventSequence_Action pizzaLandedAction = EventSequence_Action.GetNewAction();
				pizzaLandedAction.name = "Walk to next troll";
				pizzaLandedAction.actionToExecute = () => {
					// The zoombini walks the "pathToStand2" path only when the first troll's
					// willHaveCorrectPizza flag is set.
					if (_trolls[0].willHaveCorrectPizza) {
						_currentZoombini.TweenAlongPath(iTweenPath.GetPath("pathToStand2"), _currentZoombini.LastSlot, -1);
					}
				};

				_mainEventSequencer.AddDataToQueue(trollEnthusasitcDelay);
				_mainEventSequencer.AddDataToQueue(pizzaLandedAction);
				// GenerateTrollReactions runs only when the toss ends, so it reads _workingEntree
				// and the troll state at that moment.
				_mainEventSequencer.AddSequenceToSequencer(GenerateTrollReactions());
				_mainEventSequencer.StartQueue();
			});

			CustomZoombiniAnimationSync zoombiniFlySync = BuildZoombiniSync("pizzaToss");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(zoombiniFlySync, 20);
		};
		_mainEventSequencer.AddDataAndStart(zoombiniReadyAction);
	}

	private void LerpToPosition(Transform transformToMove, Vector3 finalPosition, float lerpSpeed) {
		StartCoroutine(DoLerpToPosition(transformToMove, finalPosition, lerpSpeed));
	}

	/// <summary>
	/// Advances lerpSpeed fractions of the way per second, so a speed of 2 takes about half a
	/// second. The final assignment lands exactly on finalPosition, because the last step inside
	/// the loop stops short of 1.
	/// </summary>
	private IEnumerator DoLerpToPosition(Transform transformToMove, Vector3 finalPosition, float lerpSpeed) {
		float lerpPerc = 0f;

		Vector3 startPosition = transformToMove.transform.position;
		while (lerpPerc < 1) {
			transformToMove.transform.position = Vector3.Lerp(startPosition, finalPosition, lerpPerc);
			lerpPerc += Time.deltaTime * lerpSpeed;
			yield return 0;
		}

		transformToMove.transform.position = finalPosition;
	}

	/// <summary>
	/// Sends a zoombini with an pizza to the pizza troll
	/// </summary>
	public void SendDeliveryZoombini(GameObject entreeToAttach) {

		// Takes the first zoombini at the delivery start; if there is none, nothing is queued or
		// animated.
		ZoombiniController deliveryZoombini = _deliveryStartDestintionGroup.GetFirstZoombiniController() as ZoombiniController;
		if (deliveryZoombini != null) {
			_deliveryStartDestintionGroup.Remove(deliveryZoombini);
			_deliveryEndDestinationGroup.AddToNextAvailable(deliveryZoombini);

			// Zoombini walks with pizza
			EventSequence_PauseUntilEvent pause3 = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			pause3.name = "Pause Until Zoombini Moved to Delivery";
			// The pause is queued before the animations start, and the end of the entree animation
			// releases it, which holds back the toss that PizzaLanded queues next.
			_mainEventSequencer.AddDataToQueue(pause3);
			CustomZoombiniAnimationSync zoombiniWalkPizzaSync = BuildZoombiniSync("walkWithPizza");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(zoombiniWalkPizzaSync, 15);

			// Pizza walks with zoombini
			CustomZoombiniAnimationSync pizzaGoingHomeSync = BuildPizzaSync("walkWithPizza");
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(pizzaGoingHomeSync, 15, pause3.ContinueExecution);

		}
	}

	/// <summary>
	/// Only zoombinis still in the intro group cheer.
	/// </summary>
	public void PlayZoombiniCheer(bool playSFX) {
		CelebrationController.Instance.DoCelebration(_introDestinationGroup.Occupants, playSFX);
	}

	public void StopZoombiniCheer() {
		CelebrationController.Instance.HaltCelebration();
	}

	/// <summary>
	/// Builds one round's reactions. Trolls are checked in index order, skipping satisfied ones,
	/// and the first exact match accepts and ends the loop, so later trolls see nothing this round.
	/// An almost-correct entree makes a troll ask for more, or play its repeat clip. A wrong one
	/// makes it reject. Afterwards the method queues a toss if nobody accepted, a warning or eject
	/// punch based on the try count, and the next-zoombini step.
	/// </summary>
	private EventSequencer GenerateTrollReactions() {
		EventSequencer seq = EventSequencer.GetNewSequencer();

		PizzaPassTroll troll = null; 
		PizzaPassTroll acceptingTroll = null; 

		string entreeID = _workingEntree.Entree.ToDataArcadeString();
		// The instance id is looked up once and reused by every log entry of this round.
		string entreeInstanceID = _entreeMachineController.GetInstanceIDOfEntree(entreeID).ToString();

		for (int i = 0; i < _activeTrolls; ++i) {
			if (_trolls[i].hasCorrectPizza) {
				continue; //If this is for the one that already got the entree, skip.
			}

			ZMBLogData data = new ZMBLogData(ZMBLogEventType.TROLL_ACCEPTS);
			data.eventData["troll"] = "Arno";
			// The troll's log name comes from its subclass; any other type keeps the default name.
			if (_trolls[i] is PizzaPassTrollWilla) {
				data.eventData["troll"] = "Willa";
			} else if (_trolls[i] is PizzaPassTrollShyler) {
				data.eventData["troll"] = "Shyler";
			}
			data.eventData["objectID"] = entreeID;
			data.eventData["instanceID"] = entreeInstanceID;
			data.eventData["location"] = ((int)ZMBLogLocation.MEAL_DELIVERY).ToString();
			/*
			 * TROLL ACCEPTS
			 *  Troll will continuously ask for the entree until 2+ trolls have the right one
			 */
			if (PizzaPassEntree.IsExactlyCorrect(_trolls[i].PreferedEntree, _workingEntree.Entree)) {
				// Log it
				EventSequence_Action logAction = EventSequence_Action.GetNewAction();
				logAction.name = "LogAcceptance";
				logAction.actionToExecute = () => { MainController.Instance.DataArcadeLog(data); };
				seq.AddDataToQueue(logAction);

				acceptingTroll = _trolls[i];
				EventSequence_PlayMovieClipRange acceptreit = BuildMovieClipItem(acceptingTroll.GetRandomAccept());
				acceptreit.name = "Exact Entree for " + acceptingTroll.name;
				acceptreit.animationController = acceptingTroll; //maybe not necessary
				seq.AddDataToQueue(acceptreit);
				// Set while the sequence is built, not when the clip plays, so the
				// QueueNextZoombini call at the end already counts this troll as satisfied.
				acceptingTroll.hasCorrectPizza = true;
				seq.AddSequenceToSequencer(acceptingTroll.GetReturnToRockSequence(_workingEntree));

				EventSequence_Action niceZoom = EventSequence_Action.GetNewAction();
				niceZoom.name = "PlayZoombiniCheer";
				niceZoom.actionToExecute = () => { PlayZoombiniCheer(false); };

				EventSequence_Action madTroll = EventSequence_Action.GetNewAction();
				madTroll.name = "Set Troll Satisfied";
				// willHaveCorrectPizza is set only when this queued action runs; ThrowToStone
				// reads it on later rounds.
				madTroll.actionToExecute = () => { acceptingTroll.willHaveCorrectPizza = true; };
				seq.AddDataToQueue(madTroll);
				seq.AddDataToQueue(niceZoom);
				// The break skips GiveEntree, so the accepting troll is not handed the entree.
				break;
			}
			/*
			 * TROLL REJECTS - MORE TOPPING ONLY
			 *  Have troll ask for more toppings
			 */

			if (PizzaPassEntree.IsAlmostCorrect(_trolls[i].PreferedEntree, _workingEntree.Entree)) {
				data.eventType = ZMBLogEventType.TROLL_WANTS_MORE;
				data.eventData["reason"] = PizzaPassEntree.GetMissingToppingsString(_trolls[i].PreferedEntree, _workingEntree.Entree);
				// Log it
				EventSequence_Action logAction = EventSequence_Action.GetNewAction();
				logAction.name = "LogMore";
				logAction.actionToExecute = () => { MainController.Instance.DataArcadeLog(data); };
				seq.AddDataToQueue(logAction);

				// Remembers the first almost-correct troll, which tosses the entree onto its rock
				// if nobody accepts.
				if (troll == null) {
					troll = _trolls[i];
				}

				if (_trolls[i].IsThisEntreeRepeat(_workingEntree.Entree)) {
					EventSequence_PlayMovieClipRange almostLikeQuickReit = BuildMovieClipItem(_trolls[i].GetRandomRepeat());
					almostLikeQuickReit.name = "Repeat Entree for " + _trolls[i].name;
					almostLikeQuickReit.animationController = _trolls[i]; //maybe not necessary
					seq.AddDataToQueue(almostLikeQuickReit);
				}
				else {
					EventSequence_PlayMovieClipRange almostLikeQuickReit = BuildMovieClipItem(_trolls[i].GetRandomMoreTopping());
					almostLikeQuickReit.name = "Almost Correct Entree for " + _trolls[i].name;
					almostLikeQuickReit.animationController = _trolls[i]; //maybe not necessary
					seq.AddDataToQueue(almostLikeQuickReit);
				}

			}

			// ... OR TROLL REJECTS - DISLIKE TOPPING 
			if (PizzaPassEntree.IsWrong(_trolls[i].PreferedEntree, _workingEntree.Entree)) {
				data.eventType = ZMBLogEventType.TROLL_DISLIKES_SOMETHING;
				data.eventData["reason"] = PizzaPassEntree.GetOffendingToppingsString(_trolls[i].PreferedEntree, _workingEntree.Entree);
				// Log it
				EventSequence_Action logAction = EventSequence_Action.GetNewAction();
				logAction.name = "LogDislike";
				logAction.actionToExecute = () => { MainController.Instance.DataArcadeLog(data); };
				seq.AddDataToQueue(logAction);

				EventSequence_PlayMovieClipRange wrongEntreeReit = BuildMovieClipItem(_trolls[i].GetRandomReject());
				wrongEntreeReit.name = "Wrong Entree for " + _trolls[i].name;
				wrongEntreeReit.animationController = _trolls[i]; //maybe not necessary
				seq.AddDataToQueue(wrongEntreeReit);
			}

			// Each unsatisfied troll that was checked without accepting is handed the entree.
			_trolls[i].GiveEntree(_workingEntree.Entree);
		}

		PizzaPassTroll rejectedTroll = null;
		bool goingToPit = false;

		/************************
		 * ZOOMBINI REMOVAL SECTION *
		 ***********************/

		if (troll == null) {
			if (acceptingTroll == null) {
				PizzaPassTroll trollGoingHome = GetLastAvailableTroll(); //The troll that is going to be left at home;
				rejectedTroll = trollGoingHome;
				goingToPit = true;
			}
		} else {
			if (acceptingTroll == null) {
				rejectedTroll = troll;
				goingToPit = false;
			}
		}

		if (rejectedTroll != null) {
			ZMBLogData tossData = new ZMBLogData(ZMBLogEventType.TROLL_REJECTS_DELIVERY);
			tossData.eventData["troll"] = "Arno";
			if (rejectedTroll is PizzaPassTrollWilla) {
				tossData.eventData["troll"] = "Willa";
			} else if (rejectedTroll is PizzaPassTrollShyler) {
				tossData.eventData["troll"] = "Shyler";
			}
			tossData.eventData["objectID"] = entreeID;
			tossData.eventData["instanceID"] = entreeInstanceID;
			tossData.eventData["location"] = ((int)ZMBLogLocation.MEAL_PIT).ToString();
			// The location is the pit unless the troll tosses onto its own rock, in which case
			// that troll's rock is logged.
			if (!goingToPit) {
				tossData.eventData["location"] = ((int)ZMBLogLocation.ARNO_ROCK).ToString();
				if (rejectedTroll is PizzaPassTrollWilla) {
					tossData.eventData["location"] = ((int)ZMBLogLocation.WILLA_ROCK).ToString();
				} else if (rejectedTroll is PizzaPassTrollShyler) {
					tossData.eventData["location"] = ((int)ZMBLogLocation.SHYLER_ROCK).ToString();
				}
			}
			EventSequence_Action logAction = EventSequence_Action.GetNewAction();
			logAction.name = "LogToss";
			logAction.actionToExecute = () => { MainController.Instance.DataArcadeLog(tossData); };
			seq.AddDataToQueue(logAction);
			// The toss sequence is given this pause's ContinueExecution, and the pause is queued
			// after it, so the round waits for the toss to finish.
			EventSequence_PauseUntilEvent pauseTillComplete = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			if (goingToPit) {
				seq.AddSequenceToSequencer(rejectedTroll.GetTossEntreeToPitSequence(_workingEntree, pauseTillComplete.ContinueExecution));
			} else {
				seq.AddSequenceToSequencer(rejectedTroll.GetTossEntreeToRockSequence(_workingEntree, pauseTillComplete.ContinueExecution));
			}
			seq.AddDataToQueue(pauseTillComplete);
		}

		/************************
		 * ZOOMBINI REMOVAL SECTION END *
		 ***********************/

		if (acceptingTroll == null) {
			// Only rounds with no acceptance count as tries.
			_currentTries++; //There has to be atleast 1 troll if there is an acceptence I would think, but there are no failures.
		}
		// Zoombini is removed / kicked / lost
		if (_currentTries >= (_triesBeforePenalty + 1) && acceptingTroll == null) {
			PizzaPassTroll sayingNoToZoombini = GetFirstAvailableTroll();
			_lostZoombinis.Add(_currentZoombini.Data.id);

			CustomZoombiniAnimationSync custZmbAni = BuildZoombiniSync("punch2");
			EventSequence_PauseUntilEvent espue = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			EventSequencer punchesequencer = sayingNoToZoombini.GetPunchSequence(() => {
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(custZmbAni, 15, () => {

					// Hides the zoombini and sets _currentZoombini to null, which makes the next
					// QueueNextZoombini action take a new one from the intro group.
					_currentZoombini.gameObject.SetActive(false);
					_deliveryEndDestinationGroup.Remove(_currentZoombini);
					Debug.Log("SetZoombiniNull");
					_currentZoombini = null;
					espue.ContinueExecution();
				});
			});
			seq.AddSequenceToSequencer(punchesequencer);
			seq.AddDataToQueue(espue);

			// Built now, before the punch callback sets _currentZoombini to null; moving this into
			// a queued action would make it read null.
			ZMBLogData eject = new ZMBLogData (ZMBLogEventType.ZOOMBINI_EJECTED);
			eject.eventData["objectID"] = _currentZoombini.Data.ToDataArcadeString();

			List<Zoombini> allZoombiniData = _introDestinationGroup.GetDataForAll();
			allZoombiniData.Add(_currentZoombini.Data);
			// Duplicates are counted across the intro group's zoombinis plus this one.
			eject.eventData["instanceID"] = Zoombini.CountDuplicates (_currentZoombini.Data, allZoombiniData).ToString();

			eject.eventData["location"] = ((int)ZMBLogLocation.MEAL_DELIVERY).ToString();
			// The reason carries the try count, e.g. "Incorrect_7".
			eject.eventData["reason"] = "Incorrect_" + _currentTries.ToString();
			eject.eventData["cohortID"] = _currentZoombini.Data.GetCohortID();

			// Log it
			EventSequence_Action logAction = EventSequence_Action.GetNewAction();
			logAction.name = "LogEject";
			logAction.actionToExecute = () => { MainController.Instance.DataArcadeLog(eject); };
			seq.AddDataToQueue(logAction);
		}
		//gentler troll plays if first-time try of the guy.
		if (_currentTries == _triesBeforePenalty && acceptingTroll == null) {
			// The first unsatisfied troll gives a soft punch, followed by a 2-second delay, and
			// the zoombini stays in play.
			PizzaPassTroll warningTroll = GetFirstAvailableTroll();
			CustomZoombiniAnimationSync custZmbAni = BuildZoombiniSync("punchSoft");
			EventSequencer punchsequencerwarning = warningTroll.GetPunchSequence(() => {
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(custZmbAni, 15);
			});
			seq.AddSequenceToSequencer(punchsequencerwarning);

			EventSequence_TimeDelay warntimeDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			warntimeDelay.delay = 2f;
			seq.AddDataToQueue(warntimeDelay);
		}

		// Built after the try handling, so it sees any ejection or acceptance from this round, and
		// it may return the ending sequence instead.
		seq.AddSequenceToSequencer(QueueNextZoombini());
		return seq;
	}

	/// <summary>
	/// Builds a clip-range item that plays from clipStart to clipStart plus "_end", e.g. "clip" to
	/// "clip_end", and uses that end frame as the action frame too. A null name logs an error and
	/// returns null.
	/// </summary>
	private EventSequence_PlayMovieClipRange BuildMovieClipItem(string clipStart) {

		if(clipStart == null) {
			Debug.LogError("Got a null clipstart string~!");
			return null;
		}

		EventSequence_PlayMovieClipRange seq = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();

		string startClip = clipStart;
		string endClip = string.Format("{0}{1}", clipStart, "_end");

		seq.startFrameName = startClip;
		seq.endFrameName = endClip;
		seq.actionFrameName = endClip;

		return seq;
	}

	/// <summary>
	/// Checks whether the puzzle has ended, by failure or by all trolls being satisfied.
	/// </summary>
	/// <returns>The ending sequence, or null if the puzzle goes on.</returns>
	private EventSequencer CheckForPuzzleComplete() {
		// Starts true and is ANDed below with each troll's flag. On the failure path the method
		// returns before that with the flag still true, so SetAllowPuzzleInput keeps input off
		// from then on.
		isPuzzleComplete = true;

		// Check for puzzle ended by removal of zoombini
		if (RemainingZoombinis <= _puzzleFailureZoombiniCount) {
			_isFailed = true;
			return PuzzleFail();
		}

		// Check for puzzle ended by trolls satisfied
		for (int i = 0; i < _trolls.Count; ++i) {
			// Filters by activeInHierarchy rather than by _activeTrolls, so any troll object that
			// is active in the scene must be satisfied.
			if (!_trolls[i].gameObject.activeInHierarchy) { // Ignore the trolls that are not active
				continue;
			}
			isPuzzleComplete &= _trolls[i].hasCorrectPizza;
		}

		if (isPuzzleComplete) {
			_isComplete = true;
			return PuzzleComplete();
		}

		return null;
	}

	/// <summary>
	/// A single action. It plays the cheer, moves every delivery group and the intro group into the
	/// exit groups, enables the exit arrow, and starts each active troll's eating sequence. The
	/// last troll's eating sequence also gets an action that restarts the main queue and calls
	/// PuzzleEnd.
	/// </summary>
	private EventSequencer PuzzleComplete() {
		EventSequencer seq = EventSequencer.GetNewSequencer();

		EventSequence_Action madToMapAction = EventSequence_Action.GetNewAction();
		madToMapAction.name = "PuzzleCompleteActions";
		madToMapAction.actionToExecute = () => {
			PlayZoombiniCheer(true); 
			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryStartDestintionGroup, true);
			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryReturnDestintionGroup, true);
			_exitDestinationGroupForDelivery.TransferInEntireGroup(_deliveryEndDestinationGroup, true);
			_exitDestinationGroup.TransferInEntireGroup(_introDestinationGroup, true);
			_exitDestinationGroup.SetSortingType(DestinationGroup.SortingType.NONE);

			// Lower their lastslot so thats not in the same position as the baby trolls (in case there are no lost zoombinis)
			foreach (ZoombiniController zc in _exitDestinationGroup.Occupants) {
				if(zc == null) {
				} else {
					zc.LastSlot = -1;
				}
			}

			HUDController.Instance.EnableArrow(true);
			_currentZoombini.zoombiniTweenComplete += () => {
				// We're only doing this because we don't have an event for when the zoombinis arrive in the sled
			};

			Debug.Log("PP Success");

			for (int i = 0; i < _activeTrolls; ++i) {
				EventSequencer eatingSeq = _trolls[i].GetEatSequence();
				eatingSeq.StartQueue();
				if (i == _activeTrolls - 1) {
					EventSequence_Action endPuzzleOnLastTroll = EventSequence_Action.GetNewAction();
					endPuzzleOnLastTroll.name = "EndPuzzle";
					endPuzzleOnLastTroll.actionToExecute = () => {
						EventSequence_Action action1 = EventSequence_Action.GetNewAction();
						action1.name = "PrepareToSendZoombinisOffScreen";
						action1.actionToExecute = () => {
						};
						_mainEventSequencer.AddDataToQueue(action1);
						_mainEventSequencer.StartQueue();
						PuzzleEnd();
					};
					eatingSeq.AddDataAndStart(endPuzzleOnLastTroll);
				}
			}
		};
		seq.AddDataToQueue(madToMapAction);

		return seq;
	}

	private EventSequencer PuzzleFail() {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		return seq;
	}

	/// <summary>
	/// Plays the lose narration if any zoombini was ejected and the success narration otherwise,
	/// then turns input off.
	/// </summary>
	private void PuzzleEnd() {
		Debug.Log("PP End");
		if (_lostZoombinis.Count > 0) {
			MainController.Instance.PlayNarratorLose(Module.PizzaPass);
		} else {
			MainController.Instance.PlayNarratorSucceed();
		}

		SetAllowPuzzleInput(false);
	}

	/// <summary>
	/// Wraps SetAllowPuzzleInput(b) in a queue action whose name carries the value, so it can be
	/// told apart when tracing.
	/// </summary>
	private EventSequence_Action GetESASetAllowPuzzleInput( bool b ) {
		EventSequence_Action setAllowPuzzleInputToFalseAction = EventSequence_Action.GetNewAction();
		setAllowPuzzleInputToFalseAction.name = "Set Allow Puzzle Input: " + b.ToString();
		setAllowPuzzleInputToFalseAction.actionToExecute = () => {
			SetAllowPuzzleInput(b);
		};
		return setAllowPuzzleInputToFalseAction;
	}

	/// <summary>
	/// Stores the request, forces it to false once isPuzzleComplete is set, and passes the stored
	/// value to subscribers, so a call with true after completion reports false.
	/// </summary>
	private void SetAllowPuzzleInput(bool b) {
		_allowPuzzleInput = b;
		if (isPuzzleComplete) {
			_allowPuzzleInput = false;
		}
		if (OnInputToggle != null) {
			OnInputToggle(_allowPuzzleInput);
		}
	}

	/// <summary>
	/// Returns the active troll with the lowest index that still lacks its entree, or null if all
	/// are satisfied; punches use it.
	/// </summary>
	private PizzaPassTroll GetFirstAvailableTroll() {
		for (int i = 0; i < _activeTrolls; ++i) {
			if (!_trolls[i].hasCorrectPizza) {
				return _trolls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Same search from the highest index down; pit tosses use it.
	/// </summary>
	private PizzaPassTroll GetLastAvailableTroll() {
		for (int i = _activeTrolls - 1; i >= 0; --i) {
			if (!_trolls[i].hasCorrectPizza) {
				return _trolls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The animation data path is "zmb_PizzaPass_" plus the name of the current zoombini's FEET
	/// trait, so each feet type has its own animations; this needs a non-null _currentZoombini.
	/// </summary>
	private CustomZoombiniAnimationSync BuildZoombiniSync(string animationName) {
		string subPath = "zmb_PizzaPass_";

		subPath += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, _currentZoombini.Data.GetTraitValue(ZoombiniAttributes.FEET)];

		CustomZoombiniAnimationSync cza = new CustomZoombiniAnimationSync();
		cza.SetSyncedZoombiniController(_currentZoombini);
		cza.LoadDataForAnimation(subPath, animationName, true);
		return cza;
	}

	/// <summary>
	/// Uses "pizza_" with the same feet name, so the entree's motion matches the zoombini's feet
	/// variant while it animates _workingEntree.
	/// </summary>
	private CustomZoombiniAnimationSync BuildPizzaSync(string animationName) {
		string subPath = "pizza_";

		subPath += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET, _currentZoombini.Data.GetTraitValue(ZoombiniAttributes.FEET)];

		CustomZoombiniAnimationSync cza = new CustomZoombiniAnimationSync();
		cza.SetSyncedGameObject(_workingEntree.gameObject);
		cza.LoadDataForAnimation(subPath, animationName, true);
		return cza;
	}

	// Assumes all remaining zoombinis are departing; must be done before OnExitHUDArrow()
	private void LogPuzzleExit() {
		// The reason comes from the ejected count: 0 gives SUCCESSFULLY_MOVED_ALL, fewer than
		// started gives SUCCESSFULLY_MOVED_SOME, and all gives ALL_EJECTED; e.g. 16 started and 3
		// lost logs SOME with 13 departing.
		ZMBLogData data = new ZMBLogData (ZMBLogEventType.PUZZLE_EXIT);

		if (_lostZoombinis.Count == 0) {
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		} else {
			if (_lostZoombinis.Count < _puzzleStartZoombiniCount)
				data.eventData ["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString ();
			else if (_lostZoombinis.Count == _puzzleStartZoombiniCount)
				data.eventData ["reason"] = ZMBLogExitReason.ALL_EJECTED.ToString ();
		}

		data.eventData ["numZoombinisDeparting"] = (_puzzleStartZoombiniCount - _lostZoombinis.Count).ToString ();
		data.eventData ["leftBehindCount"] = "0";
		data.eventData ["ejectedCount"] = _lostZoombinis.Count.ToString ();
		MainController.Instance.DataArcadeLog(data);
	}

	// Assumes all remaining zoombinis are staying behind
	public override void LogLocationQuit(bool appQuit = false) {
		base.LogLocationQuit(appQuit);

		// In practice mode, or when the puzzle is neither complete nor failed, this logs a quit
		// with every zoombini not yet ejected counted as left behind. Otherwise the normal exit is
		// logged. An app quit changes the reason to QUIT_GAME.
		if ((int)DataManager.Instance.CurrentUserData.currentPuzzleMode == (int)PuzzleMode.PRACTICE || (!_isComplete && !_isFailed)) {
			ZMBLogData data = new ZMBLogData (ZMBLogEventType.PUZZLE_EXIT);
			data.eventData ["numZoombinisDeparting"] = "0";
			data.eventData ["leftBehindCount"] = (_puzzleStartZoombiniCount - _lostZoombinis.Count).ToString ();
			data.eventData ["ejectedCount"] = _lostZoombinis.Count.ToString ();
			data.eventData ["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString ();

			if (appQuit)
				data.eventData ["reason"] = ZMBLogExitReason.QUIT_GAME.ToString ();

			MainController.Instance.DataArcadeLog(data);
		} else {
			LogPuzzleExit ();
		}
	}
}
