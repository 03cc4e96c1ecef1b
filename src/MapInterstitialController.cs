/*
 * Runs the map transition screen shown between puzzles on a path. Start reads the user's current
 * path, loads that path's set prefab from Resources, looks up the next puzzle, then decides which
 * locations to show and spawns the travelling party one at a time. PostStart starts the narration,
 * which opens click-to-skip after a short delay. The screen ends through
 * DataManager.MapInterstitialDone when the narration clip finishes, after ten seconds with sound
 * effects off, or on a click. _dm, _prefabSet and _next are only set when CheckForMainScene
 * passes, a DataManager exists and the path's set name is not empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapInterstitialController : ModuleControllerBase {


	DataManager						_dm;
	/// <summary>
	/// Indexed by the user's current path; an empty entry skips loading a set, the locations and
	/// the zoombinis for that path.
	/// </summary>
	[SerializeField]	List<string>		_prefabSetNames;	// set of prefabs per path, each path is a dir in Resources
	InterstitialSet						_prefabSet;

	int									_pathIndex;
	/// <summary>
	/// The upcoming puzzle on the path; it decides which location fades and which narration clip
	/// plays.
	/// </summary>
	Module								_next;

	[SerializeField]	ZoombiniPool		_zoombiniPool;
	[SerializeField]	DestinationGroup	_destinationGroup;
	List<Zoombini>						_zoombinis;

	/// <summary>
	/// Set once narration begins and cleared on the first click, so only one click can end the
	/// screen.
	/// </summary>
	bool								_allowClickToSkip;

	#region Startup
	void Start () {

		if(CheckForMainScene()) {
			_dm = DataManager.Instance;
			if(_dm != null) {
				_pathIndex = _dm.CurrentUserData.currentPath;

				// currentPath must be a valid index into _prefabSetNames.
				string prefabSetName = _prefabSetNames[_pathIndex];

				if(prefabSetName != string.Empty) {
					// Loads Resources/MapInterstitial/<name>; the instance is parented under this
					// controller, so it is destroyed along with it.
					GameObject setPrefab = Resources.Load("MapInterstitial/"+prefabSetName) as GameObject;
					GameObject zooSetGO = GameObject.Instantiate(setPrefab) as GameObject;
					zooSetGO.transform.parent = this.gameObject.transform;

					_prefabSet = zooSetGO.GetComponent<InterstitialSet>();

					// Must run before InitializeLocations and the narration lookup, because both
					// compare against _next.
					_next = _dm.GetNextPuzzleOnPath(true);
		
					InitializeLocations();
					InitializeZoombinis();
				}
			}
		}

	}

	/// <summary>
	/// Narration runs as its own coroutine, so base.PostStart carries on without waiting for it.
	/// </summary>
	protected override IEnumerator PostStart() {
		StartCoroutine(PlayNarration());

		yield return StartCoroutine(base.PostStart());
	}
	#endregion

	void OnDestroy() {
		StopCoroutine("SpawnZoombinisOverTime");
		StopCoroutine("PlayNarration");
	}

	#region Input handling
	public void OnClick() {
		if(_allowClickToSkip) {
			_allowClickToSkip = false;

			EndInterstitial();
		}
	}
	#endregion

	/// <summary>
	/// Both the click path and the two narration paths finish the screen here.
	/// </summary>
	void EndInterstitial() {
		_dm.MapInterstitialDone();
	}

	#region Location logic
	/// <summary>
	/// Decides for each location whether it is shown and which path image it uses. The next
	/// puzzle's location is shown and fades. The last location is shown only when the path is
	/// complete. Every other location is shown only if it was visited in journey mode.
	/// </summary>
	void InitializeLocations() {
		int currentLevelForPath = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);
		bool pathIsComplete = _dm.CurrentUserData.pathLevels.GetPathCompleted(_pathIndex);

		// Animation applies only above level 0 on an unfinished path; for example, level 2 on an
		// incomplete path gives true.
		bool shouldAnimateLocation = currentLevelForPath > 0 && !pathIsComplete;
		// Becomes true once _next's location is passed, so every shown location after it in the
		// list uses one level lower.
		bool incrementLevel = false;

		int index = 0;
		foreach(InterstitialLocationController location in _prefabSet.locations) {
			Module module = location.CorrespondingModule;

			// The last entry in the list is treated as the oracle location; if it is also _next,
			// the first branch takes it.
			bool isOracleLocation = (index == _prefabSet.locations.Count-1);

			bool shouldEnable = false;

			// next location in the current puzzle
			if(module == _next) {
				shouldEnable = true;
			}
			// oracle location in the set (last)
			else if(isOracleLocation) {
				if(pathIsComplete) {
					shouldEnable = true;
				}
			}
			// any other puzzle previously visited puzzle only
			else {
				bool puzzleVisited = _dm.CurrentUserData.visitedModules.GetModuleVisitedInJourneyMode(module);
				if(puzzleVisited) {
					shouldEnable = true;
				}
			}


			if(shouldEnable) {
				location.gameObject.SetActive(true);

				// For animation purposes. If this level should be animated,
				// make sure this level is the upcoming (non-visited) module
				// per the "shouldAnimateLocation" mentioned above.
				int pathNumber = currentLevelForPath;
				// Example: at level 2 on an incomplete path with locations A, B (_next) and C
				// (visited), A gets image 2, B gets image 2 with the fade loop, and C gets image
				// 1. At level 0, or on a completed path, every shown location gets the same image.
				if(shouldAnimateLocation && incrementLevel) {
					pathNumber--;
				}

				// Only _next's location gets the looping fade.
				location.SetPathLevel(pathNumber, module == _next);

				if(module == _next) {
					incrementLevel = true;
				}
			}
			else {
				location.gameObject.SetActive(false);
			}

			index++;
		}
	}
	#endregion

	#region Zoombini logic
	void InitializeZoombinis() {
		// SpawnZoombinisOverTime removes entries from the front of the list it is given until that
		// list is empty.
		_zoombinis = _dm.GetZoombinisForPuzzle(16);
		StartCoroutine(SpawnZoombinisOverTime());
	}

	IEnumerator SpawnZoombinisOverTime() {
		// Each zoombini is taken from the pool, shown with its look, slotted into the next free
		// destination, and walked there after 0.1 s. A new one starts about every 1.05 s, so n
		// zoombinis take about n × 1.05 s.
		while(_zoombinis.Count > 0) {
			Zoombini newZoombini = _zoombinis[0];
			_zoombinis.RemoveAt(0);

			ZoombiniController newCtrlr = _zoombiniPool.GetZoombini();

			newCtrlr.InitWithData(newZoombini, showLook:true);
			newCtrlr.ReturnToDefaultSortLayer();

			_destinationGroup.AddToNextAvailable(newCtrlr);

			yield return new WaitForSeconds(0.1f);
			_destinationGroup.OneZoombiniMoveIntoPosition(newCtrlr, 10f);

			yield return new WaitForSeconds(0.95f);
		}

	}
	#endregion

	#region transition/skip logic
	/// <summary>
	/// Clicks during the first 0.1 s are ignored, because skipping is only enabled after this wait.
	/// </summary>
	IEnumerator PlayNarration() {
		yield return new WaitForSeconds(0.1f);

		_allowClickToSkip = true;

		// The sfx setting picks the ending: with sound, the clip's completion callback ends the
		// screen; without it, the screen ends after a fixed 10 s wait.
		if(_dm.CurrentUserData.sfx) {
			string narrationResourceName = GetNarrationForModule();
			SecondaryAudioController.PlayResource(narrationResourceName, delegate() { EndInterstitial(); });
		}
		else {
			yield return new WaitForSeconds(10f);
			EndInterstitial();
		}
	}
	/// <summary>
	/// Picks a narration clip for _next. Most modules choose first by narration type and then by
	/// the path level, with Random.Range choosing evenly among the listed clips. The chosen name is
	/// then prefixed with the narrator audio folder.
	/// </summary>
	string GetNarrationForModule() {
		string narrationResourceName = string.Empty;

		NarrationType narrationType = NarrationTypes.GetNarrationTypeForModule(_next, _pathIndex);
		int curLevelForPath = _dm.CurrentUserData.pathLevels.GetLevelForPath(_pathIndex);

		switch(_next) {
			case Module.StoneColdCaves:		// lvl 0, 1
				switch(narrationType) {
					case NarrationType.GENERIC:
						// The integer Random.Range excludes its upper bound, so (0,3) yields 0, 1
						// or 2 and every case can be reached.
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans1a";
								break;
							case 1:
								narrationResourceName = "MapTrans1b";
								break;
							case 2:
								narrationResourceName = "MapTrans1c";
								break;
						}
						break;
					// Any type other than GENERIC, including LEVEL1, gets the fixed 1b clip.
					default:		// error/include L1
						narrationResourceName = "MapTrans1b";
						break;
				}
				break;
			case Module.PizzaPass:			// lvl 2, 3
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Level 1 or above swaps clip 2a for 2b; at level 0 the choice is between
						// 2a and 2c.
						if( curLevelForPath >= 1 ) {
							// BridgeOrPizza random
							switch(Random.Range(0,2)) {
								case 0:
									narrationResourceName = "MapTrans2b";		// Pizza
									break;
								case 1:
									narrationResourceName = "MapTrans2c";
									break;
							}
						}
						else {
							// MudOrBridge random
							switch(Random.Range(0,2)) {
								case 0:
									narrationResourceName = "MapTrans2a";		// Mud
									break;
								case 1:
									narrationResourceName = "MapTrans2c";		// Bridge
									break;
							}
						}
						break;
					// LEVEL1 always uses clip 2a.
					case NarrationType.LEVEL1:		// Level 1
						narrationResourceName = "MapTrans2a";
						break;
					default: 	// error
						narrationResourceName = "MapTrans2b";
						break;
				}
				break;
			case Module.ShelterRock:				// INTERSTITIAL_2
				// Narration type is not checked here; either clip is picked at random.
				switch(Random.Range(0,2)) {
					case 0:
						narrationResourceName = "MapTrans1c";
						break;
					case 1:
						narrationResourceName = "MapTrans2c";
						break;
				}
				break;			
			case Module.Ferryboat:			// lvl 3, 4
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Above level 0, clip 3c joins the pool, giving four choices instead of
						// three.
						if(curLevelForPath > 0) {
							// Leader/cloud/high/river random
							switch(Random.Range(0,4)) {
								case 0:
									narrationResourceName = "MapTrans3a";		// Leader
									break;
								case 1:
									narrationResourceName = "MapTrans3b";		// Cloud
									break;
								case 2:
									narrationResourceName = "MapTrans3c";		// high
									break;
								case 3:
									narrationResourceName = "MapTrans3d";		// river
									break;
							}
						}
						else {
							// Leader/cloud/river random
							switch(Random.Range(0,3)) {
								case 0:
									narrationResourceName = "MapTrans3a";		// Leader
									break;
								case 1:
									narrationResourceName = "MapTrans3b";		// Cloud
									break;
								case 2:
									narrationResourceName = "MapTrans3d";		// river
									break;
							}
						}
						break;
					case NarrationType.LEVEL1:		// lvl 4
						narrationResourceName = "MapTrans3b";		// Cloud
						break;
					default:
						narrationResourceName = "MapTrans3c";		// [high]kingdom
						break;
				}
				break;
			case Module.Toads:				// lvl 5, 6
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Above level 0, clip 4c is added to the three base clips.
						if(curLevelForPath > 0) {
							// Bump/jump/[high]judge/[high]jug random
							switch(Random.Range(0,4)) {
								case 0:
									narrationResourceName = "MapTrans4a";		// Bump
									break;
								case 1:
									narrationResourceName = "MapTrans4b";		// Jump
									break;
								case 2:
									narrationResourceName = "MapTrans4c";		// [high]judge
									break;
								case 3:
									narrationResourceName = "MapTrans4d";		// [high]Jug
									break;
							}
						}
						else {
							// Bump/jump/[high]jug random
							switch(Random.Range(0,3)) {
								case 0:
									narrationResourceName = "MapTrans4a";		// Bump
									break;
								case 1:
									narrationResourceName = "MapTrans4b";		// Jump
									break;
								case 2:
									narrationResourceName = "MapTrans4d";		// [high]Jug
									break;
							}
						}
						break;
					case NarrationType.LEVEL1:		// lvl 6
						narrationResourceName = "Maptrans4b";					// Jump
						break;
					default:
						narrationResourceName = "MapTrans4c";					// [high]Judge
						break;
				}
				break;
			case Module.StoneRise:				// lvl 7, 8
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Ruins/piles/[high range] random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans5a";		// Ruins
								break;
							case 1:
								narrationResourceName = "MapTrans5b";		// piles
								break;
							case 2:
								narrationResourceName = "MapTrans5d";		// [high]range
								break;
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans5b";				// piles
						break;
				}
				break;			
			case Module.Fleens:					// lvl 9, 10
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Levels 0 and 2 pick from three clips; every other level also allows 6c.
						if(curLevelForPath == 0 || curLevelForPath == 2) {
							// Wait/Soot/[high]Cheat random
							switch(Random.Range(0,3)) {
								case 0:
									narrationResourceName = "MapTrans6a";		// Wait
									break;
								case 1:
									narrationResourceName = "MapTrans6b";		// Soot
									break;
								case 2:
									narrationResourceName = "MapTrans6d";		// [high]Cheat
									break;
							}
						}
						else {
							// Wait/Soot/[high]Coat/[high]Cheat random
							switch(Random.Range(0,4)) {
								case 0:
									narrationResourceName = "MapTrans6a";		// Wait
									break;
								case 1:
									narrationResourceName = "MapTrans6b";		// Soot
									break;
								case 2:
									narrationResourceName = "MapTrans6c";		// [high]Coat
									break;
								case 3:
									narrationResourceName = "MapTrans6d";		// [high]Cheat
									break;
							}
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans6b";					// Soot
						break;
				}
				break;			
			case Module.HotelDimensia:			// lvl 11, 12
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Maze/Raze/[high]Haze random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans7a";		// Maze
								break;
							case 1:
								narrationResourceName = "MapTrans7b";		// Raze
								break;
							case 2:
								narrationResourceName = "MapTrans7c";		// [high]Haze
								break;
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans7b";				// Raze
						break;
				}
				break;			
			case Module.MudballWall:			// lvl 13, 14
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Hit/Wit/[high]Hut random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans8a";		// Hit
								break;
							case 1:
								narrationResourceName = "MapTrans8b";		// Wit
								break;
							case 2:
								narrationResourceName = "MapTrans8c";		// [high]Hut
								break;
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans8b";				// Wit
						break;
				}
				break;			
			case Module.ShadeTree:				// INTERSTITIAL_3
				// Chooses by path index rather than by narration type; path 1 and path 2 each pick
				// from three clips.
				switch(_pathIndex) {
					case 1:		// third row of interstitial
						// Three/range/[if level 5] range random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans3d";		// Three
								break;
							case 1:
								narrationResourceName = "MapTrans4d";		// range
								break;
							case 2:
								narrationResourceName = "MapTrans5d";		// [high]range
								break;
						}
						break;
					case 2:		// fourth row of interstitial
						// level 6-8: trade/haze/[if level 10 in 7, 11 in 8] hut random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans6d";		// trade
								break;
							case 1:
								narrationResourceName = "MapTrans7c";		// Haze
								break;
							case 2:
								narrationResourceName = "MapTrans8c";		// [high]Hut
								break;
						}
						break;
				}
				break;			
			case Module.LionsLair:				// lvl 19, 20
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Snort/Boat/[high]Chart random
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans9a";		// Snort
								break;
							case 1:
								narrationResourceName = "MapTrans9b";		// Boat
								break;
							case 2:
								narrationResourceName = "MapTrans9c";		// [high]Chart
								break;
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans9b";				// Boat
						break;
				}
				break;			
			case Module.MirrorMachine:			// lvl21-2
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Above level 0, clip 10c joins the pool.
						if(curLevelForPath > 0) {
							// Wall/ball/[high]all/[high]call
							switch(Random.Range(0,4)) {
								case 0:
									narrationResourceName = "MapTrans10a";		// Wall
									break;
								case 1:
									narrationResourceName = "MapTrans10b";		// ball
									break;
								case 2:
									narrationResourceName = "MapTrans10c";		// [high]all
									break;
								case 3:
									narrationResourceName = "MapTrans10d";		// [high]call
									break;
							}
						}
						else {
							// Wall/ball/[high]call random
							switch(Random.Range(0,3)) {
								case 0:
									narrationResourceName = "MapTrans10a";		// Wall
									break;
								case 1:
									narrationResourceName = "MapTrans10b";		// ball
									break;
								case 2:
									narrationResourceName = "MapTrans10d";		// [high]call
									break;
							}
						}
						break;
					case NarrationType.LEVEL1:
						narrationResourceName = "MapTrans10c";					// [high]all
						break;
					default:		// error/include L1
						// For types other than GENERIC and LEVEL1, the level picks the clip: 10c
						// above level 0, otherwise 10b.
						if(curLevelForPath > 0) {
							narrationResourceName = "MapTrans10c";				// [high]all
						}
						else {
							narrationResourceName = "MapTrans10b";				// ball
						}
						break;
				}
				break;
			case Module.BubblewonderAbyss:		// lvl 23, 24
				switch(narrationType) {
					case NarrationType.GENERIC:
						// Beach/each/[high]speech
						switch(Random.Range(0,3)) {
							case 0:
								narrationResourceName = "MapTrans11a";		// Beach
								break;
							case 1:
								narrationResourceName = "MapTrans11b";		// each
								break;
							case 2:
								narrationResourceName = "MapTrans11c";		// [high]speech
								break;
						}
						break;
					default:		// error/include L1
						narrationResourceName = "MapTrans11b";				// each
						break;
				}
				break;
			default:
				break;
		}

		// For example, "MapTrans1a" becomes "audio/narrator/MapTrans1a", which is the path passed
		// to SecondaryAudioController.PlayResource.
		narrationResourceName = "audio/narrator/"+narrationResourceName;
		return narrationResourceName;
	}
	#endregion
}
