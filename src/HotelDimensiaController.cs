/*
 * Runs a grid-of-doors puzzle. Start builds a controller for each Zoombini that DataManager
 * supplies and parks them in the intro group. It also sizes the door grid for the puzzle level and
 * picks random trait rules. PostStart logs the start and plays a two-part squirrel intro, which a
 * mouse click can skip. A Zoombini dropped on a door is judged by the door grid: an accepted one
 * walks inside, and a rejected one falls beneath the door and costs one turn on the clock. The
 * current drop is carried through the accept and reject coroutines in the shared
 * _animatingZoombini and _animatingDoor fields, and play ends when the main group empties or the
 * turns run out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HotelDimensiaController : ModuleControllerBase
{
	#region fields

	/// <summary>
	/// Puzzle data for every Zoombini in this puzzle, in the order DataManager returned it; trait
	/// rules, duplicate counts and exit totals are all computed from this list.
	/// </summary>
	List<Zoombini> _zoombinis;
	/// <summary>
	/// For each of the four traits, how many distinct values (0 to 5) occur among _zoombinis, as
	/// filled in by CountTraitRepresentation; SetPuzzleRules reads it to judge whether a trait can
	/// serve as a rule.
	/// </summary>
	Dictionary<ZoombiniAttributes, int> _traitCounts; //How many times the trait appears
	
	[SerializeField]
	DestinationGroup _introDestinationGroup;
	/// <summary>
	/// Its default value is PART_1, so Update treats a mouse release as skipping the intro from the
	/// first frame, before PlayIntroSequence has set anything.
	/// </summary>
	INTRO_STATE _introState;
	public enum INTRO_STATE { PART_1, PART_2, DONE };
	
	[SerializeField]
	DestinationGroup _mainDestinationGroup;
	[SerializeField]
	SquirrelController _squirrel;
	GameObject _currentBackground;
	
	/// <summary>
	/// Both grid sizes are overwritten per level by InitDoors before being passed to _doors.Init;
	/// level 0 uses a single row.
	/// </summary>
	int _num_rows = 5;
	int _num_cols = 5;
	int _puzzleLevel;
	
	bool _useHallways = false;
	bool _useBarriers = false;
	/// <summary>
	/// Filled only at puzzle level 2, then sorted ascending; the handlers compare a Zoombini's
	/// LastKnownLocation, cast to int, against it to log a location as BARRED_DOOR plus its door
	/// number.
	/// </summary>
	List<int> _barredDoorNumbers = new List<int>(); // references _doors.GetDataArcadeLocationForDoor(i, j, 0)
	
	[SerializeField]
	DoorGridController _doors;
	/// <summary>
	/// The Zoombini and door of the drop currently being resolved; set in OnZoombiniDropped and
	/// read by the accept and reject coroutines, with dragging kept off until that sequence
	/// re-enables it.
	/// </summary>
	ZoombiniController _animatingZoombini;
	DoorController _animatingDoor;
	
	/// <summary>
	/// One entry per column (5), or per hallway index at level 3 (25), tracking rejected Zoombinis
	/// that have fallen beneath a door so later falls can push them aside.
	/// </summary>
	List<UnderDoorSpots> _underDoorsSpots;
	
	/// <summary>
	/// Up to three stacked positions below a door: the most recent arrival sits under it, and the
	/// previous one is moved to near, or to far when near is taken.
	/// </summary>
	class UnderDoorSpots
	{
		public ZoombiniController under;
		public ZoombiniController near;
		public ZoombiniController far;
		
		public bool ContainsZC(ZoombiniController zc) { return (under == zc || near == zc || far == zc); }
	}
	
	[SerializeField]
	ClockController _clock;
	[SerializeField]
	List<int> _dayLengthPerLevel; // One for each puzzle level, expressing quantity of zoombinis permitted to pass through doors before the game ends.
	/// <summary>
	/// Remaining turns: starts at the level's day length and drops by one for each rejected
	/// Zoombini only; accepted and barred-door drops cost nothing, and zero ends play.
	/// </summary>
	int _timeOfDay;
	
	/// <summary>
	/// The first HUD arrow press starts the exit sound and sets this; a second press while it plays
	/// exits immediately instead of waiting for the sound's callback.
	/// </summary>
	bool _exitMusicInProgress;
	/// <summary>
	/// Guards ExitPuzzle so the sound callback and an early second arrow press log PUZZLE_EXIT and
	/// call PuzzleDone only once.
	/// </summary>
	bool _puzzleExited;
	/// <summary>
	/// Last logged Data1 to Data4 values; created by LogPuzzleStart, then compared and replaced by
	/// LogRefreshSolution.
	/// </summary>
	Dictionary<string, string> _solutionAttributes;
	
	public enum GAME_MODE
	{
		Intro,
		Game
	}
	
	#endregion
	
	
	void Start()
	{
		// When this is not the main scene nothing below runs, so no Zoombinis, doors, rules or
		// under-door spots are created.
		if(CheckForMainScene() == false)
		{
			// We're not loading the main scene
			return;
		}
		
		_puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
		
		HUDController.Instance.EnableArrow(false);
		HUDController.Instance.onArrowButton += new HUDController.HUDEvent(OnHUDArrow);
		// Throws if the serialized list has too few entries for the current level number.
		_timeOfDay = _dayLengthPerLevel[_puzzleLevel];
		
		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
		
		int zbCount = _zoombinis.Count;
		
		GameObject prefabZmb = (GameObject)Resources.Load ("Main/ZoombiniController");
		
		for(int i=0; i<zbCount; i++)
		{
			//Instantiate our Zoombini
			GameObject zbGameObj = (GameObject)Instantiate(prefabZmb);
			ZoombiniController zbController = zbGameObj.GetComponent<ZoombiniController>();
			
			//Make sure there's a parent
			zbController.gameObject.transform.parent = this.gameObject.transform;
			
			//Init his appearance
			Zoombini zombini = _zoombinis[i]; // Passed into DataManager.GetZoombinisForPuzzle
			zbController.InitWithData(zombini);
			
			zbController.zoombiniPickedUp += OnZoombiniPickedUp;
			zbController.zoombiniDropped += OnZoombiniDropped;
			zbController.zoombiniWalking += OnZoombiniWalking;
			zbController.IdleAllowed = false;
			
			//Add him to a destination
			_introDestinationGroup.AddToNextAvailable(zbController);
			_introDestinationGroup.SnapIntoPosition(zbController);
			zbController.gameObject.transform.localScale = new Vector3(0.62f, 0.62f, 1f);
			
			// The start area is the baseline location that pickup and drop logging reports as
			// previousLocation until a Zoombini reaches a door.
			zbController.LastKnownLocation = ZMBLogLocation.PUZZLE_START_AREA;
		}
		
		// InitDoors sizes the grid before SetPuzzleRules assigns rule traits and, at level 2,
		// marks barred doors by row and column in it.
		InitDoors();
		SetPuzzleRules();
		
		// Dragging stays off through the intro; OnIntro2Done or CancelIntro turns it on.
		this.EnableDragging(false);

		//Now setup the visuals for the puzzle
		this.SetupIntroView();
		
		_doors.SetDoorsForMode(GAME_MODE.Intro);
		_clock.SetDisplayForGameMode(GAME_MODE.Intro, _puzzleLevel);
		_clock.max_time = _timeOfDay;
		_clock.SetTime(_timeOfDay, false);
		
		// The count matches the index BeginRejectSequence uses: a door's columnIndex (0 to 4)
		// normally, its hallwayIndex at level 3.
		int numSpots = 5;
		if(_puzzleLevel == 3)
		{
			numSpots = 25;
		}
		
		_underDoorsSpots = new List<UnderDoorSpots>();
		
		for(int i=0; i< numSpots; i++)
		{
			_underDoorsSpots.Add(new UnderDoorSpots());
		}
	}
	
	
	/// <summary>
	/// Runs after the base class's own PostStart finishes; the start log needs the rules and barred
	/// doors chosen in Start, and the intro begins only after it.
	/// </summary>
	protected override IEnumerator PostStart()
	{
		yield return StartCoroutine(base.PostStart());
		
		foreach(ZoombiniController zc in _introDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		_doors.InitAppearance();
		
		LogPuzzleStart();
		
		PlayIntroSequence();
	}
	
	/// <summary>
	/// Logs the puzzle start with the current solution as Data1 to Data4 and keeps those values in
	/// _solutionAttributes as the baseline for later refresh logs.
	/// </summary>
	private void LogPuzzleStart()
	{
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		// The stored highest level is incremented by one before logging.
		data.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.HotelDimensia) + 1).ToString();
		data.eventData["numZoombinisEntering"] = _zoombinis.Count.ToString();
		data.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
		
		_solutionAttributes = new Dictionary<string, string>();
		_solutionAttributes["Data1"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.COL);
		// Unused axes are logged as "."; rows count from level 1, and hallway cells only at level
		// 3.
		_solutionAttributes["Data2"] = ".";
		if(_puzzleLevel > 0)
		{
			_solutionAttributes["Data2"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.ROW);
		}
		_solutionAttributes["Data3"] = ".";
		if(_puzzleLevel > 2)
		{
			_solutionAttributes["Data3"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.CELL);
		}
		// Barred doors exist only at level 2; there the sorted numbers are joined with
		// underscores, so doors 3, 7 and 12 give BARRED_DOORS_3_7_12.
		_solutionAttributes["Data4"] = "BARRED_DOORS_NONE"; // "level 3" only
		if(_puzzleLevel == 2)
		{
			string prefix = "BARRED_DOORS_";
			string numsStr = string.Join("_", System.Array.ConvertAll<int, string>(_barredDoorNumbers.ToArray(), delegate(int x){return x.ToString();}));
			_solutionAttributes["Data4"] = prefix + numsStr;
		}
		
		foreach(KeyValuePair<string, string> kvp in _solutionAttributes)
		{
			data.eventData[kvp.Key] = kvp.Value; // "Data1", "Data2", "Data3", and "Data4"
		}
		
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Rebuilds Data1 to Data3 from the door grid's current solution and keeps Data4, since barred
	/// doors are set once. It logs REFRESH_SOLUTION only when at least one value differs from the
	/// stored snapshot, which it then replaces. It is called after each accepted move and reads
	/// _solutionAttributes, so LogPuzzleStart must have run first.
	/// </summary>
	private void LogRefreshSolution()
	{
		Dictionary<string, string> newSolutionAttributes = new Dictionary<string, string>();
		newSolutionAttributes["Data1"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.COL);
		newSolutionAttributes["Data2"] = ".";
		if(_puzzleLevel > 0)
		{
			newSolutionAttributes["Data2"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.ROW);
		}
		newSolutionAttributes["Data3"] = ".";
		if(_puzzleLevel > 2)
		{
			newSolutionAttributes["Data3"] = _doors.GetDataArcadeSolutionForAxis(HotelAxis.CELL);
		}
		newSolutionAttributes["Data4"] = _solutionAttributes["Data4"];
		
		bool changesFound = false;
		foreach(KeyValuePair<string, string> kvp in newSolutionAttributes)
		{
			if(_solutionAttributes[kvp.Key] != kvp.Value)
			{
				changesFound = true;
				break;
			}
		}
		
		if(changesFound == true)
		{
			ZMBLogData data = new ZMBLogData(ZMBLogEventType.REFRESH_SOLUTION);
			_solutionAttributes = newSolutionAttributes;
			foreach(KeyValuePair<string, string> kvp in _solutionAttributes)
			{
				data.eventData[kvp.Key] = kvp.Value; // "Data1", "Data2", "Data3", and "Data4"
			}
			
			MainController.Instance.DataArcadeLog(data);
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		// Any left-button release while the intro is running skips the rest of it.
		if(_introState != INTRO_STATE.DONE)
		{
			// If the mouse is clicked, skip the intro!
			if(Input.GetMouseButtonUp(0) == true)
			{
				CancelIntro();
			}
		}
	}
	
	void OnDestroy()
	{
		if(HUDController.Instance != null)
		{
			// Removing a newly built delegate works because delegates compare equal when they wrap
			// the same target and method.
			HUDController.Instance.onArrowButton -= new HUDController.HUDEvent(OnHUDArrow);
		}
	}
	
	#region event handlers	
	
	/// <summary>
	/// First press: freezes input, stops the music and plays the exit sound with ExitPuzzle as its
	/// completion callback.
	/// </summary>
	void OnHUDArrow()
	{
		if(_exitMusicInProgress == false)
		{
			_exitMusicInProgress = true;
			EnableDragging(false);
			MusicController.Instance.StopMusic();
			SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
		}
		else
		{
			// Oh it's on, just launch already!
			ExitPuzzle ();
		}
	}
	
	/// <summary>
	/// Logs the exit reason and counts, then hands the IDs of Zoombinis still in the main group to
	/// DataManager.PuzzleDone. Accepted Zoombinis were removed from that group when dropped, so
	/// rejected ones count as left behind. For 16 Zoombinis with 5 remaining and turns left, it
	/// logs SUCCESSFULLY_MOVED_SOME with 11 departing.
	/// </summary>
	private void ExitPuzzle()
	{
		if(_puzzleExited)
		{
			return;
		}
		_puzzleExited = true;
		List<int> leftBehindIDs = _mainDestinationGroup.GetIdsForAll();
		
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		if(leftBehindIDs.Count == 0)
		{
			// no zoombinis remaining in rooms
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		}
		else if(_timeOfDay == 0)
		{
			// zoombinis remain, but ran out of time
			data.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
		}
		else
		{
			// zoombinis remain, clicked the next arrow
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		
		data.eventData["numZoombinisDeparting"] = (_zoombinis.Count - leftBehindIDs.Count).ToString();
		data.eventData["leftBehindCount"] = leftBehindIDs.Count.ToString();
		data.eventData["ejectedCount"] = "0";
		MainController.Instance.DataArcadeLog(data);
		
		DataManager.Instance.PuzzleDone(leftBehindIDs);
	}
	
	/// <summary>
	/// Logs PUZZLE_EXIT when the player leaves through the base class's quit path rather than
	/// through the arrow.
	/// </summary>
	public override void LogLocationQuit(bool appQuit=false)
	{
		base.LogLocationQuit (appQuit);
		
		int zoombinisTotal = _zoombinis.Count;
		int leftBehindCount = _mainDestinationGroup.GetIdsForAll().Count;
		// zoombinisThatLeft counts those no longer in the main group. Practice mode, or Zoombinis
		// remaining with turns still left, is logged as if none departed, with every Zoombini
		// counted as left behind; the reason is QUIT_GAME when the application is quitting and
		// QUIT_TO_MAP otherwise.
		int zoombinisThatLeft = zoombinisTotal - leftBehindCount;
		
		// If the module was disabled, then the player has not yet seen the puzzle!
		// If nobody left the hotel, then the player has not yet seen the puzzle!
		// Let's not record the exit as if they had seen the puzzle!
		if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE
			|| (zoombinisThatLeft < zoombinisTotal && _timeOfDay != 0))
		{
			ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			data.eventData["numZoombinisDeparting"] = "0";
			data.eventData["leftBehindCount"] = zoombinisTotal.ToString();
			data.eventData["ejectedCount"] = "0";
			data.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
			if(appQuit == true)
			{
				data.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
			}
			MainController.Instance.DataArcadeLog(data);
		}
		else
		{
			// Reached when no Zoombini remains in the main group or the turns ran out. With 16
			// Zoombinis, none entered and turns at zero, the reason becomes
			// RAN_OUT_OF_TURNS_MOVED_NONE with 0 departing and 16 left behind.
			ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			if(_timeOfDay == 0)
			{
				if(zoombinisThatLeft > 0)
				{
					data.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
				}
				else
				{
					data.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_NONE.ToString();
				}
			}
			data.eventData["numZoombinisDeparting"] = zoombinisThatLeft.ToString();
			data.eventData["leftBehindCount"] = (zoombinisTotal - zoombinisThatLeft).ToString();
			data.eventData["ejectedCount"] = "0";
			MainController.Instance.DataArcadeLog(data);
		}
	}
	
	#endregion
		
	#region handle puzzle rules
	
	/// <summary>
	/// Picks random rule traits for columns, for rows (level 1 and up) and for hallways (level 3).
	/// It retries until the pick suits this group's trait variety, then stores the traits on the
	/// door grid. At level 2 it also bars doors behind which no Zoombini's trait combination falls.
	/// </summary>
	void SetPuzzleRules()
	{
		// Determine number of zoombinis per trait
		CountTraitRepresentation();
		
		ZoombiniAttributes attrib0 = ZoombiniAttributes.NONE;
		ZoombiniAttributes attrib1 = ZoombiniAttributes.NONE;
		ZoombiniAttributes attrib2 = ZoombiniAttributes.NONE;
		
		// CompareTo(false) turns true into 1 and false into 0, so this counts the traits that show
		// fewer than 5 distinct values; for example hair 3, eyes 5, nose 4, feet 2 gives 3, which
		// sets allowFullTraits.
		int fullTraits = (_traitCounts[ZoombiniAttributes.HAIR] < 5).CompareTo(false)
		               + (_traitCounts[ZoombiniAttributes.EYES] < 5).CompareTo(false)
		               + (_traitCounts[ZoombiniAttributes.NOSE] < 5).CompareTo(false)
		               + (_traitCounts[ZoombiniAttributes.FEET] < 5).CompareTo(false);
		bool allowFullTraits = fullTraits >= 3;
		
		// Same count for traits with fewer than 4 distinct values; with the example above it is 2
		// (hair and feet), so allowAllTraits stays false.
		int allTraits = (_traitCounts[ZoombiniAttributes.HAIR] < 4).CompareTo(false)
		              + (_traitCounts[ZoombiniAttributes.EYES] < 4).CompareTo(false)
		              + (_traitCounts[ZoombiniAttributes.NOSE] < 4).CompareTo(false)
		              + (_traitCounts[ZoombiniAttributes.FEET] < 4).CompareTo(false);
		bool allowAllTraits = allTraits >= 3;
		
		// Pick random traits until the chosen rule is valid for this level's zoombinis.
		
		bool valid_rule = false;
		do {
			
			//Get a valid trait for vertical or horizontal
			List<ZoombiniAttributes> all_traits = new List<ZoombiniAttributes>(){
					ZoombiniAttributes.HAIR, 
					ZoombiniAttributes.EYES, 
					ZoombiniAttributes.NOSE, 
					ZoombiniAttributes.FEET
				};
			// A fresh list on each pass lets Remove keep attrib0, attrib1 and attrib2 distinct.
			attrib0 = all_traits.GetRandomElement();
			
			//If doing anything but the intro, we need a vertical, too.
			if(_puzzleLevel > 0) {
				all_traits.Remove(attrib0);
				attrib1 = all_traits.GetRandomElement();
				
				if(_puzzleLevel == 3){
					all_traits.Remove(attrib1);
					attrib2 = all_traits.GetRandomElement();
				}
			}
			
			//Check to see if the two have representation that makes it a good choice, else discard and try again!
			switch(_puzzleLevel) {
				// Levels 0 and 1 accept any pick once allowFullTraits holds, and level 2 once
				// allowAllTraits holds. Otherwise the column trait, plus the row trait at levels 1
				// and 2, each need at least 4 distinct values present. Level 3 accepts the first
				// pick. The break inside each if leaves the switch, not the loop, which ends
				// through valid_rule.
				case 0: //horizontal only - All columns changed
					if(allowFullTraits == true)
					{
						valid_rule = true;
						break;
					}
					if(_traitCounts[attrib0] >= 4)
					{
						valid_rule = true;
					}
					break;
				case 1: //horizontal and vertical
					if(allowFullTraits == true)
					{
						valid_rule = true;
						break;
					}
					if(_traitCounts[attrib0] >= 4 && _traitCounts[attrib1] >= 4)
					{
						valid_rule = true;
					}
					break;
				case 2: //horizontal and vertical, but vertical harder because no barriers shown. Must have strong representation to help offset the harder challenge
					if(allowAllTraits == true)
					{
						valid_rule = true;
						break;
					}
					if(_traitCounts[attrib0] >= 4 && _traitCounts[attrib1] >= 4)
					{
						valid_rule = true;
					}
					break;
				case 3: //horizontal and vertical and hallways - no internal barriers!
					valid_rule = true;
					break;
			}
			
		}while(valid_rule == false);
		
		// Unused axes stay NONE: rows at level 0, hallways below level 3.
		_doors.horizontalAttribute = attrib0;
		_doors.verticalAttribute = attrib1;
		_doors.hallwayAttribute = attrib2;
		
		// The DebugText lines state the chosen rules in words.
		DebugText.Instance.SetText("Each column must have the same " + attrib0.ToString());
		if(_puzzleLevel > 0) {
			DebugText.Instance.AppendText("Each row must have the same " + attrib1.ToString());
			if(_puzzleLevel == 3)
			{
				DebugText.Instance.AppendText("Each hallway must have the same " + attrib2.ToString());
			}
		}
		
		// Barred doors and ordered traits - "Level 3" only (second medium level)
		if(_puzzleLevel == 2)
		{
			// Pick 0-4 of the 0-4 options, will be used for attrib0 (left to right)
			List<int> options0 = new List<int>() {0, 1, 2, 3, 4};
			// Shuffled, this list maps each attrib0 value to a column position: with the order 3,
			// 0, 4, 1, 2, a Zoombini whose value is 4 lands in column 2 because IndexOf returns 2.
			options0.Randomize();
			
			// Pick 0-4 of the 0-4 options, will be used for attrib1 (bottom to top)
			List<int> options1 = new List<int>() {0, 1, 2, 3, 4};
			// Likewise each attrib1 value maps to a row position, counted bottom to top.
			options1.Randomize();
			
			// To use the above order properly, we need this intermediary array
			List<List<int>> trait0Matches = new List<List<int>>();
			// A 5 by 5 table counting the Zoombinis in each row and column cell under those
			// orders.
			for(int i=0; i<_num_rows; i++)
			{
				trait0Matches.Add( new List<int>() {0, 0, 0, 0, 0} );
			}
			
			// Log matches
			foreach(Zoombini zombini in _zoombinis)
			{
				int attribValue = zombini.GetTraitValue(attrib0);
				int matrixBias = zombini.GetTraitValue(attrib1);
				
				int columnMatch = options0.IndexOf( attribValue );
				int rowMatch = options1.IndexOf( matrixBias );
				
				// Trait values must lie in 0 to 4, or IndexOf returns -1 and the indexing throws.
				trait0Matches[rowMatch][columnMatch]++;
			}
			
			// Figure out the zero or empty spots (barred spots available)
			List<List<int>> availableBarredDoors = new List<List<int>>();
			// Only cells with a count of zero become candidates for barring.
			for(int i=0; i<_num_rows; i++)
			{
				for(int j=0; j<_num_cols; j++)
				{
					if(trait0Matches[i][j] == 0)
					{
						availableBarredDoors.Add(new List<int>() {i, j});
					}
				}
			}
			
			// The int overload of Random.Range excludes its upper bound, so with 10 empty cells
			// this yields 1 to 9, and the cap then limits it to 8.
			int numBarredDoors = UnityEngine.Random.Range(1, availableBarredDoors.Count);
			numBarredDoors = Mathf.Min(numBarredDoors, 8); // just to be safe...
			
			// Pick the allowed numBarredDoors # of the available ones to actually become barred doors!
			availableBarredDoors.Randomize();
			for(int i=0; i<numBarredDoors; i++)
			{
				List<int> coordinates = availableBarredDoors[i];
				_doors.SetDoorBarred(coordinates[0], coordinates[1]);
				// The door's logging location number, which the pickup and drop handlers look up
				// to tag barred doors.
				_barredDoorNumbers.Add(_doors.GetDataArcadeLocationForDoor(coordinates[0], coordinates[1], 0));
			}
			
			// Sorting keeps the Data4 string in ascending door order.
			_barredDoorNumbers.Sort();
			
			string hstr = attrib0.ToString() + " order (left to right): ";
			for(int i=0; i<options0.Count; i++)
			{
				hstr += Zoombini.GetTraitName(attrib0, options0[i]);
				if(i < options0.Count-1)
				{
					hstr += ", ";
				}
			}
			string vstr = attrib1.ToString() + " order (bottom to top): ";
			for(int i=0; i<options1.Count; i++)
			{
				vstr += Zoombini.GetTraitName(attrib1, options1[i]);
				if(i < options1.Count-1)
				{
					vstr += ", ";
				}
			}
			DebugText.Instance.AppendText(hstr);
			DebugText.Instance.AppendText(vstr);
		}
	}
	
	/// <summary>
	/// Counts, per trait, how many of its five possible values appear at least once: a five-bin
	/// histogram per trait, then the number of non-empty bins. Hair values 0, 0, 2, 4 fill the bins
	/// as 2, 0, 1, 0, 1 and give a count of 3.
	/// </summary>
	void CountTraitRepresentation()
	{
		// Create dictionary to store count for each trait
		_traitCounts = new Dictionary<ZoombiniAttributes, int>();
		_traitCounts.Add(ZoombiniAttributes.HAIR, 0);
		_traitCounts.Add(ZoombiniAttributes.EYES, 0);
		_traitCounts.Add(ZoombiniAttributes.NOSE, 0);
		_traitCounts.Add(ZoombiniAttributes.FEET, 0);
		
		// Create dictionary to store trait place count for each trait
		Dictionary<ZoombiniAttributes, List<int>> arrTraits = new Dictionary<ZoombiniAttributes, List<int>>();
		arrTraits.Add(ZoombiniAttributes.HAIR, 	new List<int>() {0, 0, 0, 0, 0});
		arrTraits.Add(ZoombiniAttributes.EYES, 	new List<int>() {0, 0, 0, 0, 0});
		arrTraits.Add(ZoombiniAttributes.NOSE, 	new List<int>() {0, 0, 0, 0, 0});
		arrTraits.Add(ZoombiniAttributes.FEET, 	new List<int>() {0, 0, 0, 0, 0});
		
		foreach(Zoombini zb in _zoombinis)
		{
			// Each trait value indexes a five-entry list, so values outside 0 to 4 throw.
			arrTraits[ZoombiniAttributes.HAIR][zb.hair]++;
			arrTraits[ZoombiniAttributes.EYES][zb.eyes]++;
			arrTraits[ZoombiniAttributes.NOSE][zb.nose]++;
			arrTraits[ZoombiniAttributes.FEET][zb.feet]++;
		}
		
		// Parse loop for total appearance count
		foreach(KeyValuePair<ZoombiniAttributes, List<int>> kvp in arrTraits)
		{
			List<int> countList = kvp.Value;
			for(int i=0; i<countList.Count; i++)
			{
				if(countList[i] > 0)
				{
					_traitCounts[kvp.Key]++;
				}
			}
		}
	}
	
	#endregion
	
	
	#region utilities...
	/// <summary>
	/// Toggles dragging in both groups together with door inspection; the controller uses it to
	/// lock input during the intro and during each drop sequence.
	/// </summary>
	void EnableDragging(bool enable)
	{
		_introDestinationGroup.SetAllDraggable(enable);
		_mainDestinationGroup.SetAllDraggable(enable);
		_doors.SetInspectionEnabled(enable);
	}
	#endregion
	
	#region event handlers
	//Zoombini pickup unit
	
	void OnZoombiniPickedUp(ZoombiniController zc)
	{
		// Raises the carried Zoombini to the Foreground layer at order 100 so it draws over the
		// scene while dangling; ReturnToDefaultSortLayer and ReturnToDefaultSortOrder undo this
		// after a drop.
		zc.SetSortingLayer("Foreground", false);
		zc.SetSortingOrder(100, false);
		
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		_doors.PutAwayAllInspectedZoombinis();
		
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		data.eventData["objectID"] = zc.Data.ToDataArcadeString();
		// instanceID is Zoombini.CountDuplicates for this Zoombini's data within the puzzle's
		// group.
		data.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
		data.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		data.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		data.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
		// A Zoombini last seen at a barred door is logged as location BARRED_DOOR with the door
		// number in barredDoor; the start area is excluded before the list lookup.
		if(zc.LastKnownLocation != ZMBLogLocation.PUZZLE_START_AREA && _barredDoorNumbers.IndexOf((int)zc.LastKnownLocation) > -1)
		{
			data.eventData["location"] = ((int)(ZMBLogLocation.BARRED_DOOR)).ToString();
			data.eventData["barredDoor"] = ((int)(zc.LastKnownLocation)).ToString();
		}
		else
		{
			data.eventData["location"] = ((int)(zc.LastKnownLocation)).ToString();
		}
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Handles a drop in three ways: on a door, onto the area named StagingArea, or onto no target.
	/// Each path writes one DROP_OBJECT log, either inside the door branch or in the closing block.
	/// </summary>
	void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		data.eventData["objectID"] = zc.Data.ToDataArcadeString();
		data.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
		data.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 preciseLocation = zc.GetPreciseLocation();
		data.eventData["Zoombini_X"] = preciseLocation.x.ToString();
		data.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
		if(zc.LastKnownLocation != ZMBLogLocation.PUZZLE_START_AREA && _barredDoorNumbers.IndexOf((int)zc.LastKnownLocation) > -1)
		{
			data.eventData["previousLocation"] = ((int)(ZMBLogLocation.BARRED_DOOR)).ToString();
			data.eventData["previousBarredDoor"] = ((int)(zc.LastKnownLocation)).ToString();
		}
		else
		{
			data.eventData["previousLocation"] = ((int)(zc.LastKnownLocation)).ToString();
		}
		
		if(dt != null)
		{
			DoorController doorController = dt.GetComponentInParent<DoorController>();
			if(doorController != null)
			{
				Vector2 doormat = doorController.GetDoormatPosition();
				// Snapping onto the door's doormat keeps the Zoombini's own z.
				zc.gameObject.transform.position = new Vector3(doormat.x,
				                                               doormat.y,
				                                               zc.gameObject.transform.position.z);
				
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
				zc.IdleAllowed = false;
				// Input stays locked until the barred, accept or reject path turns it back on.
				this.EnableDragging(false);
				_animatingZoombini = zc;
				_animatingDoor = doorController;
				
				// A Zoombini picked up from beneath a door leaves its under-door spot, so later
				// falls no longer push it around.
				RemoveFromUnderDoorsData(zc);
				
				// LastKnownLocation changes here, which is why the accept and reject logs copy
				// previousLocation from the drop log.
				zc.LastKnownLocation = (ZMBLogLocation)(_doors.GetDataArcadeLocationForDoor(doorController));
				if(_barredDoorNumbers.IndexOf((int)zc.LastKnownLocation) > -1)
				{
					data.eventData["location"] = ((int)(ZMBLogLocation.BARRED_DOOR)).ToString();
					data.eventData["barredDoor"] = ((int)(zc.LastKnownLocation)).ToString();
				}
				else
				{
					data.eventData["location"] = ((int)(zc.LastKnownLocation)).ToString();
				}
				MainController.Instance.DataArcadeLog( data );
				
				// A barred door ends the drop here: no accept or reject, no turn spent, and input
				// unlocked.
				if(_animatingDoor.DoorIsBarred == true)
				{
					zc.ReturnToDefaultSortLayer();
					zc.ReturnToDefaultSortOrder();
					this.EnableDragging(true);
				}
				else
				{
					bool isCorrect = _doors.CanZoombiniEnterDoor(_animatingZoombini, _animatingDoor);
					if(isCorrect == true)
					{
						HUDController.Instance.EnableArrow(true);
						// Removing it from the main group now means WalkInsideDoor's
						// CountFilledSlots already excludes this Zoombini when it checks for the
						// last one.
						_mainDestinationGroup.Remove(_animatingZoombini);
						
						// Log Data Arcade - square symbol
						ZMBLogData accept = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
						accept.eventData["objectID"] = zc.Data.ToDataArcadeString();
						accept.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
						accept.eventData["previousLocation"] = data.eventData["previousLocation"];
						if(data.eventData.ContainsKey("previousBarredDoor") == true)
						{
							accept.eventData["previousBarredDoor"] = data.eventData["previousBarredDoor"];
						}
						accept.eventData["location"] = ((int)(zc.LastKnownLocation)).ToString();
						accept.eventData["cohortID"] = zc.Data.GetCohortID();
						StartCoroutine(this.BeginAcceptSequence(accept));
					}
					else
					{
						// Log Data Arcade - silhouette symbol
						ZMBLogData reject = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
						reject.eventData["objectID"] = zc.Data.ToDataArcadeString();
						reject.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
						reject.eventData["previousLocation"] = data.eventData["previousLocation"];
						if(data.eventData.ContainsKey("previousBarredDoor") == true)
						{
							reject.eventData["previousBarredDoor"] = data.eventData["previousBarredDoor"];
						}
						// A rejected Zoombini is logged at OFF_THE_LEDGE, with the door grid's
						// mismatch description as the reason.
						reject.eventData["location"] = ((int)(ZMBLogLocation.OFF_THE_LEDGE)).ToString();
						reject.eventData["cohortID"] = zc.Data.GetCohortID();
						reject.eventData["reason"] = _doors.GetDataArcadeMismatchString();
						
						StartCoroutine(this.BeginRejectSequence(reject));
					}
				}
				// Clearing the log keeps the closing block from logging this drop a second time.
				data = null;
			}
			else if(dt.gameObject.name == "StagingArea") // ick this is hacky
			{
				//We're not in main area, just in the opening pad - or VoidBucket
				zc.ReturnToDefaultSortLayer();
				// The dropped Zoombini is back on its default layer, so the group's depth order is
				// refreshed.
				_mainDestinationGroup.DepthSortOccupants();
				
				zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
				zc.SetOrientation(Orient.RIGHT);
				
				RemoveFromUnderDoorsData(zc);
				
				// Dropping here resets the location, so the closing log reports the start area.
				zc.LastKnownLocation = ZMBLogLocation.PUZZLE_START_AREA;
			}
		}
		else
		{
			// Let him idle, no need to kill his cpu unnecessarily
			zc.SendBackHome();
			zc.ReturnToDefaultSortLayer();
			zc.ReturnToDefaultSortOrder();
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
			zc.SetOrientation(Orient.RIGHT);
		}
		
		// Reached for staging-area and no-target drops; the location uses the same barred-door
		// tagging as the pickup log.
		if(data != null)
		{
			if(zc.LastKnownLocation != ZMBLogLocation.PUZZLE_START_AREA && _barredDoorNumbers.IndexOf((int)zc.LastKnownLocation) > -1)
			{
				data.eventData["location"] = ((int)(ZMBLogLocation.BARRED_DOOR)).ToString();
				data.eventData["barredDoor"] = ((int)(zc.LastKnownLocation)).ToString();
			}
			else
			{
				data.eventData["location"] = ((int)(zc.LastKnownLocation)).ToString();
			}
			MainController.Instance.DataArcadeLog( data );
		}
	}
	
	/// <summary>
	/// Turns a Zoombini to face right whenever it stops walking.
	/// </summary>
	void OnZoombiniWalking(ZoombiniController zc, bool isWalking)
	{
		if(isWalking == false)
		{
			zc.SetOrientation(Orient.RIGHT);
		}
	}
		
		
	#endregion
	
	
	#region intro methods
	/// <summary>
	/// Starts the two-part squirrel intro: part 1 ends in OnIntro1Done, which swaps to the puzzle
	/// view and plays part 2, and its callback OnIntro2Done opens play.
	/// </summary>
	void PlayIntroSequence()
	{
		_introState = INTRO_STATE.PART_1;
		
		_squirrel.PlayIntroAnimation(_puzzleLevel, 1, OnIntro1Done);
	}
	
	void OnIntro1Done()
	{
		this.SetupPuzzleView();
		
		_introState = INTRO_STATE.PART_2;
		
		// Play intro part 2 for all levels
		_squirrel.PlayIntroAnimation(_puzzleLevel, 2, OnIntro2Done);
	}
	
	/// <summary>
	/// Yields on Resources.UnloadUnusedAssets so the destroyed intro background's assets can be
	/// released.
	/// </summary>
	IEnumerator DestroyIntro()
	{
		//Unload the unused assets
		yield return Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Intro finished normally: unlock input, let main-group Zoombinis idle, start the music and
	/// log the end of the animation.
	/// </summary>
	void OnIntro2Done()
	{
		_introState = INTRO_STATE.DONE;
		
		this.EnableDragging(true);
		EnableIdling();
		
		StartMusic();
		
		LogIntroComplete();
	}
	
	//If the user taps during intro, skip to the end of it
	void CancelIntro()
	{
		// Still in part 1 means OnIntro1Done has not swapped the view yet, so the swap happens
		// here; in part 2 the puzzle view is already up.
		if(_introState == INTRO_STATE.PART_1)
		{
			// Oops, skip to the puzzle view instead of intro part 2
			this.SetupPuzzleView();
		}
		
		_squirrel.StopAndExitScreen();
		
		_introState = INTRO_STATE.DONE;
		
		//Stop any intro sounds that are playing
		SoundManager.instance.clearCache();
		
		// The same finishing steps as OnIntro2Done.
		this.EnableDragging(true);
		EnableIdling();
		StartMusic();
		
		LogIntroComplete();
	}
	
	private void LogIntroComplete()
	{
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.ANIMATION_END); // not player-driven
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Only main-group occupants may idle; the cast assumes each one is a ZoombiniController.
	/// </summary>
	void EnableIdling()
	{
		List<MultipartBodyController> occupants = _mainDestinationGroup.GetControllersForAll();
		foreach(MultipartBodyController controller in occupants)
		{
			ZoombiniController zc = (ZoombiniController)controller;
			zc.IdleAllowed = true;
		}
	}
	
	void StartMusic()
	{
		MusicController.Instance.PlayMusic("audio/music/HotelDL4");
	}
	#endregion
	
	/// <summary>
	/// Resolves a rejected drop after one second: logs it, spends a turn, plays the door's fall
	/// animation and records the Zoombini beneath the door, pushing earlier fallen Zoombinis aside.
	/// </summary>
	IEnumerator BeginRejectSequence(ZMBLogData d)
	{
		_animatingZoombini.ReturnToDefaultSortLayer ();
		_mainDestinationGroup.DepthSortOccupants ();
		yield return new WaitForSeconds (1.0f);
		if(d != null)
		{
			MainController.Instance.DataArcadeLog(d);
		}
		// Pre-decrement: with 5 turns left, the clock shows 4.
		_clock.SetTime(--_timeOfDay, true);
		if(_timeOfDay == 0)
		{
			// At zero every platform retracts and the final clock sound plays;
			// OnRejectSequenceComplete then ends the puzzle.
			_doors.RetractAllPlatforms(_animatingDoor);
			SecondaryAudioController.PlayResource("audio/HotelDimensia/HOT-Clock3");
		}
		else
		{
			SecondaryAudioController.PlayResource("audio/HotelDimensia/HOT-Clock2");
		}
		_animatingDoor.PlayZoombiniFallDown (_animatingZoombini, this.OnRejectSequenceComplete);
		
		// Level 3 spots are keyed by hallway and the others by column, matching the size of
		// _underDoorsSpots built in Start.
		int spotIndex = _animatingDoor.columnIndex;
		if(_puzzleLevel == 3)
		{
			spotIndex = _animatingDoor.hallwayIndex;
		}
		UnderDoorSpots groundZoombinis = _underDoorsSpots[spotIndex];
		
		// The Zoombini already under the door moves aside, to near if that is free and otherwise
		// to far, replacing any earlier far reference; the offsets differ at level 3.
		if(groundZoombinis.under != null)
		{
			ZoombiniController zcUnder = groundZoombinis.under;
			Vector3 pos = zcUnder.gameObject.transform.position;
			if(groundZoombinis.near == null)
			{
				if(_puzzleLevel == 3)
				{
					pos.x -= 100; pos.y -= 70;
				}
				else
				{
					pos.x -= 100; pos.y -= 50;
				}
				
				groundZoombinis.near = zcUnder;
			}
			else
			{
				if(_puzzleLevel == 3)
				{
					pos.x -= 100; pos.y -= 50;
				}
				else
				{
					pos.x -= 155; pos.y += 15;
				}
				
				groundZoombinis.far = zcUnder;
			}
			Vector3[] path = { zcUnder.gameObject.transform.position, pos };
			// Tween completion re-sorts the group's depth order through OnZmbTweenDone.
			zcUnder.TweenAlongPath(path, -1);
			zcUnder.zoombiniTweenComplete += OnZmbTweenDone;
			
		}
		
		// The newly rejected Zoombini always takes the under position.
		groundZoombinis.under = _animatingZoombini;
	}
	
	void OnZmbTweenDone()
	{
		_mainDestinationGroup.DepthSortOccupants();
	}
	
	/// <summary>
	/// Clears zc from whichever position holds it in each spot, so a Zoombini moved by the player
	/// no longer counts as stacked under a door.
	/// </summary>
	void RemoveFromUnderDoorsData(ZoombiniController zc)
	{
		foreach(UnderDoorSpots ud in _underDoorsSpots)
		{
			if(ud.under == zc)
			{
				ud.under = null;
			}
			else if(ud.near == zc)
			{
				ud.near = null;
			}
			else if (ud.far == zc)
			{
				ud.far = null;
			}
		}
	}
	
	/// <summary>
	/// Runs when the fall animation finishes.
	/// </summary>
	void OnRejectSequenceComplete()
	{
		// Out of turns: dragging stays off, doors can still be inspected, and the squirrel plays
		// the unsuccessful ending.
		if(_timeOfDay == 0)
		{
			_doors.SetInspectionEnabled(true);
			MusicController.Instance.StopMusic();
			
			_squirrel.PlayCompleteAnimation(_puzzleLevel, false, null);
		}
		else
		{
			_animatingDoor.ReextendPlatform();
			this.EnableDragging(true);
		}
		// With exactly 3 turns left, one of two voice-line pairs plays, and the second line starts
		// when the first finishes; Random.Range(0, 2) gives 0 or 1.
		if(_timeOfDay == 3)
		{
			//Play a lose comment
			int chooseSet = Random.Range (0, 2);
			List<string> lines = new List<string>() {"ULEND3", "ULEND4"};
			if (chooseSet == 1){ lines[0] = "ULEND5"; lines[1] = "ULEND6"; }
			SecondaryAudioController.PlayResource ("audio/HotelDimensia/" + lines[0], delegate() { 
				SecondaryAudioController.PlayResource ("audio/HotelDimensia/" + lines[1]); 
			});
		}
	}
	
	/// <summary>
	/// Resolves an accepted drop after one second: logs the acceptance and any solution change,
	/// then opens the door if needed before the Zoombini walks in.
	/// </summary>
	IEnumerator BeginAcceptSequence(ZMBLogData d=null)
	{
		// A slight delay before opening the door...
		yield return new WaitForSeconds (1.0f);
		if(d != null)
		{
			MainController.Instance.DataArcadeLog(d);
			LogRefreshSolution();
		}
		if(_animatingDoor.doorIsOpen == false)
		{
			_animatingDoor.ShowInterior();
			_animatingDoor.doorAnimation.PlayDoorOpen(OnDoorOpenComplete);
			// Picks sound 1 or 2, since the int Range excludes 3.
			int sfxNum = UnityEngine.Random.Range(1, 3);
			string sfxName = string.Format("audio/HotelDimensia/HOTDoor{0}", sfxNum);
			SecondaryAudioController.PlayResource(sfxName, null);
		}
		else
		{
			StartCoroutine(WalkInsideDoor());
		}
	}
	
	/// <summary>
	/// Marks the door open so later Zoombinis sent to it skip the open animation.
	/// </summary>
	void OnDoorOpenComplete()
	{
		_animatingDoor.doorIsOpen = true;
		StartCoroutine(WalkInsideDoor());
	}
	
	/// <summary>
	/// Walks the accepted Zoombini into its slot inside the door along a two-point path through a
	/// point just right of and above the target, adjusting masks and sorting on the way.
	/// </summary>
	IEnumerator WalkInsideDoor()
	{
		//Check to see if they are the last zoombini to enter
		if ( _mainDestinationGroup.CountFilledSlots() == 0)
		{
			// An empty main group means this is the last Zoombini, so it cheers.
			ZoombiniSoundController.PlaySound(_animatingZoombini, ZoombiniSound.Hurray);
		}
		
		_animatingDoor.AddZoombiniToDoor(_animatingZoombini);
		
		int slotIndex = _animatingDoor.GetIndexOfZoombini(_animatingZoombini);
		Vector3 startPos = _animatingZoombini.gameObject.transform.position;
		// startingZ keeps the original depth so it can be restored after either mask.
		float startingZ = startPos.z; // used for 2 situations (see below if statements)
		Vector3 endPos = _animatingDoor.GetTargetPositionOfZoombini(_animatingZoombini);
		endPos.z = startPos.z;
		
		Vector3 midPos = new Vector3();
		if(_puzzleLevel == 3)
		{
			midPos.x = endPos.x + 50;
		}
		else
		{
			midPos.x = endPos.x + 40;
		}
		midPos.y = endPos.y + 10;
		midPos.z = startPos.z;
		
		bool usingSideMask = false;
		bool usingLowerMask = false;
		
		// When the door has a side mask, the Zoombini is moved to the mask's depth so the mask
		// hides it as it passes in.
		if(_animatingDoor.HasSideMask())
		{
			_animatingDoor.MakeSideMaskActive(true);
			float maskedZ = _animatingDoor.GetSideMaskZ();
			startPos.z = maskedZ;
			midPos.z = maskedZ;
			endPos.z = maskedZ;
			usingSideMask = true;
			_animatingZoombini.gameObject.transform.position = startPos;
		}
		
		// An open door above with a lower mask gets the same treatment; if both masks apply, the
		// lower mask's depth wins because it is set last.
		DoorController doorAbove = _doors.GetDoorAbove(_animatingDoor);
		if(doorAbove != null && doorAbove.doorIsOpen == true && doorAbove.HasLowerMask() == true)
		{
			doorAbove.MakeLowerMaskActive(true);
			float maskedZ = doorAbove.GetLowerMaskZ();
			startPos.z = maskedZ;
			midPos.z = maskedZ;
			endPos.z = maskedZ;
			usingLowerMask = true;
			_animatingZoombini.gameObject.transform.position = startPos;
		}
		
		Vector3[] path = {midPos, endPos};
		_animatingZoombini.TweenAlongPath(path, slotIndex, 1.0f);
		
		yield return new WaitForSeconds (0.3f);
		
		// After 0.3 seconds the Zoombini is inside the door; its sorting order is set one above
		// the value the door gives for it, so it draws in front.
		_animatingZoombini.SetSortingLayer("Default", true);
		int sortOrder = _animatingDoor.GetSortingOrderOfZoombini(_animatingZoombini);
		sortOrder++;
		_animatingZoombini.SetSortingOrder(sortOrder, true);
		
		yield return new WaitForSeconds(0.8f);
		
		// Input returns 1.1 seconds after the walk starts.
		this.EnableDragging(true);
		
		// No Zoombinis left in the main group: retract the platforms, stop the music and play the
		// successful ending.
		if ( _mainDestinationGroup.CountFilledSlots() == 0 ) 
		{
			_doors.RetractAllPlatforms();
			
			MusicController.Instance.StopMusic ();
			_squirrel.PlayCompleteAnimation(_puzzleLevel, true, null);
		}
		
		// Restores the original depth and switches the mask off.
		if(usingSideMask == true)
		{
			Vector3 zPos = _animatingZoombini.gameObject.transform.position;
			zPos.z = startingZ;
			_animatingZoombini.gameObject.transform.position = zPos;
			_animatingDoor.MakeSideMaskActive(false);
		}
		
		if(usingLowerMask == true)
		{
			Vector3 zPos = _animatingZoombini.gameObject.transform.position;
			zPos.z = startingZ;
			_animatingZoombini.gameObject.transform.position = zPos;
			doorAbove.MakeLowerMaskActive(false);
		}
	}
	
	/// <summary>
	/// Sets the grid size and the hallway and barrier flags for each puzzle level, as in the table
	/// below, then builds the grid through _doors.Init.
	/// </summary>
	void InitDoors()
	{
		/*
		Split cols, rows, and hallways into different difficulty ints
		           Cols	 Rows	Halls
		Int = 0	-	5		1		0
		Int = 1	-	5		5		0
		Int = 2	-	5		5		0	(Barred Doors)
		Int = 3	-	5		5		>=1 	(Hallways)
		*/
		
		switch(_puzzleLevel)
		{
			case 0: //New combined intro level with no barriers or mismatches whatsoever - row beginning tutorial
				_num_cols = 5;
				_num_rows = 1;
				_useHallways = false;
				_useBarriers = false;
				break;
			case 1: //play level 1 - includes barriers and mismatches
				_num_cols = 5;
				_num_rows = 5;
				_useHallways = false;
				_useBarriers = false;
				break;
			case 2: //play level 1b - barred doors instead of barriers between mismatches
				_num_cols = 5;
				_num_rows = 5;
				_useHallways = false;
				_useBarriers = true;
				break;
			case 3: //play level 2 - has no intro, but it HAS breakdowns including barred doors and hallways
				_num_cols = 5;
				_num_rows = 5;
				_useHallways = true;
				_useBarriers = false;
				break;
		}
		
		_doors.Init(_num_rows, _num_cols, _useHallways, _useBarriers);
	}
	
	/// <summary>
	/// Parents the intro background to this object and keeps it in _currentBackground, so
	/// SetupPuzzleView can destroy it.
	/// </summary>
	void SetupIntroView()
	{
		GameObject bgGameObj = (GameObject)Resources.Load ("HotelDimensia/ZMB_HotelDimensia_bg_intro");
		_currentBackground = (GameObject)Instantiate(bgGameObj);
		_currentBackground.transform.parent = this.gameObject.transform;
	}
	
	/// <summary>
	/// Replaces the intro background with the level's puzzle background (one for level 0, one for
	/// levels 1 and 2, one for level 3). It then moves every intro Zoombini into the main group at
	/// full scale and switches the doors and clock to game mode.
	/// </summary>
	void SetupPuzzleView()
	{
		if(_currentBackground != null)
		{
			Destroy(_currentBackground);
			StartCoroutine(this.DestroyIntro());
		}
		if(_puzzleLevel < 1)
		{
			GameObject prefab = (GameObject)Resources.Load ("HotelDimensia/ZMB_HotelDimensia_easy_bg_level1");
			_currentBackground = (GameObject)Instantiate(prefab);
			
		}
		else if(_puzzleLevel < 3)
		{
			GameObject prefab = (GameObject)Resources.Load ("HotelDimensia/ZMB_HotelDimensia_easy_bg_level2");
			_currentBackground = (GameObject)Instantiate(prefab);
		}
		else
		{
			GameObject bgGameObj = (GameObject)Resources.Load ("HotelDimensia/ZMB_HotelDimensia_bg_hard");
			_currentBackground = (GameObject)Instantiate(bgGameObj);
		}
		_currentBackground.transform.parent = this.gameObject.transform;
		
		//Move Zoombinis to the gameplay area
		List<MultipartBodyController> introZoombinis = _introDestinationGroup.Occupants;
		int introCount = introZoombinis.Count;
		for(int i=0; i<introCount; i++)
		{
			ZoombiniController zc = (ZoombiniController)introZoombinis[i];
			zc.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			_introDestinationGroup.Remove( zc );
			_mainDestinationGroup.AddToNextAvailable( zc );
			_mainDestinationGroup.SnapIntoPosition( zc );
		}
		
		_doors.SetDoorsForMode(GAME_MODE.Game);
		_clock.SetDisplayForGameMode(GAME_MODE.Game, _puzzleLevel);
	}
}
