/*
 * Runs a puzzle in which Zoombinis ride toads across a 12 by 12 board made of three stacked tile
 * layers (lily, flower and color), with crabs roaming one layer on levels 2 and 3 and a wand that
 * swaps tiles. Start registers the singleton behind the static accessors and spawns the Zoombinis,
 * then PostStart builds the level: it picks and flips the grids, scrambles tiles by level, and
 * assigns toad types and the crab layer. Update enables the exit arrow and feeds crabs onto the
 * board. Dropping a toad hands it the next waiting Zoombini, and dismounting moves that Zoombini
 * to the exit group, where the arrow's event sequence later reports who was lost.
 */
using UnityEngine;
using DataObjects;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public class ToadsController : ModuleControllerBase {
	/// <summary>
	/// The grid code below hard-codes 12 for both columns and rows, and for the row-major index of
	/// 144 tiles, rather than reading this constant.
	/// </summary>
	public const int NUM_COLS = 12;
	private const int MAX_LILY = 4;
	private const int MAX_FLOWER = 3;
	private const int MAX_COLOR = 5;
	private const int LVL_23_WAND_USES = 34;
	private const int LVL_4_WAND_USES = 24;
	private const int LVL_3_CRAB_START_PTS = 2;
	private const int LVL_4_CRAB_START_PTS = 3;
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	private const float CRAB_ADD_DELAY_LVL_3 = 10f;
	private const float CRAB_ADD_DELAY_LVL_2 = 20f;
	private const int CRAB_START_PTS_LVL_3 = 3;
	private const int CRAB_START_PTS_LVL_2 = 2;
	private const int TILE_SWAP_COUNT_LVL_3 = 10;
	private const int TILE_SWAP_COUNT_LVL_2 = 7;
	private const int TILE_SWAP_COUNT_LVL_1 = 5;

	[SerializeField]
	private int _totalWandTurns = 32;
	private int _remainingWandTurns = 30;

	/// <summary>
	/// Time.time after which the next crab may emerge; set by PrepareCrabs and again after each
	/// spawn in AddCrabToGrid.
	/// </summary>
	private float _nextCrabTime = 0;
	/// <summary>
	/// Number of crabs spawned so far; taken modulo 2 or 3 it rotates spawns across the crab start
	/// columns.
	/// </summary>
	private int _crabPathCount = 0;

	/// <summary>
	/// Assigned in Start only when CheckForMainScene passes, and cleared in OnDestroy. Every static
	/// accessor and static method dereferences it, so calling them outside that window throws a
	/// NullReferenceException.
	/// </summary>
	private static ToadsController _instance;
	public static Dictionary<string, int> CrabInstanceCounts{
		get {
			return _instance._crabInstancesCounts;
		}
	}
	
	public static ToadsTileGrid LilypadInstanceIDs {
		get {
			return _instance._lilypadInstanceIDs;
		}
	}
	
	public static ToadsTileGrid LilyGrid {
		get {
			return _instance._workingLilyGrid;
		}
	}
	
	public static ToadsTileGrid FlowerGrid {
		get {
			return _instance._workingFlowerGrid;
		}
	}
	
	public static ToadsTileGrid ColorGrid {
		get {
			return _instance._workingColorGrid;
		}
	}
	
	public static bool IsWandActive {
		get {
			return _instance._isWandModeActive;
		}
	}
	
	/// <summary>
	/// Loads the list from DataManager on first access and caches it in _zoombinis, which other
	/// methods also read directly.
	/// </summary>
	public static List<Zoombini> PuzzleZoombinis {
		get {
			if (_instance._zoombinis == null) {
				_instance._zoombinis = DataManager.Instance.GetZoombinisForPuzzle((int)Module.Toads);
			}
			
			return _instance._zoombinis;
		}
	}
	
	public static GameObject ToadJumpToPoint {
		get {
			return _instance._toadJumpToPoint;
		}
	}
	
	public static GameObject ToadReturnToShore {
		get {
			return _instance._toadReturnToShore;
		}
	}
	
	public static GameObject ToadJumpToWater {
		get {
			return _instance._toadJumpToWater;
		}
	}

	public static bool IsLevelStarted {
		get {
			return _instance._isLevelStarted;
		}
	}
	
	[SerializeField]
	ToadsData _gridDataFile;

	[SerializeField]
	ToadsTileGridView _gridView;
	
	[SerializeField]
	List<ToadController> _toadControllers;

	[SerializeField]
	List<CrabController> _crabControllers;

	[SerializeField]
	DestinationGroup _zmbIntroDestinationGroup;

	[SerializeField]
	DestinationGroup _zmbExitDestinationGroup;

	[SerializeField]
	DestinationGroup _zmbOffScreenDestinationGroup;

	[SerializeField]
	GameObject _zoombiniSpawnPoint;
	
	[SerializeField]
	GameObject _toadJumpToPoint;
	
	[SerializeField]
	GameObject _toadReturnToShore;
	
	[SerializeField]
	GameObject _toadJumpToWater;

	public AnimationCurve _zmbLerpBounce;
	public AnimationCurve _zmbJumpBounce;

	/// <summary>
	/// Row-0 positions on the crab layer where crabs emerge; PrepareLevel fills this only on levels
	/// 2 and 3.
	/// </summary>
	List<MathfEx.IntVector2> _crabStartLocations;

	bool _puzzleDone = false;

	List<CrabController> _availableCrabs;
	List<Zoombini> _zoombinis;
	List<ZoombiniController> _zoombiniControllers;
	bool _isLevelStarted = false;
	EventSequencer _mainEventSequencer;

	bool _isWandModeActive;
	ToadsTileGrid _workingLilyGrid;
	ToadsTileGrid _workingFlowerGrid;
	ToadsTileGrid _workingColorGrid;
	ToadsTileGrid _crabGrid;
	/// <summary>
	/// During PrepareLevel this holds the candidate toad tile types; PrepareToads then replaces it
	/// with a shuffled 0..11 list that gives each toad its type.
	/// </summary>
	List<int> _toadPaths;
	/// <summary>
	/// On levels 2 and 3 this first holds the crab layer's types and is then reused for the types
	/// whose tiles get randomized.
	/// </summary>
	List<int> _nonToadPaths;

	/// <summary>
	/// Set on the first arrow press, so a second press takes the immediate-exit branch of
	/// OnHUDArrow.
	/// </summary>
	bool hasClickedArrow;

	/// <summary>
	/// Per-object-id counter that numbers crab instances; created in PostStart.
	/// </summary>
	Dictionary<string, int> _crabInstancesCounts;
	/// <summary>
	/// Grid parallel to the three layers that holds each tile's instance number; SwapTiles swaps it
	/// in step with the layers.
	/// </summary>
	ToadsTileGrid _lilypadInstanceIDs;
	
	/// <summary>
	/// Only the main scene sets up the singleton, the Zoombinis and the arrow subscription;
	/// otherwise the static members stay unusable.
	/// </summary>
	void Start() {
		if (CheckForMainScene()) {
			_instance = this;

			LoadZoombinis();
			_mainEventSequencer = EventSequencer.GetNewSequencer();
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
		}
	}

	/// <summary>
	/// Drops the HUD subscription and the singleton, so static calls made after destruction will
	/// fail.
	/// </summary>
	void OnDestroy() {
		//unsubscribe from static events
		if (HUDController.Instance != null) {
			HUDController.Instance.onArrowButton -= OnHUDArrow;
		}

		_instance = null;
	}
	
	protected override void Update() {
		// The arrow turns on as soon as any Zoombini holds an exit slot, and stays on once the
		// puzzle is marked done.
		if ((_zmbExitDestinationGroup.CountFilledSlots() > 0) || (_puzzleDone)) {
			HUDController.Instance.EnableArrow(true);
		} else {
			HUDController.Instance.EnableArrow(false);
		}

		// Crabs are only fed in between the level start and PuzzleComplete, which clears this
		// flag.
		if(_isLevelStarted){
			AddCrabToGrid();
		}
	
		base.Update();
	}

	/// <summary>
	/// Appends, so a returned crab rejoins at the back of the queue and is reused after the crabs
	/// already waiting.
	/// </summary>
	public static void AddCrabToAvailable(CrabController cc){
		_instance._availableCrabs.Add(cc);
	}

	/// <summary>
	/// Spawns at most one crab per call. It needs level 2 or 3, the spawn time to have passed,
	/// fairy mode allowing movement, and a crab in the queue. The crab is taken from the front of
	/// the queue and placed on row 0 of its start column.
	/// </summary>
	void AddCrabToGrid(){
		if(DataManager.Instance.CurrentPuzzleLevel !=2 && DataManager.Instance.CurrentPuzzleLevel !=3) return;
		if(Time.time <= _nextCrabTime || !ToadsFairyModeController.CanMove) return;
		if(_availableCrabs.Count == 0) return;


		CrabController cc = _availableCrabs[0];
		_availableCrabs.Remove(cc);
		
		MathfEx.IntVector2 loc;
		if(DataManager.Instance.CurrentPuzzleLevel == 3){
			// Cycles the start columns: on level 3 the 1st, 4th and 7th crabs use entry 0, the 2nd
			// and 5th use entry 1, and so on; level 2 alternates entries 0 and 1.
			loc = _crabStartLocations[_crabPathCount%3];
		} else {
			loc = _crabStartLocations[_crabPathCount%2];
		}
		_crabPathCount++;

		cc.transform.position = GetTileWorldPosition(loc.x, (int)0);
		// Navigation, instance numbering and the start log wait until the emerge animation calls
		// back.
		cc.PlayEmerge(()=>{
			ToadsTileMovementController.StartGridNavigation(cc, loc.x, 0);
			
			// Instance numbers count up per object id; the first crab with a given id gets 1 and
			// the next gets 2.
			string str = cc.ToDataArcadeObjectID();
			if(!_crabInstancesCounts.ContainsKey(str)){
				_crabInstancesCounts[str] = 0;
			}
			cc.instanceID = ++_crabInstancesCounts[str];
			
			ZMBLogData data = new ZMBLogData(ZMBLogEventType.CRAB_START);
			data.eventData["objectID"] = str;
			data.eventData["instanceID"] = cc.ToDataArcadeInstanceID().ToString();
			data.eventData["location"] = ConvertTwoToLocationString(loc.x, 0);
			data.eventData["lilypadObjectID"] = GetLilypadObjectID(loc.x, 0);
			data.eventData["activeObjects"] = ToadsTileMovementController._activeEntities.Count.ToString();
			MainController.Instance.DataArcadeLog(data);
		});
		
		// Random.Range with a float bound returns a float from -2 to 2, so the next crab comes 8
		// to 12 seconds later on level 3 and 18 to 22 seconds later otherwise. The time is set
		// when the crab is queued, not when its emerge finishes.
		if(DataManager.Instance.CurrentPuzzleLevel == 3){
			_nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_3 + UnityEngine.Random.Range(-2, 2f);
		} else {
			_nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_2 + UnityEngine.Random.Range(-2, 2f);
		}
	}

	/// <summary>
	/// Instantiates one controller per puzzle Zoombini at the spawn point, scaled to 0.2, and slots
	/// each into the next free intro slot. Each faces right and starts undraggable, since riders
	/// are assigned by toad drops, not dragged.
	/// </summary>
	protected void LoadZoombinis() {
		_zoombiniControllers = new List<ZoombiniController>();
		for (int i = 0; i < PuzzleZoombinis.Count; i++) {
			GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
			GameObject newObj = (GameObject)Instantiate(prefab);
			ZoombiniController zc = newObj.GetComponent<ZoombiniController>();
			zc.gameObject.transform.parent = gameObject.transform;
			zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
						
			Zoombini data = PuzzleZoombinis[i];
			zc.InitWithData(data, showLook:true);
			zc.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			
			_zmbIntroDestinationGroup.AddToNextAvailable(zc);

			//animate it walking in
			if (i < PuzzleZoombinis.Count - INTRO_WALKING_ZOOMBINIS) {
				// Only the last three walk in; with 16 Zoombinis, indices 0 to 12 snap into place
				// and 13 to 15 animate.
				_zmbIntroDestinationGroup.SnapIntoPosition(zc);
			} else {
				_zmbIntroDestinationGroup.OneZoombiniMoveIntoPosition(zc);
				
				if (DataManager.Instance.CurrentPuzzleLevel == 0 && i == PuzzleZoombinis.Count - 1) {
					// On level 0 the last walker logs ANIMATION_END when its tween finishes, then
					// clears the handler so the log fires once.
					zc.zoombiniTweenComplete += delegate() {
						ZMBLogData data2 = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
						MainController.Instance.DataArcadeLog(data2);
						
						zc.ClearOnTweenCompleteEvent();
					};
				}
			}
			
			_zoombiniControllers.Add(zc);
			zc.SetOrientation(Orient.RIGHT);
			zc.Draggable = false;
		}
	}

	/// <summary>
	/// Order matters: the toads are locked and the tile clicks wired before PrepareLevel builds the
	/// grids, and the movement controller is prepared after the grids exist. The start log is
	/// written only after the base PostStart has finished.
	/// </summary>
	protected override IEnumerator PostStart() {
		SetToadsDraggable(false);
		LinkTileClick();
		PrepareLevel();
		ToadsTileMovementController.PrepareMovementController();
		// Only the crab emerge callback reads this, and that can only run after a later Update, so
		// creating it after PrepareLevel is early enough.
		_crabInstancesCounts = new Dictionary<string, int>() ;

		yield return StartCoroutine(base.PostStart());
		
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		// The stored highest level is shifted by one for the log.
		data.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.Toads) + 1).ToString();
		data.eventData["numZoombinisEntering"] = PuzzleZoombinis.Count.ToString();
		data.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
		data.eventData["Data1"] = "TULIP_LILYPADS_" + string.Join("_", _workingLilyGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.LILY1));
		data.eventData["Data2"] = "HOURGLASS_LILYPADS_" + string.Join("_", _workingLilyGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.LILY2));
		data.eventData["Data3"] = "3LEAVES_LILYPADS_" + string.Join("_", _workingLilyGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.LILY3));
		data.eventData["Data4"] = "4LEAVES_LILYPADS_" + string.Join("_", _workingLilyGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.LILY4));
		// Flower types minus 4 and color types minus 7 give the values that PrepareLevel stores in
		// those layers.
		data.eventData["Data5"] = "SQUARES_" + string.Join("_", _workingFlowerGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.DIAMOND - 4));
		data.eventData["Data6"] = "FLOWERS_" + string.Join("_", _workingFlowerGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.FLOWER - 4));
		data.eventData["Data7"] = "CROSSES_" + string.Join("_", _workingFlowerGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.CROSS - 4));
		data.eventData["Data8"] = "DK_BLUE_" + string.Join("_", _workingColorGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.BLUE - 7));
		data.eventData["Data9"] = "YELLOW_" + string.Join("_", _workingColorGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.YELLOW - 7));
		data.eventData["Data10"] = "LT_BLUE_" + string.Join("_", _workingColorGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.AQUA - 7));
		data.eventData["Data11"] = "PINK_" + string.Join("_", _workingColorGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.PINK - 7));
		data.eventData["Data12"] = "RED_" + string.Join("_", _workingColorGrid.FindAllDataArcadeIndicesOf((int)ToadsTileType.RED - 7));
		
		MainController.Instance.DataArcadeLog(data);
	}

	/// <summary>
	/// Rows are indexed by y and tiles by x, so each view tile forwards its own (x, y) to
	/// fairy-mode click handling.
	/// </summary>
	void LinkTileClick() {

		for (int i = 0; i < 12; i++) {
			for (int j = 0; j < 12; j++) {
				//This is ok because it’s executed within this loop, so when the event is called, it will be the right value of i and j.
				int xRank = i;
				int yRank = j;
				_gridView.Rows[j].Tiles[i].OnMouseUpAsClickCallback += () => ToadsFairyModeController.OnTileClick(xRank, yRank);
			}
		}
	}
	
	/// <summary>
	/// Builds the board in place. It picks a grid for each layer and shifts the values to base 0,
	/// flips the layers, and chooses a crab layer on levels 2 and 3. It then randomizes the tiles
	/// of some toad types and adds noise swaps by level. Finally it numbers the lilypads, sets the
	/// wand budget, starts the level, and assigns the toads.
	/// </summary>
	void PrepareLevel(){
		//Tile swap count for each level
		int[] tileSwapMax = new int[]{12, 11, 11, 10, 10, 9, 9, 8, 8, 7, 7, 6, 6, 5, 5, 4, 4};
		
		//get random grids from level
		_workingLilyGrid = _gridDataFile.gridCollection._lilyGridCollection.GetRandomElement().Clone();
		// Each layer is drawn independently from its own collection, so any lily grid can pair
		// with any flower and color grid.
		_workingFlowerGrid = _gridDataFile.gridCollection._flowerGridCollection.GetRandomElement().Clone();
		_workingColorGrid = _gridDataFile.gridCollection._colorGridCollection.GetRandomElement().Clone();

		// Must run before any lookups, since everything later assumes base-0 tile values.
		PrepareGridForDisplay(_workingLilyGrid, (int)ToadsTileMovementEntity.CrabGridType.LILY);
		PrepareGridForDisplay(_workingFlowerGrid, (int)ToadsTileMovementEntity.CrabGridType.FLOWER);
		PrepareGridForDisplay(_workingColorGrid, (int)ToadsTileMovementEntity.CrabGridType.COLOR);
		
		//flip grids around for more variety
		System.Random rand = new System.Random();
		int rnd = 0;
		
		// Each layer rolls separately: 0-24 and 50-74 flip it horizontally, 25-49 flip it
		// vertically and horizontally, and 75-99 leave it as it is.
		rnd = rand.Next(0, 100);
		if(rnd < 25) {
			_workingLilyGrid.FlipHorizontal();
		} else if(rnd < 50) {
			_workingLilyGrid.FlipVertical();
			_workingLilyGrid.FlipHorizontal();
		} else if(rnd < 75) {
			_workingLilyGrid.FlipHorizontal();
		}
		
		rnd = rand.Next(0, 100);
		if(rnd < 25) {
			_workingFlowerGrid.FlipHorizontal();
		} else if(rnd < 50) {
			_workingFlowerGrid.FlipVertical();
			_workingFlowerGrid.FlipHorizontal();
		} else if(rnd < 75) {
			_workingFlowerGrid.FlipHorizontal();
		}
		
		rnd = rand.Next(0, 100);
		if(rnd < 25) {
			_workingColorGrid.FlipHorizontal();
		} else if(rnd < 50) {
			_workingColorGrid.FlipVertical();
			_workingColorGrid.FlipHorizontal();
		} else if(rnd < 75) {
			_workingColorGrid.FlipHorizontal();
		}
		
		string s = string.Empty;
		int lvl = DataManager.Instance.CurrentPuzzleLevel;
		
		string crabGridType = string.Empty;
		// The twelve toad types: four lily, three flower and five color.
		_toadPaths = new List<int>(){
			(int)ToadsTileType.LILY1,
			(int)ToadsTileType.LILY2,
			(int)ToadsTileType.LILY3,
			(int)ToadsTileType.LILY4,
			(int)ToadsTileType.DIAMOND,
			(int)ToadsTileType.FLOWER,
			(int)ToadsTileType.CROSS,
			(int)ToadsTileType.BLUE,
			(int)ToadsTileType.YELLOW,
			(int)ToadsTileType.AQUA,
			(int)ToadsTileType.PINK,
			(int)ToadsTileType.RED
		};

		if(lvl == 2 || lvl == 3){
			// The table value for this Zoombini count decides which layers may host crabs. Counts
			// 0 to 12 give at least 6, so any layer can; counts 13 and 14 give 5, so lily or
			// flower; counts 15 and 16 give 4, so lily only. The crab layer's types are removed
			// from the toad candidates.
			if(tileSwapMax[PuzzleZoombinis.Count] > 5){
				switch(rand.Next(0, 3)){
					case 0:
					_crabGrid = _workingLilyGrid;
					s+= "Crabs on Lily Grid" + System.Environment.NewLine;
					crabGridType = "l";
					//Remove options
					_toadPaths.Remove((int)ToadsTileType.LILY1);
					_toadPaths.Remove((int)ToadsTileType.LILY2);
					_toadPaths.Remove((int)ToadsTileType.LILY3);
					_toadPaths.Remove((int)ToadsTileType.LILY4);
					_nonToadPaths = new List<int>(){
						(int)ToadsTileType.LILY1,
						(int)ToadsTileType.LILY2,
						(int)ToadsTileType.LILY3,
						(int)ToadsTileType.LILY4
					};
					break;
					case 1:
					_crabGrid = _workingFlowerGrid;
					s+= "Crabs on Flower Grid" + System.Environment.NewLine;
					crabGridType = "f";
					//Remove options
					_toadPaths.Remove((int)ToadsTileType.DIAMOND);
					_toadPaths.Remove((int)ToadsTileType.FLOWER);
					_toadPaths.Remove((int)ToadsTileType.CROSS);
					_nonToadPaths = new List<int>(){
						(int)ToadsTileType.DIAMOND,
						(int)ToadsTileType.FLOWER,
						(int)ToadsTileType.CROSS
					};
					break;
					case 2:
					_crabGrid = _workingColorGrid;
					s+= "Crabs on Color Grid" + System.Environment.NewLine;
					crabGridType = "c";
					//Remove options
					_toadPaths.Remove((int)ToadsTileType.BLUE);
					_toadPaths.Remove((int)ToadsTileType.YELLOW);
					_toadPaths.Remove((int)ToadsTileType.AQUA);
					_toadPaths.Remove((int)ToadsTileType.PINK);
					_toadPaths.Remove((int)ToadsTileType.RED);
					_nonToadPaths = new List<int>(){
						(int)ToadsTileType.BLUE,
						(int)ToadsTileType.YELLOW,
						(int)ToadsTileType.AQUA,
						(int)ToadsTileType.PINK,
						(int)ToadsTileType.RED
					};
					break;
				}
			} else if(tileSwapMax[PuzzleZoombinis.Count] > 4){
				switch(rand.Next(0, 2)){
					case 0:
					_crabGrid = _workingLilyGrid;
					s+= "Crabs on Lily Grid" + System.Environment.NewLine;
					crabGridType = "l";
					//Remove options
					_toadPaths.Remove((int)ToadsTileType.LILY1);
					_toadPaths.Remove((int)ToadsTileType.LILY2);
					_toadPaths.Remove((int)ToadsTileType.LILY3);
					_toadPaths.Remove((int)ToadsTileType.LILY4);
					_nonToadPaths = new List<int>(){
						(int)ToadsTileType.LILY1,
						(int)ToadsTileType.LILY2,
						(int)ToadsTileType.LILY3,
						(int)ToadsTileType.LILY4
					};
					break;
					case 1:
					_crabGrid = _workingFlowerGrid;
					s+= "Crabs on Flower Grid" + System.Environment.NewLine;
					crabGridType = "f";
					//Remove options
					_toadPaths.Remove((int)ToadsTileType.DIAMOND);
					_toadPaths.Remove((int)ToadsTileType.FLOWER);
					_toadPaths.Remove((int)ToadsTileType.CROSS);
					_nonToadPaths = new List<int>(){
						(int)ToadsTileType.DIAMOND,
						(int)ToadsTileType.FLOWER,
						(int)ToadsTileType.CROSS
					};
					break;
				}
			} else {
				_crabGrid = _workingLilyGrid;
				s+= "Crabs on Lily Grid" + System.Environment.NewLine;
				crabGridType = "l";
				//Remove options
				_toadPaths.Remove((int)ToadsTileType.LILY1);
				_toadPaths.Remove((int)ToadsTileType.LILY2);
				_toadPaths.Remove((int)ToadsTileType.LILY3);
				_toadPaths.Remove((int)ToadsTileType.LILY4);
				_nonToadPaths = new List<int>(){
					(int)ToadsTileType.LILY1,
					(int)ToadsTileType.LILY2,
					(int)ToadsTileType.LILY3,
					(int)ToadsTileType.LILY4
				};
			}

			// Turns the crab layer a quarter turn either way: one 90 degree rotation or three.
			rnd = rand.Next(0, 100);
			if(rnd < 50) {
				_crabGrid.Rotate90();
			} else {
				_crabGrid.Rotate90();
				_crabGrid.Rotate90();
				_crabGrid.Rotate90();
			}
			
			//Scramble them up.
			_toadPaths.Randomize();
			_nonToadPaths.Randomize();
			
				// Leaves 2 start columns on level 2 and 3 on level 3, e.g. color crabs on level 2
				// remove 5 - 2 = 3 flagged columns and flower crabs on level 3 remove none.
				int numCrabStartsToRemove = _nonToadPaths.Count - (DataManager.Instance.CurrentPuzzleLevel == 2 ? 2 : 3);

				int x = 0, y = 0, tempPos = 0;
				// This ends only once that many flagged row-0 columns have been cleared, so the
				// crab layer must carry at least that many start flags.
				while(numCrabStartsToRemove > 0) {

					//pick a random starting column in the grid
					x = rand.Next(0, 12);
					tempPos = ConvertTwoToOneDimension(x, y);
					if(_crabGrid._crabStartLocations[tempPos] == 1) {
						_crabGrid._crabStartLocations[tempPos] = 0;
						numCrabStartsToRemove--;
					}
				}

				// Collects the remaining flagged columns on row 0, left to right, then shuffles
				// them below.
				_crabStartLocations = new List<MathfEx.IntVector2>();
				x = 0;
				for (; x < 12; x++) {
					tempPos = ConvertTwoToOneDimension(x, y);
					if(_crabGrid._crabStartLocations[tempPos] == 1) {
						MathfEx.IntVector2 pt = new MathfEx.IntVector2(x, y);
						_crabStartLocations.Add(pt);
						s+= "Crab Start: " + pt.ToString() + System.Environment.NewLine;
					}
				}

			s += System.Environment.NewLine + "Randomized Paths" + System.Environment.NewLine;
			//Randomly remove paths until we end up with the desired number (puzzle starting path count - #zoombinis)
			int numberOfPathsToRemove = tileSwapMax[PuzzleZoombinis.Count] - _nonToadPaths.Count;
			_nonToadPaths.Clear();
			
			for(int locCounter = 0; locCounter < numberOfPathsToRemove; locCounter++) {
				_nonToadPaths.Add(_toadPaths[locCounter]);
				s += (ToadsTileType)_toadPaths[locCounter] + System.Environment.NewLine;
			}
			
			//Go through each path we have removed, find it and change it at its current position.
			for(int i = 0; i < _nonToadPaths.Count; ++i) {
				// Maps each toad type to its layer and to that layer's base-0 value range: 0-3 for
				// lily, type minus 4 in 0-2 for flower, type minus 7 in 0-4 for color.
				switch(_nonToadPaths[i]) {
					case (int)ToadsTileType.LILY1:
					case (int)ToadsTileType.LILY2:
					case (int)ToadsTileType.LILY3:
					case (int)ToadsTileType.LILY4 : 
						_workingLilyGrid.RandomizeTilesOfType(_nonToadPaths[i], 0, 4);
					break;
					case (int)ToadsTileType.DIAMOND:
					case (int)ToadsTileType.FLOWER:
					case (int)ToadsTileType.CROSS : 
						_workingFlowerGrid.RandomizeTilesOfType(_nonToadPaths[i]-4, 0, 3);
					break;
					case (int)ToadsTileType.BLUE:
					case (int)ToadsTileType.YELLOW:
					case (int)ToadsTileType.AQUA:
					case (int)ToadsTileType.PINK:
					case (int)ToadsTileType.RED: 
						_workingColorGrid.RandomizeTilesOfType(_nonToadPaths[i]-7, 0, 5);
						break;
				}
			}

			_crabStartLocations.Randomize();

			PrepareCrabs(crabGridType);
		} else {
			// Levels 0 and 1 have no crabs; the first table-count shuffled types of all twelve are
			// randomized, e.g. 4 types for 16 Zoombinis and 12 for none.
			_nonToadPaths = new List<int>();

			//If its easier, remove x number of the possible locations where the lilypads each toad lives on can end up,
			//so its guaranteed to have an easier time finding it.

			_toadPaths.Randomize();
			s += "Randomized Path: " + System.Environment.NewLine;
			s += string.Format("Randomizing {0} paths for {1} zoombini count", tileSwapMax[PuzzleZoombinis.Count], PuzzleZoombinis.Count) + System.Environment.NewLine;

			// The table index is the Zoombini count, so it must lie between 0 and 16.
			Debug.Log("Paths To Remove For Zoombini Count = " + tileSwapMax[PuzzleZoombinis.Count]);
			
			//Get the ones to remove, taking note of their locations
			for(int locCounter = 0; locCounter < tileSwapMax[PuzzleZoombinis.Count]; locCounter++) {
				_nonToadPaths.Add(_toadPaths[locCounter]);
				s += (ToadsTileType)_toadPaths[locCounter] + System.Environment.NewLine;
			}
			
			//Go through each path we have removed, find it and change it at its current position.
			for(int i = 0; i < _nonToadPaths.Count; ++i) {
				switch(_nonToadPaths[i]) {
					case (int)ToadsTileType.LILY1:
					case (int)ToadsTileType.LILY2:
					case (int)ToadsTileType.LILY3:
					case (int)ToadsTileType.LILY4 : 
						_workingLilyGrid.RandomizeTilesOfType(_nonToadPaths[i], 0, 4);
					break;
					case (int)ToadsTileType.DIAMOND:
					case (int)ToadsTileType.FLOWER:
					case (int)ToadsTileType.CROSS : 
						_workingFlowerGrid.RandomizeTilesOfType(_nonToadPaths[i]-4, 0, 3);
					break;
					case (int)ToadsTileType.BLUE:
					case (int)ToadsTileType.YELLOW:
					case (int)ToadsTileType.AQUA:
					case (int)ToadsTileType.PINK:
					case (int)ToadsTileType.RED: 
						_workingColorGrid.RandomizeTilesOfType(_nonToadPaths[i]-7, 0, 5);
						break;
				}
			}
		}

		//If its harder, make the levels noisier by swapping x number of random tiles.
		int x1 = 0;
		int y1 = 0;
		int x2 = 0;
		int y2 = 0;
		// Each swap moves the same two coordinates in every affected layer, so those layers keep
		// their tiles aligned. Level 0 gets no noise, and level 1 swaps 5 pairs across all three
		// layers.
		switch(DataManager.Instance.CurrentPuzzleLevel) {
			case 1 : 
				for(int locCounter = 0; locCounter < TILE_SWAP_COUNT_LVL_1; ++locCounter) {
					x1 = rand.Next(0,12); 
					y1 = rand.Next(0,12);
					x2 = rand.Next(0,12); 
					y2 = rand.Next(0,12);

					LilyGrid.SwapTiles(x1, y1, x2, y2);
					ColorGrid.SwapTiles(x1, y1, x2, y2);
					FlowerGrid.SwapTiles(x1, y1, x2, y2);
				}
			break;
			case 2 : 
				for(int locCounter = 0; locCounter < TILE_SWAP_COUNT_LVL_2; ++locCounter) {
					x1 = rand.Next(0,12); 
					y1 = rand.Next(0,12);
					x2 = rand.Next(0,12); 
					y2 = rand.Next(0,12);
					
					// Levels 2 and 3 make 7 or 10 swaps but leave the crab layer untouched, so
					// crab routes keep their rotated layout.
					if(crabGridType == "l") {
						ColorGrid.SwapTiles(x1, y1, x2, y2);
						FlowerGrid.SwapTiles(x1, y1, x2, y2);
					} else if (crabGridType == "c") {
						LilyGrid.SwapTiles(x1, y1, x2, y2);
						FlowerGrid.SwapTiles(x1, y1, x2, y2);
					} else if(crabGridType == "f") {
						LilyGrid.SwapTiles(x1, y1, x2, y2);
						ColorGrid.SwapTiles(x1, y1, x2, y2);
					}
				}
			break;
			case 3 : 
				for(int locCounter = 0; locCounter < TILE_SWAP_COUNT_LVL_3; ++locCounter) {
					x1 = rand.Next(0,12); 
					y1 = rand.Next(0,12);
					x2 = rand.Next(0,12); 
					y2 = rand.Next(0,12);
					
					if(crabGridType == "l") {
						ColorGrid.SwapTiles(x1, y1, x2, y2);
						FlowerGrid.SwapTiles(x1, y1, x2, y2);
					} else if (crabGridType == "c") {
						LilyGrid.SwapTiles(x1, y1, x2, y2);
						FlowerGrid.SwapTiles(x1, y1, x2, y2);
					} else if(crabGridType == "f") {
						LilyGrid.SwapTiles(x1, y1, x2, y2);
						ColorGrid.SwapTiles(x1, y1, x2, y2);
					}
				}
			break;
		}


		//create a grid that will hold instance ids for lilypads
		CreateLilypadInstanceIDs();
		
		//Don't forget the magic wand stuff too.
		_remainingWandTurns = LVL_23_WAND_USES;
		// The wand fill shown is remaining over total, so these two values set the bar's scale as
		// well as the number of allowed swaps.
		_totalWandTurns = 30;
		if(lvl == 3){
			_remainingWandTurns = LVL_4_WAND_USES;
			_totalWandTurns = 20;
		}
		
		// Level 0 starts at once with the entry sound; other levels keep the toads locked until
		// Bruno's animation calls back.
		if(lvl != 0){
			ToadsFairyModeController.PlaybackBrunoAnimation(()=>{
				SetToadsDraggable(true);
				_isLevelStarted = true;
				ZMBLogData data = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
				MainController.Instance.DataArcadeLog(data);
			});
		} else {
			SecondaryAudioController.PlayResource("audio/sfx/EnterEQ");
			_isLevelStarted = true;
			SetToadsDraggable(true);
		}
		
		DebugText.Instance.AppendText(s);
		Debug.Log(s);
		
		//Randomize the starting paths for the 12 toads so they can't cheat and know how to position themselves.
		_toadPaths.Randomize();

		// PrepareToads replaces _toadPaths with its own shuffled list, and the view is refreshed
		// after every grid edit above.
		PrepareToads();
		ReloadGridView();
	}
	
	/// <summary>
	/// Numbers tiles in row-major order by how many earlier tiles share the same three-digit
	/// lilypad id, e.g. the first "315" tile gets 1 and the second gets 2. It must run after all
	/// swaps, because the ids depend on the final layer values.
	/// </summary>
	private void CreateLilypadInstanceIDs(){
		Dictionary<string, int> instanceLilypadCounts = new Dictionary<string, int>() ;
		_lilypadInstanceIDs = new ToadsTileGrid();
		for (int row = 0; row < 12; row++) {
			for (int col = 0; col < 12; col++) {
				int index = ConvertTwoToOneDimension(col, row);
				int instanceID = 1;
				string str =  GetLilypadObjectID(col, row);
				if(!instanceLilypadCounts.ContainsKey(str)){
					instanceID = instanceLilypadCounts[str] = 1;
				} else {
					instanceID = ++instanceLilypadCounts[str];
				}
				
				_lilypadInstanceIDs._tiles[index] = instanceID;
			}
		}
	}

	/// <summary>
	/// Fills empty (0) tiles with a random value in the layer's range (1-4 lily, 1-3 flower, 1-5
	/// color), then subtracts 1 from every tile, so a stored 3 becomes 2 and every layer ends up in
	/// base 0.
	/// </summary>
	void PrepareGridForDisplay(ToadsTileGrid grid, int gridType) {
		for (int row = 0; row < 12; row++) {
			for (int col = 0; col < 12; col++) {
				int tileValue = grid._tiles[ConvertTwoToOneDimension(col, row)];
				if (tileValue == 0 && gridType == (int)ToadsTileMovementEntity.CrabGridType.LILY) tileValue = UnityEngine.Random.Range(1, 5);
				if (tileValue == 0 && gridType == (int)ToadsTileMovementEntity.CrabGridType.FLOWER) tileValue = UnityEngine.Random.Range(1, 4);
				if (tileValue == 0 && gridType == (int)ToadsTileMovementEntity.CrabGridType.COLOR) tileValue = UnityEngine.Random.Range(1, 6);
				grid._tiles[ConvertTwoToOneDimension(col, row)] = tileValue - 1;
			}
		}
	}

	void ReloadGridView() {
		_gridView.SetLilies(_workingLilyGrid);
		_gridView.SetFlowers(_workingFlowerGrid, _workingColorGrid);
	}

	/// <summary>
	/// Each toad gets a distinct type from 0 to 11 through a shuffled list, which caps the toad
	/// list at twelve. The pick-up and drop handlers are added here, so calling this again would
	/// subscribe them twice.
	/// </summary>
	void PrepareToads() {
		_toadPaths = new List<int>();
		for (int i = 0; i < 12; i++) {
			_toadPaths.Add(i);
		}
		_toadPaths.Randomize();
		
		for (int i = 0; i < _toadControllers.Count; i++) {
			ToadController tc = _toadControllers[i];
			tc.TileType = (ToadsTileType)_toadPaths[i];
			
			//subscribe to ToadController events
			tc.ToadPickedUp += OnToadPickedUp;
			tc.ToadDropped += OnToadDropped;
		}
	}
	
	void SetToadsDraggable(bool isDraggable){
		for (int i = 0; i < _toadControllers.Count; i++) {
			_toadControllers[i].Draggable = isDraggable;
		}
	}

	/// <summary>
	/// Every crab is set to no tile type, bound to the chosen layer and queued. The first spawn
	/// time is also set here, using the same delays as AddCrabToGrid.
	/// </summary>
	void PrepareCrabs(string gridString) {
		_availableCrabs = new List<CrabController>();
		for (int i = 0; i < _crabControllers.Count; i++) {
			CrabController cc = _crabControllers[i];
			cc.TileType = ToadsTileType.NONE;
			switch(gridString) {
				case "l" : cc._crabGridType = ToadsTileMovementEntity.CrabGridType.LILY;
				break;
				case "c" : cc._crabGridType = ToadsTileMovementEntity.CrabGridType.COLOR;
				break;
				case "f" : cc._crabGridType = ToadsTileMovementEntity.CrabGridType.FLOWER;
				break;
			}
			
			_availableCrabs.Add(cc);

		}
		if(DataManager.Instance.CurrentPuzzleLevel == 3){
			_nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_3 + UnityEngine.Random.Range(-2, 2f);
		} else {
			_nextCrabTime = Time.time + CRAB_ADD_DELAY_LVL_2 + UnityEngine.Random.Range(-2, 2f);
		}
	}
	
	/// <summary>
	/// The logged instance id is the toad's id plus one; the location is always the start area.
	/// </summary>
	void OnToadPickedUp(ToadController tc) {
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		data.eventData["objectID"] = tc.ToDataArcadeObjectID();
		data.eventData["instanceID"] = (tc.ToDataArcadeInstanceID() + 1).ToString();
		data.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Toads enter on column 0 at the row of the drop target. Only a valid target, an enterable
	/// tile and a started level get a rider; every other drop sends the toad home.
	/// </summary>
	void OnToadDropped(ToadController tc, ToadsDropTarget dt) {
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		data.eventData["objectID"] = tc.ToDataArcadeObjectID();
		data.eventData["instanceID"] = (tc.ToDataArcadeInstanceID() + 1).ToString();
		data.eventData["previousLocation"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
		data.eventData["location"] = data.eventData["previousLocation"];
		
		int x = 0;
		int y = ToadsDropTargetController.GetDropTargetIndex(dt);

		if (dt != null && ToadsTileMovementController.CanOccupyTile(tc.TileType, x, y) && _isLevelStarted) {
			if (_zoombiniControllers.Count > 0) {
				tc.gameObject.transform.position = dt.gameObject.transform.position;

				// Riders are handed out in spawn order, and each is removed from the list so it is
				// used only once.
				ZoombiniController currentRider = _zoombiniControllers[0];
				_zoombiniControllers.Remove(currentRider);

				string location = ConvertTwoToLocationString(x, y);
				data.eventData["location"] = location;
				MainController.Instance.DataArcadeLog(data);
				// Nulling the drop record keeps the log at the end of the method from writing it a
				// second time.
				data = null;
				
				// The rider first slides for about a second to a point 200 units left of the toad,
				// then hops onto the toad's landing point. Navigation starts only after that hop
				// lands.
				StartCoroutine(DoZoombiniTweenDown(currentRider, tc.transform.position - Vector3.right * 200, delegate() { 
					tc.SetRidingZoombini(currentRider);
					
					//once tween down is done, jump the zoombini onto the toad
					StartCoroutine(DoZoombiniTweenJump(currentRider, tc._zmbLandingPointRight.transform.position, delegate() {
						ToadsTileMovementController.StartGridNavigation(tc, 0, ToadsDropTargetController.GetDropTargetIndex(dt));
						
						ZMBLogData data2 = new ZMBLogData(ZMBLogEventType.ZOOMBINI_HOP_ON_TOAD);
						data2.eventData["toadObjectID"] = tc.ToDataArcadeObjectID();
						data2.eventData["toadInstanceID"] = tc.ToDataArcadeInstanceID().ToString();
						data2.eventData["location"] = location;
						data2.eventData["lilypadObjectID"] = GetLilypadObjectID(x, y);
						data2.eventData["objectID"] = currentRider.Data.ToDataArcadeString();
						data2.eventData["instanceID"] = Zoombini.CountDuplicates(currentRider.Data, _zoombinis).ToString();
						data2.eventData["cohortID"] = currentRider.Data.GetCohortID();
						MainController.Instance.DataArcadeLog(data2);

						// A toad whose entry tile leaves it no move is logged as stuck right away.
						if(tc.AmIStuck()){
							ZMBLogData data3 = new ZMBLogData(ZMBLogEventType.OBJECT_STUCK);
							data3.eventData["objectID"] = tc.ToDataArcadeObjectID();
							data3.eventData["previousLocation"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
							data3.eventData["location"] = location;
							data3.eventData["instanceID"] = tc.ToDataArcadeInstanceID().ToString();
							data3.eventData["zoombiniObjectID"] = currentRider.Data.ToDataArcadeString();
							data3.eventData["zoombiniInstanceID"] = Zoombini.CountDuplicates(currentRider.Data, _zoombinis).ToString();
							data3.eventData["zoombiniCohortID"] = currentRider.Data.GetCohortID();
							data3.eventData["lilypadObjectID"] = GetLilypadObjectID(x, y);
							MainController.Instance.DataArcadeLog(data3);
						}
					})); 
				}));
			} else {
				//no zoombinis left to ride
				tc.SendBackHome();
			}
		} else {
			tc.SendBackHome();
		}
		
		// Rejected drops and drops with no rider left still log, with the start area as their
		// location.
		if(data != null){
			MainController.Instance.DataArcadeLog(data);
		}
	}
	
	/// <summary>
	/// Static entry point used from outside; it forwards to the singleton.
	/// </summary>
	public static void DismountZoombini(ToadController tc, System.Action callbackAfterDismount) {
		_instance.DoDismountZoombini(tc, callbackAfterDismount);
	}

	void DoDismountZoombini(ToadController tc, System.Action callbackAfterDismount) {
		// The rider is read before RemoveRidingZoombini clears it from the toad.
		ZoombiniController zc = tc._ridingZoombini;
		tc.RemoveRidingZoombini();
		string currentLocation = ConvertTwoToLocationString(tc._currentTile.x, tc._currentTile.y);
		
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
		data.eventData["objectID"] = zc.Data.ToDataArcadeString();
		data.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
		data.eventData["toadObjectID"] = tc.ToDataArcadeObjectID();
		data.eventData["toadInstanceID"] = tc.ToDataArcadeInstanceID().ToString();
		data.eventData["previousLocation"] = currentLocation;
		data.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();//this one is goofy cause it doesn't really have a location
		data.eventData["location2"] = data.eventData["previousLocation"];
		MainController.Instance.DataArcadeLog(data);
		
		// The caller's callback runs only after the jump lands, before the cheer and the group
		// transfer.
		StartCoroutine(DoZoombiniTweenJump(zc, tc._zmbJumpOffPoint.transform.position, delegate() { 
			if (callbackAfterDismount != null) {
				callbackAfterDismount();
			}
			
			// Random.Range on ints gives 0 to 99, so the cheer plays sound on 81 to 99, about 19
			// percent of landings.
			PlayZoombiniCheer(UnityEngine.Random.Range(0, 100) > 80);
		
			// Taking the Zoombini out of the intro group matters because CalculateLostZoombinis
			// counts everyone left there as lost.
			_zmbIntroDestinationGroup.Remove(zc);
			_zmbExitDestinationGroup.AddToNextAvailable(zc);
			_zmbExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
		}));
	}
	
	/// <summary>
	/// Swapping a tile with itself costs nothing and returns the current count. Otherwise the three
	/// layers and the instance-id grid swap together, so a lilypad keeps its identity as it moves,
	/// and one wand use is spent.
	/// </summary>
	public static int SwapTiles(int x1, int y1, int x2, int y2){
		if(x1 == x2 && y1 == y2){
			return _instance._remainingWandTurns;
		}
		
		LilyGrid.SwapTiles(x1, y1, x2, y2);
		FlowerGrid.SwapTiles(x1, y1, x2, y2);
		ColorGrid.SwapTiles(x1, y1, x2, y2);
		LilypadInstanceIDs.SwapTiles(x1, y1, x2, y2);
		
		_instance.ReloadGridView();
		
		_instance._remainingWandTurns--;
		// The fill is remaining over total, e.g. 10 of 20 gives 0.5.
		ToadsFairyWandController.SetFillAmount(((_instance._remainingWandTurns * 1.0f) / _instance._totalWandTurns));
		
		// Every toad and crab resets its move counts for both swapped coordinates, because those
		// tiles changed under them.
		for (int i = 0; i < _instance._toadControllers.Count; i++) {
			_instance._toadControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x1, y1));
			_instance._toadControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x2, y2));
		}
		
		for (int i = 0; i < _instance._crabControllers.Count; i++) {
			_instance._crabControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x1, y1));
			_instance._crabControllers[i].ResetTileMoveCounts(new MathfEx.IntVector2(x2, y2));
		}
		
		return _instance._remainingWandTurns;
	}
	
	/// <summary>
	/// Toggles wand mode and logs WAND_ON or WAND_OFF with the fairy flag. With no wand uses left,
	/// only forceSwitch gets past the guard; switchedByFairy alone does not.
	/// </summary>
	public static void SwitchGameMode(bool switchedByFairy = false, bool forceSwitch = false){
		//we are too far into the puzzle to turn off the magic wand; -- unless it is being switched by a fairy or a quit
		if(_instance._remainingWandTurns <= 0 && !forceSwitch) {
			return;
		}
		
		_instance._isWandModeActive = !_instance._isWandModeActive; 

		ZMBLogData data = new ZMBLogData(ZMBLogEventType.WAND_ON);
		if(_instance._isWandModeActive){
			ToadsFairyModeController.StartFairyMode();
		} else {
			ToadsFairyModeController.EndFairyMode();
			data.eventType = ZMBLogEventType.WAND_OFF;
		}
		
		data.eventData["fairy"] = switchedByFairy ? "1" : "0";
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Row-major index: (x 3, y 2) gives 2 * 12 + 3 = 27.
	/// </summary>
	public static int ConvertTwoToOneDimension(int x, int y) {
		return y * 12 + x;
	}

	/// <summary>
	/// Inverse of the above: 27 gives y 2 and x 3.
	/// </summary>
	public static Vector2 ConvertOneToTwoDimension(int x) {
		return new Vector2{y = x / 12, x = x%12};
	}
	
	/// <summary>
	/// The logged location is the index plus one, so (3, 2) logs "28".
	/// </summary>
	public static string ConvertTwoToLocationString(int x, int y){
		return (ConvertTwoToOneDimension(x, y)+1).ToString();
	}
	
	public static ToadsTileView GetTileView(int x, int y){
		return _instance._gridView.Rows[y].Tiles[x];
	}
	
	public static Vector2 GetTileWorldPosition(MathfEx.IntVector2 rank){
		return GetTileWorldPosition(rank.x, rank.y);
	}
	
	public static Vector2 GetTileWorldPosition(int x, int y){
		return _instance._gridView.GetTileWorldPosition(x,y);
	}

	/// <summary>
	/// Runs for about one second as lerpTime grows by the frame time. The bounce curve is sampled
	/// three times faster and added horizontally, and the callback runs once the loop ends.
	/// </summary>
	IEnumerator DoZoombiniTweenDown(ZoombiniController zc, Vector3 toPosition, System.Action callback = null) {  
		Vector3 fromPosiiton = zc.transform.position;
		float lerpTime = 0;

		while (lerpTime < 1.0f) {
			zc.transform.position = Vector3.Lerp(fromPosiiton, toPosition, lerpTime) + Vector3.right * _zmbLerpBounce.Evaluate(lerpTime * 3f);
			lerpTime += Time.deltaTime;
			yield return 0;
		}
		
		if (callback != null) {
			callback.Invoke();
		}
	}

	/// <summary>
	/// Five times faster than the slide, so about 0.2 seconds, with the bounce curve added
	/// vertically for the hop.
	/// </summary>
	IEnumerator DoZoombiniTweenJump(ZoombiniController zc, Vector3 toPosition, System.Action callback = null) {  
		Vector3 fromPosiiton = zc.transform.position;
		float lerpTime = 0;

		while (lerpTime < 1.0f) {
			zc.transform.position = Vector3.Lerp(fromPosiiton, toPosition, lerpTime) + Vector3.up * _zmbJumpBounce.Evaluate(lerpTime);
			lerpTime += Time.deltaTime * 5f;
			yield return 0;
		}
		
		if (callback != null) {
			callback.Invoke();
		}
	}

	/// <summary>
	/// On the first press the puzzle is marked done and a sequence runs: the exit sound, completion
	/// and a cheer; then a wait; then the exit log and the report to DataManager. A later press
	/// destroys that sequence and reports at once. Practice mode reports without the lost list.
	/// </summary>
	void OnHUDArrow() {
		if(!hasClickedArrow){
			_puzzleDone = true;
			hasClickedArrow = true;
			EventSequence_PauseUntilEvent timeDelayAndEffect = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			timeDelayAndEffect.name = "PauseUntilSoundIsDone";

			EventSequence_TimeDelay eventTimeDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			eventTimeDelay.delay = 2.0f;
			
			EventSequence_Action action0 = EventSequence_Action.GetNewAction();
			action0.actionToExecute = ()=>{
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", timeDelayAndEffect.ContinueExecution);
				PuzzleComplete();
				PlayZoombiniCheer(true);
			};
			
			EventSequence_Action action1 = EventSequence_Action.GetNewAction();
			action1.name = "CallPuzzleDoneInDataManager";
			action1.actionToExecute = ()=>{
				LogPuzzleExit();
				if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE) {
					DataManager.Instance.PuzzleDone();
				} else {
					DataManager.Instance.PuzzleDone(CalculateLostZoombinis());
				}
			};
			
			// With sound effects on, the wait lasts until the exit sound's callback resumes the
			// queue; otherwise it is a fixed 2 second delay.
			if(DataManager.Instance.CurrentUserData.sfx) {
				_mainEventSequencer.AddDataToQueue(action0);
				_mainEventSequencer.AddDataToQueue(timeDelayAndEffect);
				_mainEventSequencer.AddDataToQueue(action1);
			}
			else {
				_mainEventSequencer.AddDataToQueue(action0);
				_mainEventSequencer.AddDataToQueue(eventTimeDelay);
				_mainEventSequencer.AddDataToQueue(action1);
			}
			
			_mainEventSequencer.StartQueue();
		}
		else {
			_mainEventSequencer.DestroySequencer();
			LogPuzzleExit();
			
			if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE) {
				DataManager.Instance.PuzzleDone();
			} else {
				DataManager.Instance.PuzzleDone(CalculateLostZoombinis());
			}
		}
	}

	/// <summary>
	/// Clears the started flag, which stops crab feeding, and moves everyone in the exit group to
	/// the off-screen group in single file.
	/// </summary>
	void PuzzleComplete() {
		_isLevelStarted = false;
		
		//smaller zmbs move off screen
		_zmbOffScreenDestinationGroup.TransferInEntireGroup(_zmbExitDestinationGroup, false);
		_zmbOffScreenDestinationGroup.AllZoombiniMoveIntoPositionSingleFile();
	}
	
	/// <summary>
	/// Returns the ids of the Zoombinis still in intro slots, meaning those who never dismounted;
	/// non-Zoombini occupants are skipped.
	/// </summary>
	List<int> CalculateLostZoombinis() {
		List<int> listLostZoombinis = new List<int>();

		for (int i = 0; i < _zmbIntroDestinationGroup.Occupants.Count; i++) {
			ZoombiniController zc = _zmbIntroDestinationGroup.Occupants[i] as ZoombiniController;
			
			//any Zoombini still waiting at the start is lost
			if (zc != null) {
				listLostZoombinis.Add(zc.Data.id);
			}
		}
		
		return listLostZoombinis;
	}

	/// <summary>
	/// Cheers only the Zoombinis already in the exit group.
	/// </summary>
	public void PlayZoombiniCheer(bool playSFX) {
		List<MultipartBodyController> mbcs = new List<MultipartBodyController>();
		for (int i = 0; i < _zmbExitDestinationGroup.Occupants.Count; i++) {
			mbcs.Add(_zmbExitDestinationGroup.Occupants[i]);
		}
		
		CelebrationController.Instance.DoCelebration(mbcs, playSFX, .15f, .4f);
	}
	
	public void StopZoombiniCheer(){
		CelebrationController.Instance.HaltCelebration();
	}

	/// <summary>
	/// Counts the off-screen group, which PuzzleComplete fills first in the arrow sequence;
	/// everyone who moved counts as all or some.
	/// </summary>
	void LogPuzzleExit() {
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		
		int exitGroupCount = _zmbOffScreenDestinationGroup.CountFilledSlots();
		
		if (exitGroupCount == PuzzleZoombinis.Count) {
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		} else {
			data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		}
		
		data.eventData["numZoombinisDeparting"] = exitGroupCount.ToString();
		data.eventData["leftBehindCount"] = (PuzzleZoombinis.Count - exitGroupCount).ToString();
		data.eventData["ejectedCount"] = 0.ToString();
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// When the wand is spent or on level 0, stuck toads count toward success, and if no toad is
	/// draggable any more, every Zoombini not at the exit counts too. Practice mode or a failed
	/// count logs a quit to the map with nobody departing.
	/// </summary>
	public override void LogLocationQuit(bool appQuit = false) {
		base.LogLocationQuit(appQuit);
		int exitGroupCount = _zmbExitDestinationGroup.CountFilledSlots();

		int stuckToadZoombinis = 0;
		if(_remainingWandTurns == 0 || (DataManager.Instance.CurrentPuzzleLevel == 0)){
			stuckToadZoombinis = CountStuckToads();
			if(CountAvailableToads() == 0){
				// E.g. 16 Zoombinis with 10 exited and 2 stuck add 4 more, giving 10 + 6 = 16, so
				// this counts as success with 10 departing and 6 left behind.
				int remainingOnMap = PuzzleZoombinis.Count - _zmbExitDestinationGroup.CountFilledSlots() - stuckToadZoombinis;
				stuckToadZoombinis += remainingOnMap;
			}
		}
		
		bool success = (_zmbExitDestinationGroup.CountFilledSlots() + stuckToadZoombinis) == PuzzleZoombinis.Count;
		
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		if (DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || !success) {
			data.eventData["numZoombinisDeparting"] = 0.ToString();
			data.eventData["leftBehindCount"] = PuzzleZoombinis.Count.ToString();
			data.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
		} else {
			data.eventData["numZoombinisDeparting"] = exitGroupCount.ToString();
			data.eventData["leftBehindCount"] = (PuzzleZoombinis.Count-exitGroupCount).ToString();
			if (exitGroupCount == PuzzleZoombinis.Count) {
				data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
			} else if(exitGroupCount > 0) {
				data.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
			} else {
				data.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_NONE.ToString();
			}
		}
		data.eventData["ejectedCount"] = 0.ToString();
		// An application quit overrides any reason set above.
		if (appQuit) {
			data.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
		}
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Joins the three base-1 layer values, e.g. lily 2, flower 0 and color 4 give "315"; this
	/// string keys the instance numbering.
	/// </summary>
	public static string GetLilypadObjectID(int col, int row){
		string id = string.Empty;
		int index = ConvertTwoToOneDimension(col, row);

		id += (LilyGrid._tiles[index]+1).ToString();
		id += (FlowerGrid._tiles[index]+1).ToString();
		id += (ColorGrid._tiles[index]+1).ToString();
		
		return id;
	}
	
	/// <summary>
	/// Logs a change only for toads and crabs that are on a tile and navigating, and only when
	/// AmIStuck differs from their last stuck status.
	/// </summary>
	public static void UpdateStuckStatusForAll(){
		foreach(ToadController tc in _instance._toadControllers){
			if(tc._currentTile != null && tc._isNavigatingGrid){
				bool status = tc.lastStuckStatus;
				bool newStatus = tc.AmIStuck();
				if(status != newStatus){
					LogStuckChange(tc, newStatus);
				}
			}
		}
		
		foreach(CrabController cc in _instance._crabControllers){
			if(cc._currentTile != null && cc._isNavigatingGrid){
				bool status = cc.lastStuckStatus;
				bool newStatus = cc.AmIStuck();
				if(status != newStatus){
					LogStuckChange(cc, newStatus);
				}
			}
		}
	}
	
	/// <summary>
	/// Logs OBJECT_UNSTUCK by default and switches to OBJECT_STUCK when needed; the rider fields
	/// are added only when a Zoombini is riding.
	/// </summary>
	static void LogStuckChange(ToadsTileMovementEntity o, bool isStuck){
		ZMBLogData data = new ZMBLogData(ZMBLogEventType.OBJECT_UNSTUCK);
		if(isStuck) data.eventType = ZMBLogEventType.OBJECT_STUCK;

		data.eventData["objectID"] = o.ToDataArcadeObjectID();
		data.eventData["instanceID"] = o.ToDataArcadeInstanceID().ToString();
		data.eventData["location"] = ConvertTwoToLocationString(o._currentTile.x, o._currentTile.y);
		data.eventData["lilypadObjectID"] = GetLilypadObjectID(o._currentTile.x, o._currentTile.y);
		if(o._ridingZoombini != null){
			data.eventData["zoombiniObjectID"] = o._ridingZoombini.Data.ToDataArcadeString();
			data.eventData["zoombiniInstanceID"] = Zoombini.CountDuplicates(o._ridingZoombini.Data, PuzzleZoombinis).ToString();
			data.eventData["zoombiniCohortID"] = o._ridingZoombini.Data.GetCohortID();
		}
		
		MainController.Instance.DataArcadeLog(data);
	}
	
	/// <summary>
	/// Counts toads on the grid that report being stuck; toads off the grid are not counted.
	/// </summary>
	int CountStuckToads(){
		int num = 0;
		foreach(ToadController tc in _toadControllers){
			if(tc._currentTile != null && tc._isNavigatingGrid){
				bool isStuck = tc.AmIStuck();
				if(isStuck){
					num++;
				}
			}
		}
		return num;
	}
	
	/// <summary>
	/// Counts the toads whose Draggable flag is still set.
	/// </summary>
	int CountAvailableToads(){
		int num = 0;
		foreach(ToadController tc in _toadControllers){
			if(tc.Draggable){
				num++;
			}
		}
		return num;
	}
}
