/*
 * Drives the Zoombiniville scene. On Start it loads the saved town state, spawns a controller for
 * each Zoombini in the most recent party, spreads them over the directional views, and chooses the
 * visible houses and the fireworks size. The arrow buttons rotate through the views in a fixed
 * North, East, South, West ring, and each view change restarts the fireworks. Each frame, Update
 * triggers a random celebration jump and chains narration clips that alternate between an intro
 * line and a timeout line. Building clicks from the views open a plaque, and a one-time end-game
 * banner appears once occupants reach the maximum; both lock dragging while visible.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ZoombinivilleController : ModuleControllerBase {
	/// <summary>
	/// Bounds, in seconds, of the random gap between one celebration jump and the next.
	/// </summary>
	private const float CELEBRATION_MIN_TIME = 1f;
	private const float CELEBRATION_MAX_TIME = 2.5f;
	
	private DataManager _dm;
	
	private ZoombinivilleState _state;
	
	/// <summary>
	/// Ring order for the arrow buttons; _currentDirectionIndex indexes this array and wraps at
	/// both ends.
	/// </summary>
	private Zoombiniville_Direction[]  _directions = new Zoombiniville_Direction[] { 
		Zoombiniville_Direction.NORTH,
		Zoombiniville_Direction.EAST,
		Zoombiniville_Direction.SOUTH,
		Zoombiniville_Direction.WEST
	};

	
	
	[SerializeField]
	private UnityEngine.UI.Button _leftButton;
	[SerializeField]
	private UnityEngine.UI.Button _rightButton;
	
	[SerializeField]
	private ZoombinivilleDirectionalView[] _views;
	/// <summary>
	/// Set by DisplayDirectionalView and read by ProcessCelebration to choose who jumps.
	/// </summary>
	private ZoombinivilleDirectionalView _currentView;
	
	private int _currentDirectionIndex;
	
	[SerializeField]
	private PlaqueController _plaque;
	/// <summary>
	/// Indexed by building ID minus one, so building 1 uses entry 0.
	/// </summary>
	[SerializeField][Multiline(2)]
	private string[] _plaqueIntros;

	[SerializeField]
	private ZoombiniPool _pool;
	/// <summary>
	/// Every spawned controller, in shuffled order; the static ZoombiniControllers property exposes
	/// this list to the views for duplicate counting.
	/// </summary>
	private List<ZoombiniController> _zoombiniControllers;

	[SerializeField]
	private float _zoombiniScale;
		
	
	/// <summary>
	/// Starts true, so no narration is requested before PostStart clears it; after that,
	/// NarrationIsDone resets it at the end of each clip.
	/// </summary>
	private bool _narrationIsPlaying = true;
	/// <summary>
	/// Alternates between 0 and 1: 0 picks an intro line and 1 picks a timeout line.
	/// </summary>
	private int _narrationState = 0;
	
	[SerializeField]
	private string[] _incompleteNarrations;
	[SerializeField]
	private string _completeNarration;
	[SerializeField]
	private string[] _incompleteTimeouts;
	[SerializeField]
	private string _completeTimeout;
	
	
	/// <summary>
	/// Absolute Time.time at which ProcessCelebration fires the next jump.
	/// </summary>
	private float _nextCelebrationTime;
	
	
	[SerializeField]
	private RectTransform _endGameBannerContainer;
	/// <summary>
	/// Non-null only while the end-game banner exists; building clicks are ignored during that
	/// time.
	/// </summary>
	private EndGameBanner _banner;

	
	
	/// <summary>
	/// Set from _houseAwardOrder.Length in CalculateHousesToShow, which is 23 with the table shown.
	/// </summary>
	private int NUM_HOUSES;
	
	/// <summary>
	/// Stays NONE unless Init sees arrivals, a new building or a full town; NONE leaves the
	/// fireworks object inactive.
	/// </summary>
	private FireworksSize _fireworksSize;
	[SerializeField]
	private FireworksAnimationController _fireworks;
	/// <summary>
	/// Handle of the running fireworks coroutine, kept so a view change can cancel it.
	/// </summary>
	private Coroutine _fireworksRoutine;
	
	
	/// <summary>
	/// Each entry is a view index from 0 to 3, matching the order of _views, naming the view that
	/// gives up its next house; CalculateHousesToShow walks the table cyclically.
	/// </summary>
	private int[] _houseAwardOrder = new int[] {
		2, 3, 0, 2, 0, 1, 3, 1, 1, 1, 3, 1, 3, 2, 0, 1, 2, 0, 3, 0, 3, 2, 2
	};

	
	private void Start () {
		
		// Initialises only when the main scene and the DataManager singleton are available;
		// otherwise nothing is set up, including _instance.
		if(CheckForMainScene()) {
			_dm = DataManager.Instance;
			if(_dm != null) {
				_instance = this;

				Init();
			}
		}
	}

	protected override IEnumerator PostStart() {
		// Faces every Zoombini forward before the first view is shown.
		foreach(ZoombiniController zc in _zoombiniControllers) {
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		DisplayDirectionalView();
		
		// Clearing the flag lets the next Update start the first narration clip.
		_narrationIsPlaying = false;

		// The start log is written only after the base PostStart finishes.
		yield return StartCoroutine(base.PostStart());

		ZMBLogData d = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		d.eventData["numCohortsEntered"] = _state.CountParties().ToString();
		d.eventData["numZoombinisEntered"] = _state.CountOccupants().ToString();

		d.eventData["numZoombinisEntering"] = newArrivalCount.ToString();

		d.eventData["zoombinisEntering"] = string.Empty;
		if(newArrivalCount > 0) {
			TravelParty newestArrivals = _state.GetMostRecentParty();
			List<int> ids = newestArrivals.IDs;
			// The newest arrivals are the last newArrivalCount IDs of the most recent party; for
			// example, 16 IDs with 5 new gives GetRange(11, 5), which is indices 11 to 15.
			List<int> newIds = ids.GetRange(ids.Count - newArrivalCount, newArrivalCount);
			List<Zoombini> newZoombinis = new List<Zoombini>();
			foreach(int id in newIds) {
				newZoombinis.Add(_dm.GetZoombiniByID(id));
			}
			d.eventData["zoombinisEntering"] = Zoombini.GetListAsString(newZoombinis);
			print(d.eventData["zoombinisEntering"]);
		}

		MainController.Instance.DataArcadeLog(d);

		// Log any slideshow events back from the start
		if(eventsToLogAfterStart != null && eventsToLogAfterStart.Count > 0) {
			foreach(ZMBLogData ed in eventsToLogAfterStart) {
				MainController.Instance.DataArcadeLog(ed);
			}
		}
	}

	protected override void Update() {
		base.Update();
		
		ProcessCelebration();
		
		ProcessNarration();
	}
	
	
	private void OnDestroy() {
		// Stops any narration still playing when the scene is torn down.
		SecondaryAudioController.StopAll(false);
	}
	
	
	public override void LogLocationQuit(bool appQuit = false) {
		base.LogLocationQuit(appQuit);
		
		// LOGGING: "Puzzle_Exit", "16", "Zoombiniville", ["QUIT_GAME" or "RETURNED_TO_MAP"]
		ZMBLogData d = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		// Defaults to a return to the map and is overwritten only when the app itself is quitting.
		d.eventData["reason"] = ZMBLogExitReason.RETURNED_TO_MAP.ToString();
		if(appQuit) {
			d.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
		}

		MainController.Instance.DataArcadeLog(d);
	}
	
	
	private void Init() {
		_state = _dm.CurrentUserData.zoombinivilleState;
		
		newArrivalCount = 0;
		// Both out parameters are filled here; newArrivalCount then drives the fireworks size, the
		// save below and the start log.
		List<Zoombini> newArrivals = _dm.GetZoombinisForNonPuzzle(Module.Zoombiniville, true, out newArrivalCount, out eventsToLogAfterStart);
// eventsToLogAfterStart contains any logging events from zoombini slideshow
// Because it is not safe to log during awake, these events must be logged at the end of start

		newArrivals.ToString();

		// Sixteen new arrivals earn MEDIUM fireworks and any smaller positive count earns SMALL;
		// later steps can only raise this, to MEDIUM for a new building or BIG for a full town.
		if(newArrivalCount == 16) {
			_fireworksSize = FireworksSize.MEDIUM;
		}
		else if(newArrivalCount > 0) {
			_fireworksSize = FireworksSize.SMALL;
		}
		
		_zoombiniControllers = new List<ZoombiniController>();
		TravelParty tp = _state.GetMostRecentParty();
		if(tp != null) {
			List<int> ids = tp.IDs;
			foreach(int id in ids) {
				Zoombini z = _dm.GetZoombiniByID(id);
				ZoombiniController zc = _pool.GetZoombini();
				zc.InitWithData(z,true);
				zc.ReturnToDefaultSortLayer();
				zc.gameObject.transform.localScale = new Vector3(_zoombiniScale,_zoombiniScale,_zoombiniScale);
				zc.IdleAllowed = false;
				_zoombiniControllers.Add(zc);
			}
			// The list is reordered before the split below, so which Zoombinis land in each view
			// follows the order Randomize leaves.
			_zoombiniControllers.Randomize();
		}
		
		// start is the read position in the list; num is recomputed for each view while Zoombinis
		// remain.
		int start = 0;
		int num = 4;
		List<int> housesToShow = CalculateHousesToShow();
		int viewIndex = 0;
		int remainingZoombinis = _zoombiniControllers.Count;
		
		// Each view takes floor(remaining / viewsLeft) plus a random -1, 0 or +1, clamped to
		// 0..remaining, and the last view takes the rest; with 16 Zoombinis and four views the
		// first gets 4 give or take one, say 5, leaving 11 for three views at floor 3 plus jitter.
		for(int viewCount = 0; viewCount < _views.Length; viewCount++) {
			int viewsLeft = _views.Length - viewIndex;
			
			List<ZoombiniController> zcs = new List<ZoombiniController>();
			if(remainingZoombinis > 0) {
				if(viewsLeft == 1) {
					num = remainingZoombinis;
				}
				else {
					num = (int)Mathf.Floor((float)remainingZoombinis / (float)viewsLeft);
					num += UnityEngine.Random.Range(-1, 2);
					num = Mathf.Min(remainingZoombinis, num);
					num = Mathf.Max(num, 0);
				}
	
				// Keeps GetRange from reading past the end of the list.
				if(start + num > _zoombiniControllers.Count) {
					num = _zoombiniControllers.Count - start;
				}
				if(num > 0) {
					zcs = _zoombiniControllers.GetRange(start, num);
				}
				start += num;
				remainingZoombinis -= num;
			}
			
			// Every view is initialised, with an empty list if it gets no Zoombinis; a view
			// holding an unseen building becomes the starting direction and raises the fireworks
			// to MEDIUM, and if several do, the last one in _views wins.
			bool hasNew = _views[viewIndex].Init(_state, housesToShow, zcs);
			_views[viewIndex].buildingInViewClicked += new ZoombinivilleDirectionalView.BuildingInViewClicked(BuildingSelected);
			if(hasNew) {
				_currentDirectionIndex = Array.IndexOf(_directions, _views[viewIndex].Direction);
				_fireworksSize = FireworksSize.MEDIUM;
			}
			viewIndex++;
		}
		
		// A full town overrides everything above with BIG fireworks.
		if(_state.CountOccupants() >= _dm.MAX_ZOOMBINIS) {
			_fireworksSize = FireworksSize.BIG;
		}

		_plaque.plaqueHasAppeared += new PlaqueController.PlaqueEvent(PlaqueHasAppeared);
		_plaque.plaqueHasDisappeared += new PlaqueController.PlaqueEvent(PlaqueHasDisappeared);
		_plaque.Hide();
		
		_fireworks.gameObject.SetActive(_fireworksSize != FireworksSize.NONE);
		_nextCelebrationTime = UnityEngine.Random.Range(CELEBRATION_MIN_TIME, CELEBRATION_MAX_TIME);
		
		// HasSeenBanner limits the banner to its first qualifying visit for this state.
		if(_state.CountOccupants() >= _dm.MAX_ZOOMBINIS && !_state.HasSeenBanner) {
			ShowEndGame();
			_state.HasSeenBanner = true;
		}
				
		// The state is saved only when someone arrived; visits with no arrivals write nothing
		// here.
		if(newArrivalCount > 0) {
			_dm.SaveCurrentUserData();
		}
	}
	
	
	public void OnRightArrow() {
		ZMBLogData d = new ZMBLogData(ZMBLogEventType.SCROLL_RIGHT_ZOOMBINIVILLE);
		// The previous location is captured before the index moves, so the log records both ends
		// of the scroll.
		d.eventData["previousLocation"] = ((int)ConvertDirectionIndexToLocation(_currentDirectionIndex)).ToString();
		_currentDirectionIndex++;
		// Wraps from 3 back to 0, for example from West to North.
		if(_currentDirectionIndex >= _directions.Length) {
			_currentDirectionIndex = 0;
		}
		DisplayDirectionalView();
		
		MainController.Instance.PlayUIClick();

		d.eventData["location"] = ((int)ConvertDirectionIndexToLocation(_currentDirectionIndex)).ToString();

		// LOGGING: "Scroll_right_zoombiniville", "101"
		MainController.Instance.DataArcadeLog(d);
	}
	
	public void OnLeftArrow() {
		ZMBLogData d = new ZMBLogData(ZMBLogEventType.SCROLL_LEFT_ZOOMBINIVILLE);
		d.eventData["previousLocation"] = ((int)ConvertDirectionIndexToLocation(_currentDirectionIndex)).ToString();

		_currentDirectionIndex--;
		// Wraps from 0 to 3, for example from North to West.
		if(_currentDirectionIndex < 0) {
			_currentDirectionIndex = _directions.Length - 1;
		}
		DisplayDirectionalView();
		
		MainController.Instance.PlayUIClick();
		
		d.eventData["location"] = ((int)ConvertDirectionIndexToLocation(_currentDirectionIndex)).ToString();

		// LOGGING: "Scroll_left_zoombiniville", "102"
		MainController.Instance.DataArcadeLog(d);
	}
	
	private void DisplayDirectionalView() {
		// Cancels any pending fireworks from the previous view before the next view is shown.
		_fireworks.StopFireworks();
		if(_fireworksRoutine != null) {
			StopCoroutine(_fireworksRoutine);
			_fireworksRoutine = null;
		}

		bool hasNew = false;
		Zoombiniville_Direction curDirection = _directions[_currentDirectionIndex];
		// The view whose direction matches is shown and all others are hidden; Show returns true
		// only on its first display when it has unseen buildings.
		foreach(ZoombinivilleDirectionalView v in _views) {
			if(v.Direction == curDirection) {
				hasNew = v.Show();				
				_currentView = v;
			}
			else {
				v.Hide();
			}
		}
		// A view revealing new buildings starts fireworks after a fixed 10-second delay; otherwise
		// a random delay based on size applies.
		if(_fireworksSize != FireworksSize.NONE) {
			if(hasNew) {
				_fireworksRoutine = StartCoroutine(DoFireworks(10f));
			}
			else {
				BeginFireworksAfterRandomDelay();
			}
		}
	}

	public void BuildingSelected(ZoombinivilleBuildingController building) {
		// Clicks are ignored while the end-game banner exists or help is visible.
		if(_banner == null && !HUDController.Instance.IsHelpVisible()) {
			int buildingID = building.ID;
			string inspectionText = _dm.GetGameString(_plaqueIntros[buildingID-1]);
	
			ZoombinivilleAward award = _state.GetAwardForBuilding(buildingID);
			MapPaths.MapPath p = _dm.mapPaths.GetPathByID( award.for_path );
			// The plaque text comes from the map path the award was earned on, indexed by the
			// award level.
			string levelText = _dm.GetGameString(p.plaqueText[award.for_level]);
			// The date line joins the localised level intro with the string for key Level_ plus
			// the award level, so level 2 reads key Level_2.
			string dateText = string.Format("{0} {1}",_dm.GetGameString("Plaque_Level_Intro"),_dm.GetGameString("Level_" + award.for_level));
			
			_plaque.Show( inspectionText, levelText, dateText, award.on_date);
			MainController.Instance.PlayUIClick();
		}
	}
	
	private void PlaqueHasAppeared() {
		foreach(ZoombiniController zc in _zoombiniControllers) {
			zc.Draggable = false;
		}
	}
	
	private void PlaqueHasDisappeared() {
		foreach(ZoombiniController zc in _zoombiniControllers) {
			zc.Draggable = true;
		}
	}
	
	private void ShowEndGame() {
		GameObject go = GameObject.Instantiate( Resources.Load<GameObject>("Zoombiniville/EndGameBanner") );
		go.transform.SetParent(_endGameBannerContainer.transform);
		_banner = go.GetComponent<EndGameBanner>();
		_banner.bannerHasAppeared += new EndGameBanner.BannerEvent(BannerDidAppear);
		_banner.bannerHasDisappeared += new EndGameBanner.BannerEvent(BannerDidDisappear);

		_banner.Show( _dm.GetGameString("Game_End_1"), _dm.GetGameString("Game_End_2"), _dm.GetGameString("Game_End_3"), _dm.GetGameString("Game_End_4"));
	}
	
	private void BannerDidAppear() {
		foreach(ZoombiniController zc in _zoombiniControllers) {
			zc.Draggable = false;
		}
	}
	
	private void BannerDidDisappear() {
		foreach(ZoombiniController zc in _zoombiniControllers) {
			zc.Draggable = true;
		}

		// Handlers are removed before the banner is destroyed, and clearing _banner re-enables
		// building clicks.
		_banner.bannerHasAppeared -= BannerDidAppear;
		_banner.bannerHasDisappeared -= BannerDidDisappear;

		GameObject.Destroy(_banner.gameObject);
		_banner = null;

		// Lets Unity release the banner's loaded assets now that nothing references them.
		Resources.UnloadUnusedAssets();
	}
	
	
	private void ProcessNarration() {
		// Called every frame; a new clip is requested only after the previous one has reported
		// completion.
		if(!_narrationIsPlaying) {
			PlayNextNarration();
		}
	}

	private void PlayNextNarration () {
		
		bool hasEnough = _state.CountOccupants() >= _dm.MAX_ZOOMBINIS;
		string narrationID = string.Empty;
		switch(_narrationState) {
			case 0:
				if(hasEnough) {
					narrationID = _completeNarration;
				}
				else {
					// Intro lines cycle with the party count: with three lines and five parties,
					// (5 - 1) % 3 = 1 picks the second line, and the Max clamp turns the -1 from
					// zero parties into 0.
					int count = (_state.CountParties() - 1) % _incompleteNarrations.Length;
					count = Mathf.Min(count, _incompleteNarrations.Length-1);
					count = Mathf.Max(count,0);
					narrationID = _incompleteNarrations[count];
				}
				break;
			case 1:
				if(hasEnough) {
					narrationID = _completeTimeout;
				}
				else {
					// The integer Random.Range excludes its upper bound, so any timeout line can
					// be picked.
					int index = UnityEngine.Random.Range(0, _incompleteTimeouts.Length);
					narrationID = _incompleteTimeouts[index];
				}
				break;
		}
		// NarrationIsDone is the completion callback that lets ProcessNarration request the next
		// clip.
		SecondaryAudioController.PlayResource(narrationID, NarrationIsDone);
		// Switches to the other kind of line for the next clip.
		_narrationState = (_narrationState + 1) % 2;
		_narrationIsPlaying = true;
	}
	
	private void NarrationIsDone() {
		_narrationIsPlaying = false;
	}
	
	
	private void ProcessCelebration() {
		if(Time.time > _nextCelebrationTime) {
			// Relies on _currentView having been set by DisplayDirectionalView.
			_currentView.MakeOneZoombiniCelebrate();
			_nextCelebrationTime = Time.time + UnityEngine.Random.Range(CELEBRATION_MIN_TIME, CELEBRATION_MAX_TIME);
		}
	}
	
	/// <summary>
	/// The delay range shrinks with size: 3 to 6 seconds for SMALL and any other size, 2 to 4 for
	/// MEDIUM, 0.5 to 2 for BIG.
	/// </summary>
	private void BeginFireworksAfterRandomDelay() {
		float minDelay = 3f;
		float maxDelay = 6f;
		
		if(_fireworksSize == FireworksSize.MEDIUM) {
			minDelay = 2f;
			maxDelay = 4f;
		}
		else if(_fireworksSize == FireworksSize.BIG) {
			minDelay = 0.5f;
			maxDelay = 2f;
		}

		float delay = UnityEngine.Random.Range(minDelay, maxDelay);
		// Together with FireworksCallback this forms a loop in which each burst schedules the
		// next, until DisplayDirectionalView stops it.
		_fireworksRoutine = StartCoroutine(DoFireworks(delay));
	}
	
	private IEnumerator DoFireworks(float startDelay) {
		yield return new WaitForSeconds(startDelay);
	
		// FireworksCallback is passed as the completion handler of this single burst.
		_fireworks.PlayFireworksOnce(_fireworksSize, FireworksCallback);
	}
	
	private void FireworksCallback() {
		BeginFireworksAfterRandomDelay();
	}
	
	/// <summary>
	/// Shows one house per MAX_ZOOMBINIS / 23 occupants; with a maximum of 625 that is about 27.17
	/// per house, so 100 occupants show floor(3.68) = 3 houses, and fewer than two parties show
	/// none.
	/// </summary>
	private List<int> CalculateHousesToShow() {
		NUM_HOUSES = _houseAwardOrder.Length;
		float numZoombinisPerHouse = _dm.MAX_ZOOMBINIS / (float)NUM_HOUSES;
		int numHousesToShow = Mathf.FloorToInt(_state.CountOccupants() / numZoombinisPerHouse);
		if(_state.CountParties() < 2) {
			numHousesToShow = 0;
		}
		
		List<int> ids = new List<int>();
		
		// The walk starts at the first arrival's name ID modulo 23, so a given town always grows
		// in the same order; for example, name ID 50 starts at entry 4, which names view 0. A
		// value of -1 leaves the list empty.
		int zoombiniID = _state.GetFirstZoombiniArrived();
		if(zoombiniID > -1) {
			Zoombini z = _dm.CurrentUserData.createdZoombinis.GetZoombiniByID(zoombiniID);
			int nameID = z.name_id;
			int modNameID = nameID % NUM_HOUSES;
			
			// Each view's house IDs are copied into a separate list, so taken houses can be
			// removed without touching the views.
			List<List<int>> viewIDs = new List<List<int>>();
			foreach(ZoombinivilleDirectionalView v in _views) {
				viewIDs.Add(v.GetHouseIDs());
			}
			
			for(int i=0; i < numHousesToShow; i++) {
				// Takes the first remaining house of the view the table names, then moves to the
				// next entry, wrapping at the end.
				int house = _houseAwardOrder[modNameID];
				List<int> houses = viewIDs[house];
				int houseID = houses[0];
				ids.Add(houseID);
				houses.RemoveAt(0);
				modNameID = (modNameID+1) % NUM_HOUSES;
			}
		}
		
		return ids;
	}
	
	////////////////////////////////

	private ZMBLogLocation ConvertDirectionIndexToLocation(int directionIndex) {
		// Maps a direction index to the matching log location; NORTH is also the fallback.
		Zoombiniville_Direction direction = _directions[directionIndex];
		
		ZMBLogLocation result = ZMBLogLocation.ZOOMBINIVILLE_NORTH;
		
		switch(direction) {
			case Zoombiniville_Direction.NORTH:
			result = ZMBLogLocation.ZOOMBINIVILLE_NORTH;
			break;
			case Zoombiniville_Direction.EAST:
			result = ZMBLogLocation.ZOOMBINIVILLE_EAST;
			break;
			case Zoombiniville_Direction.SOUTH:
			result = ZMBLogLocation.ZOOMBINIVILLE_SOUTH;
			break;
			case Zoombiniville_Direction.WEST:
			result = ZMBLogLocation.ZOOMBINIVILLE_WEST;
			break;
		}
		
		return result;
	}
		
	////////////////////////////////

	public static List<ZoombiniController> ZoombiniControllers { get { return _instance._zoombiniControllers; } }
	
	////////////////////////////////
	
	private int newArrivalCount;
	
	// Any log events that must occur after the Start event
	private List<ZMBLogData> eventsToLogAfterStart;

	///////////////////////////////
	
	// Singleton
	private static ZoombinivilleController _instance;
}
