/*
 * Runs a drag-and-drop puzzle: Zoombinis spawned into an intro group are placed on stone tiles of
 * a grid, and one of four level builders (chosen in SetupLevel from DataManager's level) fills
 * that grid with root, connection and trait nodes through StoneRiseGrid. The pick-up and drop
 * callbacks assign or release StoneRiseConnectionNodes, keep _zoombiniTileMap in step and
 * re-traverse the grid. The static AdjustPoweredTileCount and power-sound methods let other code
 * feed power changes back to the singleton. Update ends the puzzle when the powered tile count
 * matches the Zoombinis still in play. The HUD arrow starts an exit that raises powered nodes,
 * walks those Zoombinis out and hands the rest to DataManager.PuzzleDone, with most steps logged
 * through MainController.DataArcadeLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps its one live instance in _instance so other code can reach sprites, power counts and
/// sounds through static members. The sprite, count and sound statics dereference that instance, so
/// they need a live controller.
/// </summary>
public class StoneRiseController : ModuleControllerBase 
{
    private const int INTRO_WALKING_ZOOMBINIS = 3;

    // The solution space for this puzzle is dependent on the number of valid rows we use
    // We'll have 12 valid rows
    private const int VALID_ROWS = 12;
    /// <summary>
    /// GetRightMostGridPoint returns these as the x of a row's rightmost tile: 8 for even rows and
    /// 9 for odd rows.
    /// </summary>
    private const int EVEN_ROW_TILES = 8;
    private const int ODD_ROW_TILES = 9;

    // For Level Four (the center piece leaf level)
    private const int LEVEL_FOUR_ROW = 6;
    /// <summary>
    /// Center A sits at (5, 6) and center B at (3, 6). SetupLevelFour puts the middle node at x 4
    /// between them, one step left of center A.
    /// </summary>
    private const int LEVEL_FOUR_CENTER_A_COLUMN = 5;
    private const int LEVEL_FOUR_CENTER_B_COLUMN = 3;

    // Sound overrides
    private const string ELEVATOR_SOUND_PATH = "audio/StoneRise/StoneRiseElevatorSound";
    /// <summary>
    /// The two power sounds go through PlayPowerOnSound and PlayPoweredOffSound, which let at most
    /// one of the pair play in a frame.
    /// </summary>
    private const string TILE_POWERED_ON_SOUND_PATH = "audio/StoneRise/StoneRiseTilePoweredOnSound";
    private const string TILE_POWERED_DOWN_SOUND_PATH = "audio/StoneRise/StoneRiseTilePoweredDownSound";
    private const string TILE_REJECT_SOUND_PATH = "audio/StoneRise/StoneRiseTileRejectSound";

    // Singleton instance
    private static StoneRiseController _instance;
    /// <summary>
    /// Assigned in Awake and set back to null in OnDestroy. The static sprite, count and sound
    /// helpers read it directly, so they need it set.
    /// </summary>
    public static StoneRiseController Instance
    {
        get { return _instance; }
    }

    // Serialized fields
    public DestinationGroup _introGroup;
    /// <summary>
    /// The bounds of its Collider2D become each spawned Zoombini's DragRect in Start.
    /// </summary>
    public GameObject _introDragBox;
    public GameObject _zoombiniSpawnPoint;

    /// <summary>
    /// Returned by GetTileSprite for column types One, Two and Three. The column sprites below are
    /// returned the same way by GetColumnSprite.
    /// </summary>
    public Sprite _tileTop1;
    public Sprite _tileTop2;
    public Sprite _tileTop3;
    public Sprite _column1;
    public Sprite _column2;
    public Sprite _column3;
    public RuntimeAnimatorController _controller;

    // Internal data
    private List<ZoombiniController> _zoombinis;
    /// <summary>
    /// Fetched once in Start. It feeds the spawn loop and the zoombinisEntering field of the start
    /// log.
    /// </summary>
    private List<Zoombini> _zoombiniData;
    /// <summary>
    /// Keeps the starting size even after OnHUDArrow removes powered Zoombinis from _zoombinis, so
    /// the start log reports how many entered.
    /// </summary>
    private int _zoombiniCount;
    /// <summary>
    /// The first HUD arrow press sets this and starts the exit; a second press takes the else
    /// branch and skips straight to ExitPuzzle.
    /// </summary>
    private bool _zoombinisLeaving;
    /// <summary>
    /// Mirrors the last value sent to HUDController.EnableArrow, so UpdateArrowState calls it only
    /// when the state changes.
    /// </summary>
    private bool _arrowOn;
    /// <summary>
    /// Kept so a second arrow press can stop the Exit coroutine before it reaches ExitPuzzle
    /// itself.
    /// </summary>
    private Coroutine _exitCoroutine;
    /// <summary>
    /// Makes ExitPuzzle run once. The exit sound callback, the silent two-second timer and a skip
    /// press can each call it.
    /// </summary>
    private bool _exitedPuzzle;

    /// <summary>
    /// Running total of powered tiles, changed here only by AdjustPoweredTileCount. A nonzero value
    /// shows the HUD arrow, and equality with _zoombinis.Count ends the puzzle in Update.
    /// </summary>
    private int _poweredGridTiles;
    /// <summary>
    /// Both flags are cleared at the start of every Update. Once either is set, neither power sound
    /// plays again in that frame.
    /// </summary>
    private bool _poweredOnSoundPlayedThisFrame;
    private bool _poweredOffSoundPlayedThisFrame;
    /// <summary>
    /// Limits the success narration and the drag lock in Update to a single run.
    /// </summary>
    private bool _finished;

    /// <summary>
    /// Root rows for level three. All three are even, so each root lands at x 8 through
    /// GetRightMostGridPoint, and no more than three root columns are built.
    /// </summary>
    private readonly int[] LEVEL_THREE_ROOTS = { 2, 6, 10 };

    /// <summary>
    /// Indexed directly by a Zoombini's foot trait value in GetAnimationSetFromFoot, so entry n
    /// must hold the set for foot value n. A value outside 0 to 4 throws IndexOutOfRangeException.
    /// </summary>
    private string[] _animationSetNames = new string[]
    {
        "zmb_stoneRise_wheels",
        "zmb_stoneRise_propeller",
        "zmb_stoneRise_spring",
        "zmb_stoneRise_shoes",
        "zmb_stoneRise_skates"
    };

    // Key is ZoombiniController of Zoombini on the tile
    // Value is StoneRiseConnectionNode that the World tile came from
    private Dictionary<ZoombiniController, StoneRiseConnectionNode> _zoombiniTileMap;
    /// <summary>
    /// For each of EYES, NOSE, HAIR and FEET, holds the DataArcadeIDString of every trait tile the
    /// level builder placed with that attribute. PostStart creates the four keys before SetupLevel
    /// because the builders add to them with no key check.
    /// </summary>
    private Dictionary<ZoombiniAttributes, List<string>> _dataArcadeSolution;

    /// <summary>
    /// Set when a Zoombini is lifted, either to the start area or to the tile it left. The drop
    /// logs read it as previousLocation, and it returns to the enum default after each drop.
    /// </summary>
    private ZMBLogLocation _dataArcadePickupLocation;

    #region Initialize
    /// <summary>
    /// Sets the singleton and creates _zoombinis and _zoombiniTileMap before base.Awake, so both
    /// exist before Start, FixedUpdate and the drag callbacks touch them.
    /// </summary>
    protected override void Awake()
    {
        // Init shortcut references
        _instance = this;

        // Initialize data
        _zoombinis = new List<ZoombiniController>();
        _zoombiniTileMap = new Dictionary<ZoombiniController, StoneRiseConnectionNode>();

        base.Awake();
    }

    private void Start()
    {
        // Outside the main scene nothing is spawned and the arrow handler is not subscribed, so
        // _zoombinis stays empty.
        if(CheckForMainScene())
        {
            // The arrow starts hidden; UpdateArrowState shows it once any tile is powered.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

            Bounds dragBounds = _introDragBox.GetComponent<Collider2D>().bounds;
            // The size of this list sets how many controllers are spawned and, through _zoombinis,
            // how many groups and rows the level builders lay out.
            _zoombiniData = DataManager.Instance.GetZoombinisForPuzzle(16);
            _zoombiniCount = _zoombiniData.Count;

            for(int i = 0; i < _zoombiniCount; i++)
            {
                GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
                ZoombiniController zc = (Instantiate(prefab) as GameObject).GetComponent<ZoombiniController>();
                zc.gameObject.transform.parent = gameObject.transform;
                zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

                Zoombini data = _zoombiniData[i];
                zc.InitWithData(data, true);
                // Dragging stays off until Begin runs at the end of the walk-in. The pick-up and
                // drop handlers attached next drive all later play.
                zc.Draggable = false;
                zc.zoombiniPickedUp += OnZoombiniPickedUp;
                zc.zoombiniDropped += OnZoombiniDropped;
                // Builds the rect from the collider's lower-left corner and full size. For
                // example, center (0, 0) with extents (100, 50) gives Rect(-100, -50, 200, 100).
                zc.DragRect = new Rect(dragBounds.center.x - dragBounds.extents.x, dragBounds.center.y - dragBounds.extents.y, dragBounds.size.x, dragBounds.size.y);
                // Slots are filled in reverse spawn order: with 5 Zoombinis, i 0 takes slot 4 and
                // i 4 takes slot 0.
                _introGroup.AddToSlot(zc, (_zoombiniCount - i - 1));
                _zoombinis.Add(zc);

                // All but the last three spawned Zoombinis snap straight into their slots; the
                // last three stay at the spawn point and walk in during PostStart. With 5
                // Zoombinis, i 0 and 1 snap and i 2 to 4 walk; with 3 or fewer, none snap.
                if(i < (_zoombiniCount - 3))
                    _introGroup.SnapIntoPosition(zc);

                // Only the last spawned Zoombini gets this handler. When its tween ends, Begin
                // enables dragging, and ClearOnTweenCompleteEvent is then called on it.
                if(i == (_zoombiniCount - 1))
                {
                    zc.zoombiniTweenComplete += () => { 
                        Begin();
                        zc.ClearOnTweenCompleteEvent();
                    };
                }
            }
        }
    }

    protected override IEnumerator PostStart()
    {
        // Faces every occupant in FRONT34 before the single-file walk-in starts.
        foreach(ZoombiniController zc in _introGroup.Occupants)
        {
            zc.PlayAnimation(ZoombiniAnimations.FRONT34);
        }

        _introGroup.AllZoombiniMoveIntoPositionSingleFile();
        SecondaryAudioController.PlayResource("audio/sfx/EnterEQ");

        // Set up a dictionary to store the solutions for this puzzle in the DataArcadeLogFormat
        _dataArcadeSolution = new Dictionary<ZoombiniAttributes, List<string>>();
        // These four keys must exist before SetupLevel runs, because every trait tile a builder
        // places adds its id to the list for that attribute.
        _dataArcadeSolution[ZoombiniAttributes.EYES] = new List<string>();
        _dataArcadeSolution[ZoombiniAttributes.NOSE] = new List<string>();
        _dataArcadeSolution[ZoombiniAttributes.HAIR] = new List<string>();
        _dataArcadeSolution[ZoombiniAttributes.FEET] = new List<string>();

        // Builds the grid for the current level. It reads the controllers in _zoombinis and writes
        // into the four lists above, so the normalizing loop below sees the finished solution.
        SetupLevel();

        // If a given attribute has no solutions, we return it as NONE
        // Otherwise sort the list of each trait to appear in alphabetical order
        foreach(KeyValuePair<ZoombiniAttributes, List<string>> entry in _dataArcadeSolution)
        {
            // An attribute with no trait tiles logs as, for example, "EYES_NONE"; any other list
            // is sorted, so the logged ids do not depend on build order.
            if(entry.Value.Count == 0)
            {
                entry.Value.Add("NONE");
            }
            else
            {
                entry.Value.Sort();
            }
        }

        // Now we can base init and start the puzzle
        yield return StartCoroutine(base.PostStart());

        // Log puzzle_start
        ZMBLogData puzzleStart = new ZMBLogData(ZMBLogEventType.PUZZLE_START);

        // The logged level is one above the highest level recorded for this module.
        int level = DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.StoneRise) + 1;
        puzzleStart.eventData["highestLevel"] = level.ToString();
        
        puzzleStart.eventData["numZoombinisEntering"] = _zoombiniCount.ToString();
        puzzleStart.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombiniData);

        // Each field is the attribute name followed by its ids, all joined with underscores: NOSE
        // with ids a and b becomes "NOSE_a_b". Data1 to Data4 carry NOSE, EYES, HAIR and FEET in
        // that order.
        puzzleStart.eventData["Data1"] = ZoombiniAttributes.NOSE.ToString() + "_" + String.Join("_", _dataArcadeSolution[ZoombiniAttributes.NOSE].ToArray());
        puzzleStart.eventData["Data2"] = ZoombiniAttributes.EYES.ToString() + "_" + String.Join("_", _dataArcadeSolution[ZoombiniAttributes.EYES].ToArray());
        puzzleStart.eventData["Data3"] = ZoombiniAttributes.HAIR.ToString() + "_" + String.Join("_", _dataArcadeSolution[ZoombiniAttributes.HAIR].ToArray());
        puzzleStart.eventData["Data4"] = ZoombiniAttributes.FEET.ToString() + "_" + String.Join("_", _dataArcadeSolution[ZoombiniAttributes.FEET].ToArray());
        // Data5 to Data9 carry no data for this puzzle and are always sent as ".".
        puzzleStart.eventData["Data5"] = ".";
        puzzleStart.eventData["Data6"] = ".";
        puzzleStart.eventData["Data7"] = ".";
        puzzleStart.eventData["Data8"] = ".";
        puzzleStart.eventData["Data9"] = ".";

        MainController.Instance.DataArcadeLog(puzzleStart);
    }
    #endregion Initialize

    #region Update
    protected override void Update()
    {
        // Base update runs first; the power flags are then cleared for the new frame.
        base.Update();

        // Update any flags for power system state
        _poweredOnSoundPlayedThisFrame = false;
        // From here on, the first power sound played in this frame blocks the other one until the
        // next Update.
        _poweredOffSoundPlayedThisFrame = false;

        // Check to see if the puzzle is finished
        if( !_finished &&
            _poweredGridTiles == _zoombinis.Count)
        {
            // Reached when the powered tile count equals the Zoombinis still in _zoombinis, for
            // example 6 of 6. With no Zoombinis both values are 0, so it fires on the first frame.
            // All dragging is then turned off.
            _finished = true;
            MainController.Instance.PlayNarratorSucceed();
            foreach(ZoombiniController zc in _zoombinis)
            {
                zc.Draggable = false;
            }
        }
    }

    protected void FixedUpdate()
    {
        // Shift the Z depth so that Zoombinis lower on the screen appear in front automatically
        for(int i = 0; i < _zoombinis.Count; i++)
        {
            ZoombiniController zc = _zoombinis[i];

            // Zoombinis on a tile keep the z of 0 given when they were dropped; only free ones are
            // re-sorted.
            if(!_zoombiniTileMap.ContainsKey(zc))
            {
                // For each different depth in the map, shift them all backward by this amount
                float z = -(Mathf.Abs(zc.transform.position.y) / 5) - (zc.transform.position.x / 10);
                // For example, a Zoombini at (100, -300) gets z = -60 - 10 = -70, and one at (0,
                // -100) gets z = -20, so it sits behind the first.
                zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, z);
            }
        }
    }

    protected void OnDestroy()
    {
        // Clears the singleton and unsubscribes from the HUD arrow, so a later press does not call
        // back into a destroyed controller.
        _instance = null;
        if(HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }
    #endregion Update

    private void OnHUDArrow()
    {
        // First press: lock dragging, separate the powered Zoombinis, raise the grid and start
        // Exit.
        if( !_zoombinisLeaving)
        {
            _zoombinisLeaving = true;

            // Disable Zoombini's dragging
            foreach(ZoombiniController zc in _zoombinis)
            {
                zc.Draggable = false;
            }

            // After this removal, _zoombinis holds only Zoombinis that are not powered. These are
            // the ones ExitPuzzle counts as left and passes to PuzzleDone.
            List<ZoombiniController> poweredZoombinis = StoneRiseGrid.GetPoweredZoombinis();
            foreach(ZoombiniController zc in poweredZoombinis)
            {
                _zoombinis.Remove(zc);
            }
            foreach(ZoombiniController zc in _zoombinis)
            {
                zc.SetSortingLayer("Midground", false);

                // Zoombinis not on any tile go to sorting order 0, and those on tiles to order 4.
                if(!_zoombiniTileMap.ContainsKey(zc))
                {
                    zc.SetSortingOrder(0, false);
                }
                else
                {
                    zc.SetSortingOrder(4, false); // Top layer since they're raising now
                }
            }

            // The elevator sound and RaisePoweredNodes start together, and Exit then waits one
            // second before walking anyone out.
            SecondaryAudioController.PlayResource(ELEVATOR_SOUND_PATH);
            StoneRiseGrid.RaisePoweredNodes();

            // The handle is stored so a second arrow press can stop this coroutine.
            _exitCoroutine = StartCoroutine(Exit());
        }
        else
        {
            // Skip the rest of the exit sequence
            if(_exitCoroutine != null)
            {
                // Stopping Exit ends its waits but not the already started WalkZoombinisOut
                // coroutine; ExitPuzzle then runs once thanks to _exitedPuzzle.
                StopCoroutine(_exitCoroutine);
            }
            ExitPuzzle();
        }
    }

    /* Zoombini Callbacks */
    private void OnZoombiniPickedUp(ZoombiniController zc)
    {
        // Log lift_object
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
        // Logs a LIFT_OBJECT event, frees the tile the Zoombini stood on, and re-traverses the
        // grid so power drops where needed. A Zoombini lifted from a tile is logged before its
        // node is cleared; one lifted from the start area is logged after the grid refresh.
        logData.eventData["objectID"] = zc.Data.ToDataArcadeString();
        // instanceID is the number of Zoombinis in _zoombinis with the same data as this one, as
        // counted by Zoombini.CountDuplicates.
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        logData.eventData["cohortID"] = (zc.Data.GetCohortID());

        Vector2 preciseLocation = zc.GetPreciseLocation();
        logData.eventData["Zoombini_X"] = preciseLocation.x.ToString(); 
        logData.eventData["Zoombini_Y"] = preciseLocation.y.ToString();

        // Defaults to the start area and is replaced below when the Zoombini was standing on a
        // tile.
        _dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
        zc.SetSortingOrder(100, false);
        zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
        foreach(ZoombiniController z in _zoombinis)
        {
            // Every Zoombini collider, including this one, is turned off while one is held;
            // OnZoombiniDropped turns them all back on.
            z.GetComponent<Collider2D>().enabled = false;
        }

        zc.StopTweening();
        // For a Zoombini on a tile, location becomes that tile's DataArcadeID and the log is sent
        // at once. logData is then nulled, so the trailing send further down does not repeat it.
        if(_zoombiniTileMap.ContainsKey(zc))
        {
            StoneRiseConnectionNode cn = _zoombiniTileMap[zc];
            _dataArcadePickupLocation = (ZMBLogLocation)cn.Tile.DataArcadeID;
            logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
            MainController.Instance.DataArcadeLog(logData);
            logData = null;

            // Releasing the node, dropping the map entry and re-enabling drops on the tile keep
            // node, map and tile in step. Without the map removal, FixedUpdate would stop
            // re-sorting this Zoombini's depth.
            cn.RemoveZoombini();      
            _zoombiniTileMap.Remove(zc);
            cn.Tile.GetComponent<DropTargetController>().DropEnabled = true;
        }
        // Re-traverses the grid now that this node is empty, then updates the arrow from the new
        // powered count.
        RefreshGrid();
        UpdateArrowState();

        // Still set only for a Zoombini lifted from the start area, which is logged here after the
        // refresh.
        if (logData != null)
        {
            logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
            MainController.Instance.DataArcadeLog(logData);
        }
    }

    private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
    {
        // Log drop_object
        ZMBLogData dropData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
        // Handles three drop outcomes: no target snaps back to the intro group, a free connection
        // node accepts the Zoombini, and anything else on a stone tile rejects it with a fly-up
        // animation. dropData is sent exactly once: when a node is found, when a stone tile has no
        // node, or at the end with the start area.
        dropData.eventData["objectID"] = zc.Data.ToDataArcadeString();
        dropData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        dropData.eventData["cohortID"] = zc.Data.GetCohortID();
        // previousLocation comes from the pick-up handler, so a drop needs that handler to have
        // run for the same drag.
        dropData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();

        Vector2 preciseLocation = zc.GetPreciseLocation();
        dropData.eventData["Zoombini_X"] = preciseLocation.x.ToString();
        dropData.eventData["Zoombini_Y"] = preciseLocation.y.ToString();

        if(dt != null)
        {
            // A drop target without a StoneRiseTile skips all tile logic; dropData is then sent at
            // the end with the start area as location.
            StoneRiseTile tile = dt.GetComponent<StoneRiseTile>();
            if (tile != null)
            {
                // Stays true unless the node below is a StoneRiseConnectionNode with no Zoombini
                // on it.
                bool isReject = true;

                Vector2 tilePosition = tile.GetTilePosition();
                // The node is looked up by grid position, not by the tile object itself.
                StoneRiseNode baseNode = StoneRiseGrid.GetNodeAt(tilePosition);
                if (baseNode != null)
                {
                    // Any tile with a node logs the drop here with the node's tile id, whether the
                    // drop is accepted or rejected below.
                    dropData.eventData["location"] = baseNode.Tile.DataArcadeID.ToString();
                    MainController.Instance.DataArcadeLog(dropData);
                    dropData = null;

                    if(baseNode is StoneRiseConnectionNode)
                    {
                        StoneRiseConnectionNode cn = baseNode as StoneRiseConnectionNode;
                        // Only an empty connection node accepts; an occupied one falls through to
                        // the reject path with reason Stone_Occupied.
                        if(cn.HasZoombini == false)
                        {
                            isReject = false;
                            // The sorting order is the tile's row, so Zoombinis on different rows
                            // layer by row number.
                            zc.SetSortingOrder((int)tilePosition.y, false);
                            // Disabling drops on this tile keeps a second Zoombini from landing
                            // here; the pick-up handler turns it back on.
                            dt.DropEnabled = false;

                            // Move the zoombini onto the node visually first
                            Vector3 tilePos = dt.gameObject.transform.position;
                            // Places the Zoombini 20 units below the tile's position with z 0.
                            // FixedUpdate leaves tiled Zoombinis alone, so that z is kept.
                            zc.gameObject.transform.position = (new Vector3(tilePos.x, tilePos.y, 0.0f)) - new Vector3(0.0f, 20.0f, 0.0f);

                            // Then assign the Zoombini to the node
                            cn.AssignZoombini(zc);
                            // AssignZoombini above must come before GetRejectReason below, which
                            // reads this Zoombini's trait values through cn. The map entry lets
                            // the pick-up handler find the node again.
                            _zoombiniTileMap.Add(zc, cn);

                            // Log an OBJECT_MOVE_ACCEPTED (or REJECTED) code
                            ZMBLogData moveData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
                            moveData.eventData["objectID"] = zc.Data.ToDataArcadeString();
                            moveData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
                            moveData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
                            moveData.eventData["location"] = cn.Tile.DataArcadeID.ToString();
                            moveData.eventData["cohortID"] = (zc.Data.GetCohortID());

                            // An accepted placement is still logged as OBJECT_MOVE_REJECTED when a
                            // neighboring trait tile does not match. The Zoombini stays on the
                            // tile; an empty string means no mismatch was found.
                            string rejectReason = GetRejectReason(cn);
                            if(rejectReason != string.Empty)
                            {
                                moveData.eventType = ZMBLogEventType.OBJECT_MOVE_REJECTED;
                                moveData.eventData["reason"] = rejectReason;
                            }

                            MainController.Instance.DataArcadeLog(moveData);

                            zc.PlayAnimation(ZoombiniAnimations.FRONT34);
                            zc.SetOrientation(Orient.RIGHT);
                        }
                    }
                }
                // Rejected drops animate the tile, play the reject sound and send the Zoombini
                // back through PlayZoombiniRejectAnimation.
                if(isReject)
                {
                    tile.PlayTileRejectAnimation();
                    SecondaryAudioController.PlayResource(TILE_REJECT_SOUND_PATH);

                    // Snap the Zoombini into the tile anyway for nice visuals
                    Vector3 tilePos = dt.gameObject.transform.position;
                    // Unlike an accepted drop, this keeps the Zoombini's current z while it sits
                    // on the tile for the start of the reject animation.
                    zc.gameObject.transform.position = new Vector3(tilePos.x, tilePos.y, zc.gameObject.transform.position.z) - new Vector3(0.0f, 20.0f, 0.0f);

                    // Dragging stays off until the landing callback in PlayZoombiniRejectAnimation
                    // turns it back on.
                    zc.Draggable = false;
                    PlayZoombiniRejectAnimation(zc);

                    // Log an OBJECT_MOVE_REJECT
                    ZMBLogData rejectData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
                    rejectData.eventData["objectID"] = zc.Data.ToDataArcadeString();
                    rejectData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
                    rejectData.eventData["cohortID"] = zc.Data.GetCohortID();
                    rejectData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();

                    // The reason follows the node type: an occupied connection node gives
                    // Stone_Occupied, a trait node gives Placed_Stone_Connection, and any other
                    // node gives Inactive_Stone.
                    if(baseNode != null)
                    {
                        rejectData.eventData["location"] = baseNode.Tile.DataArcadeID.ToString();

                        if(baseNode is StoneRiseConnectionNode)
                        {
                            rejectData.eventData["reason"] = "Stone_Occupied";
                        }
                        else if(baseNode is StoneRiseTraitNode)
                        {
                            rejectData.eventData["reason"] = "Placed_Stone_Connection";
                        }
                        else
                        {
                            rejectData.eventData["reason"] = "Inactive_Stone";
                        }
                    }
                    else
                    {
                        // No node at this tile, so the drop log uses the tile's own DataArcadeID
                        // and is sent here instead of at the end.
                        dropData.eventData["location"] = tile.DataArcadeID.ToString();
                        MainController.Instance.DataArcadeLog(dropData);
                        dropData = null;

                        rejectData.eventData["location"] = tile.DataArcadeID.ToString();
                        rejectData.eventData["reason"] = "Inactive_Stone";
                    }

                    MainController.Instance.DataArcadeLog(rejectData);
                }
            }
            // Runs for every drop on a target, accepted or rejected, after the tile handling
            // above.
            zc.PlayAnimation(ZoombiniAnimations.FRONT34);
            zc.SetOrientation(Orient.RIGHT);
        }
        else
        {
            // Dropped outside any drop target, the Zoombini returns to its intro slot.
            _introGroup.SnapIntoPosition(zc);
            zc.PlayAnimation(ZoombiniAnimations.FRONT34);
            zc.SetOrientation(Orient.RIGHT);
        }

        // Restores the default sort order and turns every collider back on, undoing what the
        // pick-up handler changed.
        zc.ReturnToDefaultSortOrder();
        foreach(ZoombiniController z in _zoombinis)
        {
            z.GetComponent<Collider2D>().enabled = true;
        }

        // Refresh the powered status in the grid, and let the HUD know of our change
        RefreshGrid();
        // Refreshes power after the assignment and updates the arrow from the new powered count.
        UpdateArrowState();

        // Still set only when the drop target had no StoneRiseTile; the drop is then logged as the
        // start area.
        if (dropData != null)
        {
            dropData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
            MainController.Instance.DataArcadeLog(dropData);
        }

        // Reset
        _dataArcadePickupLocation = default(ZMBLogLocation);
    }

    /// <summary>
    /// Runs once, from the last spawned Zoombini's tween callback. It logs the end of the intro
    /// animation and then lets the intro occupants be dragged.
    /// </summary>
    private void Begin()
    {
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
        MainController.Instance.DataArcadeLog(logData);

        foreach(ZoombiniController zc in _introGroup.Occupants)
        {
            zc.Draggable = true;
        }
    }

    /// <summary>
    /// Waits one second, then starts walking the powered Zoombinis out without waiting for them to
    /// finish. ExitPuzzle then runs either as the callback of the exit sound or after two more
    /// seconds when sound effects are off.
    /// </summary>
    private IEnumerator Exit()
    {
        yield return new WaitForSeconds(1);

        Dictionary<ZoombiniController, List<Vector3>> exitPaths = CalculateExitPaths();
        StartCoroutine(WalkZoombinisOut(exitPaths));

        // With sound effects on, ExitPuzzle is passed as the callback of PlayResource, and this
        // coroutine ends here.
        if(DataManager.Instance.CurrentUserData.sfx)
        {
            SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
        }
        else
        {
            yield return new WaitForSeconds(2);
            ExitPuzzle();
        }
    }

    /// <summary>
    /// Each round picks the Zoombini with the fewest path points, starts its tween and removes it
    /// from the dictionary, then waits one second. For path lengths A 9, B 7 and C 7, B and C leave
    /// first, one second apart, and A leaves last.
    /// </summary>
    private IEnumerator WalkZoombinisOut(Dictionary<ZoombiniController, List<Vector3>> exitPaths)
    {
        while(exitPaths.Count != 0)
        {
            int shortestPath = -1;
            ZoombiniController closestZoombini = null;
            foreach(ZoombiniController zc in exitPaths.Keys)
            {
                int zoombiniPathLength = exitPaths[zc].Count;
                // The comparison is strict, so on a tie the first Zoombini enumerated with that
                // length is kept.
                if(shortestPath == -1 || zoombiniPathLength < shortestPath)
                {
                    shortestPath = zoombiniPathLength;
                    closestZoombini = zc;
                }
            }

            if(closestZoombini != null)
            {
                closestZoombini.TweenAlongPath(exitPaths[closestZoombini].ToArray());
                exitPaths.Remove(closestZoombini);
                // Entries are removed as they leave, so the loop ends once every Zoombini has
                // started walking.
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    /// <summary>
    /// Logs PUZZLE_EXIT and hands the ids of the Zoombinis left in _zoombinis to
    /// DataManager.PuzzleDone. The guard makes any later call return at once, whichever of the
    /// sound callback, the timer or a skip press arrives first.
    /// </summary>
    private void ExitPuzzle()
    {
        if(_exitedPuzzle)
        {
            return;
        }
        _exitedPuzzle = true;

        // Get a list of all ids still in the puzzle
        List<int> successfulIDs = new List<int>();
        // By this point OnHUDArrow has removed the powered Zoombinis, so these are the ones left
        // behind.
        foreach(ZoombiniController zc in _zoombinis)
        {            
            successfulIDs.Add(zc.Data.id);
        }

        int numZoombinisLeft = successfulIDs.Count;

        // Log puzzle_exit
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
        // No Zoombinis left gives SUCCESSFULLY_MOVED_ALL; one or more gives
        // SUCCESSFULLY_MOVED_SOME.
        if(numZoombinisLeft == 0)
        {
            logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
        }
        else
        {
            logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
        }

        // The departing count is read from the grid now, not from the earlier removal.
        logData.eventData["numZoombinisDeparting"] = StoneRiseGrid.GetPoweredZoombinis().Count.ToString();
        logData.eventData["leftBehindCount"] = numZoombinisLeft.ToString();
        logData.eventData["ejectedCount"] = "0";

        MainController.Instance.DataArcadeLog(logData);

        DataManager.Instance.PuzzleDone(successfulIDs);
    }

    /* Logging */
    public override void LogLocationQuit(bool appQuit = false)
    {
        // Runs the base quit logging first, then adds a PUZZLE_EXIT event for this puzzle.
        base.LogLocationQuit(appQuit);

        // Outside practice mode, 6 Zoombinis with 6 powered logs SUCCESSFULLY_MOVED_ALL with 6
        // departing. With 4 powered, or in practice mode, the log is QUIT_TO_MAP (QUIT_GAME when
        // appQuit) with 0 departing and 6 left behind.
        int zoombiniCount = _zoombinis.Count;
        int successfulZoombinis = StoneRiseGrid.GetPoweredZoombinis().Count;

        // Log puzzle_exit for solved and unsolved cases
        if(DataManager.Instance.CurrentUserData.currentPuzzleMode != PuzzleMode.PRACTICE
           && successfulZoombinis >= zoombiniCount)
        {
            ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            logData.eventData["reason"] = (ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL).ToString();
            logData.eventData["numZoombinisDeparting"] = zoombiniCount.ToString();
            logData.eventData["leftBehindCount"] = "0";
            logData.eventData["ejectedCount"] = "0";

            MainController.Instance.DataArcadeLog(logData);
        }
        else
        {
            ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            logData.eventData["numZoombinisDeparting"] = "0";
            logData.eventData["leftBehindCount"] = zoombiniCount.ToString();
            logData.eventData["ejectedCount"] = "0";
            logData.eventData["reason"] = (ZMBLogExitReason.QUIT_TO_MAP).ToString();

            // An application quit overrides the quit-to-map reason set just above.
            if (appQuit)
                logData.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();

            MainController.Instance.DataArcadeLog(logData);
        }
    }

    /* Helpers */
    private Dictionary<ZoombiniController, List<Vector3>> CalculateExitPaths()
    {
        // Builds one walk path for each Zoombini on a powered connection node. Each path is
        // StoneRiseGrid.CalculateExit for that node plus five extra points, so a Zoombini on an
        // unpowered node gets no path and stays.
        Dictionary<ZoombiniController, List<Vector3>> exitPathMap = new Dictionary<ZoombiniController, List<Vector3>>();

        foreach(ZoombiniController zc in _zoombiniTileMap.Keys)
        {
            StoneRiseConnectionNode traitNode = _zoombiniTileMap[zc];
            // CalculateExit must return at least one point here, or reading its last element
            // throws ArgumentOutOfRangeException.
            if(traitNode.Powered)
            {
                List<Vector3> exitPath = StoneRiseGrid.CalculateExit(traitNode);

                // Add a couple of members to the end of the list to make the extra visual leap
                Vector3 finalExitPosition = exitPath[exitPath.Count - 1];
                // Each extra point is 144 units right of the last one: a final point of (500, 200,
                // 0) adds x 644, 788, 932, 1076 and 1220.
                for(int i = 0; i < 5; i++)
                {
                    finalExitPosition = finalExitPosition + new Vector3(144.0f, 0.0f, 0.0f);
                    exitPath.Add(finalExitPosition);
                }

                exitPathMap.Add(zc, exitPath);
            }
        }

        return exitPathMap;
    }

    private void SetupLevel()
    {
        // Level 0 and any value other than 1, 2 or 3 build level one. Levels 1 to 3 also fall back
        // to level one when there are 5 or fewer Zoombinis.
        int level = DataManager.Instance.CurrentPuzzleLevel;
        switch(level)
        {
            case 0:
            default:
            {
                SetupLevelOne();
                break;
            }

            case 1:
            {
                SetupLevelTwo();
                break;
            }

            case 2:
            {
                SetupLevelThree();
                break;
            }

            case 3:
            {
                SetupLevelFour();
                break;
            }
        }
    }

    // Level 1 - All ZoombiniControllers have at least one match that can be directly connected to them
    private void SetupLevelOne()
    {
        // Splits the Zoombinis into pairs that share an attribute and singles, then lays out one
        // row per pair or single, centered in the 12 rows. The pairing pass is tried up to five
        // times, each retry seeding the map with the previous singles.
        ZoombiniSimilarityMap similarityMap = new ZoombiniSimilarityMap(_zoombinis);
        List<ZoombiniController> singles = new List<ZoombiniController>();
        List<ZoombiniSimilarityPair> pairs = new List<ZoombiniSimilarityPair>();

        // The puzzle looks very disconnected if you have an odd number of Zoombinis,
        // so we retry a few times to avoid that
        for(int i = 0; i < 5; i++)
        {
            // The higher iterations will just be trying to piecemeal together a mess
            // We have to use the singles list from the previous iteration to determine what to test for
            if(singles.Count > 0)
            {
                // A retry rebuilds the map from all Zoombinis with last round's singles treated as
                // least connected, so they are paired first.
                similarityMap = new ZoombiniSimilarityMap(_zoombinis);
                similarityMap.PrioritizeZoombinisAsLeastConnected(singles);
                singles.Clear();
            }

            while(similarityMap.MoreSimilaritiesExist())
            {
                // GetLeastConnectedPair feeds pairs until the map reports no more similarities; a
                // NONE attribute marks a Zoombini with no partner left.
                ZoombiniSimilarityPair pair = similarityMap.GetLeastConnectedPair();
                if(pair._commonAttribute == ZoombiniAttributes.NONE)
                {
                    // No common attribute: this is the least connected Zoombini remaining, it can only be a single
                    singles.Add(pair._zoombiniA);
                }
                else
                {
                    // Treat this special set as guaranteed
                    pairs.Add(pair);
                }
            }

            // Anything left in the similarity map goes either in its own column as a single, or with a Zoombini that is currently single
            if(similarityMap.HasZoombinisRemaining())
            {
                // Leftovers join the singles, and the loop tries again.
                List<ZoombiniController> remaining = similarityMap.GetZoombiniControllers();
                singles.AddRange(remaining.ToArray());

                // One leftover out of an odd total is as good as it gets, so the loop stops. With
                // 7 Zoombinis and 1 leftover it stops; with 2 leftovers, or 1 leftover out of an
                // even total, it retries.
                if(remaining.Count == 1 && ((_zoombinis.Count % 2) == 1))
                {
                    break;
                }

                // Prepare the next iteration for the next puzzle type
            }
            else
            {
                // No leftovers, so this grouping is kept.
                break;
            }
        }

        // Just remember the size of each list
        int validPairs = pairs.Count;
        int validSingles = singles.Count;

        // Each pair and each single takes up one row
        int tileColumns = validPairs + validSingles;

        // Whatever we end up with, we will use that to define the rows we'll be allowed to use
        int validTiles = VALID_ROWS - tileColumns;
        // The block is centered by halving the unused rows. For example, 3 pairs and 2 singles use
        // 5 rows, leaving 7, so startLocation is 3 and the rows are 3 to 7.
        int startLocation = validTiles / 2;
        
        // Start generating the puzzle pieces
        // CREATE THE GUARANTEED PIECES
        foreach(ZoombiniSimilarityPair pair in pairs)
        {
            // Every row starts from a root on its rightmost tile and grows to the left.
            Vector2 rootPos = GetRightMostGridPoint(startLocation);
            StoneRiseNode rootNode = new StoneRiseNode(rootPos);
            StoneRiseGrid.AddRootNode(rootNode);
            StoneRiseNode lastNode = rootNode;

            // We need to use an offset for some of the columns we use
            if((startLocation % 2) == 1)
            {
                // Odd rows have one more tile, so four always-active filler nodes come first. In
                // row 3 the root is at x 9, the fillers at x 8 to 5, then connection x 4, trait x
                // 3 and connection x 2; in even row 4 the chain is root x 8, connection x 7, trait
                // x 6 and connection x 5.
                for(int i = 0; i < 4; i++)
                {
                    rootPos -= new Vector2(1.0f, 0.0f);
                    StoneRiseNode temp = new StoneRiseNode(rootPos);
                    temp.SetAlwaysActive();
                    lastNode.AddConnection(StoneRiseConnection.Horizontal, temp);
                    lastNode.SetAlwaysActive();
                    lastNode = temp;
                }
            }

            rootPos -= new Vector2(1.0f, 0.0f);
            // The two connection nodes on either side of the trait take the two Zoombinis of the
            // pair.
            StoneRiseConnectionNode midNode1 = new StoneRiseConnectionNode(rootPos);
            lastNode.AddConnection(StoneRiseConnection.Horizontal, midNode1);
            lastNode.SetAlwaysActive();

            rootPos -= new Vector2(1.0f, 0.0f);
            StoneRiseSymbols firstSymbol = GetZoombiniSymbolFromAttribute(pair._commonAttribute);
            StoneRiseTraitNode firstTrait = new StoneRiseTraitNode(firstSymbol, rootPos);
            midNode1.AddConnection(StoneRiseConnection.Horizontal, firstTrait);
            // Records this trait tile's id under the pair's shared attribute for the start log.
            _dataArcadeSolution[pair._commonAttribute].Add(firstTrait.Tile.DataArcadeIDString);

            rootPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode2 = new StoneRiseConnectionNode(rootPos);
            firstTrait.AddConnection(StoneRiseConnection.Horizontal, midNode2);
            rootNode.SetAlwaysActive(); // Necessary to make this column powered since we have no "End" node

            // Each group moves down one row.
            startLocation++;
        }

        // These Zoombinis will all just be stuck in their own column, but we can stack them on top of each other since there are no connections
        for(int i = 0; i < singles.Count; i++)
        {
            // A single gets its root and one connection node on the next tile to the left, with no
            // trait, in the following row.
            Vector2 rootPos = GetRightMostGridPoint(startLocation);
            StoneRiseNode rootNode = new StoneRiseNode(rootPos);
            StoneRiseGrid.AddRootNode(rootNode);

            rootPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode = new StoneRiseConnectionNode(rootPos);
            rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode);
            rootNode.SetAlwaysActive();

            startLocation++;
        }
    }

    // Level 2:
    private void SetupLevelTwo()
    {
        // With 5 or fewer Zoombinis, level one builds the grid instead.
        if(_zoombinis.Count <= 5)
        {
            // Just fall back to level 1 since we have so few Zoombinis
            SetupLevelOne();
            return;
        }

        // Groups Zoombinis into trios, pairs and singles, then lays out one group every second
        // row. Each group is a horizontal chain growing left from its root.
        List<ZoombiniController> singlesList = new List<ZoombiniController>();
        List<ZoombiniSimilarityPair> solutionPairs = new List<ZoombiniSimilarityPair>();
        List<ZoombiniSimilarityTrio> solutionTrios = new List<ZoombiniSimilarityTrio>();

        ZoombiniSimilarityMap similarityMap = new ZoombiniSimilarityMap(_zoombinis);
        for(int i = 0; i < 5; i++)
        {
            if(singlesList.Count > 0)
            {
                similarityMap = new ZoombiniSimilarityMap(_zoombinis);
                // A retry seeds last round's singles as most connected, so they are taken first as
                // the central Zoombini of a group.
                similarityMap.PrioritizeZoombinisAsMostConnected(singlesList);
                singlesList.Clear();
                // Pairs and trios are cleared on a retry, because the rebuilt map pairs every
                // Zoombini again.
                solutionPairs.Clear();
                solutionTrios.Clear();
            }

            while(similarityMap.MoreSimilaritiesExist())
            {
                // The most connected Zoombini is the center and takes its least connected partner.
                // No partner makes it a single; one partner makes a pair; a second partner makes a
                // trio.
                ZoombiniController mostConnectedFavorite = similarityMap.GetMostConnectedZoombini();
                ZoombiniSimilarityPair leastConnectedPartner1 = similarityMap.GetMatchWithLeastConnections(mostConnectedFavorite);
                if(leastConnectedPartner1._commonAttribute == ZoombiniAttributes.NONE)
                {
                    // This is going to be one by the end that will be non-branching, but will still be part of the puzzle
                    singlesList.Add(mostConnectedFavorite);
                    similarityMap.RemoveZoombini(mostConnectedFavorite);
                }
                else
                {
                    // The first partner is removed before the second lookup, so the same Zoombini
                    // cannot be chosen twice.
                    similarityMap.RemoveZoombini(leastConnectedPartner1._zoombiniB);
                    ZoombiniSimilarityPair leastConnectedPartner2 = similarityMap.GetMatchWithLeastConnections(mostConnectedFavorite);

                    if(leastConnectedPartner2._commonAttribute == ZoombiniAttributes.NONE)
                    {
                        // If we got this far, the MFZ and partner 1 are an official guaranteed match, but we have reached the end of this branch
                        solutionPairs.Add(leastConnectedPartner1);
                        similarityMap.RemoveZoombini(mostConnectedFavorite);
                    }
                    else
                    {
                        // Found another partner, attach them and all to this branch
                        similarityMap.RemoveZoombini(leastConnectedPartner2._zoombiniB);
                        // All three are removed, so none of them appears in another group.
                        similarityMap.RemoveZoombini(mostConnectedFavorite);

                        ZoombiniSimilarityTrio solutionTrio = new ZoombiniSimilarityTrio(leastConnectedPartner1, leastConnectedPartner2);
                        solutionTrios.Add(solutionTrio);
                    }
                }
            }

            if(similarityMap.HasZoombinisRemaining())
            {
                List<ZoombiniController> remaining = similarityMap.GetZoombiniControllers();
                singlesList.AddRange(remaining.ToArray());

                // A single leftover ends the retries; unlike level one there is no odd-count
                // check.
                if(remaining.Count == 1)
                {
                    break;
                }

                // Prepare for next iteration
            }
            else
            {
                break;
            }
        }

        // We're going to put the puzzles near the base in the following way:
        // X - Trait - X - TRAIT - X - X - X (etc.)
        // The middle X Zoombini will connect to multiple nodes as necessary
        int tripleGuaranteeCount = solutionTrios.Count;
        int doubleGuaranteeCount = solutionPairs.Count;
        int singleCount = singlesList.Count;
        // Starting row = (12 - groups) / 4 with integer division, and each group moves two rows
        // down. With 2 trios, 2 pairs and 2 singles the start is 1 and the rows are 1, 3, 5, 7, 9
        // and 11; with 4 groups the start is 2 and the rows are 2, 4, 6 and 8.
        int columnPairs = tripleGuaranteeCount + doubleGuaranteeCount + singleCount;

        // We need to factor in the rows we'll want to use at the top of the puzzle
        int puzzleRows = VALID_ROWS - columnPairs;

        // Divide this number in half for the top and bottom
        int topSectionRows = puzzleRows / 2;

        // Now divide it again so we have rows for the top 4 and bottom 4 sections for level 2
        topSectionRows /= 2;

        // Now we can create our puzzle
        for(int i = 0; i < solutionTrios.Count; i++)
        {
            // Lays out root, connection, trait for pair B, connection, trait for pair A and
            // connection, five tiles leftward from the root.
            ZoombiniSimilarityTrio zcp = solutionTrios[i];
            ZoombiniSimilarityPair pair1 = zcp._pairA;
            ZoombiniSimilarityPair pair2 = zcp._pairB;

            // Create the base node
            Vector2 gridPos = GetRightMostGridPoint(topSectionRows);
            StoneRiseNode rootNode = new StoneRiseNode(gridPos);
            StoneRiseGrid.AddRootNode(rootNode);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode1 = new StoneRiseConnectionNode(gridPos);
            rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode1);
            rootNode.SetAlwaysActive();

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseSymbols pair2Symbol = GetZoombiniSymbolFromAttribute(pair2._commonAttribute);
            StoneRiseTraitNode pair2Trait = new StoneRiseTraitNode(pair2Symbol, gridPos);
            midNode1.AddConnection(StoneRiseConnection.Horizontal, pair2Trait);
            _dataArcadeSolution[pair2._commonAttribute].Add(pair2Trait.Tile.DataArcadeIDString);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode2 = new StoneRiseConnectionNode(gridPos);
            pair2Trait.AddConnection(StoneRiseConnection.Horizontal, midNode2);
            
            gridPos -= new Vector2(1.0f, 0.0f);
            // pair2Symbol is reused here and now holds the symbol for pair A's attribute.
            pair2Symbol = GetZoombiniSymbolFromAttribute(pair1._commonAttribute);
            StoneRiseTraitNode pair1Trait = new StoneRiseTraitNode(pair2Symbol, gridPos);
            midNode2.AddConnection(StoneRiseConnection.Horizontal, pair1Trait);
            _dataArcadeSolution[pair1._commonAttribute].Add(pair1Trait.Tile.DataArcadeIDString);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode3 = new StoneRiseConnectionNode(gridPos);
            pair1Trait.AddConnection(StoneRiseConnection.Horizontal, midNode3);

            // Make the rest
            rootNode.SetAlwaysActive();
            // Groups are two rows apart, so a row of unused tiles lies between neighbors.
            topSectionRows += 2;
        }

        // CREATE GUARANTEED PAIRS
        for(int i = 0; i < solutionPairs.Count; i++)
        {
            // A pair lays out root, connection, trait and connection.
            ZoombiniSimilarityPair pair = solutionPairs[i];

            // Create the base node
            Vector2 gridPos = GetRightMostGridPoint(topSectionRows);
            StoneRiseNode rootNode = new StoneRiseNode(gridPos);
            StoneRiseGrid.AddRootNode(rootNode);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode1 = new StoneRiseConnectionNode(gridPos);
            rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode1);
            rootNode.SetAlwaysActive();

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseSymbols traitSymbol = GetZoombiniSymbolFromAttribute(pair._commonAttribute);
            StoneRiseTraitNode traitNode = new StoneRiseTraitNode(traitSymbol, gridPos);
            midNode1.AddConnection(StoneRiseConnection.Horizontal, traitNode);
            _dataArcadeSolution[pair._commonAttribute].Add(traitNode.Tile.DataArcadeIDString);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode2 = new StoneRiseConnectionNode(gridPos);
            traitNode.AddConnection(StoneRiseConnection.Horizontal, midNode2);
            
            rootNode.SetAlwaysActive();
            topSectionRows += 2;
        }

        // The remaining Zoombinis will all just be stuck in their own column, but we can stack them on top of each other since there are no connections
        for(int i = 0; i < singlesList.Count; i++)
        {
            // Create the base node
            Vector2 gridPos = GetRightMostGridPoint(topSectionRows);
            // A single lays out only a root and one connection node.
            StoneRiseNode rootNode = new StoneRiseNode(gridPos);
            StoneRiseGrid.AddRootNode(rootNode);

            gridPos -= new Vector2(1.0f, 0.0f);
            StoneRiseConnectionNode midNode1 = new StoneRiseConnectionNode(gridPos);
            rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode1);
            rootNode.SetAlwaysActive();

            // Singles follow the pairs, still two rows apart.
            topSectionRows += 2;
        }
    }

    // Level 3:
    private void SetupLevelThree()
    {
        // With 5 or fewer Zoombinis, level one builds the grid instead.
        if(_zoombinis.Count <= 5)
        {
            // Just fall back to level 1 since we have so few Zoombinis
            SetupLevelOne();
            return;
        }

        ZoombiniSimilarityMap similarityMap = new ZoombiniSimilarityMap(_zoombinis);
        List<ZoombiniController> singlesList = new List<ZoombiniController>();
        List<ZoombiniSimilarityPair> solutionPairs = new List<ZoombiniSimilarityPair>();
        List<ZoombiniSimilarityTrio> solutionTrios = new List<ZoombiniSimilarityTrio>();

        // Grouping follows the same rules as level two; here trios, pairs and singles are then
        // used from the front of their lists as each root is built.
        for(int i = 0; i < 5; i++)
        {
            if(singlesList.Count > 0)
            {
                similarityMap = new ZoombiniSimilarityMap(_zoombinis);
                similarityMap.PrioritizeZoombinisAsMostConnected(singlesList);
                singlesList.Clear();
                solutionPairs.Clear();
                solutionTrios.Clear();
            }

            while(similarityMap.MoreSimilaritiesExist())
            {
                ZoombiniController mostConnectedFavorite = similarityMap.GetMostConnectedZoombini();
                ZoombiniSimilarityPair leastConnectedPartner1 = similarityMap.GetMatchWithLeastConnections(mostConnectedFavorite);
                if(leastConnectedPartner1._commonAttribute == ZoombiniAttributes.NONE)
                {
                    // This is going to be one by the end that will be non-branching, but will still be part of the puzzle
                    singlesList.Add(mostConnectedFavorite);
                    similarityMap.RemoveZoombini(mostConnectedFavorite);
                }
                else
                {
                    similarityMap.RemoveZoombini(leastConnectedPartner1._zoombiniB);
                    ZoombiniSimilarityPair leastConnectedPartner2 = similarityMap.GetMatchWithLeastConnections(mostConnectedFavorite);
                    
                    if(leastConnectedPartner2._commonAttribute == ZoombiniAttributes.NONE)
                    {
                        // If we got this far, the MFZ and partner 1 are an official guaranteed match, but we have reached the end of this branch
                        solutionPairs.Add(leastConnectedPartner1);
                        similarityMap.RemoveZoombini(mostConnectedFavorite);
                    }
                    else
                    {
                        // Found another partner, attach them and all to this branch
                        similarityMap.RemoveZoombini(leastConnectedPartner2._zoombiniB);
                        similarityMap.RemoveZoombini(mostConnectedFavorite);

                        ZoombiniSimilarityTrio solutionTrio = new ZoombiniSimilarityTrio(leastConnectedPartner1, leastConnectedPartner2);
                        solutionTrios.Add(solutionTrio);
                    }
                }
            }

            if(similarityMap.HasZoombinisRemaining())
            {
                List<ZoombiniController> remaining = similarityMap.GetZoombiniControllers();
                singlesList.AddRange(remaining.ToArray());

                if(remaining.Count == 1)
                {
                    break;
                }

                // Prepare for next iteration
            }
            else
            {
                break;
            }
        }

        // We have three roots to use in our branching puzzle
        // Start a new branching path from each root with the guaranteed groups and singles
        int randomStartingRoot = UnityEngine.Random.Range(0, LEVEL_THREE_ROOTS.Length);
        // Builds up to three roots at rows 2, 6 and 10, starting from a random one and wrapping
        // around.
        for(int i = 0; i < LEVEL_THREE_ROOTS.Length; i++)
        { 
            // A random start of 1 visits rows 6, 10 and 2 in that order.
            int currentRootIndex = (randomStartingRoot + i) % LEVEL_THREE_ROOTS.Length;
            int currentRootLevel = LEVEL_THREE_ROOTS[currentRootIndex];

            // Once every group has been used, no more roots are built.
            if(solutionTrios.Count == 0 && solutionPairs.Count == 0 && singlesList.Count == 0)
            {
                break;
            }

            // Create the base node
            Vector2 gridPos = GetRightMostGridPoint(currentRootLevel);
            // Each root column splits into an upper branch (row - 1) and a lower branch (row + 1),
            // which rejoin on the root's row further left.
            StoneRiseNode rootNode = new StoneRiseNode(gridPos);
            StoneRiseGrid.AddRootNode(rootNode);

            // branch1 and branchEnd1 are the upper and lower branch ends the second stage extends.
            // The two Zoombini fields record who will stand on those ends, and the two positions
            // track the next free x on each branch.
            StoneRiseNode branch1 = null;
            StoneRiseNode branchEnd1 = null;
            ZoombiniController leftSideBranchZoombini = null;
            ZoombiniController rightSideBranchZoombini = null;

            Vector2 branchTraitPos1 = Vector2.zero;
            Vector2 branchTraitPos2 = Vector2.zero;

            // Start in order of (1) trios, (2) pairs, and (3) singles
            if(solutionTrios.Count > 0)
            {
                // The first stage, for row 6: midNode at (7, 6), pair A's trait at (7, 5) with a
                // connection at (6, 5), and pair B's trait at (7, 7) with a connection at (6, 7).
                ZoombiniSimilarityTrio zcp = solutionTrios[0];
                solutionTrios.Remove(zcp);

                // Create the node chain (TRAIT|X|TRAIT|X)
                gridPos -= new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode midNode = new StoneRiseConnectionNode(gridPos);
                rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode);
                rootNode.SetAlwaysActive();

                Vector2 upperPosition = gridPos - new Vector2(0.0f, 1.0f);
                StoneRiseSymbols firstSymbol = GetZoombiniSymbolFromAttribute(zcp._pairA._commonAttribute);
                StoneRiseTraitNode firstTraitNode = new StoneRiseTraitNode(firstSymbol, upperPosition);
                midNode.AddConnection(StoneRiseConnection.DiagonalLeft, firstTraitNode);
                _dataArcadeSolution[zcp._pairA._commonAttribute].Add(firstTraitNode.Tile.DataArcadeIDString);

                branchTraitPos1 = upperPosition - new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode branch1StartNode = new StoneRiseConnectionNode(branchTraitPos1);
                firstTraitNode.AddConnection(StoneRiseConnection.Horizontal, branch1StartNode);
                
                branch1 = branch1StartNode;
                leftSideBranchZoombini = zcp._pairA._zoombiniB;
                
                // Subtracting (0, -1) moves down one row to row + 1, the lower branch.
                Vector2 lowerPosition = gridPos - new Vector2(0.0f, -1.0f);
                StoneRiseSymbols secondSymbol = GetZoombiniSymbolFromAttribute(zcp._pairB._commonAttribute);
                StoneRiseTraitNode secondTraitNode = new StoneRiseTraitNode(secondSymbol, lowerPosition);
                midNode.AddConnection(StoneRiseConnection.DiagonalRight, secondTraitNode);
                _dataArcadeSolution[zcp._pairB._commonAttribute].Add(secondTraitNode.Tile.DataArcadeIDString);

                branchTraitPos2 = lowerPosition - new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode branch2StartNode = new StoneRiseConnectionNode(branchTraitPos2);
                secondTraitNode.AddConnection(StoneRiseConnection.Horizontal, branch2StartNode);

                branchEnd1 = branch2StartNode;
                rightSideBranchZoombini = zcp._pairB._zoombiniB;
            }
            else if(solutionPairs.Count > 0)
            {
                // A pair fills only the lower branch with a trait and connection; the upper branch
                // gets two always-empty nodes, and no upper Zoombini is recorded.
                ZoombiniSimilarityPair zcp = solutionPairs[0];
                solutionPairs.Remove(zcp);

                // Create the node chain (X-TRAIT-X-X)
                gridPos -= new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode midNode = new StoneRiseConnectionNode(gridPos);
                rootNode.AddConnection(StoneRiseConnection.Horizontal, midNode);
                rootNode.SetAlwaysActive();

                Vector2 upperPosition = gridPos - new Vector2(0.0f, 1.0f);
                StoneRiseNode branch1StartNode = new StoneRiseNode(upperPosition);
                // An always-empty node marks a tile no Zoombini can take, keeping the branch shape
                // without adding a slot.
                branch1StartNode.SetAlwaysEmpty();
                midNode.AddConnection(StoneRiseConnection.DiagonalLeft, branch1StartNode);

                branchTraitPos1 = upperPosition - new Vector2(1.0f, 0.0f);
                StoneRiseNode branchEmptyNode1 = new StoneRiseNode(branchTraitPos1);
                branchEmptyNode1.SetAlwaysEmpty();
                branch1StartNode.AddConnection(StoneRiseConnection.Horizontal, branchEmptyNode1);

                branch1 = branchEmptyNode1;

                Vector2 lowerPosition = gridPos - new Vector2(0.0f, -1.0f);
                StoneRiseSymbols firstSymbol = GetZoombiniSymbolFromAttribute(zcp._commonAttribute);
                StoneRiseTraitNode firstTrait = new StoneRiseTraitNode(firstSymbol, lowerPosition);
                midNode.AddConnection(StoneRiseConnection.DiagonalRight, firstTrait);
                _dataArcadeSolution[zcp._commonAttribute].Add(firstTrait.Tile.DataArcadeIDString);

                branchTraitPos2 = lowerPosition - new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode branch2StartNode = new StoneRiseConnectionNode(branchTraitPos2);
                firstTrait.AddConnection(StoneRiseConnection.Horizontal, branch2StartNode);
                branchEnd1 = branch2StartNode;

                rightSideBranchZoombini = zcp._zoombiniB;
            }
            else
            {
                // Create a puzzle column with a random active (or empty if Zoombinis run out) tile and end empty
                StoneRiseNode baseNode = null;
                // One single is removed to account for the Zoombini that will stand on this center
                // node; with none left the center is always empty.
                if(singlesList.Count > 0)
                {
                    singlesList.RemoveAt(0);

                    gridPos -= new Vector2(1.0f, 0.0f);
                    baseNode = new StoneRiseConnectionNode(gridPos);
                    rootNode.AddConnection(StoneRiseConnection.Horizontal, baseNode);
                    rootNode.SetAlwaysActive();
                }
                else
                {
                    gridPos -= new Vector2(1.0f, 0.0f);
                    baseNode = new StoneRiseNode(gridPos);
                    baseNode.SetAlwaysEmpty();
                    rootNode.AddConnection(StoneRiseConnection.Horizontal, baseNode);
                    rootNode.SetAlwaysActive();
                }

                // Both branches get two always-empty nodes, so nothing is recorded for the second
                // stage to match.
                Vector2 upperPosition = gridPos - new Vector2(0.0f, 1.0f);
                StoneRiseNode branch1StartNode = new StoneRiseNode(upperPosition);
                branch1StartNode.SetAlwaysEmpty();
                baseNode.AddConnection(StoneRiseConnection.DiagonalLeft, branch1StartNode);

                branchTraitPos1 = upperPosition - new Vector2(1.0f, 0.0f);
                StoneRiseNode branchEmptyNode1 = new StoneRiseNode(branchTraitPos1);
                branchEmptyNode1.SetAlwaysEmpty();
                branch1StartNode.AddConnection(StoneRiseConnection.Horizontal, branchEmptyNode1);

                branch1 = branchEmptyNode1;

                Vector2 lowerPosition = gridPos - new Vector2(0.0f, -1.0f);
                StoneRiseNode branchEmptyNode2 = new StoneRiseNode(lowerPosition);
                branchEmptyNode2.SetAlwaysEmpty();
                baseNode.AddConnection(StoneRiseConnection.DiagonalRight, branchEmptyNode2);

                branchTraitPos2 = lowerPosition - new Vector2(1.0f, 0.0f);
                StoneRiseNode branchEmptyNode3 = new StoneRiseNode(branchTraitPos2);
                branchEmptyNode3.SetAlwaysEmpty();
                branchEmptyNode2.AddConnection(StoneRiseConnection.Horizontal, branchEmptyNode3);

                branchEnd1 = branchEmptyNode3;
            }

            // The second stage extends both branches three more tiles left and joins them. A trio
            // takes first, then a pair, then a plain frame.
            if(solutionTrios.Count > 0)
            {
                ZoombiniSimilarityTrio zcp = solutionTrios[0];
                solutionTrios.Remove(zcp);

                StoneRiseNode branch1TraitsNode1 = null;
                StoneRiseNode branch2TraitsNode1 = null;

                // Both branches move to x 5 for the first tile of this stage.
                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                branchTraitPos2 -= new Vector2(1.0f, 0.0f);

                // Work on the left branch first
                if(leftSideBranchZoombini != null)
                {
                    // Bridges the first-stage Zoombini on this branch with the new trio's pair A
                    // partner using one attribute they share, picked at random.
                    ZoombiniAttributes commonTrait = FindAttributeInCommon(leftSideBranchZoombini, zcp._pairA._zoombiniB);
                    if(commonTrait != ZoombiniAttributes.NONE)
                    {
                        StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(commonTrait);
                        branch1TraitsNode1 = new StoneRiseTraitNode(symbol, branchTraitPos1);
                        branch1.AddConnection(StoneRiseConnection.Horizontal, branch1TraitsNode1);
                        _dataArcadeSolution[commonTrait].Add(branch1TraitsNode1.Tile.DataArcadeIDString);
                    }
                }

                // Work on the right side second
                if(rightSideBranchZoombini != null)
                {
                    ZoombiniAttributes commonTrait = FindAttributeInCommon(rightSideBranchZoombini, zcp._pairB._zoombiniB);
                    if(commonTrait != ZoombiniAttributes.NONE)
                    {
                        StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(commonTrait);
                        branch2TraitsNode1 = new StoneRiseTraitNode(symbol, branchTraitPos2);
                        branchEnd1.AddConnection(StoneRiseConnection.Horizontal, branch2TraitsNode1);
                        _dataArcadeSolution[commonTrait].Add(branch2TraitsNode1.Tile.DataArcadeIDString);
                    }
                }

                // Make the next set of nodes empty if we couldn't put a trait down
                if(branch1TraitsNode1 == null)
                {
                    // With no recorded Zoombini or no shared attribute, an empty node keeps the
                    // branch continuous.
                    branch1TraitsNode1 = new StoneRiseNode(branchTraitPos1);
                    branch1.AddConnection(StoneRiseConnection.Horizontal, branch1TraitsNode1);
                    branch1TraitsNode1.SetAlwaysEmpty();
                }

                if(branch2TraitsNode1 == null)
                {
                    branch2TraitsNode1 = new StoneRiseNode(branchTraitPos2);
                    branchEnd1.AddConnection(StoneRiseConnection.Horizontal, branch2TraitsNode1);
                    branch2TraitsNode1.SetAlwaysEmpty();
                }

                // Create the pair on the left side chain now                
                branchTraitPos1 -= new Vector2(1.0f, 0.0f);

                // Then connection at x 4 and trait at x 3 on each branch. For row 6 that is (4, 5)
                // and (3, 5) above and (4, 7) and (3, 7) below.
                StoneRiseConnectionNode branchConnection = new StoneRiseConnectionNode(branchTraitPos1);
                branch1TraitsNode1.AddConnection(StoneRiseConnection.Horizontal, branchConnection);
                
                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseSymbols firstSymbol = GetZoombiniSymbolFromAttribute(zcp._pairA._commonAttribute);
                StoneRiseTraitNode firstTrait = new StoneRiseTraitNode(firstSymbol, branchTraitPos1);
                branchConnection.AddConnection(StoneRiseConnection.Horizontal, firstTrait);
                _dataArcadeSolution[zcp._pairA._commonAttribute].Add(firstTrait.Tile.DataArcadeIDString);
               
                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode branchConnection2 = new StoneRiseConnectionNode(branchTraitPos2);
                branch2TraitsNode1.AddConnection(StoneRiseConnection.Horizontal, branchConnection2);

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                firstSymbol = GetZoombiniSymbolFromAttribute(zcp._pairB._commonAttribute);
                StoneRiseTraitNode secondTrait = new StoneRiseTraitNode(firstSymbol, branchTraitPos2);
                branchConnection2.AddConnection(StoneRiseConnection.Horizontal, secondTrait);
                _dataArcadeSolution[zcp._pairB._commonAttribute].Add(secondTrait.Tile.DataArcadeIDString);

                // The join lands one left and one up from the lower trait: (3, 7) gives (2, 6),
                // back on the root's row, and both branches link into it.
                Vector2 branchOffPosition = branchTraitPos2 - new Vector2(1.0f, 1.0f);
                StoneRiseConnectionNode join = new StoneRiseConnectionNode(branchOffPosition);
                secondTrait.AddConnection(StoneRiseConnection.DiagonalLeft, join);
                firstTrait.AddConnection(StoneRiseConnection.DiagonalRight, join);
            }
            else if(solutionPairs.Count > 0)
            {
                // A pair leaves the upper branch as three empty-chain tiles and puts its match on
                // the lower branch, joining both at the same spot.
                ZoombiniSimilarityPair zcp = solutionPairs[0];
                solutionPairs.Remove(zcp);

                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch1PairNode1 = new StoneRiseNode(branchTraitPos1);
                branch1.AddConnection(StoneRiseConnection.Horizontal, branch1PairNode1);
                branch1PairNode1.SetAlwaysEmpty();

                StoneRiseNode branch2TraitsNode1 = null;
                branchTraitPos2 -= new Vector2(1.0f, 0.0f);

                if(rightSideBranchZoombini != null)
                {
                    // Only the lower branch can bridge, since only its first-stage Zoombini is
                    // recorded.
                    ZoombiniAttributes commonTrait = FindAttributeInCommon(rightSideBranchZoombini, zcp._zoombiniB);
                    if(commonTrait != ZoombiniAttributes.NONE)
                    {
                        StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(commonTrait);
                        branch2TraitsNode1 = new StoneRiseTraitNode(symbol, branchTraitPos2);
                        branchEnd1.AddConnection(StoneRiseConnection.Horizontal, branch2TraitsNode1);
                        _dataArcadeSolution[commonTrait].Add(branch2TraitsNode1.Tile.DataArcadeIDString);
                    }
                }

                if(branch2TraitsNode1 == null)
                {
                    branch2TraitsNode1 = new StoneRiseNode(branchTraitPos2);
                    branchEnd1.AddConnection(StoneRiseConnection.Horizontal, branch2TraitsNode1);
                }

                // The upper branch continues with plain nodes at x 4 and x 3.
                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branchPair1Node2 = new StoneRiseNode(branchTraitPos1);
                branch1PairNode1.AddConnection(StoneRiseConnection.Horizontal, branchPair1Node2);
                branch1PairNode1.SetAlwaysEmpty();

                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch1PairNode3 = new StoneRiseNode(branchTraitPos1);
                branchPair1Node2.AddConnection(StoneRiseConnection.Horizontal, branch1PairNode3);
                branchPair1Node2.SetAlwaysEmpty();

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseConnectionNode branchConnection2 = new StoneRiseConnectionNode(branchTraitPos2);
                branch2TraitsNode1.AddConnection(StoneRiseConnection.Horizontal, branchConnection2);
                branch2TraitsNode1.SetAlwaysEmpty();

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseSymbols firstSymbol = GetZoombiniSymbolFromAttribute(zcp._commonAttribute);
                StoneRiseTraitNode firstTrait = new StoneRiseTraitNode(firstSymbol, branchTraitPos2);
                branchConnection2.AddConnection(StoneRiseConnection.Horizontal, firstTrait);
                _dataArcadeSolution[zcp._commonAttribute].Add(firstTrait.Tile.DataArcadeIDString);

                // Same join position as in the trio case, one left and one up from the lower
                // branch's last tile.
                Vector2 branchJoinPosition = branchTraitPos2 - new Vector2(1.0f, 1.0f);
                StoneRiseConnectionNode join = new StoneRiseConnectionNode(branchJoinPosition);
                firstTrait.AddConnection(StoneRiseConnection.DiagonalLeft, join);
                branch1PairNode3.AddConnection(StoneRiseConnection.DiagonalRight, join);
                
                branch1PairNode3.SetAlwaysEmpty();
                firstTrait.SetAlwaysEmpty();
            }
            else
            {
                // No groups left, so both branches get three empty tiles.
                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch1PairNode1 = new StoneRiseNode(branchTraitPos1);
                branch1.AddConnection(StoneRiseConnection.Horizontal, branch1PairNode1);

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch2PairNode1 = new StoneRiseNode(branchTraitPos2);
                branchEnd1.AddConnection(StoneRiseConnection.Horizontal, branch2PairNode1);

                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch1PairNode2 = new StoneRiseNode(branchTraitPos1);
                branch1PairNode1.AddConnection(StoneRiseConnection.Horizontal, branch1PairNode2);
                branch1PairNode1.SetAlwaysEmpty();

                branchTraitPos1 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch1PairNode3 = new StoneRiseNode(branchTraitPos1);
                branch1PairNode2.AddConnection(StoneRiseConnection.Horizontal, branch1PairNode3);
                branch1PairNode2.SetAlwaysEmpty();

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch2PairNode2 = new StoneRiseNode(branchTraitPos2);
                branch2PairNode1.AddConnection(StoneRiseConnection.Horizontal, branch2PairNode2);
                branch2PairNode1.SetAlwaysEmpty();

                branchTraitPos2 -= new Vector2(1.0f, 0.0f);
                StoneRiseNode branch2PairNode3 = new StoneRiseNode(branchTraitPos2);
                branch2PairNode2.AddConnection(StoneRiseConnection.Horizontal, branch2PairNode3);
                branch2PairNode2.SetAlwaysEmpty();

                // If a single remains, the join becomes a connection node for it; otherwise the
                // join is always empty.
                if(singlesList.Count > 0)
                {
                    singlesList.RemoveAt(0);

                    Vector2 branchJoinPosition = branchTraitPos2 - new Vector2(1.0f, 1.0f);
                    StoneRiseConnectionNode join = new StoneRiseConnectionNode(branchJoinPosition);
                    branch2PairNode3.AddConnection(StoneRiseConnection.DiagonalLeft, join);
                    branch1PairNode3.AddConnection(StoneRiseConnection.DiagonalRight, join);
                }
                else
                {
                    Vector2 branchJoinPosition = branchTraitPos2 - new Vector2(1.0f, 1.0f);
                    StoneRiseNode joinNode = new StoneRiseNode(branchJoinPosition);
                    branch2PairNode3.AddConnection(StoneRiseConnection.DiagonalLeft, joinNode);
                    branch1PairNode3.AddConnection(StoneRiseConnection.DiagonalRight, joinNode);
                    joinNode.SetAlwaysEmpty();
                }

                branch1PairNode3.SetAlwaysEmpty();
                branch2PairNode3.SetAlwaysEmpty();
            }
        }
    }

    /// <summary>
    /// Builds a central column on row 6 around the two best connected Zoombinis and hangs leaves
    /// off it. The root on (8, 6) feeds the center through the post-Center A leaf at (7, 6), while
    /// Center B at (3, 6) gets up to three matches. The remaining Zoombinis are then placed by
    /// growing leaves away from row 6 at random. With 5 or fewer Zoombinis, level one is built
    /// instead.
    /// </summary>
    private void SetupLevelFour()
    {
        if(_zoombinis.Count <= 5)
        {
            // Just fall back to level 1 since we have so few Zoombinis
            SetupLevelOne();
            return;
        }

        ZoombiniSimilarityMap similarityMap = new ZoombiniSimilarityMap(_zoombinis);

        // Store the random leafs here so that we can add them to the puzzle later when we decide
        Dictionary<ZoombiniController, Vector2> leafMap = new Dictionary<ZoombiniController, Vector2>();

        // Level 4 Format:
        // Leaves emerge from a center column built around the two best connected Zoombinis
        #region Choose Leaf Center Zoombinis
        ZoombiniController mostConnected = similarityMap.GetMostConnectedZoombini();
        // Filled from securePair below, whether or not that pair shares an attribute.
        ZoombiniController secondZoombini = null;

        // Find the match with the most connections
        ZoombiniSimilarityPair securePair = similarityMap.GetMatchWithMostConnections(mostConnected);
        // With no shared attribute, the next most connected Zoombini takes the second center, and
        // the middle tile is left empty.
        if(securePair._commonAttribute == ZoombiniAttributes.NONE)
        {
            // Nothing in common, just use the Zoombini with the next most links
            securePair._zoombiniB = similarityMap.GetSecondMostConnectedZoombini();
        }
        secondZoombini = securePair._zoombiniB;
        #endregion // Choose Leaf Center Zoombinis

        #region Connect Leaf Center Zoombinis
        // We already have the two zoombini's needed for the center column of the puzzle
        // Now let's set up the center column itself, then we'll branch off of it
        
        // Setup the Center Column
        StoneRiseConnectionNode centerA = new StoneRiseConnectionNode(new Vector2(LEVEL_FOUR_CENTER_A_COLUMN, LEVEL_FOUR_ROW));
        // Positions come from the constants: Center A at (5, 6), Center B at (3, 6), and the
        // middle one step left of Center A at (4, 6).
        StoneRiseConnectionNode centerB = new StoneRiseConnectionNode(new Vector2(LEVEL_FOUR_CENTER_B_COLUMN, LEVEL_FOUR_ROW));

        Vector2 middlePosition = centerA.Position - new Vector2(1.0f, 0.0f);
        StoneRiseNode centerMiddleNode = null;
        // A shared attribute becomes a trait tile between the centers and is recorded for the log.
        if(securePair._commonAttribute != ZoombiniAttributes.NONE)
        {
            StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(securePair._commonAttribute);
            centerMiddleNode = new StoneRiseTraitNode(symbol, middlePosition);
            _dataArcadeSolution[securePair._commonAttribute].Add(centerMiddleNode.Tile.DataArcadeIDString);
        }
        else
        {
            // No common match, just set an empty node!
            centerMiddleNode = new StoneRiseNode(middlePosition);
            centerMiddleNode.SetAlwaysEmpty();
        }

        // Whether we create an empty node or a trait node, we connect it the same way
        centerA.AddConnection(StoneRiseConnection.Horizontal, centerMiddleNode);
        // Links run Center A to middle to Center B, leftward from the root side.
        centerMiddleNode.AddConnection(StoneRiseConnection.Horizontal, centerB);
        #endregion // Connect Leaf Center Zoombinis

        #region Branch of the secure zoombinis
        // Next, see if we can have the secure Zoombinis branch off to attract matches off of them
        List<ZoombiniController> securePairMatchesInCommon = similarityMap.FindMatchesInCommon(mostConnected, secondZoombini);

        // A Zoombini that matches both centers forms a loop: from Center A through a trait to a
        // leaf connection, then back through another trait into Center B.
        if(securePairMatchesInCommon.Count > 0)
        {
            // The chosen match is removed from both the map and the candidate list, so the second
            // loop below picks someone else.
            ZoombiniSimilarityTrio secureMatch1TraitEnd = similarityMap.DetermineBestMatchInCommon(mostConnected, secondZoombini, securePairMatchesInCommon);
            ZoombiniController zcA = secureMatch1TraitEnd._pairA._zoombiniB;
            similarityMap.RemoveZoombini(zcA); // The match now will either be singled onto its branch or joined with it on another puzzle further down stairs
            securePairMatchesInCommon.Remove(zcA);
            // Lower loop positions: trait at (5, 5), leaf connection at (4, 4), then a second
            // trait at (4, 5) linking diagonally into Center B at (3, 6).
            Vector2 lowerBranchPosition = centerA.Position - new Vector2(0.0f, 1.0f);
            Vector2 lowerBranchStop = lowerBranchPosition - new Vector2(1.0f, 1.0f);
            StoneRiseNode traitNode = CreateTraitConnectorChain(centerA, lowerBranchPosition, lowerBranchStop, secureMatch1TraitEnd._pairA._commonAttribute, StoneRiseConnection.DiagonalLeft);
            leafMap.Add(zcA, lowerBranchStop);

            // Add the connector to the other end of the trait connector
            StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(secureMatch1TraitEnd._pairB._commonAttribute);
            // The second trait uses pair B's attribute, linking the leaf back to Center B.
            Vector2 newMiddlePosition = lowerBranchPosition - new Vector2(1.0f, 0.0f);
            StoneRiseTraitNode newMiddleNode = new StoneRiseTraitNode(symbol, newMiddlePosition);
            _dataArcadeSolution[secureMatch1TraitEnd._pairB._commonAttribute].Add(newMiddleNode.Tile.DataArcadeIDString);
            traitNode.AddConnection(StoneRiseConnection.DiagonalRight, newMiddleNode);
            newMiddleNode.AddConnection(StoneRiseConnection.DiagonalRight, centerB);

            // Bonus - If we can team these Zoombinis up with ANOTHER branch, let's go ahead and do it
            if(securePairMatchesInCommon.Count > 0)
            {
                // Upper loop, the mirror image: trait at (5, 7), leaf connection at (4, 8), second
                // trait at (4, 7).
                ZoombiniSimilarityTrio secureMatch2TraitEnd = similarityMap.DetermineBestMatchInCommon(mostConnected, secondZoombini, securePairMatchesInCommon);
                ZoombiniController zcB = secureMatch2TraitEnd._pairA._zoombiniB;
                similarityMap.RemoveZoombini(zcB); // The match now will either be singled onto its branch or joined with it on another puzzle further down stairs
                securePairMatchesInCommon.Remove(zcB);
                // Subtracting (0, -1) moves one row up in y to row 7.
                Vector2 higherBranchPosition = centerA.Position - new Vector2(0.0f, -1.0f);
                Vector2 higherBranchStop = higherBranchPosition - new Vector2(1.0f, -1.0f);
                StoneRiseNode traitNode2 = CreateTraitConnectorChain(centerA, higherBranchPosition, higherBranchStop, secureMatch2TraitEnd._pairA._commonAttribute, StoneRiseConnection.DiagonalRight);
                leafMap.Add(zcB, higherBranchStop);

                // Add the connector to the other end of the trait connector
                symbol = GetZoombiniSymbolFromAttribute(secureMatch2TraitEnd._pairB._commonAttribute);

                // Before adding this edge onto the leaf, make sure the symbol is valid
                if(symbol != StoneRiseSymbols.Invalid)
                {
                    // Only placed when pair B's attribute converts to a valid symbol; otherwise
                    // this loop stays open at its leaf.
                    Vector2 newMiddlePosition2 = higherBranchPosition - new Vector2(1.0f, 0.0f);
                    StoneRiseTraitNode newMiddleNode2 = new StoneRiseTraitNode(symbol, newMiddlePosition2);
                    _dataArcadeSolution[secureMatch2TraitEnd._pairB._commonAttribute].Add(newMiddleNode2.Tile.DataArcadeIDString);
                    traitNode2.AddConnection(StoneRiseConnection.DiagonalLeft, newMiddleNode2);
                    newMiddleNode2.AddConnection(StoneRiseConnection.DiagonalLeft, centerB);
                }
            }
        }

        // Build the leaf right of Center A, which leads to the root of the puzzle
        StoneRiseNode postCenterALeafNode = null;
        ZoombiniController postCenterAZoombini = null;
        // The post-Center A leaf is at (7, 6), with its trait or empty tile at (6, 6) in between.
        Vector2 postCenterALeafPosition = centerA.Position + new Vector2(2.0f, 0.0f);
        // Looks up the best match for the pair of center Zoombinis; its partner stands on this
        // leaf.
        ZoombiniSimilarityPair postCenterAZoombiniMatch = similarityMap.GetMatchWithMostConnections(mostConnected, secondZoombini);
        if(postCenterAZoombiniMatch._commonAttribute != ZoombiniAttributes.NONE)
        {
            // The leaf is a connection node only when a match exists; otherwise both tiles are
            // always empty, and power still passes through to Center A.
            postCenterALeafNode = new StoneRiseConnectionNode(postCenterALeafPosition);

            Vector2 postCenterATraitPosition = postCenterALeafPosition + new Vector2(-1.0f, 0.0f);
            StoneRiseSymbols symbol = GetZoombiniSymbolFromAttribute(postCenterAZoombiniMatch._commonAttribute);
            StoneRiseTraitNode postCenterATraitNode = new StoneRiseTraitNode(symbol, postCenterATraitPosition);
            _dataArcadeSolution[postCenterAZoombiniMatch._commonAttribute].Add(postCenterATraitNode.Tile.DataArcadeIDString);

            postCenterALeafNode.AddConnection(StoneRiseConnection.Horizontal, postCenterATraitNode);
            postCenterATraitNode.AddConnection(StoneRiseConnection.Horizontal, centerA);

            postCenterAZoombini = postCenterAZoombiniMatch._zoombiniB;
        }
        else
        {
            // No match, so the leaf is made of empty tiles
            postCenterALeafNode = new StoneRiseNode(postCenterALeafPosition);
            postCenterALeafNode.SetAlwaysEmpty();

            Vector2 postCenterAEmptyPosition = postCenterALeafPosition + new Vector2(-1.0f, 0.0f);
            StoneRiseNode postCenterAEmptyNode = new StoneRiseNode(postCenterAEmptyPosition);
            postCenterAEmptyNode.SetAlwaysEmpty();

            postCenterALeafNode.AddConnection(StoneRiseConnection.Horizontal, postCenterAEmptyNode);
            postCenterAEmptyNode.AddConnection(StoneRiseConnection.Horizontal, centerA);
        }

        // The root of the puzzle sits just right of the Center A leaf
        Vector2 rootPosition = postCenterALeafPosition + new Vector2(1.0f, 0.0f);
        // The root lands on (8, 6), the rightmost tile of even row 6, and is the level's only
        // root.
        StoneRiseNode rootNode = new StoneRiseNode(rootPosition);
        rootNode.AddConnection(StoneRiseConnection.Horizontal, postCenterALeafNode);
        rootNode.SetAlwaysActive();
        StoneRiseGrid.AddRootNode(rootNode);

        // Branches from this leaf need its Zoombini, so they are built only when a match was
        // found.
        if(postCenterAZoombini != null)
        {
            // Inside this leaf, try branching the post-secure Zoombinis of Center A again to create a similar branching pattern or a guaranteed single
            ZoombiniSimilarityMap postCenterAZoombiniMap = new ZoombiniSimilarityMap(similarityMap);

            // Make sure we don't bring the secure match into the new similarity map for this leaf
            postCenterAZoombiniMap.RemoveZoombini(secondZoombini);

            // A copy of the map without the second center, so candidates are matched against
            // Center A and this leaf's Zoombini only.
            List<ZoombiniController> postCenterAMatchesInCommon = postCenterAZoombiniMap.FindMatchesInCommon(mostConnected, postCenterAZoombini);

            // Lower branch
            if(postCenterAMatchesInCommon.Count > 0)
            {
                // The lower loop from the leaf: trait at (7, 5), leaf connection at (6, 4), and a
                // trait at (6, 5) linking diagonally into Center A at (5, 6).
                ZoombiniSimilarityTrio postCenterATraitAndEnd = postCenterAZoombiniMap.DetermineBestMatchInCommon(mostConnected, postCenterAZoombini, postCenterAMatchesInCommon);
                ZoombiniController zcA = postCenterATraitAndEnd._pairA._zoombiniB;
                similarityMap.RemoveZoombini(zcA);

                Vector2 lowerSecureBranchPosition = postCenterALeafPosition + new Vector2(0.0f, -1.0f);
                StoneRiseSymbols lowerSecureBranchSymbol = GetZoombiniSymbolFromAttribute(postCenterATraitAndEnd._pairB._commonAttribute);
                StoneRiseTraitNode lowerSecureBranchNode = new StoneRiseTraitNode(lowerSecureBranchSymbol, lowerSecureBranchPosition);
                postCenterALeafNode.AddConnection(StoneRiseConnection.DiagonalLeft, lowerSecureBranchNode);
                _dataArcadeSolution[postCenterATraitAndEnd._pairB._commonAttribute].Add(lowerSecureBranchNode.Tile.DataArcadeIDString);
                
                Vector2 lowerSecureBranchStopPosition = lowerSecureBranchPosition + new Vector2(-1.0f, -1.0f);
                StoneRiseConnectionNode lowerSecureBranchStopNode = new StoneRiseConnectionNode(lowerSecureBranchStopPosition);
                lowerSecureBranchNode.AddConnection(StoneRiseConnection.DiagonalLeft, lowerSecureBranchStopNode);
                leafMap.Add(zcA, lowerSecureBranchStopPosition);

                // One step up from the stop node, at (6, 5), which links on to Center A.
                Vector2 perfectMatchPosition = lowerSecureBranchStopPosition + new Vector2(0.0f, 1.0f);
                StoneRiseSymbols perfectMatchSymbol = GetZoombiniSymbolFromAttribute(postCenterATraitAndEnd._pairA._commonAttribute);
                StoneRiseTraitNode perfectMatchTrait = new StoneRiseTraitNode(perfectMatchSymbol, perfectMatchPosition);
                lowerSecureBranchStopNode.AddConnection(StoneRiseConnection.DiagonalRight, perfectMatchTrait);
                perfectMatchTrait.AddConnection(StoneRiseConnection.DiagonalRight, centerA);

                _dataArcadeSolution[postCenterATraitAndEnd._pairA._commonAttribute].Add(perfectMatchTrait.Tile.DataArcadeIDString);
            }
            else
            {
                // Fall back on a single match for the post-Center A Zoombini
                postCenterAZoombiniMap.RemoveZoombini(mostConnected);
                // With no shared candidate, the least connected partner of this leaf's Zoombini
                // gets a plain trait and connection pair below the leaf, with no loop back.
                ZoombiniSimilarityPair lowerMatch = postCenterAZoombiniMap.GetMatchWithLeastConnections(postCenterAZoombini);

                if(lowerMatch._commonAttribute != ZoombiniAttributes.NONE)
                {
                    similarityMap.RemoveZoombini(lowerMatch._zoombiniB);

                    // Trait at (7, 5), leaf connection at (6, 4).
                    Vector2 lowerMatchPosition = postCenterALeafPosition + new Vector2(0.0f, -1.0f);
                    StoneRiseSymbols lowerMatchSymbol = GetZoombiniSymbolFromAttribute(lowerMatch._commonAttribute);
                    StoneRiseTraitNode lowerMatchNode = new StoneRiseTraitNode(lowerMatchSymbol, lowerMatchPosition);
                    postCenterALeafNode.AddConnection(StoneRiseConnection.DiagonalLeft, lowerMatchNode);
                    _dataArcadeSolution[lowerMatch._commonAttribute].Add(lowerMatchNode.Tile.DataArcadeIDString);

                    Vector2 lowerMatchStopPosition = lowerMatchPosition + new Vector2(-1.0f, -1.0f);
                    StoneRiseConnectionNode lowerMatchStopNode = new StoneRiseConnectionNode(lowerMatchStopPosition);
                    lowerMatchNode.AddConnection(StoneRiseConnection.DiagonalLeft, lowerMatchStopNode);
                    leafMap.Add(lowerMatch._zoombiniB, lowerMatchStopPosition);
                }
            }

            // Upper branch
            postCenterAZoombiniMap = new ZoombiniSimilarityMap(similarityMap);
            postCenterAZoombiniMap.RemoveZoombini(secondZoombini);
            // The map is copied again, since Zoombinis used by the lower branch are gone from
            // similarityMap by now.
            postCenterAMatchesInCommon = postCenterAZoombiniMap.FindMatchesInCommon(mostConnected, postCenterAZoombini);

            if(postCenterAMatchesInCommon.Count > 0)
            {
                ZoombiniSimilarityTrio upperTraitAndEnd = similarityMap.DetermineBestMatchInCommon(mostConnected, postCenterAZoombini, postCenterAMatchesInCommon);
                ZoombiniController zcB = upperTraitAndEnd._pairA._zoombiniB;
                similarityMap.RemoveZoombini(zcB);

                // Upper loop positions: trait at (7, 7), leaf connection at (6, 8), and a trait at
                // (6, 7) into Center A.
                Vector2 upperBranchPosition = postCenterALeafPosition + new Vector2(0.0f, 1.0f);
                Vector2 upperBranchStopPosition = upperBranchPosition + new Vector2(-1.0f, 1.0f);
                StoneRiseNode upperBranchStopNode = CreateTraitConnectorChain(postCenterALeafNode, upperBranchPosition, upperBranchStopPosition, upperTraitAndEnd._pairB._commonAttribute, StoneRiseConnection.DiagonalRight);
                leafMap.Add(zcB, upperBranchStopPosition);

                Vector2 upperPerfectMatchPosition = upperBranchStopPosition + new Vector2(0.0f, -1.0f);
                StoneRiseSymbols upperPerfectMatchSymbol = GetZoombiniSymbolFromAttribute(upperTraitAndEnd._pairA._commonAttribute);
                StoneRiseTraitNode upperPerfectMatchTrait = new StoneRiseTraitNode(upperPerfectMatchSymbol, upperPerfectMatchPosition);
                upperBranchStopNode.AddConnection(StoneRiseConnection.DiagonalLeft, upperPerfectMatchTrait);
                upperPerfectMatchTrait.AddConnection(StoneRiseConnection.DiagonalLeft, centerA);
                _dataArcadeSolution[upperTraitAndEnd._pairA._commonAttribute].Add(upperPerfectMatchTrait.Tile.DataArcadeIDString);
            }
            else
            {
                // Fallback as for the lower side: a trait at (7, 7) and a leaf connection at (6,
                // 8).
                postCenterAZoombiniMap.RemoveZoombini(mostConnected);
                ZoombiniSimilarityPair upperMatch = postCenterAZoombiniMap.GetMatchWithLeastConnections(postCenterAZoombini);

                if(upperMatch._commonAttribute != ZoombiniAttributes.NONE)
                {
                    Vector2 upperMatchPosition = postCenterALeafPosition + new Vector2(0.0f, 1.0f);
                    StoneRiseSymbols upperMatchSymbol = GetZoombiniSymbolFromAttribute(upperMatch._commonAttribute);
                    StoneRiseTraitNode upperMatchNode = new StoneRiseTraitNode(upperMatchSymbol, upperMatchPosition);
                    postCenterALeafNode.AddConnection(StoneRiseConnection.DiagonalRight, upperMatchNode);
                    _dataArcadeSolution[upperMatch._commonAttribute].Add(upperMatchNode.Tile.DataArcadeIDString);

                    Vector2 upperMatchStopPosition = upperMatchPosition + new Vector2(-1.0f, 1.0f);
                    StoneRiseConnectionNode upperMatchStopNode = new StoneRiseConnectionNode(upperMatchStopPosition);
                    upperMatchNode.AddConnection(StoneRiseConnection.DiagonalRight, upperMatchStopNode);
                    leafMap.Add(upperMatch._zoombiniB, upperMatchStopPosition);
                    similarityMap.RemoveZoombini(upperMatch._zoombiniB);
                }
            }

            // This leaf's Zoombini is placed, so it leaves the map before Center B's matches are
            // chosen.
            similarityMap.RemoveZoombini(postCenterAZoombini);
        }

        // Second Guaranteed
        ZoombiniSimilarityPair postCenterBZoombiniMatch = similarityMap.GetMatchWithMostConnections(secondZoombini, mostConnected);
        // Each of up to three matches for Center B gets a trait and leaf connection. Each one
        // found is removed from the map, so the next lookup returns a different Zoombini.
        if(postCenterBZoombiniMatch._commonAttribute != ZoombiniAttributes.NONE)
        {
            similarityMap.RemoveZoombini(postCenterBZoombiniMatch._zoombiniB);
            
            // Start from the first match, it should have a similarity of our secure center Zoombini
            Vector2 postCenterBTraitPosition = centerB.Position + new Vector2(0.0f, -1.0f);
            // First spot: trait at (3, 5), leaf at (2, 4).
            Vector2 postCenterBTraitEndPosition = postCenterBTraitPosition + new Vector2(-1.0f, -1.0f);
            leafMap.Add(postCenterBZoombiniMatch._zoombiniB, postCenterBTraitEndPosition);
            CreateTraitConnectorChain(centerB, postCenterBTraitPosition, postCenterBTraitEndPosition, postCenterBZoombiniMatch._commonAttribute, StoneRiseConnection.DiagonalLeft);
        }

        ZoombiniSimilarityPair postCenterBZoombiniMatch2 = similarityMap.GetMatchWithMostConnections(secondZoombini, mostConnected);
        if(postCenterBZoombiniMatch2._commonAttribute != ZoombiniAttributes.NONE)
        {
            similarityMap.RemoveZoombini(postCenterBZoombiniMatch2._zoombiniB);
            
            // Start from the first match, it should have a similarity of our secure center Zoombini
            Vector2 postCenterBTraitPosition = centerB.Position + new Vector2(-1.0f, 0.0f);
            // Second spot: trait at (2, 6), leaf at (1, 6), straight left on the center row.
            Vector2 postCenterBTraitEndPosition = postCenterBTraitPosition + new Vector2(-1.0f, 0.0f);
            leafMap.Add(postCenterBZoombiniMatch2._zoombiniB, postCenterBTraitEndPosition);
            CreateTraitConnectorChain(centerB, postCenterBTraitPosition, postCenterBTraitEndPosition, postCenterBZoombiniMatch2._commonAttribute, StoneRiseConnection.Horizontal);
        }

        ZoombiniSimilarityPair postCenterBZoombiniMatch3 = similarityMap.GetMatchWithMostConnections(secondZoombini, mostConnected);
        if(postCenterBZoombiniMatch3._commonAttribute != ZoombiniAttributes.NONE)
        {
            similarityMap.RemoveZoombini(postCenterBZoombiniMatch3._zoombiniB);
            
            // Start from the first match, it should have a similarity of our secure center Zoombini
            Vector2 postCenterBTraitPosition = centerB.Position + new Vector2(0.0f, 1.0f);
            // Third spot: trait at (3, 7), leaf at (2, 8).
            Vector2 postCenterBTraitEndPosition = postCenterBTraitPosition + new Vector2(-1.0f, 1.0f);
            leafMap.Add(postCenterBZoombiniMatch3._zoombiniB, postCenterBTraitEndPosition);
            CreateTraitConnectorChain(centerB, postCenterBTraitPosition, postCenterBTraitEndPosition, postCenterBZoombiniMatch3._commonAttribute, StoneRiseConnection.DiagonalRight);
        }
        #endregion // Branch of the secure zoombinis

        #region Generate Leafs
        // Rebuild the similarity map so that we can generate the puzzle at random, but still ensure THOROUGH traversal
        similarityMap = new ZoombiniSimilarityMap(_zoombinis);

        // Remove the Zoombinis we have already used from this similarity map
        similarityMap.RemoveZoombini(mostConnected);
        // The centers and the post-Center A Zoombini already have places, so they are taken out of
        // the fresh map.
        similarityMap.RemoveZoombini(secondZoombini);
        if(postCenterAZoombini != null)
        {
            similarityMap.RemoveZoombini(postCenterAZoombini);
        }

        // Leave out the Zoombinis we already have connections for in the leaf map
        List<ZoombiniController> removeList = similarityMap.GetZoombiniControllers();
        // What is left is every Zoombini without a leaf, which the loop below must still place.
        foreach(ZoombiniController zc in leafMap.Keys)
        {
            removeList.Remove(zc);
        }

        // Each pass either grows a leaf from a random open leaf, or retires a leaf whose next two
        // tiles fall off the grid. If leafMap runs empty while removeList is not, the loop stops.
        while(removeList.Count > 0)
        {
            // Each pass works on a copy, so trimming other leaves for the match search leaves
            // similarityMap itself unchanged.
            ZoombiniSimilarityMap sim = new ZoombiniSimilarityMap(similarityMap);

            // Attach a node down or up the map away from the center
            List<ZoombiniController> tempRemoveList = new List<ZoombiniController>(leafMap.Keys);
            // No open leaf remains to grow from, so any Zoombinis still in removeList get no tile.
            if(tempRemoveList.Count == 0)
            {
                break;
            }
            // Grows from a random open leaf.
            int randomInternalRoot = UnityEngine.Random.Range(0, tempRemoveList.Count);
            ZoombiniController randomLeaf = tempRemoveList[randomInternalRoot];
            Vector2 randomLeafPosition = leafMap[randomLeaf];

            // Get the direction and see if it is available (also just make sure that we're not OOB)
            int yDirection = GetLevelFourLeafYDirection((int)randomLeafPosition.y);

            // Leaves grow away from row 6: a leaf at (4, 4) targets (4, 3) and then (3, 2); a leaf
            // at (1, 6) targets (1, 7) and then (0, 8).
            Vector2 leafTarget = randomLeafPosition + new Vector2(0.0f, yDirection);
            Vector2 twoTarget = leafTarget + new Vector2(-1.0f, yDirection);
            
            if(StoneRiseGrid.Instance.GetTile(leafTarget) == null || StoneRiseGrid.Instance.GetTile(twoTarget) == null)
            {
                // Remove this zoombini from being a comparison candidate since their connections are all blocked off
                leafMap.Remove(randomLeaf);
                similarityMap.RemoveZoombini(randomLeaf);
            }
            else
            {
                // All other leaves are removed from the copy, so the match search only pairs this
                // leaf with Zoombinis that have no leaf.
                foreach(ZoombiniController zc in tempRemoveList)
                {
                    if(zc != randomLeaf)
                    {
                        sim.RemoveZoombini(zc);
                    }
                }

                bool hasMatch = sim.MoreSimilaritiesExist();
                
                bool success = false;

                // First decide if we want a FAVORITE FRIEND or a RANDOM STRANGER
                // If there are no matches available, fall back on a random node to add
                if(hasMatch)
                {
                    // Try a match first
                    ZoombiniSimilarityPair matchPair = sim.GetMatchWithLeastConnections(randomLeaf);
                    // A partner that shares an attribute gets a trait tile followed by a
                    // connection, both linked in the growth direction.
                    if(matchPair._commonAttribute != ZoombiniAttributes.NONE)
                    {
                        StoneRiseNode baseNode = StoneRiseGrid.GetNodeAt(randomLeafPosition);

                        StoneRiseConnection connectionType = GetConnectionDirection(yDirection);
                        StoneRiseNode terminalNode = CreateTraitConnectorChain(baseNode, leafTarget, twoTarget, matchPair._commonAttribute, connectionType);

                        // Write this new match in as an allowable zoombini for this loop
                        ZoombiniController otherZoombini = matchPair._zoombiniB;
                        // The partner's connection becomes a new leaf and leaves removeList.
                        leafMap.Add(otherZoombini, terminalNode.Position);
                        removeList.Remove(otherZoombini);

                        success = true;
                    }
                }

                // With no match, a random Zoombini without a leaf is placed behind an always-empty
                // tile instead.
                if(!hasMatch || !success)
                {
                    // Fall back onto a random stranger
                    int randomLeafIndex = UnityEngine.Random.Range(0, removeList.Count);
                    ZoombiniController otherZoombini = removeList[randomLeafIndex];

                    StoneRiseNode baseNode = StoneRiseGrid.GetNodeAt(randomLeafPosition);

                    StoneRiseConnection connectionType = GetConnectionDirection(yDirection);
                    // Same two positions as the match case, with an empty node in place of the
                    // trait.
                    StoneRiseNode intermediateNode = new StoneRiseNode(leafTarget);
                    intermediateNode.SetAlwaysEmpty();
                    baseNode.AddConnection(connectionType, intermediateNode);

                    StoneRiseConnectionNode terminalNode = new StoneRiseConnectionNode(twoTarget);
                    intermediateNode.AddConnection(connectionType, terminalNode);

                    // Write this new match in as an allowable zoombini for this loop
                    leafMap.Add(otherZoombini, terminalNode.Position);
                    removeList.Remove(otherZoombini);
                }

                // Finish the loop and remove this node from the list of options
                leafMap.Remove(randomLeaf);
                // The leaf that grew is retired either way, so each leaf grows at most once.
                similarityMap.RemoveZoombini(randomLeaf);
            }
        }
        #endregion // Generate Leafs
    }

    /* Puzzle Generation Helpers */
    private StoneRiseNode CreateTraitConnectorChain(StoneRiseNode baseNode, Vector2 traitCoord, Vector2 connectorCoord, ZoombiniAttributes attribute, StoneRiseConnection direction)
    {
        // Places a trait tile at traitCoord linked from baseNode, then a connection node at
        // connectorCoord linked from the trait, both in the same direction, and returns the
        // connection for use as a leaf. The trait's id is recorded under the attribute, so an
        // attribute outside the four keys throws KeyNotFoundException.
        StoneRiseSymbols traitSymbol = GetZoombiniSymbolFromAttribute(attribute);
        StoneRiseTraitNode traitNode = new StoneRiseTraitNode(traitSymbol, traitCoord);
        baseNode.AddConnection(direction, traitNode);
        _dataArcadeSolution[attribute].Add(traitNode.Tile.DataArcadeIDString);

        StoneRiseConnectionNode zcEndpoint = new StoneRiseConnectionNode(connectorCoord);
        traitNode.AddConnection(direction, zcEndpoint);

        return zcEndpoint;
    }

    /// <summary>
    /// Rows below 6 grow upward in y (-1); row 6 and every row above it grow with +1, so 4 gives
    /// -1, 6 gives +1 and 8 gives +1.
    /// </summary>
    private int GetLevelFourLeafYDirection(int yPosition)
    {
        if(yPosition < LEVEL_FOUR_ROW)
        {
            return -1;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Maps a row step to a link type: -1 gives DiagonalLeft, +1 gives DiagonalRight and 0 gives
    /// Horizontal, matching how the builders link to row - 1 and row + 1.
    /// </summary>
    private StoneRiseConnection GetConnectionDirection(int yDirection)
    {
        if(yDirection < 0)
        {
            return StoneRiseConnection.DiagonalLeft;
        }
        else if(yDirection > 0)
        {
            return StoneRiseConnection.DiagonalRight;
        }
        else
        {
            return StoneRiseConnection.Horizontal;
        }
    }

    /// <summary>
    /// Compares the two Zoombinis on the first four ZoombiniAttributes values (0 to 3) and returns
    /// one shared attribute at random, or NONE when none match. If eyes and feet match, each is
    /// returned with equal chance.
    /// </summary>
    private ZoombiniAttributes FindAttributeInCommon(ZoombiniController zc1, ZoombiniController zc2)
    {
        List<ZoombiniAttributes> attributes = new List<ZoombiniAttributes>();

        for(int i = 0; i < 4; i++)
        {
            ZoombiniAttributes attrib = (ZoombiniAttributes)i;
            int traitValue1 = zc1.Data.GetTraitValue(attrib);
            int traitValue2 = zc2.Data.GetTraitValue(attrib);

            if(traitValue1 == traitValue2)
            {
                attributes.Add(attrib);
            }
        }

        if(attributes.Count != 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every index of the list
            // can be chosen.
            int randomAttributeIndex = UnityEngine.Random.Range(0, attributes.Count);
            return attributes[randomAttributeIndex];
        }
        else
        {
            return ZoombiniAttributes.NONE;
        }
    }

    /// <summary>
    /// Re-traverses every node from its roots. Both callers call UpdateArrowState right after,
    /// which reads _poweredGridTiles.
    /// </summary>
    private void RefreshGrid()
    {
        StoneRiseGrid.TraverseNodes();
    }

    private void UpdateArrowState()
    {
        // Any powered tile shows the arrow and none hides it; the HUD is called only when that
        // differs from _arrowOn.
        bool state = _poweredGridTiles != 0;
        if (state)
        {
            if (!_arrowOn)
            {
                HUDController.Instance.EnableArrow(true);
                _arrowOn = true;
            }
        }
        else if(_arrowOn)
        {
            HUDController.Instance.EnableArrow(false);
            _arrowOn = false;
        }
    }

    /// <summary>
    /// Row 3 gives (9, 3) and row 6 gives (8, 6). In C# a negative odd row has remainder -1, so it
    /// is treated as even and gets x 8.
    /// </summary>
    private Vector2 GetRightMostGridPoint(int row)
    {
        if((row % 2) == 1)
        {
            return new Vector2(ODD_ROW_TILES, row);
        }
        else
        {
            return new Vector2(EVEN_ROW_TILES, row);
        }
    }

    // Animation Overrides
    private string GetAnimationSetFromFoot(int footValue)
    {
        // Index n must be within the five names, or IndexOutOfRangeException is thrown.
        return _animationSetNames[footValue];
    }

    /// <summary>
    /// Chains two animations: fly_up on the tile, then a jump to the Zoombini's intro slot, then
    /// land there. Dragging comes back only in the landing callback, and both steps are passed 15.
    /// </summary>
    private void PlayZoombiniRejectAnimation(ZoombiniController zc)
    {
        CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
        sync.SetSyncedZoombiniController(zc);
        int footValue = sync.GetSyncedZoombiniFootValue();
        string animSetName = GetAnimationSetFromFoot(footValue);
        sync.SetAnimationBeginFrameName("fly_up");
        sync.LoadDataForAnimation(animSetName, "fly_up");

        Action upComplete = () =>
        {
            // Move this Zoombini to his spot above the default intro screen
            int zoombiniIndex = _introGroup.GetIndexOfController(zc);
            // The slot is the one this Zoombini was given in Start, so it lands back in its own
            // place.
            Vector3 spot = _introGroup.GetSlotPosition(zoombiniIndex);

            zc.ReturnToDefaultSortLayer();
            // Starts the landing 1352 units above the slot, keeping the current z.
            zc.transform.position = new Vector3(spot.x, spot.y + 1352.0f, zc.transform.position.z);

            CustomZoombiniAnimationSync sync2 = new CustomZoombiniAnimationSync();
            sync2.SetSyncedZoombiniController(zc);
            sync2.SetAnimationBeginFrameName("land");
            footValue = sync.GetSyncedZoombiniFootValue();
            animSetName = GetAnimationSetFromFoot(footValue);
            sync2.LoadDataForAnimation(animSetName, "land");

            // The last step restores the facing and lets the player drag this Zoombini again.
            Action landingComplete = () =>
            {
                zc.PlayAnimation(ZoombiniAnimations.FRONT34);
                zc.SetOrientation(Orient.RIGHT);
                zc.Draggable = true;
            };

            CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync2, 15, landingComplete);
        };

        // upComplete runs from the first animation's completion callback, so the landing cannot
        // start before the fly-up ends.
        CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, upComplete);
    }

    /* Power System */
    public static Sprite GetTileSprite(StoneRiseColumnTypes type)
    {
        // Unknown column types fall back to the One sprite, like One itself.
        switch(type)
        {
            case StoneRiseColumnTypes.One:
            default:
            {
                return Instance._tileTop1;
            }

            case StoneRiseColumnTypes.Two:
            {
                return Instance._tileTop2;
            }

            case StoneRiseColumnTypes.Three:
            {
                return Instance._tileTop3;
            }
        }
    }

    /// <summary>
    /// Same fallback as GetTileSprite: anything other than Two or Three returns the first column
    /// sprite.
    /// </summary>
    public static Sprite GetColumnSprite(StoneRiseColumnTypes type)
    {
        switch(type)
        {
            case StoneRiseColumnTypes.One:
            default:
            {
                return Instance._column1;
            }

            case StoneRiseColumnTypes.Two:
            {
                return Instance._column2;
            }

            case StoneRiseColumnTypes.Three:
            {
                return Instance._column3;
            }
        }
    }

    /// <summary>
    /// Inverse of GetZoombiniSymbolFromAttribute for the four trait symbols; anything else, Invalid
    /// included, returns NONE.
    /// </summary>
    public static ZoombiniAttributes GetZoombiniAttributeFromSymbol(StoneRiseSymbols symbol)
    {
        switch(symbol)
        {
            case StoneRiseSymbols.Eyes:
            {
                return ZoombiniAttributes.EYES;
            }

            case StoneRiseSymbols.Nose:
            {
                return ZoombiniAttributes.NOSE;
            }

            case StoneRiseSymbols.Feet:
            {
                return ZoombiniAttributes.FEET;
            }

            case StoneRiseSymbols.Hair:
            {
                return ZoombiniAttributes.HAIR;
            }
        }

        return ZoombiniAttributes.NONE;
    }
    
    /// <summary>
    /// NONE or any value other than the four traits returns Invalid, which SetupLevelFour checks
    /// before placing an optional trait.
    /// </summary>
    public static StoneRiseSymbols GetZoombiniSymbolFromAttribute(ZoombiniAttributes attribute)
    {
        switch(attribute)
        {
            case ZoombiniAttributes.EYES:
            {
                return StoneRiseSymbols.Eyes;
            }

            case ZoombiniAttributes.NOSE:
            {
                return StoneRiseSymbols.Nose;
            }

            case ZoombiniAttributes.FEET:
            {
                return StoneRiseSymbols.Feet;
            }

            case ZoombiniAttributes.HAIR:
            {
                return StoneRiseSymbols.Hair;
            }
        }

        return StoneRiseSymbols.Invalid;
    }

    // Keeps count of how many grid tiles are currently powered
    public static void AdjustPoweredTileCount(int amount)
    {
        // amount can be negative when tiles lose power; Update and UpdateArrowState read the
        // running total.
        _instance._poweredGridTiles += amount;
    }

    /// <summary>
    /// Plays only if no power sound has played since the last Update. If on and off both fire in
    /// one frame, only the first is heard.
    /// </summary>
    public static void PlayPowerOnSound()
    {
        if(!_instance._poweredOnSoundPlayedThisFrame && !_instance._poweredOffSoundPlayedThisFrame)
        {
            SecondaryAudioController.PlayResource(TILE_POWERED_ON_SOUND_PATH);
            _instance._poweredOnSoundPlayedThisFrame = true;
        }
    }

    /// <summary>
    /// Mirror of PlayPowerOnSound: blocked by either flag and sets the off flag.
    /// </summary>
    public static void PlayPoweredOffSound()
    {
        if(!_instance._poweredOffSoundPlayedThisFrame && !_instance._poweredOnSoundPlayedThisFrame)
        {
            SecondaryAudioController.PlayResource(TILE_POWERED_DOWN_SOUND_PATH);
            _instance._poweredOffSoundPlayedThisFrame = true;
        }
    }

    /// <summary>
    /// Checks every trait tile next to cn and collects, once each, the symbols whose other occupied
    /// connection disagrees with this Zoombini. Two mismatching Eyes neighbors and one Hair give
    /// "Mismatch_Eyes_Hair"; no mismatch gives an empty string.
    /// </summary>
    private string GetRejectReason(StoneRiseConnectionNode cn)
    {
        List<StoneRiseSymbols> symbols = new List<StoneRiseSymbols>();

        // Children and Parents are combined, so traits on both sides of the node are checked.
        List<StoneRiseNode> nodes = cn.Children;
        nodes.AddRange(cn.Parents);
        foreach(StoneRiseNode node in nodes)
        {
            if(node != null && node is StoneRiseTraitNode && CheckForBadMatches(node as StoneRiseTraitNode, cn))
            {
                StoneRiseSymbols symbol = (node as StoneRiseTraitNode).Symbol;
                if(symbols.IndexOf(symbol) == -1)
                {
                    symbols.Add(symbol);
                }
            }
        }
        
        string result = string.Empty;
        // Each symbol is appended by its enum name, in the order the neighbors were found.
        if(symbols.Count > 0)
        {
            result = "Mismatch";
            foreach(StoneRiseSymbols symbol in symbols)
            {
                result += "_" + symbol.ToString();
            }
        }

        return result;
    }

    /// <summary>
    /// Returns true when any occupied connection node next to the trait holds a Zoombini whose
    /// value for the trait's symbol differs from cn's Zoombini. For example, cn with nose value 2
    /// next to a neighbor with nose 3 returns true.
    /// </summary>
    private bool CheckForBadMatches(StoneRiseTraitNode tn, StoneRiseConnectionNode cn)
    {
        bool result = false;

        List<StoneRiseNode> nodes = tn.Children;
        nodes.AddRange(tn.Parents);
        // cn is itself a neighbor of the trait, but its own value always equals itself, so it
        // never counts as a mismatch.
        int traitValue = cn.GetZoombiniTraitValue(tn.Symbol);
        foreach(StoneRiseNode node in nodes)
        {
            if(node != null && node is StoneRiseConnectionNode)
            {
                StoneRiseConnectionNode connectionNode = node as StoneRiseConnectionNode;
                if(connectionNode.HasZoombini)
                {
                    // A single differing neighbor is enough, so the loop stops at the first one.
                    if(traitValue != connectionNode.GetZoombiniTraitValue(tn.Symbol))
                    {
                        result = true;
                        break; // with just one new bad match we can reject
                    }
                }
            }
        }

        return result;
    }
}
