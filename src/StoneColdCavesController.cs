/*
 * Runs a puzzle in which Zoombinis are dragged onto one of four path drop targets, queued, and
 * walked one at a time past a pair of cave trolls. Each troll's gatekeeper accepts or rejects a
 * Zoombini by attributes picked at random for the level. Start spawns one controller per Zoombini
 * into an intro group. PostStart sets the criteria and plays two troll intros before dragging is
 * enabled, and Update dequeues the next waiting Zoombini while the static reject and return
 * methods count attempts and free the moving slot. Too many attempts collapse the cave, and after
 * a success the HUD arrow sends passed Zoombinis to the exits and ends the puzzle, with each step
 * sent to MainController's data log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneColdCavesController : ModuleControllerBase
{
    #region Constants
    private const int INTRO_GROUPS_MAX_SIZE = 2;
    /// <summary>
    /// How many of the last-spawned Zoombinis Start leaves at the spawn point, so that they walk
    /// into the intro group when PostStart moves it single file instead of being snapped into a
    /// slot.
    /// </summary>
    private const int INTRO_WALKING_ZOOMBINIS = 2;
    #endregion


    #region Static public properties
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. The static Move methods reach all their state through
    /// it, so they depend on this controller being alive.
    /// </summary>
    static private StoneColdCavesController _instance;
    static public StoneColdCavesController Instance {
        get {return _instance;}
    }
    #endregion


    #region Public properties
    /// <summary>
    /// Base positions for rejected Zoombinis, one per corner path. MoveZoombiniToRejectPoint moves
    /// each arrival a random offset away from these points.
    /// </summary>
    public Transform _lowerLeftRejectPoint;
    public Transform _upperLeftRejectPoint;
    public Transform _upperRightRejectPoint;
    public Transform _lowerRightRejectPoint;
    #endregion


    #region Public member variables
    #endregion


    #region Private and protected properties
    #endregion


    #region Private and protected member variables
    /// <summary>
    /// The four cave groups are read only in ZoombiniLeaveScene, which moves their occupants into
    /// the exit group of the same corner. Accepted Zoombinis reach them through each drop target's
    /// own destination group.
    /// </summary>
    [SerializeField]
    private DestinationGroup _upperRightCaveDestinationGroup;
    [SerializeField]
    private DestinationGroup _upperLeftCaveDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerRightCaveDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerLeftCaveDestinationGroup;
    [SerializeField]
    private DestinationGroup _upperRightExitDestinationGroup;
    [SerializeField]
    private DestinationGroup _upperLeftExitDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerRightExitDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerLeftExitDestinationGroup;
    /// <summary>
    /// Update and OnZoombiniDropped compare drop targets against these four by reference to turn a
    /// target into its PATH1–PATH4 log location, and the collapse disables dropping on all of them.
    /// </summary>
    [SerializeField]
    private DropTargetController _leftUpperPathDropTarget;
    [SerializeField]
    private DropTargetController _leftLowerPathDropTarget;
    [SerializeField]
    private DropTargetController _rightUpperPathDropTarget;
    [SerializeField]
    private DropTargetController _rightLowerPathDropTarget;
    [SerializeField]
    private GameObject _zoombiniSpawnPoint;
    /// <summary>
    /// Only the bounds of this object's 2D collider are used; Start turns them into the drag
    /// rectangle given to every Zoombini.
    /// </summary>
    [SerializeField]
    private GameObject _zoombiniRestrictBounds;
    /// <summary>
    /// The left and right trolls always receive the same first-gate criteria, and the upper and
    /// lower trolls receive the same second-gate criteria. SetUpPuzzle flags one troll of each pair
    /// as Controller at random.
    /// </summary>
    [SerializeField]
    private CaveTrollController _leftTrollController;
    [SerializeField]
    private CaveTrollController _rightTrollController;
    [SerializeField]
    private CaveTrollController _upperTrollController;
    [SerializeField]
    private CaveTrollController _lowerTrollController;
    [SerializeField]
    private CaveInAnimationController _caveInAnimationController;
    /// <summary>
    /// Start area holding every Zoombini that has not passed both trolls; returns and collapses
    /// send Zoombinis back into its slots.
    /// </summary>
    [SerializeField]
    private DestinationGroup _introGroup;
    /// <summary>
    /// _zoombinis and _zoombiniControllers are filled in the same order by Start, so index i in one
    /// matches index i in the other, which LateUpdate relies on.
    /// </summary>
    private List<Zoombini> _zoombinis;
    private List<ZoombiniController> _zoombiniControllers;
    private List<MultipartBodyController> _successfulZoombinis;
    /// <summary>
    /// The Zoombini currently walking a path, or null. Update starts a new walk only while it is
    /// null; the success tween handler or the static reject and return methods clear it.
    /// </summary>
    private ZoombiniController _zoombiniMoving;
    /// <summary>
    /// Drop targets in drop order, each holding its Zoombini in _zoombini until Update dequeues it.
    /// </summary>
    private Queue<CavesDropTargetController> _zoombinisWaiting;
    private List<CaveTrollController> _caveTrolls;
    /// <summary>
    /// Filled by SetupLevel1–4. Only the criteria a level uses are non-null, and PostStart reads
    /// them for the debug text and the start log.
    /// </summary>
    private ZoombiniAttribute _firstCriterion;
    private ZoombiniAttribute _secondCriterion;
    private ZoombiniAttribute _thirdCriterion;
    private ZoombiniAttribute _fourthCriterion;
    /// <summary>
    /// Incremented by every rejection and every return to start, and compared against the threshold
    /// tables below.
    /// </summary>
    private int _attempts;
    private int _zoombiniCount;
    /// <summary>
    /// Incremented in the success tween handler; once it equals _zoombiniCount every Zoombini has
    /// passed both trolls.
    /// </summary>
    private int _zoombinisPassed;
    private bool _zoombiniSuccessPlayed;
    private bool _caveCollapsed;
    private bool _zoombinisLeaving;
    private bool _puzzleExited;

    /// <summary>
    /// Indexed by puzzle level 0–3. From the point _attempts reaches warningThreshold, every
    /// further rejection or return plays a warning, and at failureThreshold Update collapses the
    /// cave. At level 1 that is a warning from the 14th attempt and a collapse at 18.
    /// </summary>
    private int[] warningThreshold = new int[]
    {
        12, 14, 16, 18
    };
    private int[] failureThreshold = new int[]
    {
        16, 18, 20, 22
    };
    #endregion


    #region Unity methods
    /// <summary>
    /// Publishes the instance before base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        _instance = this;
        base.Awake();
    }

    // Use this for initialization
    void Start()
    {
        // All setup below runs only when CheckForMainScene passes; otherwise the lists and queue
        // stay unset.
        if(CheckForMainScene())
        {
            // The arrow stays hidden until a Zoombini first passes both trolls, when the success
            // handler in Update enables it.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

            _zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
            _zoombinisWaiting = new Queue<CavesDropTargetController>();
            _zoombiniControllers = new List<ZoombiniController>();
            _successfulZoombinis = new List<MultipartBodyController>();
            _caveTrolls = new List<CaveTrollController>();

            // This order matters only for the random intro and outro troll picks, which index this
            // list.
            _caveTrolls.Add(_upperTrollController);
            _caveTrolls.Add(_lowerTrollController);
            _caveTrolls.Add(_rightTrollController);
            _caveTrolls.Add(_leftTrollController);

            Bounds dragBounds = _zoombiniRestrictBounds.GetComponent<Collider2D>().bounds;
            // Builds a Rect whose position is the collider's lower-left corner (center minus
            // extents). For example, center (0,0) with size (800,400) gives position (-400,-200)
            // and size (800,400).
            Rect dragRect =
                new Rect(
                    position: new Vector2(
                        x: dragBounds.center.x - dragBounds.extents.x,
                        y: dragBounds.center.y - dragBounds.extents.y),
                    size: new Vector2(
                        x: dragBounds.size.x,
                        y: dragBounds.size.y));

            _zoombiniCount = _zoombinis.Count;
            for(int i = 0; i < _zoombiniCount; i ++ )
            {
                GameObject zoombiniPrefab = Resources.Load("Main/ZoombiniController") as GameObject;
                GameObject newZoombiniObject = GameObject.Instantiate(zoombiniPrefab) as GameObject;
                ZoombiniController newZoombini = newZoombiniObject.GetComponent<ZoombiniController>();
                // Parenting to this object makes the spawned Zoombinis go with it when the puzzle
                // object is destroyed.
                newZoombini.gameObject.transform.parent = this.gameObject.transform;
                newZoombini.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;
                Zoombini newZoombiniData = _zoombinis[i];
                newZoombini.InitWithData(newZoombiniData, true);
                // Pick-up and drop events from every controller feed the data log, and drops onto
                // a cave target feed the waiting queue.
                newZoombini.zoombiniPickedUp += OnZoombiniPickedUp;
                newZoombini.zoombiniDropped += OnZoombiniDropped;
                newZoombini.DragRect = dragRect;
                // Zoombinis start undraggable; OnIntroComplete turns dragging on for the whole
                // intro group after two troll intros.
                newZoombini.Draggable = false;
                _introGroup.AddToNextAvailable(newZoombini);
                _zoombiniControllers.Add(newZoombini);

                // With 16 Zoombinis, indices 0–13 snap straight into their slots while 14 and 15
                // stay at the spawn point and walk in later.
                if(i < _zoombiniCount - INTRO_WALKING_ZOOMBINIS)
                {
                    _introGroup.SnapIntoPosition(newZoombini);
                }
            }
        }
    }

    override protected IEnumerator PostStart()
    {
        // The criteria must exist before the switch below reads them for the debug text and the
        // logged solution.
        SetUpPuzzle();

        // Log data
        int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
        ZMBLogData puzzleStart = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
        // The logged highest level is one more than the value stored for this module.
        puzzleStart.eventData[ "highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.StoneColdCaves) + 1).ToString();
        puzzleStart.eventData[ "numZoombinisEntering"] = _zoombiniCount.ToString();
        puzzleStart.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
        // Prefixes match GetTrollID: TROLL1 left, TROLL2 upper, TROLL3 lower, TROLL4 right. In
        // each case the Controller flag picks which troll of a pair is named and logged.
        string logPrefix = "TROLL1_";
        List<string> solutionAttributes = new List<string>();
        switch (puzzleLevel)
        {
            case 0:
                if(_leftTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.SetText("Left troll rejects: ");
                    logPrefix = "TROLL1_";
                }
                else
                {
                    DebugText.Instance.SetText("Right troll rejects: ");
                    logPrefix = "TROLL4_";
                }
                if(_firstCriterion != null)
                {
                    DebugText.Instance.AppendText(_firstCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _firstCriterion.ToDataArcadeString());
                }
                // SetupLevel1 gives RejectAll to the upper/lower troll that is not Controller, so
                // once it has completed one of these two messages is produced.
                if(_upperTrollController.GateKeeper.Controller)
                {
                    if(_lowerTrollController.GateKeeper.RejectAll)
                    {
                        DebugText.Instance.AppendText("Lower troll rejects all Zoombinis");
                        solutionAttributes.Add("TROLL3_ALL");
                    }
                }
                else
                {
                    if(_upperTrollController.GateKeeper.RejectAll)
                    {
                        DebugText.Instance.AppendText("Upper troll rejects all Zoombinis");
                        solutionAttributes.Add("TROLL2_ALL");
                    }
                }
                break;
            case 1:
                if(_leftTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.SetText("Left troll rejects: ");
                    logPrefix = "TROLL1_";
                }
                else
                {
                    DebugText.Instance.SetText("Right troll rejects: ");
                    logPrefix = "TROLL4_";
                }
                if(_firstCriterion != null)
                {
                    DebugText.Instance.AppendText(_firstCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _firstCriterion.ToDataArcadeString());
                }
                // At level 1 the second criterion sits on both the upper and lower trolls; only
                // the Controller one is named.
                if(_upperTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.AppendText("Upper troll rejects: ");
                    if(_secondCriterion != null)
                    {
                        DebugText.Instance.AppendText(_secondCriterion.ToString());
                        solutionAttributes.Add("TROLL2_" + _secondCriterion.ToDataArcadeString());
                    }
                }
                else
                {
                    DebugText.Instance.AppendText("Lower troll rejects: ");
                    if(_secondCriterion != null)
                    {
                        DebugText.Instance.AppendText(_secondCriterion.ToString());
                        solutionAttributes.Add("TROLL3_" + _secondCriterion.ToDataArcadeString());
                    }
                }
                break;
            case 2:
                if(_leftTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.SetText("Left troll rejects: ");
                    logPrefix = "TROLL1_";
                }
                else
                {
                    DebugText.Instance.SetText("Right troll rejects: ");
                    logPrefix = "TROLL4_";
                }
                if(_firstCriterion != null)
                {
                    DebugText.Instance.AppendText(_firstCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _firstCriterion.ToDataArcadeString());
                }
                // At levels 2 and 3 the first and second criteria both sit on the left/right pair
                // and share its prefix, while the third and fourth sit on the upper/lower pair.
                if(_secondCriterion != null)
                {
                    DebugText.Instance.AppendText(_secondCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _secondCriterion.ToDataArcadeString());
                }
                if(_upperTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.AppendText("Upper troll rejects: ");
                    logPrefix = "TROLL2_";
                    if(_thirdCriterion != null)
                    {
                        DebugText.Instance.AppendText(_thirdCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _thirdCriterion.ToDataArcadeString());
                    }
                    if(_fourthCriterion != null)
                    {
                        DebugText.Instance.AppendText(_fourthCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _fourthCriterion.ToDataArcadeString());
                    }
                }
                else
                {
                    DebugText.Instance.AppendText("Lower troll rejects: ");
                    logPrefix = "TROLL3_";
                    if(_thirdCriterion != null)
                    {
                        DebugText.Instance.AppendText(_thirdCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _thirdCriterion.ToDataArcadeString());
                    }
                    if(_fourthCriterion != null)
                    {
                        DebugText.Instance.AppendText(_fourthCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _fourthCriterion.ToDataArcadeString());
                    }
                }
                break;
            case 3:
                if(_leftTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.SetText("Left troll rejects: ");
                    logPrefix = "TROLL1_";
                }
                else
                {
                    DebugText.Instance.SetText("Right troll rejects: ");
                    logPrefix = "TROLL4_";
                }
                if(_firstCriterion != null)
                {
                    DebugText.Instance.AppendText(_firstCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _firstCriterion.ToDataArcadeString());
                }
                if(_secondCriterion != null)
                {
                    DebugText.Instance.AppendText(_secondCriterion.ToString());
                    solutionAttributes.Add(logPrefix + _secondCriterion.ToDataArcadeString());
                }
                if(_upperTrollController.GateKeeper.Controller)
                {
                    DebugText.Instance.AppendText("Upper troll rejects: ");
                    logPrefix = "TROLL2_";
                    if(_thirdCriterion != null)
                    {
                        DebugText.Instance.AppendText(_thirdCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _thirdCriterion.ToDataArcadeString());
                    }
                    if(_fourthCriterion != null)
                    {
                        DebugText.Instance.AppendText(_fourthCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _fourthCriterion.ToDataArcadeString());
                    }
                }
                else
                {
                    DebugText.Instance.AppendText("Lower troll rejects: ");
                    logPrefix = "TROLL3_";
                    if(_thirdCriterion != null)
                    {
                        DebugText.Instance.AppendText(_thirdCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _thirdCriterion.ToDataArcadeString());
                    }
                    if(_fourthCriterion != null)
                    {
                        DebugText.Instance.AppendText(_fourthCriterion.ToString());
                        solutionAttributes.Add(logPrefix + _fourthCriterion.ToDataArcadeString());
                    }
                }
                break;
        }

        // Zoombinis should play 3/4 view animations until they are dragged and/or walked off
        PlayAnimationOnIntroGroup(ZoombiniAnimations.FRONT34);
        // A one-second single-file move brings the two walkers in from the spawn point; the
        // snapped Zoombinis are already in place.
        _introGroup.AllZoombiniMoveIntoPositionSingleFile(tweenDuration:1f);

        // Solution entries become Data1, Data2 and so on, in the order they were added above.
        for(int i=0; i < solutionAttributes.Count; i++)
        {
            puzzleStart.eventData["Data"+(i+1)] = solutionAttributes[i];
        }

        // The base PostStart finishes before the start event is logged and before any troll intro
        // plays.
        yield return StartCoroutine(base.PostStart());

        // Log data arcade
        MainController.Instance.DataArcadeLog(puzzleStart);

        // The first intro goes to a random troll. Its callback, OnFirstIntroComplete, then picks a
        // troll that has not yet played its intro.
        int trollCount = _caveTrolls.Count;
        int randomTrollIndex = Random.Range(0, trollCount);
        CaveTrollController troll = _caveTrolls[randomTrollIndex];
        troll.GetComponent<CaveTrollAnimationController>().PlayRandomIntroAnimation(OnFirstIntroComplete);
    }

    override protected void Update()
    {
        // After a collapse nothing below runs again, base.Update included.
        if(_caveCollapsed)
            return;

        int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
        // The collapse is checked before any dequeue. At level 0 the frame after _attempts reaches
        // 16 freezes play, even with Zoombinis still queued.
        if(_attempts >= failureThreshold[puzzleLevel])
        {
            _caveCollapsed = true;
            _caveInAnimationController.PlayCaveIn();
            // Queued Zoombinis never get their walk: each is sent back to its intro slot, and null
            // entries are skipped.
            while(_zoombinisWaiting.Count != 0)
            {
                CavesDropTargetController cdtc = _zoombinisWaiting.Dequeue();
                if(cdtc != null)
                {
                    ZoombiniController zc = cdtc._zoombini;
                    _introGroup.OneZoombiniMoveIntoPosition(zc, tweenDuration:-1f);
                }
            }

            DisableDragForIntroGroup();

            // Intro Zoombinis go to the Foreground layer at order 101, one above the order 100 a
            // Zoombini gets while being dragged.
            foreach(ZoombiniController zc in _introGroup.Occupants)
            {
                if(zc != null)
                {
                    zc.SetSortingLayer("Foreground");
                    zc.SetSortingOrder(101);
                }
            }

            // With every target disabled, no further drops are accepted after the collapse.
            _leftLowerPathDropTarget.DropEnabled = false;
            _rightLowerPathDropTarget.DropEnabled = false;
            _leftUpperPathDropTarget.DropEnabled = false;
            _rightUpperPathDropTarget.DropEnabled = false;

            return;
        }

        // Only one Zoombini walks at a time; the next waits in the queue until _zoombiniMoving is
        // cleared.
        if(_zoombiniMoving == null && _zoombinisWaiting.Count != 0)
        {
            CavesDropTargetController cdt = _zoombinisWaiting.Dequeue();
            if(cdt != null)
            {
                ZoombiniController zc = cdt._zoombini;
                _zoombiniMoving = zc;
                // The target reopens for drops as soon as its Zoombini leaves it, and its slot is
                // cleared so a later drop can use it.
                cdt.DropEnabled = true;
                cdt._zoombini = null;
                CaveTrollAnimationController playTroll = cdt._firstTroll;
                // The target stores both trolls as animation controllers; each gatekeeper is
                // reached through the CaveTrollController on the same object.
                CaveTrollController trollData = playTroll.GetComponent<CaveTrollController>();
                CaveTrollAnimationController secondTroll = cdt._secondTroll;
                CaveTrollController secondTrollData = secondTroll.GetComponent<CaveTrollController>();
                // Both gatekeepers are checked up front, but the second troll's result matters
                // only when the first troll accepts.
                bool zoombiniAccepted = trollData.GateKeeper.CheckZoombini(zc.Data);
                bool zoombiniAcceptedSecond = secondTrollData.GateKeeper.CheckZoombini(zc.Data);
                // The left upper target keeps the default PATH1; OnZoombiniDropped uses the same
                // mapping.
                ZMBLogLocation prevLocation = ZMBLogLocation.PATH1;
                if(cdt == _leftLowerPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH2;
                }
                else if(cdt == _rightLowerPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH3;
                }
                else if(cdt == _rightUpperPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH4;
                }
                if(zoombiniAccepted)
                {
                    if(zoombiniAcceptedSecond)
                    {
                        zc.LastSlot = -1;
                        // Runs when the walk into the cave group ends. It counts the pass and
                        // frees the moving slot so Update can dequeue again, and it leaves the
                        // Zoombini draggable but position-locked. Its sort order is the group's
                        // occupant count minus 15, so 3 occupants give -12 and each later arrival
                        // sorts above earlier ones. ClearOnTweenCompleteEvent drops this handler
                        // so it does not fire on a later tween.
                        zc.zoombiniTweenComplete += delegate{_zoombinisPassed++; _zoombiniMoving = null;
                                                            zc.SetSortingLayer("Midground", true); 
                                                            int sortOrder = cdt._destinationGroup.Occupants.Count - 15;
                                                            zc.SetSortingOrder(sortOrder, true);
                                                            zc.SetOrientation(Orient.RIGHT);
                                                            zc.ClearOnTweenCompleteEvent();
                                                            zc.DraggingPositionLocked = true;
                                                            zc.Draggable = true;
                                                            _introGroup.Remove(zc);
                                                            _successfulZoombinis.Add(zc);
                                                            ZoombiniSucceeded();
                                                            HUDController.Instance.EnableArrow(true);
                                                            ZMBLogData animEndLog = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
                                                            animEndLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
                                                            animEndLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
                                                            animEndLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
                                                            MainController.Instance.DataArcadeLog(animEndLog);
                                                        };
                        // Only a fully accepted Zoombini joins the destination group. In the
                        // reject cases below it only follows a path toward the next free spot.
                        cdt._destinationGroup.AddToNextAvailable(zc);
                        cdt._destinationGroup.OneZoombiniMoveIntoPosition(zc, tweenDuration:-1f);
                        // On full acceptance neither troll's trigger regions are armed; each logs
                        // its accept event as the Zoombini goes past it.
                        playTroll.EnableTriggerRegions(false);
                        playTroll.ResponseEvent = GetTrollLogEvent(trollData, zc, prevLocation, true);
                        playTroll.Zoombini = zc;
                        secondTroll.EnableTriggerRegions(false);
                        secondTroll.ResponseEvent = GetTrollLogEvent(secondTrollData, zc, prevLocation, true);
                        secondTroll.Zoombini = zc;
                        // Returning here skips the shared path tween below, and also skips this
                        // frame's celebration check and base.Update.
                        return;
                    }
                    else
                    {
                        // The first troll lets the Zoombini through, so only the second troll's
                        // trigger regions are on, with a reject event and the second reject path
                        // animation.
                        playTroll.EnableTriggerRegions(false);
                        playTroll.ResponseEvent = GetTrollLogEvent(trollData, zc, prevLocation, true);
                        playTroll.Zoombini = zc;
                        secondTroll.EnableTriggerRegions(true);
                        secondTroll.ResponseEvent = GetTrollLogEvent(secondTrollData, zc, prevLocation, false);
                        secondTroll.PathAnimationName = cdt._secondRejectPath;
                        secondTroll.Zoombini = zc;
                    }
                }
                else
                {
                    // The first troll rejects, so only it is armed and given the first reject
                    // path; the second troll is not set up for this Zoombini.
                    playTroll.EnableTriggerRegions(true);
                    playTroll.ResponseEvent = GetTrollLogEvent(trollData, zc, prevLocation, false);
                    playTroll.PathAnimationName = cdt._firstRejectPath;
                    playTroll.Zoombini = zc;
                }
                // _zoombiniMoving stays set through this walk until one of the static reject or
                // return methods clears it.
                DestinationGroup destGroup = cdt._destinationGroup;
                Vector3[] path = destGroup.GetPathToNextAvailableSpot();
                zc.TweenAlongPath(path, tweenDuration:-1);
            }
        }
        
        // Zoombini celebration
        if(!_zoombiniSuccessPlayed && _zoombiniCount == _zoombinisPassed)
        {
            // The full celebration plays once, when the pass count reaches the total. In that case
            // ZoombiniSucceeded skips its own short celebration.
            CelebrationController.Instance.DoCelebration(_successfulZoombinis);
            MainController.Instance.PlayNarratorSucceed();
            _zoombiniSuccessPlayed = true;
        }

        base.Update();
    }

    /**
     * LateUpdate gets called every frame AFTER Update. This allows us to
     * override the position of the Zoombini object in Update() and then
     * do bookkeeping afterwards (such as sorting by "depth" -- or Y position).
     */
    void LateUpdate()
    {
        // Depth-sorting (overlapping) via Y position
        for(int i = 0; i < _zoombinis.Count; i ++ )
        {
            // Indexing controllers by the Zoombini count relies on Start creating exactly one
            // controller per Zoombini.
            ZoombiniController zc = _zoombiniControllers[i];
            // Both a larger absolute y and a larger x make z more negative. For example, (100,
            // -50) gives -(50/5) - 100/10 = -20.
            float zPosition = -(Mathf.Abs(zc.transform.position.y) / 5.0f) - (zc.transform.position.x / 10.0f);
            zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, zPosition);
        }
    }

    void OnDestroy()
    {
        // The unsubscribe is skipped when no HUDController instance exists.
        if(HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }

        _instance = null;
    }
    #endregion


    #region Public methods
    /// <summary>
    /// Counts an attempt and sends the Zoombini back to its intro slot. Clearing _zoombiniMoving
    /// lets Update start the next queued walk, and the tween handler makes the Zoombini draggable
    /// again facing right. Only the warning plays here; the collapse is left to Update's threshold
    /// check.
    /// </summary>
    static public void MoveZoombiniBackToStart(ZoombiniController zc)
    {
        _instance._attempts++;
        _instance._zoombiniMoving = null;
        zc.zoombiniTweenComplete += delegate{zc.Draggable = true; zc.SetOrientation(Orient.RIGHT);};
        _instance._introGroup.OneZoombiniMoveIntoPosition(zc, tweenDuration:-1f);

        int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
        if(_instance._attempts >= _instance.warningThreshold[puzzleLevel])
        {
            _instance._caveInAnimationController.PlayWarning();
        }
    }

    /// <summary>
    /// Each corner wrapper moves to its reject point and logs a holding area: lower left PATH2,
    /// upper left PATH1, lower right PATH3, upper right PATH4. The animation-end event is logged as
    /// soon as the tween starts.
    /// </summary>
    static public void MoveZoombiniToLowerLeftRejectPoint(ZoombiniController zc)
    {
        MoveZoombiniToRejectPoint(zc, _instance._lowerLeftRejectPoint.transform.position);
        LogRejectionAnimationEnd(zc, ZMBLogLocation.PATH2_HOLDING_AREA);
    }

    static public void MoveZoombiniToUpperLeftRejectPoint(ZoombiniController zc)
    {
        MoveZoombiniToRejectPoint(zc, _instance._upperLeftRejectPoint.transform.position);
        LogRejectionAnimationEnd(zc, ZMBLogLocation.PATH1_HOLDING_AREA);
    }

    static public void MoveZoombiniToLowerRightRejectPoint(ZoombiniController zc)
    {
        MoveZoombiniToRejectPoint(zc, _instance._lowerRightRejectPoint.transform.position);
        LogRejectionAnimationEnd(zc, ZMBLogLocation.PATH3_HOLDING_AREA);
    }

    static public void MoveZoombiniToUpperRightRejectPoint(ZoombiniController zc)
    {
        MoveZoombiniToRejectPoint(zc, _instance._upperRightRejectPoint.transform.position);
        LogRejectionAnimationEnd(zc, ZMBLogLocation.PATH4_HOLDING_AREA);
    }

    /// <summary>
    /// Does the same attempt and moving-slot bookkeeping as MoveZoombiniBackToStart, but sends the
    /// Zoombini to a point near position instead of a slot. The Zoombini stays undraggable if the
    /// cave has collapsed by the time it arrives.
    /// </summary>
    static public void MoveZoombiniToRejectPoint(ZoombiniController zc, Vector3 position)
    {
        _instance._attempts++;
        _instance._zoombiniMoving = null;
        zc.zoombiniTweenComplete += delegate {
            if (!_instance._caveCollapsed)
            {
                zc.Draggable = true;
            }
            zc.SetOrientation(Orient.RIGHT);
        };
        // Integer Random.Range excludes its maximum, so each offset is in -41..40. For example,
        // position (200,300) with offsets (-10,25) gives a target of (190,325).
        int randomXOffset = Random.Range(-41, 41);
        int randomYOffset = Random.Range(-41, 41);
        position = new Vector3(position.x + randomXOffset, position.y + randomYOffset, position.z);
        // A two-point path moves the Zoombini straight from where it stands now to the target.
        Vector3[] path = new Vector3[]
        {
            zc.transform.position,
            position
        };
        zc.TweenAlongPath(path, tweenDuration:-1);

        int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
        if(_instance._attempts >= _instance.warningThreshold[puzzleLevel])
        {
            _instance._caveInAnimationController.PlayWarning();
        }
    }

    /// <summary>
    /// Builds and sends one ANIMATION_END event for a rejected Zoombini at the given holding area.
    /// instanceID is what Zoombini.CountDuplicates returns for it among the puzzle's Zoombinis.
    /// </summary>
    static private void LogRejectionAnimationEnd(ZoombiniController zc, ZMBLogLocation loc)
    {
        ZMBLogData animEndLog = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
        animEndLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        animEndLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _instance._zoombinis).ToString();
        animEndLog.eventData["location"] = ((int)loc).ToString();
        MainController.Instance.DataArcadeLog(animEndLog);
    }
    #endregion


    #region Private and protected methods
    /// <summary>
    /// Random.Range(0, 2) yields 0 or 1, so one troll of each pair is flagged Controller with even
    /// odds. Levels outside 0–3 set no criteria at all.
    /// </summary>
    private void SetUpPuzzle()
    {
        int puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;

        // Select the troll (or two) to take Zoombinis
        int trollDecider = Random.Range(0, 2);
        if(trollDecider == 0)
        {
            _leftTrollController.GateKeeper.Controller = true;
        }
        else
        {
            _rightTrollController.GateKeeper.Controller = true;
        }
        trollDecider = Random.Range(0, 2);
        if(trollDecider == 0)
        {
            _upperTrollController.GateKeeper.Controller = true;
        }
        else
        {
            _lowerTrollController.GateKeeper.Controller = true;
        }

        // Select the set of criteria based on the level
        switch(puzzleLevel)
        {
            case 0:
                this.SetupLevel1();
                break;
            case 1:
                this.SetupLevel2();
                break;
            case 2:
                this.SetupLevel3();
                break;
            case 3:
                this.SetupLevel4();
                break;
        }
    }

    /// <summary>
    /// Level 1 gives one attribute to both the left and right trolls. Its value is read from a
    /// random Zoombini, so at least one Zoombini carries it. The upper/lower troll that is not
    /// Controller rejects everything, and a null sample logs an error and leaves every criterion
    /// unset.
    /// </summary>
    private void SetupLevel1()
    {
        Zoombini sampleZoombini = SelectRandomZoombini();
        if(sampleZoombini == null)
        {
            Debug.LogError("Unable to select Zoombini, level will not load.");
            return;
        }

        ZoombiniAttributes criterion = Zoombini.ChooseRandomZoombiniAttribute();
        int zoombiniValue = sampleZoombini.GetTraitValue(criterion);
        ZoombiniAttribute firstCriterion = new ZoombiniAttribute((int)criterion, zoombiniValue);
        _leftTrollController.GateKeeper.AddAttribute(firstCriterion);
        _rightTrollController.GateKeeper.AddAttribute(firstCriterion);
        _firstCriterion = firstCriterion;

        if(_upperTrollController.GateKeeper.Controller)
        {
            _lowerTrollController.GateKeeper.RejectAll = true;
        }
        else
        {
            _upperTrollController.GateKeeper.RejectAll = true;
        }
    }

    /// <summary>
    /// Level 2 puts one attribute on the left/right pair. A second attribute, drawn with the first
    /// in the used list, goes on the upper/lower pair, and each value is read from its own random
    /// Zoombini.
    /// </summary>
    private void SetupLevel2()
    {
        Zoombini sampleZoombini = SelectRandomZoombini();

        ZoombiniAttributes firstCriterion = Zoombini.ChooseRandomZoombiniAttribute();
        int zoombiniValue = sampleZoombini.GetTraitValue(firstCriterion);
        ZoombiniAttribute firstLeftBarrier = new ZoombiniAttribute((int)firstCriterion, zoombiniValue);
        _leftTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _rightTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _firstCriterion = firstLeftBarrier;

        List<ZoombiniAttributes> usedAttributes = new List<ZoombiniAttributes>();
        usedAttributes.Add(firstCriterion);
        ZoombiniAttributes secondCriterion = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        Zoombini secondZoombini = SelectRandomZoombini();
        int secondZoombiniValue = secondZoombini.GetTraitValue(secondCriterion);
        ZoombiniAttribute secondLeftBarrier = new ZoombiniAttribute((int)secondCriterion, secondZoombiniValue);
        _upperTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        _lowerTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        _secondCriterion = secondLeftBarrier;
    }

    /// <summary>
    /// Level 3 gives each pair two values of one attribute. Each second value comes from
    /// GetRandomZoombiniTrait, which avoids the first value whenever some Zoombini has a different
    /// one.
    /// </summary>
    private void SetupLevel3()
    {
        Zoombini firstZoombini = SelectRandomZoombini();

        ZoombiniAttributes firstCriterion = Zoombini.ChooseRandomZoombiniAttribute();
        int zoombiniValue = firstZoombini.GetTraitValue(firstCriterion);
        ZoombiniAttribute firstLeftBarrier = new ZoombiniAttribute((int)firstCriterion, zoombiniValue);
        _leftTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _rightTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _firstCriterion = firstLeftBarrier;

        int secondLeftTrait = this.GetRandomZoombiniTrait(firstCriterion, zoombiniValue);
        ZoombiniAttribute secondLeftBarrier = new ZoombiniAttribute((int)firstCriterion, secondLeftTrait);
        _leftTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        _rightTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        _secondCriterion = secondLeftBarrier;

        List<ZoombiniAttributes> usedAttributes = new List<ZoombiniAttributes>();
        usedAttributes.Add(firstCriterion);
        ZoombiniAttributes secondCriterion = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        Zoombini secondZoombini = SelectRandomZoombini();
        int secondZoombiniValue = secondZoombini.GetTraitValue(secondCriterion);
        ZoombiniAttribute thirdLeftBarrier = new ZoombiniAttribute((int)secondCriterion, secondZoombiniValue);
        _upperTrollController.GateKeeper.AddAttribute(thirdLeftBarrier);
        _lowerTrollController.GateKeeper.AddAttribute(thirdLeftBarrier);
        _thirdCriterion = thirdLeftBarrier;

        int fourthLeftTrait = this.GetRandomZoombiniTrait(secondCriterion, secondZoombiniValue);
        ZoombiniAttribute fourthLeftBarrier = new ZoombiniAttribute((int)secondCriterion, fourthLeftTrait);
        _upperTrollController.GateKeeper.AddAttribute(fourthLeftBarrier);
        _lowerTrollController.GateKeeper.AddAttribute(fourthLeftBarrier);
        _fourthCriterion = fourthLeftBarrier;
    }

    /// <summary>
    /// Level 4 draws four attributes, each with all earlier ones in the used list. The first two go
    /// to the left/right pair and the last two to the upper/lower pair, each valued from a fresh
    /// random Zoombini.
    /// </summary>
    private void SetupLevel4()
    {
        List<ZoombiniAttributes> usedAttributes = new List<ZoombiniAttributes>();

        Zoombini firstZoombini = SelectRandomZoombini();
        ZoombiniAttributes firstCriterion = Zoombini.ChooseRandomZoombiniAttribute();
        usedAttributes.Add(firstCriterion);
        int firstZoombiniValue = firstZoombini.GetTraitValue(firstCriterion);
        ZoombiniAttribute firstLeftBarrier = new ZoombiniAttribute((int)firstCriterion, firstZoombiniValue);
        _leftTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _rightTrollController.GateKeeper.AddAttribute(firstLeftBarrier);
        _firstCriterion = firstLeftBarrier;

        ZoombiniAttributes secondCriterion = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        firstZoombini = SelectRandomZoombini();
        int secondZoombiniValue = firstZoombini.GetTraitValue(secondCriterion);
        ZoombiniAttribute secondLeftBarrier = new ZoombiniAttribute((int)secondCriterion, secondZoombiniValue);
        _leftTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        _rightTrollController.GateKeeper.AddAttribute(secondLeftBarrier);
        usedAttributes.Add(secondCriterion);
        _secondCriterion = secondLeftBarrier;

        ZoombiniAttributes thirdCriterion = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        firstZoombini = SelectRandomZoombini();
        int thirdZoombiniValue = firstZoombini.GetTraitValue(thirdCriterion);
        ZoombiniAttribute firstRightBarrier = new ZoombiniAttribute((int)thirdCriterion, thirdZoombiniValue);
        _upperTrollController.GateKeeper.AddAttribute(firstRightBarrier);
        _lowerTrollController.GateKeeper.AddAttribute(firstRightBarrier);
        usedAttributes.Add(thirdCriterion);
        _thirdCriterion = firstRightBarrier;

        ZoombiniAttributes fourthCriterion = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        firstZoombini = SelectRandomZoombini();
        int fourthZoombiniValue = firstZoombini.GetTraitValue(fourthCriterion);
        ZoombiniAttribute secondRightBarrier = new ZoombiniAttribute((int)fourthCriterion, fourthZoombiniValue);
        _upperTrollController.GateKeeper.AddAttribute(secondRightBarrier);
        _lowerTrollController.GateKeeper.AddAttribute(secondRightBarrier);
        usedAttributes.Add(fourthCriterion);
        _fourthCriterion = secondRightBarrier;
    }

    /// <summary>
    /// Plays the animation on every Zoombini currently in the intro group.
    /// </summary>
    private void PlayAnimationOnIntroGroup(ZoombiniAnimations animation)
    {
        foreach(ZoombiniController zoombini in _introGroup.Occupants)
        {
            zoombini.PlayAnimation(animation);
        }
    }

    /// <summary>
    /// Returns a uniformly random Zoombini from the puzzle list, or null when the list is null or
    /// empty.
    /// </summary>
    private Zoombini SelectRandomZoombini()
    {
        if(_zoombinis != null && _zoombinis.Count > 0)
        {
            int randomIndex = Random.Range(0, _zoombinis.Count);
            return _zoombinis[randomIndex];
        }
        return null;
    }

    // Selects trait that is not the same as one already assigned (ignoreTraitIndex)
    // If no traits other than ignoreTraitIndex exist, returns ignoreTraitIndex
    private int GetRandomZoombiniTrait(ZoombiniAttributes attribute, int ignoreTraitIndex=-1)
    {
        // Values are collected once per Zoombini, so duplicates weight the draw: values 2, 2 and 3
        // with ignoreTraitIndex 1 give 2 a two-in-three chance. With the default -1 no value
        // passes the filter, so -1 comes back.
        List<int> validTraits = new List<int>();
        foreach(Zoombini zoombini in _zoombinis)
        {
            int zoombiniValue = zoombini.GetTraitValue(attribute);
            if(ignoreTraitIndex != -1 && zoombiniValue != ignoreTraitIndex)
            {
                validTraits.Add(zoombiniValue);
            }
        }

        if(validTraits.Count != 0)
        {
            int randomIndex = Random.Range(0, validTraits.Count);
            return validTraits[randomIndex];
        }
        return ignoreTraitIndex;
    }

    /// <summary>
    /// A random value below 0.3 gives roughly a 30% chance of a short celebration per success. It
    /// is skipped when every Zoombini has succeeded, the case where Update plays the full one.
    /// </summary>
    private void ZoombiniSucceeded()
    {
        float celebrationProb = Random.value;

        if(_successfulZoombinis.Count != _zoombinis.Count && celebrationProb < 0.3f)
            CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
    }

    /// <summary>
    /// For each corner, moves the whole cave group into its exit group, puts those Zoombinis on the
    /// Background layer and walks them single file over one second.
    /// </summary>
    private void ZoombiniLeaveScene()
    {
        _upperLeftExitDestinationGroup.TransferInEntireGroup(_upperLeftCaveDestinationGroup);
        foreach(ZoombiniController zc in _upperLeftExitDestinationGroup.Occupants)
        {
            if(zc != null)
                zc.SetSortingLayer("Background");
        }
        _upperLeftExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

        _upperRightExitDestinationGroup.TransferInEntireGroup(_upperRightCaveDestinationGroup);
        foreach(ZoombiniController zc in _upperRightExitDestinationGroup.Occupants)
        {
            if(zc != null)
                zc.SetSortingLayer("Background");
        }
        _upperRightExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

        _lowerLeftExitDestinationGroup.TransferInEntireGroup(_lowerLeftCaveDestinationGroup);
        foreach(ZoombiniController zc in _lowerLeftExitDestinationGroup.Occupants)
        {
            if(zc != null)
                zc.SetSortingLayer("Background");
        }
        _lowerLeftExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

        _lowerRightExitDestinationGroup.TransferInEntireGroup(_lowerRightCaveDestinationGroup);
        foreach(ZoombiniController zc in _lowerRightExitDestinationGroup.Occupants)
        {
            if(zc != null)
                zc.SetSortingLayer("Background");
        }
        _lowerRightExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);
    }

    /// <summary>
    /// Picks a random troll among those with an outro animation and plays it, with ExitPuzzle as
    /// the completion callback.
    /// </summary>
    private void PlayOutroDialog()
    {
        MainController.Instance.StopNarration();

        List<CaveTrollController> hasOutroTrolls = new List<CaveTrollController>();
        foreach(CaveTrollController trollController in _caveTrolls)
        {
            CaveTrollAnimationController animController = trollController.GetComponent<CaveTrollAnimationController>();
            bool hasOutroAnimation = animController.HasOutroAnimation();
            if(hasOutroAnimation)
            {
                hasOutroTrolls.Add(trollController);
            }
        }
        
        int randomTrollIndex = Random.Range(0, hasOutroTrolls.Count);
        CaveTrollController troll = hasOutroTrolls[randomTrollIndex];
        CaveTrollAnimationController animationController = troll.GetComponent<CaveTrollAnimationController>();
        animationController.PlayRandomOutroAnimation(ExitPuzzle);
    }

    /// <summary>
    /// Reached both from the outro callback and from a second arrow press; the flag lets only the
    /// first call log and finish the puzzle.
    /// </summary>
    private void ExitPuzzle()
    {
        if(_puzzleExited)
        {
            return;
        }
        _puzzleExited = true;
        // figure out how many Zoombinis left in puzzle ("leftBehindCount")
        List<int> zoombinisLeftIDs = new List<int>();
        foreach(ZoombiniController zoombini in _introGroup.Occupants)
        {
            if(zoombini != null)
                zoombinisLeftIDs.Add(zoombini.Data.id);
        }
        // A Zoombini still walking outside the intro group is counted as left behind too.
        if(_zoombiniMoving != null && !_introGroup.Contains(_zoombiniMoving))
        {
            zoombinisLeftIDs.Add(_zoombiniMoving.Data.id);
        }

        // Log data arcade
        ZMBLogData puzzleExit = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
        // The arrow that leads here appears only after a success, so a collapse at this point
        // always follows at least one passed Zoombini.
        if(_caveCollapsed)
        {
            puzzleExit.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
        }
        else if(zoombinisLeftIDs.Count == 0)
        {
            puzzleExit.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
        }
        else
        {
            puzzleExit.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
        }
        // For example, 16 Zoombinis with 5 left behind log 11 departing.
        puzzleExit.eventData["numZoombinisDeparting"] = (_zoombiniCount - zoombinisLeftIDs.Count).ToString();
        puzzleExit.eventData["leftBehindCount"] = zoombinisLeftIDs.Count.ToString();
        puzzleExit.eventData["ejectedCount"] = "0";
        MainController.Instance.DataArcadeLog(puzzleExit);

        // The IDs of the Zoombinis left behind are handed to DataManager to close the puzzle.
        DataManager.Instance.PuzzleDone(zoombinisLeftIDs);
    }
    
    public override void LogLocationQuit(bool appQuit=false)
    {
        // Logs the exit event when the player leaves before the arrow flow completes. escapedCount
        // holds the Zoombinis that have not passed, so 16 Zoombinis with 10 passed gives 6.
        base.LogLocationQuit(appQuit);

        // Log data arcade
        int escapedCount = _zoombiniCount - _zoombinisPassed;

        // Practice, or a quit before all passed without a collapse, logs as a quit with everyone
        // left behind.
        if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || (!_caveCollapsed && escapedCount > 0))
        {
            // If in practice mode, we don't log any individual Zoombini leaver behavior
            // If some Zoombinis, but not all, left
            ZMBLogData puzzleExit = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            // Everyone is reported left behind, and appQuit switches the reason from QUIT_TO_MAP
            // to QUIT_GAME.
            puzzleExit.eventData["numZoombinisDeparting"] = 0.ToString();
            puzzleExit.eventData["leftBehindCount"] = _zoombiniCount.ToString();
            puzzleExit.eventData["ejectedCount"] = 0.ToString();
            puzzleExit.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
            if(appQuit)
            {
                puzzleExit.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
            }
            MainController.Instance.DataArcadeLog(puzzleExit);
        }
        else
        {
            // Log individual Zoombinis who left
            ZMBLogData puzzleExit = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            // Reached after a collapse or once all have passed. Collapsed with 10 of 16 passed
            // logs RAN_OUT_OF_TURNS_MOVED_SOME with 10 departing and 6 left; collapsed with none
            // passed logs MOVED_NONE; without a collapse every Zoombini has passed.
            if(_caveCollapsed)
            {
                if(_zoombinisPassed > 0)
                {
                    puzzleExit.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
                }
                else
                {
                    puzzleExit.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_NONE.ToString();
                }
            }
            else
            {
                puzzleExit.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
            }
            puzzleExit.eventData["numZoombinisDeparting"] = (_zoombiniCount - escapedCount).ToString();
            puzzleExit.eventData["leftBehindCount"] = escapedCount.ToString();
            puzzleExit.eventData["ejectedCount"] = 0.ToString();
            MainController.Instance.DataArcadeLog(puzzleExit);
        }
    }

    /// <summary>
    /// Builds and sends an accept event at once, with the puzzle exit area as its location.
    /// </summary>
    private void LogTrollAccept(CaveTrollController ctc, ZoombiniController zc, ZMBLogLocation prevLoc)
    {
        ZMBLogData acceptLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
        acceptLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        acceptLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        acceptLog.eventData["previousLocation"] = ((int)prevLoc).ToString();
        acceptLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
        acceptLog.eventData["cohortID"] = zc.Data.GetCohortID();
        acceptLog.eventData["objectID2"] = GetTrollID(ctc);
        MainController.Instance.DataArcadeLog(acceptLog);
    }

    /// <summary>
    /// The reject counterpart uses the start area as location and the gatekeeper's mismatch string
    /// as reason.
    /// </summary>
    private void LogTrollReject(CaveTrollController ctc, ZoombiniController zc, ZMBLogLocation prevLoc)
    {
        ZMBLogData rejectedLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
        rejectedLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        rejectedLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        rejectedLog.eventData["previousLocation"] = ((int)prevLoc).ToString();
        rejectedLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        rejectedLog.eventData["reason"] = ctc.GateKeeper.GetMismatchString(zc.Data);
        rejectedLog.eventData["cohortID"] = zc.Data.GetCohortID();
        rejectedLog.eventData["objectID2"] = GetTrollID(ctc);
        MainController.Instance.DataArcadeLog(rejectedLog);
    }

    /// <summary>
    /// Builds an event without sending it; Update stores it on the troll's ResponseEvent. It starts
    /// as accepted and becomes rejected with a mismatch reason when correct is false, and the
    /// location is the start area either way.
    /// </summary>
    private ZMBLogData GetTrollLogEvent(CaveTrollController ctc, ZoombiniController zc, ZMBLogLocation prevLoc, bool correct)
    {
        ZMBLogData trollLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
        if(!correct)
        {
            trollLog.eventType = ZMBLogEventType.OBJECT_MOVE_REJECTED;
            trollLog.eventData["reason"] = ctc.GateKeeper.GetMismatchString(zc.Data);
        }
        trollLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        trollLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        trollLog.eventData["previousLocation"] = ((int)prevLoc).ToString();
        trollLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        trollLog.eventData["cohortID"] = zc.Data.GetCohortID();
        trollLog.eventData["objectID2"] = GetTrollID(ctc);
        return trollLog;
    }

    /// <summary>
    /// Maps a troll to the TROLL1–TROLL4 names that PostStart uses as log prefixes; any other
    /// controller yields an empty string.
    /// </summary>
    private string GetTrollID(CaveTrollController ctc)
    {
        string id = string.Empty;
        if(ctc == _leftTrollController)
        {
            id = "TROLL1";
        }
        else if(ctc == _upperTrollController)
        {
            id = "TROLL2";
        }
        else if(ctc == _lowerTrollController)
        {
            id = "TROLL3";
        }
        else if(ctc == _rightTrollController)
        {
            id = "TROLL4";
        }
        return id;
    }

    /// <summary>
    /// Redraws at random until it finds a troll whose HasPlayedIntro is false, then plays that
    /// troll's intro with OnIntroComplete as callback. Dragging therefore starts only after intros
    /// from two trolls.
    /// </summary>
    private void OnFirstIntroComplete()
    {
        int trollCount = _caveTrolls.Count;
        int randomTrollIndex = Random.Range(0, trollCount);
        CaveTrollController troll = _caveTrolls[randomTrollIndex];
        CaveTrollAnimationController anim = troll.GetComponent<CaveTrollAnimationController>();
        while(anim.HasPlayedIntro)
        {
            randomTrollIndex = Random.Range(0, trollCount);
            troll = _caveTrolls[randomTrollIndex];
            anim = troll.GetComponent<CaveTrollAnimationController>();
        }
        troll.GetComponent<CaveTrollAnimationController>().PlayRandomIntroAnimation(OnIntroComplete);
    }

    /// <summary>
    /// Enables dragging for the whole intro group and logs an ANIMATION_END event with no extra
    /// data.
    /// </summary>
    private void OnIntroComplete()
    {
        EnableDragForIntroGroup();

        ZMBLogData animationEndLog = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
        MainController.Instance.DataArcadeLog(animationEndLog);
    }

    /// <summary>
    /// The first press sends passed Zoombinis to the exits and starts a troll outro whose end calls
    /// ExitPuzzle; any later press calls ExitPuzzle directly. Every press halts a running
    /// celebration.
    /// </summary>
    private void OnHUDArrow()
    {
        CelebrationController.Instance.HaltCelebration();
        if(!_zoombinisLeaving)
        {
            ZoombiniLeaveScene();

            // Play some outro stuff (narration: "Thanks.", "Well done.")
            PlayOutroDialog();
            _zoombinisLeaving = true;
        }
        else
        {
            ExitPuzzle();
        }
    }

    /// <summary>
    /// Raises the dragged Zoombini to order 100 in the Foreground layer and loops its dangle pose;
    /// OnZoombiniDropped restores the defaults.
    /// </summary>
    private void OnZoombiniPickedUp(ZoombiniController zc)
    {
        zc.ReturnToDefaultSortLayer();
        zc.SetSortingLayer("Foreground");
        zc.SetSortingOrder(100);
        zc.PlayAnimation(ZoombiniAnimations.DANGLE, loop:true);
        
        // Log data arcade
        ZMBLogData liftObjectLog = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
        liftObjectLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        liftObjectLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        liftObjectLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        liftObjectLog.eventData["cohortID"] = zc.Data.GetCohortID();
        Vector2 preciseLocation = zc.GetPreciseLocation();
        liftObjectLog.eventData["Zoombini_X"] = preciseLocation.x.ToString();
        liftObjectLog.eventData["Zoombini_Y"] = preciseLocation.y.ToString();
        MainController.Instance.DataArcadeLog(liftObjectLog);
    }

    /// <summary>
    /// Logs every drop. The location starts as the start area and is replaced by the path location
    /// when the drop lands on a cave drop target.
    /// </summary>
    private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
    {
        // Log data arcade
        ZMBLogData dropObjectLog = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
        dropObjectLog.eventData["objectID"] = zc.Data.ToDataArcadeString();
        dropObjectLog.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        dropObjectLog.eventData["previousLocation"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        dropObjectLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        dropObjectLog.eventData["cohortID"] = zc.Data.GetCohortID();
        Vector2 preciseLocation = zc.GetPreciseLocation();
        dropObjectLog.eventData["Zoombini_X"] = preciseLocation.x.ToString();
        dropObjectLog.eventData["Zoombini_Y"] = preciseLocation.y.ToString();

        if(dt != null)
        {
            // this zoombini has been dropped onto some drop target
            CavesDropTargetController cdt = dt as CavesDropTargetController;
            if(cdt != null)
            {
                // The Zoombini is parked on the target, made undraggable and recorded on it.
                // Disabling the target blocks a second drop there until Update dequeues this one
                // and reopens it.
                zc.gameObject.transform.position = dt.gameObject.transform.position;
                zc.Draggable = false;
                cdt._zoombini = zc;
                cdt.DropEnabled = false;
                _zoombinisWaiting.Enqueue(cdt);

                ZMBLogLocation prevLocation = ZMBLogLocation.PATH1;
                if(dt == _leftLowerPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH2;
                }
                else if(dt == _rightLowerPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH3;
                }
                else if(dt == _rightUpperPathDropTarget)
                {
                    prevLocation = ZMBLogLocation.PATH4;
                }
                dropObjectLog.eventData["location"] = ((int)prevLocation).ToString();
            }
        }
        else
        {
            // A drop onto no target snaps the Zoombini back to its intro slot if it still has one.
            // A drop onto a target that is not a cave target is logged without moving the Zoombini
            // here.
            if(_introGroup.Contains(zc))
                _introGroup.SnapIntoPosition(zc);
        }

        // Sorting and pose are reset in every case, undoing what OnZoombiniPickedUp set.
        zc.ReturnToDefaultSortLayer();
        zc.ReturnToDefaultSortOrder();
        zc.PlayAnimation(ZoombiniAnimations.FRONT34, loop:false);
        MainController.Instance.DataArcadeLog(dropObjectLog);
    }

    /// <summary>
    /// OnIntroComplete enables dragging through this method, and the collapse in Update disables it
    /// through DisableDragForIntroGroup.
    /// </summary>
    public void EnableDragForIntroGroup()
    {
        _introGroup.SetAllDraggable(true);
    }

    public void DisableDragForIntroGroup()
    {
        _introGroup.SetAllDraggable(false);
    }
    #endregion
}
