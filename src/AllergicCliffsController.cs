/*
 * Runs a two-bridge sorting puzzle. Zoombinis spawn into an intro line, the player drags them onto
 * the upper or lower bridge drop target, and Update tests each waiting zoombini against that
 * bridge's Gatekeeper. Matches go to an exit group and rejects to a holding group, with every
 * rejection counted. Each bridge moves a zoombini through waiting, crossing and returning fields,
 * and the animation-complete callbacks clear these fields so the next crossing can start. Six
 * rejections collapse the bridges; the HUD arrow, shown after a success, sends everyone offscreen,
 * and ExitPuzzle reports who stayed behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overrides PostStart, Update and LogLocationQuit from ModuleControllerBase, and each override
/// also calls the base version.
/// </summary>
public class AllergicCliffsController : ModuleControllerBase
{
    /// <summary>
    /// Number of zoombinis at the end of the line that walk into place in PostStart instead of
    /// being snapped there in Start.
    /// </summary>
    private const int INTRO_WALKING_ZOOMBINIS = 3;
    /// <summary>
    /// Rejections, summed over both bridges, that Update allows before it collapses the bridges.
    /// </summary>
    private const int MAX_ATTEMPTS = 6;
    private const float TIME_FOR_DEPARTURES = 1.5f;
    #region Inspector Variables
    [SerializeField]
    private DestinationGroup _introDestinationGroup;
    [SerializeField]
    private DestinationGroup _upperBridgeFailureDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerBridgeFailureDestinationGroup;
    [SerializeField]
    private DestinationGroup _upperExitDestinationGroup;
    [SerializeField]
    private DestinationGroup _lowerExitDestinationGroup;
    [SerializeField]
    private DestinationGroup _offscreenExitDestinationGroup;
    [SerializeField]
    private DropTargetController _upperBridgeDropTarget;
    [SerializeField]
    private DropTargetController _lowerBridgeDropTarget;
    [SerializeField]
    private GameObject _zoombiniSpawnPoint;
    [SerializeField]
    private GameObject _zoombiniRestrictBounds;
    [SerializeField]
    private BridgeAnimationController _upperBridgeAnimationController;
    [SerializeField]
    private BridgeAnimationController _lowerBridgeAnimationController;
    #endregion
    #region Managed Variables
    /// <summary>
    /// Zoombini data for this puzzle in spawn order; Start builds one controller per entry, and
    /// SetUpPuzzle samples criteria from these entries.
    /// </summary>
    List<Zoombini> _zoombinis;
    /// <summary>
    /// Both faces receive the same criteria in SetUpPuzzle; they differ only in the Controller
    /// flag, which is set on one of them at random.
    /// </summary>
    Gatekeeper _upperFace;
    Gatekeeper _lowerFace;
    /// <summary>
    /// Up to three criteria, and the level decides which are non-null; the debug text skips null
    /// ones and the start log writes "." for them.
    /// </summary>
    ZoombiniAttribute _firstCriterion;
    ZoombiniAttribute _secondCriterion;
    ZoombiniAttribute _thirdCriterion;
    /// <summary>
    /// Per-bridge state: Waiting holds a zoombini dropped on the bridge but not yet checked,
    /// Crossing holds the one whose bridge animation is playing, and Returning holds a rejected one
    /// walking back to its holding group.
    /// </summary>
    ZoombiniController _upperBridgeZoombiniWaiting;
    ZoombiniController _upperBridgeZoombiniCrossing;
    ZoombiniController _upperBridgeZoombiniReturning;
    ZoombiniController _lowerBridgeZoombiniWaiting;
    ZoombiniController _lowerBridgeZoombiniCrossing;
    ZoombiniController _lowerBridgeZoombiniReturning;
    /// <summary>
    /// Counts rejections on both bridges; Update compares it against MAX_ATTEMPTS every frame.
    /// </summary>
    int _attempts;
    int _zoombiniCount;
    /// <summary>
    /// Incremented when a success animation finishes, so it lags the drop by the length of the
    /// crossing animation; compared with _zoombiniCount for the curtain call and used by
    /// LogLocationQuit.
    /// </summary>
    int _zoombinisCrossed;
    /// <summary>
    /// Once set, Update returns at once on every later frame, which also skips base.Update.
    /// </summary>
    bool _bridgeCollapsed;
    /// <summary>
    /// False until the first HUD arrow press; a second press then exits without waiting.
    /// </summary>
    bool _zoombinisLeaving;
    /// <summary>
    /// Set when the final celebration plays; it blocks a repeat of it and stops the random
    /// per-crossing celebrations.
    /// </summary>
    bool _successPlayed;
    /// <summary>
    /// Lets ExitPuzzle run only once, whether it is reached by the sound callback, the timer or a
    /// second arrow press.
    /// </summary>
    bool _puzzleExited;
    Coroutine _exitCoroutine;

    /// <summary>
    /// Written by OnZoombiniPickedUp and read by OnZoombiniDropped as the previousLocation of the
    /// drop log, so it is valid only for the drag in progress.
    /// </summary>
    ZMBLogLocation _dataArcadePickupLocation;
    #endregion

    #region Unity Functions
    // Use this for initialization
    void Start() {
        // All setup is skipped when CheckForMainScene returns false.
        if (CheckForMainScene()) {
            #region Gatekeeper Setup
            _lowerFace = new Gatekeeper();
            _upperFace = new Gatekeeper();
            #endregion
            #region Listen for HUD Events
            // The arrow stays hidden until a success animation completes and shows it.
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;
            #endregion
            #region Puzzle Setup
            // SetUpPuzzle needs this list filled first, because it takes the criteria from these
            // zoombinis' traits.
            _zoombinis = DataManager.Instance.GetZoombinisForPuzzle(16);
            SetUpPuzzle();
            #region DEBUG: Display criterion
            // The debug text names the bridge whose face has the Controller flag, then appends
            // each criterion that was set.
            if (_upperFace.Controller)
            {
                DebugText.Instance.SetText("Upper bridge is allergic to:");
            }
            else
            {
                DebugText.Instance.SetText("Lower bridge is allergic to:");
            }
            if (_firstCriterion != null)
            {
                DebugText.Instance.AppendText(_firstCriterion.ToString());
            }
            if (_secondCriterion != null)
            {
                DebugText.Instance.AppendText(_secondCriterion.ToString());
            }
            if (_thirdCriterion != null)
            {
                DebugText.Instance.AppendText(_thirdCriterion.ToString());
            }
            #endregion //DEBUG
            #region Zoombini Setup
            // Turns the collider's bounds into a Rect from its lower-left corner: center (0, 0)
            // with extents (100, 50) gives Rect(-100, -50, 200, 100), the area each zoombini may
            // be dragged in.
            Bounds zoombiniSpawnBounds = _zoombiniRestrictBounds.GetComponent<Collider2D>().bounds;
            Rect restrictBounds = new Rect(zoombiniSpawnBounds.center.x - zoombiniSpawnBounds.extents.x, zoombiniSpawnBounds.center.y - zoombiniSpawnBounds.extents.y, zoombiniSpawnBounds.size.x, zoombiniSpawnBounds.size.y);

            _zoombiniCount = _zoombinis.Count;
            int zoombiniLastIndex = _zoombiniCount - 1;
            // With 10 zoombinis this is 7, so indices 0 to 6 snap into their slots now and 7 to 9
            // walk in. With fewer than 3 zoombinis it is negative and all of them walk.
            int frontOfTheLineZoombiniIndex = _zoombiniCount - INTRO_WALKING_ZOOMBINIS;
            for (int i = 0; i < _zoombiniCount; i++)
            {
                GameObject zm = Resources.Load("Main/ZoombiniController") as GameObject;
                ZoombiniController zc = Instantiate(zm).GetComponent<ZoombiniController>();
                zc.gameObject.transform.parent = gameObject.transform;
                zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

                Zoombini z = _zoombinis[i];
                zc.InitWithData(z);
                zc.ReturnToDefaultSortLayer();
                zc.zoombiniPickedUp += OnZoombiniPickedUp;
                zc.zoombiniDropped += OnZoombiniDropped;

                // Slots are filled in index order, so the last indices get the slots the walkers
                // head for.
                _introDestinationGroup.AddToNextAvailable(zc);
                zc.DragRect = restrictBounds;
                if (i < frontOfTheLineZoombiniIndex)
                {
                    _introDestinationGroup.SnapIntoPosition(zc);
                    // Sets depth from height: y = 200 gives z = -20 and y = 50 gives z = -5. The
                    // same rule runs after the intro walk and after plain drops.
                    zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, -Mathf.Abs(zc.transform.position.y / 10f));
                }
                else
                {
                    // Captured per iteration so that only the last walker's handler logs the end
                    // of the intro animation.
                    bool lastZMB = i == zoombiniLastIndex;
                    zc.zoombiniTweenComplete += () =>
                    {
                        if (lastZMB)
                        {
                            // once the last zoombini completes their movement
                            // we log to the data arcade
                            ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
                            MainController.Instance.DataArcadeLog(logData);
                        }
                        zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, -Mathf.Abs(zc.transform.position.y / 10f));
                        // Clearing the event makes this handler one-shot, so later tweens of the
                        // same zoombini don't run it again.
                        zc.ClearOnTweenCompleteEvent();
                    };
                }
            }
            #endregion
            #endregion //if on main scene
        }
    }

    protected override IEnumerator PostStart()
    {
        // Starts the walk of the zoombinis that Start left unsnapped.
        _introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

        foreach (ZoombiniController zc in _introDestinationGroup.Occupants)
        {
            zc.PlayAnimation(ZoombiniAnimations.FRONT34);
        }

        // Only the upper bridge clip gets this listener, but the handler raises the crossers on
        // both bridges.
        _upperBridgeAnimationController.Clip.addEventListener("MoveZoombiniToForeground", MoveZoombiniToForeground);

        SecondaryAudioController.PlayResource("audio/sfx/EnterEQ");
        // The start log is written only after the base PostStart has finished.
        yield return StartCoroutine(base.PostStart());
        // The prefix marks which face holds the Controller flag: CLIFF1_ for the upper one,
        // CLIFF2_ for the lower.
        string d_prefix = _upperFace.Controller ? "CLIFF1_" : "CLIFF2_";
        // log the puzzle start
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
        // Logged as one more than the stored highest level for this puzzle.
        logData.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.AllergicCliffs) + 1).ToString();
        logData.eventData["numZoombinisEntering"] = _zoombiniCount.ToString();
        logData.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
        // Each criterion slot defaults to "." and is overwritten only when that criterion exists;
        // Data4 to Data9 always stay ".".
        logData.eventData["Data1"] = ".";
        if (_firstCriterion != null)
        {
            logData.eventData["Data1"] = d_prefix + _firstCriterion.ToDataArcadeString();
        }
        logData.eventData["Data2"] = ".";
        if (_secondCriterion != null)
        {
            logData.eventData["Data2"] = d_prefix + _secondCriterion.ToDataArcadeString();
        }
        logData.eventData["Data3"] = ".";
        if (_thirdCriterion != null)
        {
            logData.eventData["Data3"] = d_prefix + _thirdCriterion.ToDataArcadeString();
        }
        logData.eventData["Data4"] = ".";
        logData.eventData["Data5"] = ".";
        logData.eventData["Data6"] = ".";
        logData.eventData["Data7"] = ".";
        logData.eventData["Data8"] = ".";
        logData.eventData["Data9"] = ".";
        MainController.Instance.DataArcadeLog(logData);
    }

    // Update is called once per frame
    protected override void Update()
    {
        #region Check for Puzzle Failure
        // The collapse waits until neither bridge animation is playing, so a running peg or
        // crossing animation finishes first. Only the lower bridge gets a callback, so the lose
        // narration plays once.
        if (_attempts >= MAX_ATTEMPTS && !_bridgeCollapsed &&
            !_upperBridgeAnimationController.IsPlaying && !_lowerBridgeAnimationController.IsPlaying)
        {
            _upperBridgeAnimationController.PlayBridgesCollapseAnimation(null);
            _lowerBridgeAnimationController.PlayBridgesCollapseAnimation(BridgeCollapsePlayed);
            // Both drop targets and all dragging are switched off, so no zoombini can reach a
            // bridge after the collapse.
            _upperBridgeDropTarget.DropEnabled = false;
            _lowerBridgeDropTarget.DropEnabled = false;
            DisableDragForAllDestinationGroups();
            _bridgeCollapsed = true;
        }
        #endregion

        if (_bridgeCollapsed)
        {
            return;
        }

        // At most one bridge is resolved per frame, and only while the upper bridge animation is
        // idle; each crossing branch returns early, which skips base.Update for that frame.
        if (!_upperBridgeAnimationController.IsPlaying)
        {
            #region Cross upper bridge if Zoombini is waiting
            // A new crossing starts only while neither bridge has a Crossing zoombini; if both
            // bridges have one waiting, the upper one is checked first.
            if (_upperBridgeZoombiniWaiting != null &&
                _upperBridgeZoombiniCrossing == null &&
                _lowerBridgeZoombiniCrossing == null)
            {
                // Taking the zoombini out of its intro or holding group frees its slot before it
                // is placed in the exit or holding group below.
                RemoveZoombiniFromAllGroups(_upperBridgeZoombiniWaiting);
                _upperBridgeZoombiniWaiting.Draggable = false;

                bool match = _upperFace.CheckZoombini(_upperBridgeZoombiniWaiting.Data);
                // A match joins the upper exit group and starts the cross animation; it moves into
                // its slot only when UpperBridgeSuccessAnimationComplete runs.
                if (match)
                {
                    _upperBridgeZoombiniWaiting.LastSlot = -1;
                    _upperExitDestinationGroup.AddToNextAvailable(_upperBridgeZoombiniWaiting);
                    _upperBridgeAnimationController.PlayUpperBridgeZoombiniCrossAnimation(
                        _upperBridgeZoombiniWaiting, UpperBridgeSuccessAnimationComplete);
                    // Log zoombini passed
                    ZMBLogData logMatchData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
                    logMatchData.eventData["objectID"] = _upperBridgeZoombiniWaiting.Data.ToDataArcadeString();
                    logMatchData.eventData["instanceID"] = Zoombini.CountDuplicates(_upperBridgeZoombiniWaiting.Data, _zoombinis).ToString();
                    logMatchData.eventData["previousLocation"] = ((int)ZMBLogLocation.PATH1).ToString();
                    logMatchData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
                    logMatchData.eventData["cohortID"] = _upperBridgeZoombiniWaiting.Data.GetCohortID();
                    MainController.Instance.DataArcadeLog(logMatchData);
                }
                else
                {
                    // A rejection counts toward MAX_ATTEMPTS, and the new count goes to both
                    // bridges' Face2 peg animations. The zoombini stays synced to the upper bridge
                    // controller until UpperBridgeFailureAnimationComplete clears it.
                    _attempts++;
                    _upperBridgeAnimationController.ClearSyncedZoombini();
                    _upperBridgeAnimationController.SyncZoombiniToBridge(_upperBridgeZoombiniWaiting);
                    _upperBridgeAnimationController.PlayFace2PegAnimation(_attempts, UpperBridgeFailureAnimationComplete);
                    _lowerBridgeAnimationController.PlayFace2PegAnimation(_attempts, null);
                    // Added to the holding group now so it has a slot to walk back to when the
                    // failure animation ends.
                    _upperBridgeFailureDestinationGroup.AddToNextAvailable(_upperBridgeZoombiniWaiting);
                    // Log zoombini failed
                    ZMBLogData logRejectData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
                    logRejectData.eventData["objectID"] = _upperBridgeZoombiniWaiting.Data.ToDataArcadeString();
                    logRejectData.eventData["instanceID"] = Zoombini.CountDuplicates(_upperBridgeZoombiniWaiting.Data, _zoombinis).ToString();
                    logRejectData.eventData["previousLocation"] = ((int)ZMBLogLocation.PATH1).ToString();
                    logRejectData.eventData["location"] = ((int)ZMBLogLocation.PATH1_HOLDING_AREA).ToString();
                    // The reason field is the upper face's mismatch string for this zoombini.
                    logRejectData.eventData["reason"] = _upperFace.GetMismatchString(_upperBridgeZoombiniWaiting.Data);
                    logRejectData.eventData["cohortID"] = _upperBridgeZoombiniWaiting.Data.GetCohortID();
                    MainController.Instance.DataArcadeLog(logRejectData);
                }

                // The zoombini moves from waiting to crossing, and the drop target, disabled when
                // the zoombini was dropped, accepts a new one again.
                _upperBridgeZoombiniCrossing = _upperBridgeZoombiniWaiting;
                _upperBridgeZoombiniWaiting = null;
                _upperBridgeDropTarget.DropEnabled = true;
                return;
            }
            #endregion
            #region Cross lower bridge if Zoombini is waiting
            else if (!_upperBridgeAnimationController.IsPlaying && _lowerBridgeZoombiniWaiting != null &&
                _lowerBridgeZoombiniCrossing == null &&
                _upperBridgeZoombiniCrossing == null)
            {
                // Mirrors the upper branch with the lower face, PATH2 locations and Face1 peg
                // animations; the completion callback belongs to the lower bridge.
                RemoveZoombiniFromAllGroups(_lowerBridgeZoombiniWaiting);
                _lowerBridgeZoombiniWaiting.Draggable = false;

                bool match = _lowerFace.CheckZoombini(_lowerBridgeZoombiniWaiting.Data);
                if (match)
                {
                    _lowerBridgeZoombiniWaiting.LastSlot = -1;
                    _lowerExitDestinationGroup.AddToNextAvailable(_lowerBridgeZoombiniWaiting);
                    _lowerBridgeAnimationController.PlayLowerBridgeZoombiniCrossAnimation(
                        _lowerBridgeZoombiniWaiting, LowerBridgeSuccessAnimationComplete);
                    // Log zoombini passed
                    ZMBLogData logMatchData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
                    logMatchData.eventData["objectID"] = _lowerBridgeZoombiniWaiting.Data.ToDataArcadeString();
                    logMatchData.eventData["instanceID"] = Zoombini.CountDuplicates(_lowerBridgeZoombiniWaiting.Data, _zoombinis).ToString();
                    logMatchData.eventData["previousLocation"] = ((int)ZMBLogLocation.PATH2).ToString();
                    logMatchData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
                    logMatchData.eventData["cohortID"] = _lowerBridgeZoombiniWaiting.Data.GetCohortID();
                    MainController.Instance.DataArcadeLog(logMatchData);
                }
                else
                {
                    // Uses the same _attempts counter as the upper bridge, so rejections on both
                    // bridges add up toward the collapse.
                    _attempts++;
                    _lowerBridgeAnimationController.ClearSyncedZoombini();
                    _lowerBridgeAnimationController.SyncZoombiniToBridge(_lowerBridgeZoombiniWaiting);
                    _upperBridgeAnimationController.PlayFace1PegAnimation(_attempts, null);
                    _lowerBridgeAnimationController.PlayFace1PegAnimation(_attempts, LowerBridgeFailureAnimationComplete);
                    _lowerBridgeFailureDestinationGroup.AddToNextAvailable(_lowerBridgeZoombiniWaiting);
                    // Log zoombini failed
                    ZMBLogData logRejectData = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
                    logRejectData.eventData["objectID"] = _lowerBridgeZoombiniWaiting.Data.ToDataArcadeString();
                    logRejectData.eventData["instanceID"] = Zoombini.CountDuplicates(_lowerBridgeZoombiniWaiting.Data, _zoombinis).ToString();
                    logRejectData.eventData["previousLocation"] = ((int)ZMBLogLocation.PATH2).ToString();
                    logRejectData.eventData["location"] = ((int)ZMBLogLocation.PATH2_HOLDING_AREA).ToString();
                    logRejectData.eventData["reason"] = _lowerFace.GetMismatchString(_lowerBridgeZoombiniWaiting.Data);
                    logRejectData.eventData["cohortID"] = _lowerBridgeZoombiniWaiting.Data.GetCohortID();
                    MainController.Instance.DataArcadeLog(logRejectData);
                }

                _lowerBridgeZoombiniCrossing = _lowerBridgeZoombiniWaiting;
                _lowerBridgeZoombiniWaiting = null;
                _lowerBridgeDropTarget.DropEnabled = true;
                return;
            }
            #endregion
            #region trigger curtain call
            else if (!_successPlayed && _zoombinisCrossed == _zoombiniCount)
            {
                // Fires once, after every zoombini's success animation has finished, and only on a
                // frame with no crossing to start.
                MainController.Instance.PlayNarratorSucceed();
                List<MultipartBodyController> celebrants = new List<MultipartBodyController>();
                celebrants.AddRange(_lowerExitDestinationGroup.Occupants);
                celebrants.AddRange(_upperExitDestinationGroup.Occupants);
                // Occupants of both exit groups celebrate together; the random per-crossing
                // celebrations pass true and a shorter timing instead.
                CelebrationController.Instance.DoCelebration(celebrants, false, .15f, .4f);
                _successPlayed = true;
            }
            #endregion
        }
        base.Update();
    }
    #endregion

    #region Cleanup
    void OnDestroy()
    {
        // The null check lets teardown proceed when no HUD instance exists.
        if (HUDController.Instance != null)
        {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }
    #endregion

    #region HUD Response
    void OnHUDArrow() {
        // First press: halts celebrations, moves both exit groups into the offscreen group, walks
        // them single file, locks drops and dragging, and starts the exit wait.
        if (!_zoombinisLeaving) {
            CelebrationController.Instance.HaltCelebration();

            // The upper exit group is moved first, then the lower one; the two calls differ only
            // in their boolean argument.
            _offscreenExitDestinationGroup.TransferInEntireGroup(_upperExitDestinationGroup, false);
            _offscreenExitDestinationGroup.TransferInEntireGroup(_lowerExitDestinationGroup, true);
            _offscreenExitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f);

            _upperBridgeDropTarget.DropEnabled = false;
            _lowerBridgeDropTarget.DropEnabled = false;
            DisableDragForAllDestinationGroups();

            _zoombinisLeaving = true;

            _exitCoroutine = StartCoroutine(Exit());
        } else {
            // A second arrow press skips the exit sound and leaves at once. The running Exit()
            // coroutine is stopped, and ExitPuzzle runs only once even if the sound ends later.
            StopCoroutine(_exitCoroutine);
            ExitPuzzle();
        }
    }
    #endregion

    #region Zoombini Responders
    /// <summary>
    /// Puts the picked-up zoombini on the Foreground layer with order 1 so it draws above the scene
    /// while dragged.
    /// </summary>
    void OnZoombiniPickedUp(ZoombiniController zc) {
        zc.SetSortingLayer("Foreground");
        zc.SetSortingOrder(1);

        zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
        logData.eventData["objectID"] = zc.Data.ToDataArcadeString();
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        // The pickup location defaults to the start area and changes only if the zoombini sits in
        // a holding group; the next drop log reuses this value.
        _dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
        if (_upperBridgeFailureDestinationGroup.Contains(zc))
        {
            _dataArcadePickupLocation = ZMBLogLocation.PATH1_HOLDING_AREA;
        }
        else if (_lowerBridgeFailureDestinationGroup.Contains(zc))
        {
            _dataArcadePickupLocation = ZMBLogLocation.PATH2_HOLDING_AREA;
        }
        logData.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
        logData.eventData["cohortID"] = zc.Data.GetCohortID();
        // The precise position is logged as two strings, X and Y.
        Vector2 zcPreciseLocation = zc.GetPreciseLocation();
        logData.eventData["Zoombini_X"] = zcPreciseLocation.x.ToString();
        logData.eventData["Zoombini_Y"] = zcPreciseLocation.y.ToString();
        MainController.Instance.DataArcadeLog(logData);
    }

    /// <summary>
    /// React to a zoombini being dropped
    /// </summary>
    /// <param name="zc"></param>
    /// <param name="dt"></param>
    void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt) {
        // log location zoombini was dropped
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
        // The drop log starts with the start area as its location; a bridge drop overwrites it
        // with PATH1 or PATH2 before the log is sent at the end.
        logData.eventData["objectID"] = zc.Data.ToDataArcadeString();
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        logData.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
        logData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
        logData.eventData["cohortID"] = zc.Data.GetCohortID();
        Vector2 zcPreciseLocation = zc.GetPreciseLocation();
        logData.eventData["Zoombini_X"] = zcPreciseLocation.x.ToString();
        logData.eventData["Zoombini_Y"] = zcPreciseLocation.y.ToString();
        if (dt != null) {
            #region Notify Bridge
            // Check if we have a specialized drop target
            AllergicCliffsDropTargetController akdt = dt as AllergicCliffsDropTargetController;
            // Bridge drop: the zoombini is pinned to the target's position, made undraggable and
            // stored as that bridge's waiting zoombini for Update to pick up. Disabling the target
            // keeps a second zoombini off the bridge until Update enables it again.
            if (akdt != null) {
                zc.SetSortingLayer(akdt._sortingLayer);
                zc.ReturnToDefaultSortOrder();
                zc.gameObject.transform.position = dt.gameObject.transform.position;
                zc.Draggable = false;
                // Notify the drop target
                if (dt == _upperBridgeDropTarget)
                {
                    dt.DropEnabled = false;
                    _upperBridgeZoombiniWaiting = zc;
                    logData.eventData["location"] = ((int)ZMBLogLocation.PATH1).ToString();
                }
                if (dt == _lowerBridgeDropTarget)
                {
                    dt.DropEnabled = false;
                    _lowerBridgeZoombiniWaiting = zc;
                    logData.eventData["location"] = ((int)ZMBLogLocation.PATH2).ToString();
                }
            }
            #endregion
            #region Normal Drop Target
            else
            {
                // Any other drop target leaves the zoombini where it was dropped, with its depth
                // set from its height.
                zc.ReturnToDefaultSortOrder();
                zc.transform.position = new Vector3(zc.transform.position.x, zc.transform.position.y, -Mathf.Abs(zc.transform.position.y / 10f));
            }
            #endregion
        } else {
            // A drop on no target snaps the zoombini back to its slot in whichever intro or
            // holding group contains it.
            ReturnZoombiniToGroup(zc);
        }

        // These three calls run for every drop, on a bridge or not.
        zc.ReturnToDefaultSortLayer();
        zc.SetOrientation(Orient.RIGHT);
        zc.PlayAnimation(ZoombiniAnimations.FRONT34);
        // data arcade log here
        MainController.Instance.DataArcadeLog(logData);
    }
    #endregion

    #region Bridge Animation Response
    void UpperBridgeFailureAnimationComplete() {
        // The crossing zoombini is copied to Returning because Crossing is cleared below before
        // the walk back ends, and the handler reads Returning.
        LogAnimationEndForCrossing(_upperBridgeZoombiniCrossing, ZMBLogLocation.PATH1_HOLDING_AREA);
        _upperBridgeZoombiniReturning = _upperBridgeZoombiniCrossing;
        _upperBridgeZoombiniReturning.LastSlot = -1;
        // When the walk back to the holding slot ends, the zoombini faces right, becomes draggable
        // again, and the one-shot handler clears itself and the Returning field.
        _upperBridgeZoombiniCrossing.zoombiniTweenComplete += () =>
        {
            _upperBridgeZoombiniReturning.SetOrientation(Orient.RIGHT);
            _upperBridgeZoombiniReturning.Draggable = true;
            _upperBridgeZoombiniReturning.ReturnToDefaultSortLayer();
            _upperBridgeZoombiniReturning.ClearOnTweenCompleteEvent();
            _upperBridgeZoombiniReturning = null;
        };
        // The handler is attached before the move starts so it catches this tween's completion.
        _upperBridgeFailureDestinationGroup.OneZoombiniMoveIntoPosition(_upperBridgeZoombiniCrossing);
        _upperBridgeZoombiniCrossing = null;
        // Clearing Crossing lets Update start the next crossing on either bridge.
        _upperBridgeAnimationController.ClearSyncedZoombini();
    }

    /// <summary>
    /// Same steps as UpperBridgeFailureAnimationComplete, for the lower bridge and its holding
    /// group.
    /// </summary>
    void LowerBridgeFailureAnimationComplete() {
        LogAnimationEndForCrossing(_lowerBridgeZoombiniCrossing, ZMBLogLocation.PATH2_HOLDING_AREA);
        _lowerBridgeZoombiniReturning = _lowerBridgeZoombiniCrossing;
        _lowerBridgeZoombiniReturning.LastSlot = -1;
        _lowerBridgeZoombiniCrossing.zoombiniTweenComplete += () =>
        {
            _lowerBridgeZoombiniReturning.SetOrientation(Orient.RIGHT);
            _lowerBridgeZoombiniReturning.Draggable = true;
            _lowerBridgeZoombiniReturning.ReturnToDefaultSortLayer();
            _lowerBridgeZoombiniReturning.ClearOnTweenCompleteEvent();
            _lowerBridgeZoombiniReturning = null;
        };
        _lowerBridgeFailureDestinationGroup.OneZoombiniMoveIntoPosition(_lowerBridgeZoombiniCrossing);
        _lowerBridgeZoombiniCrossing = null;
        _lowerBridgeAnimationController.ClearSyncedZoombini();
    }

    void UpperBridgeSuccessAnimationComplete() {
        // Kept in a local so the handler still has the zoombini after Crossing is set to null
        // below.
        ZoombiniController zc = _upperBridgeZoombiniCrossing;
        LogAnimationEndForCrossing(zc, ZMBLogLocation.PUZZLE_EXIT_AREA);
        _upperBridgeZoombiniCrossing.zoombiniTweenComplete += () =>
        {
            zc.SetOrientation(Orient.RIGHT);
            zc.ClearOnTweenCompleteEvent();
            ZoombiniCrossedSuccessfully();
        };
        zc.ReturnToDefaultSortLayer();
        // If the arrow was pressed mid-crossing, OnHUDArrow has already moved this zoombini into
        // the offscreen group, so it walks to that group's slot instead.
        if (_upperExitDestinationGroup.Contains(zc)) {
            _upperExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
        } else if (_offscreenExitDestinationGroup.Contains(zc)) {
            _offscreenExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
        }
        _upperBridgeZoombiniCrossing = null;
        _upperBridgeAnimationController.ClearSyncedZoombini();
        // The crossed count and the HUD arrow change as soon as the animation ends, before the
        // walk to the slot finishes.
        _zoombinisCrossed++;
        HUDController.Instance.EnableArrow(true);
    }

    void LowerBridgeSuccessAnimationComplete() {
        ZoombiniController zc = _lowerBridgeZoombiniCrossing;
        LogAnimationEndForCrossing(zc, ZMBLogLocation.PUZZLE_EXIT_AREA);
        // The lower crosser moves in two tweens: first along the two-point path below, then into
        // its exit or offscreen slot. When the second tween ends, the nested handler turns it
        // right and rolls for a celebration.
        _lowerBridgeZoombiniCrossing.zoombiniTweenComplete += () =>
        {
            zc.SetSortingLayer("Foreground");
            zc.ReturnToDefaultSortLayer();
            if (_lowerExitDestinationGroup.Contains(zc)) {
                _lowerExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
            } else if (_offscreenExitDestinationGroup.Contains(zc)) {
                _offscreenExitDestinationGroup.OneZoombiniMoveIntoPosition(zc);
            }
            zc.zoombiniTweenComplete += () =>
            {
                zc.SetOrientation(Orient.RIGHT);
                zc.ClearOnTweenCompleteEvent();
                ZoombiniCrossedSuccessfully();
            };
        };
        Vector3[] path = new Vector3[2];
        path[0] = zc.transform.position;
        path[1] = new Vector3(515, 70, zc.transform.position.z);
        zc.TweenAlongPath(path);
        _lowerBridgeZoombiniCrossing = null;
        _lowerBridgeAnimationController.ClearSyncedZoombini();
        _zoombinisCrossed++;
        HUDController.Instance.EnableArrow(true);
    }
    #endregion

    #region Logging
    /// <summary>
    /// Shared by the four animation-complete callbacks; loc is the holding area after a rejection
    /// and the exit area after a success.
    /// </summary>
    void LogAnimationEndForCrossing(ZoombiniController zc, ZMBLogLocation loc)
    {
        // log zoombini finished crossing
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
        logData.eventData["objectID"] = zc.Data.ToDataArcadeString();
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
        logData.eventData["location"] = ((int)loc).ToString();
        MainController.Instance.DataArcadeLog(logData);
    }
    #endregion

    #region Narration Trigger
    /// <summary>
    /// Passed only to the lower bridge's collapse animation, so the lose narration plays once.
    /// </summary>
    void BridgeCollapsePlayed() {
        MainController.Instance.PlayNarratorLose(Module.AllergicCliffs);
    }
    #endregion

    #region Move Zoombinis to Foreground
    /// <summary>
    /// Called by the upper bridge clip's named event; puts whichever zoombinis are crossing on the
    /// Foreground layer.
    /// </summary>
    void MoveZoombiniToForeground(pumpkin.events.CEvent evt)
    {
        if (_upperBridgeZoombiniCrossing != null)
        {
            _upperBridgeZoombiniCrossing.SetSortingLayer("Foreground");
        }
        if (_lowerBridgeZoombiniCrossing != null)
        {
            _lowerBridgeZoombiniCrossing.SetSortingLayer("Foreground");
        }
    }
    #endregion 

    #region Puzzle Setup Helpers
    void SetUpPuzzle()
    {
        int level = DataManager.Instance.CurrentPuzzleLevel;

        // randomly pick Upper bridge or Lower bridge as the Controller
        int randomGatekeeper = UnityEngine.Random.Range(0, 2);
        // Check to see which Gatekeeper is the controller
        if (randomGatekeeper == 0)
        { // the lower gatekeeper is the controller
            // The int Range above excludes its maximum, so it returns 0 or 1 and each face has the
            // Controller flag half the time.
            _lowerFace.Controller = true;
        }
        else
        { // the upper gatekeeper is the controller
            _upperFace.Controller = true;
        }

        // first criterion is set at all levels
        Zoombini firstZMBCriteria = SelectRandomZoombini();
        // With an empty list this logs an error and returns before any criterion is set; the null
        // checks on the criteria let Start and PostStart carry on.
        if (firstZMBCriteria == null)
        {
            Debug.LogError("Unable to select Zoombini, level will not load.");
            return;
        }
        // The first criterion is the chosen attribute's trait value on a random zoombini, so at
        // least that zoombini has it.
        ZoombiniAttributes firstAttribute = Zoombini.ChooseRandomZoombiniAttribute();
        int firstTraitIndex = firstZMBCriteria.GetTraitValue(firstAttribute);
        _firstCriterion = new ZoombiniAttribute((int)firstAttribute, firstTraitIndex);
        _lowerFace.AddAttribute(_firstCriterion);
        _upperFace.AddAttribute(_firstCriterion);

        // Levels 1, 2 and 3 add criteria; any other level keeps only the first.
        switch (level)
        {
            case 1: // second 
                SetupLevel2(firstTraitIndex, firstAttribute);
                break;
            case 2: // third
                SetupLevel3(firstTraitIndex, firstAttribute);
                break;
            case 3: // fourth
                SetupLevel4(firstTraitIndex, firstAttribute);
                break;
            default: // first -> fifth
                break;
        }
    }

    /// <summary>
    /// The second criterion uses the first one's attribute with a different trait; if the random
    /// zoombini shares the first trait, GetRandomZoombiniTrait supplies another.
    /// </summary>
    void SetupLevel2(int firstTraitIndex, ZoombiniAttributes firstAttribute)
    {
        Zoombini secondZMBCriteria = SelectRandomZoombini();
        int secondTraitIndex = secondZMBCriteria.GetTraitValue(firstAttribute);
        if (firstTraitIndex == secondTraitIndex)
        {
            secondTraitIndex = Zoombini.GetRandomZoombiniTrait(firstTraitIndex);
        }
        _secondCriterion = new ZoombiniAttribute((int)firstAttribute, secondTraitIndex);
        _lowerFace.AddAttribute(_secondCriterion);
        _upperFace.AddAttribute(_secondCriterion);
    }

    /// <summary>
    /// The second criterion uses an attribute other than the first one, with that attribute's trait
    /// taken from a random zoombini.
    /// </summary>
    void SetupLevel3(int firstTraitIndex, ZoombiniAttributes firstAttribute)
    {
        Zoombini secondZMBCriteria = SelectRandomZoombini();
        List<ZoombiniAttributes> usedAttributes = new List<ZoombiniAttributes>();
        usedAttributes.Add(firstAttribute);
        ZoombiniAttributes secondAttribute = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        int secondTraitIndex = secondZMBCriteria.GetTraitValue(secondAttribute);
        _secondCriterion = new ZoombiniAttribute((int)secondAttribute, secondTraitIndex);
        _lowerFace.AddAttribute(_secondCriterion);
        _upperFace.AddAttribute(_secondCriterion);
    }

    /// <summary>
    /// Sets the second criterion like SetupLevel3, then adds a third on an attribute different from
    /// both earlier ones.
    /// </summary>
    void SetupLevel4(int firstTraitIndex, ZoombiniAttributes firstAttribute)
    {
        Zoombini secondZMBCriteria = SelectRandomZoombini();
        List<ZoombiniAttributes> usedAttributes = new List<ZoombiniAttributes>();
        usedAttributes.Add(firstAttribute);
        ZoombiniAttributes secondAttribute = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        int secondTraitIndex = secondZMBCriteria.GetTraitValue(secondAttribute);
        _secondCriterion = new ZoombiniAttribute((int)secondAttribute, secondTraitIndex);
        _lowerFace.AddAttribute(_secondCriterion);
        _upperFace.AddAttribute(_secondCriterion);

        // add third attribute
        Zoombini thirdZMBCriteria = SelectRandomZoombini();
        // Putting the second attribute in the used list keeps the third attribute distinct from
        // the first two.
        usedAttributes.Add(secondAttribute);
        ZoombiniAttributes thirdAttribute = Zoombini.GetRandomZoombiniAttribute(usedAttributes);
        int thirdTraitIndex = thirdZMBCriteria.GetTraitValue(thirdAttribute);
        _thirdCriterion = new ZoombiniAttribute((int)thirdAttribute, thirdTraitIndex);
        _lowerFace.AddAttribute(_thirdCriterion);
        _upperFace.AddAttribute(_thirdCriterion);
    }

    /// <summary>
    /// Returns null for a null or empty list; otherwise it returns a uniformly chosen entry, since
    /// the int Range excludes Count.
    /// </summary>
    Zoombini SelectRandomZoombini()
    {
        if (_zoombinis != null && _zoombinis.Count > 0)
        {
            int random = UnityEngine.Random.Range(0, _zoombinis.Count);
            return _zoombinis[random];
        }
        return null;
    }

    /// <summary>
    /// Checks every group a zoombini can be dragged from before it crosses.
    /// </summary>
    void RemoveZoombiniFromAllGroups(ZoombiniController zc) {
        if (_introDestinationGroup.Contains(zc)) {
            _introDestinationGroup.Remove(zc);
        }
        if (_upperBridgeFailureDestinationGroup.Contains(zc)) {
            _upperBridgeFailureDestinationGroup.Remove(zc);
        }
        if (_lowerBridgeFailureDestinationGroup.Contains(zc)) {
            _lowerBridgeFailureDestinationGroup.Remove(zc);
        }
    }

    /// <summary>
    /// Snaps the zoombini back to its existing slot in whichever of these groups holds it.
    /// </summary>
    void ReturnZoombiniToGroup(ZoombiniController zc) {
        if (_introDestinationGroup.Contains(zc)) {
            _introDestinationGroup.SnapIntoPosition(zc);
        }
        if (_upperBridgeFailureDestinationGroup.Contains(zc)) {
            _upperBridgeFailureDestinationGroup.SnapIntoPosition(zc);
        }
        if (_lowerBridgeFailureDestinationGroup.Contains(zc)) {
            _lowerBridgeFailureDestinationGroup.SnapIntoPosition(zc);
        }
    }
    #endregion

    #region Puzzle End Helpers
    /// <summary>
    /// Left behind means still in the intro line or a holding group; zoombinis in the exit or
    /// offscreen groups count as departing.
    /// </summary>
    void ExitPuzzle() {
        if (_puzzleExited) {
            return;
        }
        _puzzleExited = true;
        List<int> zmbsLeftBehind = new List<int>();
        foreach (ZoombiniController zc in _introDestinationGroup.Occupants) {
            if(zc != null) {
                zmbsLeftBehind.Add(zc.Data.id);    
            }
        }
        foreach (ZoombiniController zc in _upperBridgeFailureDestinationGroup.Occupants) {
            if(zc != null) {
                zmbsLeftBehind.Add(zc.Data.id);    
            }
        }
        foreach (ZoombiniController zc in _lowerBridgeFailureDestinationGroup.Occupants) {
            if(zc != null) {
                zmbsLeftBehind.Add(zc.Data.id);    
            }
        }

        // log exit event
        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
        // A collapse always logs RAN_OUT_OF_TURNS_MOVED_SOME here; otherwise the reason depends on
        // whether anyone was left. With 12 zoombinis and 3 left behind, 9 depart and the reason is
        // SUCCESSFULLY_MOVED_SOME.
        if (_bridgeCollapsed)
        {
            logData.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
        }
        else if (zmbsLeftBehind.Count == 0)
        {
            logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
        }
        else
        {
            logData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
        }
        logData.eventData["numZoombinisDeparting"] = (_zoombiniCount - zmbsLeftBehind.Count).ToString();
        logData.eventData["leftBehindCount"] = zmbsLeftBehind.Count.ToString();
        logData.eventData["ejectedCount"] = "0";
        MainController.Instance.DataArcadeLog(logData);

        // The ids of the left-behind zoombinis go to DataManager.PuzzleDone.
        DataManager.Instance.PuzzleDone(zmbsLeftBehind);
    }

    public override void LogLocationQuit(bool appQuit = false)
    {
        base.LogLocationQuit(appQuit);
        // Worked out from the counters, not the group contents, so a zoombini still mid-crossing
        // counts as left behind.
        int zmbsLeftBehind = _zoombiniCount - _zoombinisCrossed;
        // User quit via map button or in exploration mode
        if (DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE ||
            (!_bridgeCollapsed && zmbsLeftBehind > 0))
        {
            // log exit event
            ZMBLogData logDataQuit = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            // Practice mode, or quitting before a collapse with zoombinis still uncrossed, logs a
            // quit with none departing and all left behind; the reason is QUIT_GAME when appQuit
            // is set, otherwise QUIT_TO_MAP.
            logDataQuit.eventData["numZoombinisDeparting"] = "0";
            logDataQuit.eventData["leftBehindCount"] = _zoombiniCount.ToString();
            logDataQuit.eventData["ejectedCount"] = "0";
            logDataQuit.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
            if (appQuit)
            {
                logDataQuit.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
            }
            MainController.Instance.DataArcadeLog(logDataQuit);
        }
        // Exit conditions are met
        else
        {
            // log exit event
            ZMBLogData logDataExit = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            // Otherwise the bridges collapsed or everyone crossed. With 10 zoombinis, 4 crossed
            // and a collapse, the reason is RAN_OUT_OF_TURNS_MOVED_SOME, with 4 departing and 6
            // left behind.
            if (_bridgeCollapsed)
            {
                if (_zoombinisCrossed > 0)
                {
                    logDataExit.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString();
                }
                else
                {
                    logDataExit.eventData["reason"] = ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_NONE.ToString();
                }
            }
            else
            {
                logDataExit.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
            }
            logDataExit.eventData["numZoombinisDeparting"] = (_zoombiniCount - zmbsLeftBehind).ToString();
            logDataExit.eventData["leftBehindCount"] = zmbsLeftBehind.ToString();
            logDataExit.eventData["ejectedCount"] = "0";
            MainController.Instance.DataArcadeLog(logDataExit);
        }
    }
    #endregion //"Puzzle End Helpers"

    /// <summary>
    /// Runs when a success walk ends: a 30 percent chance of a short celebration, unless the final
    /// one has already played.
    /// </summary>
    void ZoombiniCrossedSuccessfully() {
        float rand = UnityEngine.Random.value;
        if (!_successPlayed && rand < 0.3f)
        {
            List<MultipartBodyController> celebrants = new List<MultipartBodyController>();
            celebrants.AddRange(_lowerExitDestinationGroup.Occupants);
            celebrants.AddRange(_upperExitDestinationGroup.Occupants);
            CelebrationController.Instance.DoCelebration(celebrants, true, .15f, .15f);
        }
    }

    /// <summary>
    /// With sound effects on, ExitPuzzle runs when the exit sound ends and this coroutine finishes
    /// at once; with them off, it waits 2 seconds and then calls ExitPuzzle.
    /// </summary>
    IEnumerator Exit() {
        if (DataManager.Instance.CurrentUserData.sfx) {
            SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
        } else {
            yield return new WaitForSeconds(2f);
            ExitPuzzle();
        }
    }

    #region Drag Helper Functions
    /// <summary>
    /// Turns dragging on or off for every zoombini in the intro line and both holding groups; the
    /// exit groups are not changed.
    /// </summary>
    public void EnableDragForAllDestinationGroups()
    {
        _introDestinationGroup.SetAllDraggable(true);
        _upperBridgeFailureDestinationGroup.SetAllDraggable(true);
        _lowerBridgeFailureDestinationGroup.SetAllDraggable(true);
    }

    public void DisableDragForAllDestinationGroups()
    {
        _introDestinationGroup.SetAllDraggable(false);
        _upperBridgeFailureDestinationGroup.SetAllDraggable(false);
        _lowerBridgeFailureDestinationGroup.SetAllDraggable(false);
    }
    #endregion
}
