/*
 * Runs one bubble-grid puzzle scene. It spawns the puzzle's zoombinis into an intro group, loads a
 * random grid for the current level, picks trait roles for that grid's solution template and
 * pushes them to BubblewonderAbyssGrid. A zoombini dropped on a launch platform becomes a
 * ZoombiniBubble that FixedUpdate moves tile by tile. _floatingZoombiniDestinations records the
 * cell each bubble holds or heads for, so bubbles meeting at a cell either release or knock each
 * other out. Public static methods, reached through _instance, handle landings and losses; the HUD
 * arrow moves exit-group zoombinis offscreen and ends the puzzle.
 */
using GooglyEyes;
using MultiPart;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BubblewonderAbyssController : ModuleControllerBase {

    #region Constants

    /// <summary>
    /// How many of the last spawned zoombinis walk into the intro group instead of being snapped
    /// into place. With 8 zoombinis, indexes 5, 6 and 7 walk in.
    /// </summary>
    private const int INTRO_WALKING_ZOOMBINIS = 3;
    /// <summary>
    /// Largest step, in world units, a bubble moves per FixedUpdate. MoveTowards shortens the
    /// vertical part of that step, and the value is not scaled by the fixed time step.
    /// </summary>
    private const float ZOOMBINI_BUBBLE_SPEED = 3f;

    /// <summary>
    /// Resources folders holding each level's grid assets. LoadLevelData picks one folder from
    /// DataManager.CurrentPuzzleLevel, and PostStart loads one random grid from it.
    /// </summary>
    private const string LEVEL_ONE_GRIDS   = "BubbleWonderAbyss/Levels/Level1";
    private const string LEVEL_TWO_GRIDS   = "BubbleWonderAbyss/Levels/Level2";
    private const string LEVEL_THREE_GRIDS = "BubbleWonderAbyss/Levels/Level3";
    private const string LEVEL_FOUR_GRIDS  = "BubbleWonderAbyss/Levels/Level4";

    /// <summary>
    /// Grids for template 3 used when its trait roles cannot all be found. The basic set is used by
    /// Template3SuperSimpleSetup and the simplified set by Template3SimplifiedSetupConclusion.
    /// </summary>
    private const string LEVEL_FOUR_BASIC_GRIDS                  = "BubbleWonderAbyss/Levels/Level4Basic";
    private const string LEVEL_FOUR_SIMPLIFIED_CONCLUSION_GRIDS = "BubbleWonderAbyss/Levels/Level4Simplified";

    #endregion

    #region Members and Properties

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. The static event methods below read every field
    /// through it, so they only work while a controller is alive.
    /// </summary>
    private static BubblewonderAbyssController _instance;
    public static BubblewonderAbyssController Instance {
        get {
            return _instance;
        }
    }

    public BubblewonderAbyssMachineAnimationController _bubbleMachine;

    public DestinationGroup _introGroup;
    public DestinationGroup _upperLeftGroup;
    public DestinationGroup _lowerRightGroup;
    public DestinationGroup _exitGroup;
    public DestinationGroup _offscreenExitGroup;

    public GameObject _introDragBox;
    public GameObject _upperLeftDragBox;
    public GameObject _lowerRightDragBox;

    public BubblewonderAbyssGrid _grid;

	public GameObject _zoombiniSpawnPoint;
    public CustomZoombiniAnimations _customBubblewonderZoombiniAnimations;

    public List<ZoombiniController> Zoombinis { get { return _zoombinis; } }
    /// <summary>
    /// Every spawned controller, in spawn order. Fallen zoombinis are destroyed but stay in this
    /// list; OnHUDArrow removes the exit-group zoombinis before ExitPuzzle reports whoever is still
    /// here.
    /// </summary>
    private List<ZoombiniController> _zoombinis;
    private List<Zoombini> _zoombiniData;
    /// <summary>
    /// Zoombinis whose walk into the exit group has finished. It feeds the celebrations and the
    /// departing count in the exit logs.
    /// </summary>
    private List<MultipartBodyController> _successfulZoombinis;

    private ZoombiniAttributePool _zoombiniAttributePool;

    public GameObject _bubblePrefab;
    /// <summary>
    /// Bubbles still on the grid. FixedUpdate walks this list backwards, and the landing, fall and
    /// collision handlers remove entries from it.
    /// </summary>
    private List<ZoombiniBubble> _floatingZoombinis;
    /// <summary>
    /// Bubbles found colliding by CheckZoombiniCollision. FixedUpdate skips their movement and
    /// hands one of them per tick to ZoombiniCollided.
    /// </summary>
    private List<ZoombiniBubble> _zoombinisCollided;
    /// <summary>
    /// The cell each tracked bubble rests on or has claimed as its next step. A bubble heading for
    /// a cell another bubble already holds is checked in CheckZoombiniCollision.
    /// </summary>
    private Dictionary<ZoombiniBubble, Vector2> _floatingZoombiniDestinations;
    /// <summary>
    /// Which area each zoombini was last placed in. SetDragArea uses it to choose the box a
    /// picked-up zoombini may be dragged within.
    /// </summary>
    private Dictionary<ZoombiniController, ZoombiniLocation> _zoombiniLocation;

    /// <summary>
    /// Starts as the number of zoombinis and drops by one for each one that falls, so it counts
    /// zoombinis that can still reach the exit. FixedUpdate ends the puzzle when the exit group
    /// holds this many.
    /// </summary>
    private int _zoombiniCount;
    private bool _zoombinisLeaving;
    private bool _finished;
    private bool _puzzleExited;

    private enum ZoombiniLocation { Start, UpperLeft, LowerRight, Exit }

    /// <summary>
    /// Trait roles for the grid solution. Templates 1 and 2 fill key, alts, switcher, helper and
    /// vulnerable; template 3 fills hero through distractor2. The SetTemplate*GridValues methods
    /// copy them to BubblewonderAbyssGrid.
    /// </summary>
    private AttributeInfo _key;
    private AttributeInfo _alt1;
    private AttributeInfo _alt2;
    private AttributeInfo _switcher;
    private AttributeInfo _helper;
    private AttributeInfo _vulnerable;

    private AttributeInfo _hero;
    private AttributeInfo _trigger;
    private AttributeInfo _releaser;
    private AttributeInfo _pivot;

    private AttributeInfo _nl;
    private AttributeInfo _na1;
    private AttributeInfo _na2;

    private AttributeInfo _distractor1;
    private AttributeInfo _distractor2;

    private Zoombini _switcherZoombini;

    /// <summary>
    /// The zoombini count fixed in PostStart. The exit logs use it minus _zoombiniCount as the
    /// number ejected.
    /// </summary>
    private int _arrivalCount;
    /// <summary>
    /// Incremented each time ZoombiniLandedExit runs. LogLocationQuit compares it with
    /// _zoombiniCount to tell whether any zoombini was still out on the grid.
    /// </summary>
    private int _finishedCount;
    /// <summary>
    /// Area recorded at pickup, logged again as the previous location when the same zoombini is
    /// dropped.
    /// </summary>
    private ZMBLogLocation _dataArcadePickupLocation;
    private List<String> _extraSolutionAttributes;

    #endregion Members

    #region Initialization

    override protected void Awake() {
        _instance = this;

        _zoombinis = new List<ZoombiniController>();
        _floatingZoombinis = new List<ZoombiniBubble>();
        _zoombinisCollided = new List<ZoombiniBubble>();
        _floatingZoombiniDestinations = new Dictionary<ZoombiniBubble, Vector2>();
        _zoombiniLocation = new Dictionary<ZoombiniController, ZoombiniLocation>();

        // -1 is the value the setup code tests for an unset trait, as at the alt2 checks in the
        // template setups.
        _alt1.attributeValue = -1;
        _alt1.traitValue = -1;
        _alt2.attributeValue = -1;
        _alt2.traitValue = -1;

        base.Awake();
    }

    /// <summary>
    /// Runs only in the main scene. It builds one controller per zoombini returned for puzzle 16
    /// and queues each one in the intro group before PostStart walks them in.
    /// </summary>
    void Start() {
        if (CheckForMainScene()) {
            HUDController.Instance.EnableArrow(false);
            HUDController.Instance.onArrowButton += OnHUDArrow;

			_zoombiniData = DataManager.Instance.GetZoombinisForPuzzle(16);

            _zoombiniCount = _zoombiniData.Count;

			_successfulZoombinis = new List<MultipartBodyController>();

            for (int i = 0; i < _zoombiniCount; i++) {
                GameObject prefab = Resources.Load("Main/ZoombiniController") as GameObject;
                ZoombiniController zc = ((GameObject)Instantiate(prefab)).GetComponent<ZoombiniController>();
                zc.gameObject.transform.parent = this.gameObject.transform;
                // Every zoombini starts at the spawn point; the ones not snapped below tween from
                // there into their intro slot.
                zc.gameObject.transform.position = this._zoombiniSpawnPoint.transform.position;

                Zoombini data = _zoombiniData[i];
                zc.InitWithData(data);
                zc.Draggable = true;

                zc.zoombiniPickedUp += OnZoombiniPickedUp;
                zc.zoombiniDropped += OnZoombiniDropped;

                _introGroup.AddToNextAvailable(zc);

                _zoombinis.Add(zc);
                _zoombiniLocation.Add(zc, ZoombiniLocation.Start);

                // Slots before the last INTRO_WALKING_ZOOMBINIS are filled at once. With 2
                // zoombinis the bound is -1, so none snap and all of them walk.
                if (i < (_zoombiniCount - INTRO_WALKING_ZOOMBINIS)) {
                    _introGroup.SnapIntoPosition(zc);
                }

                // The last walker cannot be dragged until its own tween ends. The handler clears
                // itself, so it runs once, and it logs the end of the intro animation.
                if (i == (_zoombiniCount - 1)) {
                    zc.Draggable = false;

                    zc.zoombiniTweenComplete += () => {
                        zc.Draggable = true;
                        zc.ClearOnTweenCompleteEvent();

                        ZMBLogData animEndLog = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
                        MainController.Instance.DataArcadeLog(animEndLog);
                    };
                }
            }

            // Base pool of the zoombinis' traits. Each template setup copies, filters or isolates
            // it and does not assign it a new value.
            this._zoombiniAttributePool = new ZoombiniAttributePool(_zoombiniData);
        }
    }

    /// <summary>
    /// Starts the intro walk, then sets up the level. SetupLevel must run before
    /// SetTemplateGridValues, because the latter copies the role fields the former chooses and
    /// creates _extraSolutionAttributes, which the start log reads.
    /// </summary>
    protected override IEnumerator PostStart() {
        // walk them all in
        this._introGroup.AllZoombiniMoveIntoPositionSingleFile();

        foreach (ZoombiniController zcon in this._introGroup.Occupants) {
            zcon.PlayAnimation(ZoombiniAnimations.FRONT34);
        }

        BubblewonderAbyssGridData[] levelGrids = LoadLevelData();

        if (levelGrids != null) {
            int gridCount  = levelGrids.Length;
            // Random.Range with int bounds excludes the upper bound, so any grid in the folder may
            // be chosen. With 3 grids the index is 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range(0, gridCount);
            BubblewonderAbyssGridData levelToLoadData = levelGrids[randomIndex];

            this.SetupLevel(levelToLoadData);
            this.SetTemplateGridValues(levelToLoadData._solutionAlgorithm);
        }

        _grid.PlayPowerupAnimation();
        _bubbleMachine.PlayPowerUp();

        // Level music starts only when the entry sound's callback runs PlayLevelMusic.
        SecondaryAudioController.PlayResource("audio/sfx/EnterEQ", this.PlayLevelMusic);

        yield return StartCoroutine(base.PostStart());

        ZMBLogData puzzleStartLog = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
        puzzleStartLog.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.BubblewonderAbyss) + 1).ToString();
        puzzleStartLog.eventData["numZoombinisEntering"] = this._zoombinis.Count.ToString();
        puzzleStartLog.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombiniData);

        // Fixed here, after spawning, as the baseline for the ejectedCount fields in the exit
        // logs.
        this._arrivalCount = this._zoombinis.Count;

        // Arrows are sorted before the nine solution strings are read from the grid for Data1 to
        // Data9.
        this._grid.SortArrowsForDataArcade();

        puzzleStartLog.eventData["Data1"] = this._grid.GetDataArcadeSolutionString("WORMHOLES");
        puzzleStartLog.eventData["Data2"] = this._grid.GetDataArcadeSolutionString("STATIC_ARROWS");
        puzzleStartLog.eventData["Data3"] = this._grid.GetDataArcadeSolutionString("CHANGING_ARROWS");
        puzzleStartLog.eventData["Data4"] = this._grid.GetDataArcadeSolutionString("SPARKLING_LIGHTS");
        puzzleStartLog.eventData["Data5"] = this._grid.GetDataArcadeSolutionString("COLORED_TRIGGER_GRIDS");
        puzzleStartLog.eventData["Data6"] = this._grid.GetDataArcadeSolutionString("HAIR_ARROWS");
        puzzleStartLog.eventData["Data7"] = this._grid.GetDataArcadeSolutionString("FEET_ARROWS");
        puzzleStartLog.eventData["Data8"] = this._grid.GetDataArcadeSolutionString("NOSE_ARROWS");
        puzzleStartLog.eventData["Data9"] = this._grid.GetDataArcadeSolutionString("EYES_ARROWS");
        // Joins the ROLE=ATTRIBUTE_n strings built by the grid-setting method, such as
        // "KEY=HAIR_3,ALT1=NOSE_1,ALT2=NOSE_2".
        string extraSolutionAttributes = String.Join(",", this._extraSolutionAttributes.ToArray());
        puzzleStartLog.eventData["Data10"] = extraSolutionAttributes;

        MainController.Instance.DataArcadeLog(puzzleStartLog);
    }

    /// <summary>
    /// On each physics tick it checks for the end of the puzzle, moves every travelling bubble one
    /// step, starts at most one collided bubble's fall, and updates the depth of zoombinis in the
    /// waiting groups.
    /// </summary>
    void FixedUpdate() {
        if (!_finished) {
            // _zoombiniCount shrinks as zoombinis fall. With 6 zoombinis of which 1 fell, the
            // puzzle ends when 5 are in the exit group; 5 differs from the 6 controllers, so the
            // lose narration plays. If every zoombini falls, 0 equals the empty exit group and the
            // lose branch runs too.
            if (_instance._exitGroup.Occupants.Count == _zoombiniCount) {
                _finished = true;
                
                if (_zoombiniCount == _zoombinis.Count) {
                    MainController.Instance.PlayNarratorSucceed();

                    CelebrationController.Instance.DoCelebration(_successfulZoombinis, false, 0.15f, 0.4f);
                } else {
                    MainController.Instance.PlayNarratorLose(Module.BubblewonderAbyss);
                }
            }
        }

        //deal with moving zoombinis
        for (int i = _floatingZoombinis.Count - 1; i >= 0; i--) {

			ZoombiniBubble currentZoombiniBubble = _floatingZoombinis[i];
			if (!currentZoombiniBubble.moving) {
				continue;
			}

			bool zoombiniCollided = _zoombinisCollided.Contains(currentZoombiniBubble);
			if(zoombiniCollided) {
				continue;
			}

			Vector2 curDir = currentZoombiniBubble.GetBubbleDirectionAsVector2();
			Vector2 nextDes = currentZoombiniBubble.coord + curDir;
			
			PuzzleTile destinationTile = _grid.GetTile(nextDes);
			// Rebuilds the bubble's path point from the zoombini's position. ZoombiniLaunched
			// stored offset as zoombini minus tile position, and the last bob height is taken off
			// too. The point is then moved flat in z.
			Vector3 curZoombiniBubblePos = currentZoombiniBubble.zc.transform.position - currentZoombiniBubble.offset;
			curZoombiniBubblePos -= new Vector3 (0,currentZoombiniBubble.yOscillation,0);
			curZoombiniBubblePos = new Vector3 (curZoombiniBubblePos.x,curZoombiniBubblePos.y,0);

			// MoveTowards returns the target itself once it is within one step. The exact distance
			// tests below rely on this.
			Vector3 newPos = MoveTowards(curZoombiniBubblePos, destinationTile.transform.position, ZOOMBINI_BUBBLE_SPEED);
			Vector3 change = newPos - curZoombiniBubblePos;
			change = new Vector3 (change.x,change.y,0);

			currentZoombiniBubble.bubble.transform.position += change;
			currentZoombiniBubble.zc.transform.position += change;

			// The bob period is 0.6 s. kk is the fraction of the current period; at t = 0.15 s, kk
			// = 0.25 and yOscillation = sin(π/2) = 1. The bob stays within ±1 unit and is added
			// after the path step.
			currentZoombiniBubble.t += Time.fixedDeltaTime;
			float kk = currentZoombiniBubble.t / 0.6f;
			kk = 1 * (kk % 1);
			
			currentZoombiniBubble.yOscillation = Mathf.Sin(kk * 2*Mathf.PI);
			currentZoombiniBubble.zc.transform.position += new Vector3(0f,currentZoombiniBubble.yOscillation,0);

            // Determine Sorting Layer numbers
            float appropriateLocalSortingLayer = 2f-currentZoombiniBubble.coord.y;

            PuzzleTile tileZoombiniIsOn = _grid.GetTile(currentZoombiniBubble.coord);
            float componentYMovementBetweenTiles = destinationTile.transform.position.y - tileZoombiniIsOn.transform.position.y;
            float componentYMovementTotalAmount = componentYMovementBetweenTiles != 0f ? componentYMovementBetweenTiles / componentYMovementBetweenTiles : 0f;
            float sortingAdditiveComponent = componentYMovementTotalAmount;

            appropriateLocalSortingLayer += sortingAdditiveComponent;

            currentZoombiniBubble.zc.transform.localPosition = new Vector3(currentZoombiniBubble.zc.transform.localPosition.x, currentZoombiniBubble.zc.transform.localPosition.y, appropriateLocalSortingLayer);
            currentZoombiniBubble.bubble.transform.position = new Vector3(currentZoombiniBubble.bubble.transform.position.x, currentZoombiniBubble.bubble.transform.position.y, currentZoombiniBubble.zc.transform.position.z);


            //check tile after zoombini/bubble arrive
            PuzzleTile toTile = _grid.GetTile(currentZoombiniBubble.destination);
			if (Vector3.Distance(toTile.transform.position, newPos) == 0) {
				BubblewonderAbyssTile newTile = toTile.GetComponent<BubblewonderAbyssTile>();
				newTile.Triggered (currentZoombiniBubble);
			}


			//zoombini assumes new status once it has arrived on the tile
			if(Vector3.Distance(destinationTile.transform.position, newPos) == 0) {				
				currentZoombiniBubble.coord = nextDes;
				
				//zoombini has stopped moving because they are complete, or are not carried by a bubble
				if(currentZoombiniBubble.complete){
					// A completed bubble is flattened to z 0. The return ends this whole
					// FixedUpdate, so the remaining bubbles, the collision pass and the depth pass
					// wait until the next tick.
					currentZoombiniBubble.zc.transform.position = new Vector3(currentZoombiniBubble.zc.transform.position.x,
                                                                              currentZoombiniBubble.zc.transform.position.y,
                                                                              0f);
					currentZoombiniBubble.bubble.transform.position = new Vector3(currentZoombiniBubble.bubble.transform.position.x,
                                                                                     currentZoombiniBubble.bubble.transform.position.y,
                                                                                     0f);
					return;
				}
					
				else if(!currentZoombiniBubble.moving){
					// A bubble that stopped records its resting cell, so later bubbles heading
					// there are caught by CheckZoombiniCollision. This branch also returns from
					// FixedUpdate.
					_floatingZoombiniDestinations[currentZoombiniBubble] = nextDes;
					return;
				}
				
				//zoombini has stopped moving because they are carried by a bubble
				else {
					//get tile next with direction
					Vector2 calculatedNextDes = nextDes + currentZoombiniBubble.GetBubbleDirectionAsVector2();
					
					//is this the first bubble to be here?
					if(!_floatingZoombiniDestinations.ContainsKey(currentZoombiniBubble)) {
						//has another bubble already been calculated for this tile?
						bool collision = _floatingZoombiniDestinations.ContainsValue(calculatedNextDes);
						if (collision) {
							CheckZoombiniCollision(currentZoombiniBubble, calculatedNextDes);

						} else {
							_floatingZoombiniDestinations.Add(currentZoombiniBubble, calculatedNextDes);
						}
						
					} else {
						//has another bubble already been calculated for this tile?
						bool collision = _floatingZoombiniDestinations.ContainsValue(calculatedNextDes);
						
						if (collision) {
							CheckZoombiniCollision(currentZoombiniBubble, calculatedNextDes);
						} else {
							_floatingZoombiniDestinations[currentZoombiniBubble] = calculatedNextDes;
						}
					}
				}
			}
		}

		// Removing from the list while enumerating it works here only because the method returns
		// before the enumerator advances. So only one collided bubble starts falling per tick, and
		// the rest wait in the list, still skipped by the movement loop.
		foreach (ZoombiniBubble zb in _zoombinisCollided) {

			//Restart parametres for each zoombini
			zb.moving = false;
			zb.complete = false;
			_zoombinisCollided.Remove (zb);
			ZoombiniCollided (zb);

			return;
		}

        //zoombini sorting for bubble minigame
        //Introductory-walk Zoombinis must maintain an adequately small ZOrder to keep from intersecting with the map
        foreach (ZoombiniController zoombini in _introGroup.Occupants)
        {
            if (zoombini != null)
            {
                var newZOrder = -Mathf.Abs(zoombini.transform.position.y) / 8.5f - Mathf.Abs(zoombini.transform.position.x) / 8.5f; //8.5 is a guess used to divide to get ZOrder down to only a few decimal places
                zoombini.transform.position = new Vector3(zoombini.transform.position.x, zoombini.transform.position.y, newZOrder);
            }
        }
        foreach (ZoombiniController zoombini in _lowerRightGroup.Occupants)
        {
            if (zoombini != null)
            {
                var newZOrder = -Mathf.Abs(zoombini.transform.position.y) / 8.5f - Mathf.Abs(zoombini.transform.position.x) / 8.5f; //8.5 is a guess used to divide to get ZOrder down to only a few decimal places
                zoombini.transform.position = new Vector3(zoombini.transform.position.x, zoombini.transform.position.y, newZOrder);
            }
        }
        foreach (ZoombiniController zoombini in _upperLeftGroup.Occupants)
        {
            if (zoombini != null)
            {
                var newZOrder = -Mathf.Abs(zoombini.transform.position.y) / 8.5f - Mathf.Abs(zoombini.transform.position.x) / 8.5f; //8.5 is a guess used to divide to get ZOrder down to only a few decimal places
                zoombini.transform.position = new Vector3(zoombini.transform.position.x, zoombini.transform.position.y, newZOrder);
            }
        }
    }

    /// <summary>
    /// Clearing the static instance stops the static handlers from reaching a destroyed controller.
    /// HUDController may already be gone at teardown, hence the null check.
    /// </summary>
    void OnDestroy() {
        _instance = null;

        if (HUDController.Instance != null) {
            HUDController.Instance.onArrowButton -= OnHUDArrow;
        }
    }

    #endregion

    #region Button Handlers

    /// <summary>
    /// The first press takes the exit-group zoombinis out of _zoombinis, walks them offscreen and
    /// starts Exit. A press while they are leaving calls ExitPuzzle directly; _puzzleExited makes a
    /// second ExitPuzzle call do nothing.
    /// </summary>
    private void OnHUDArrow() {
        CelebrationController.Instance.HaltCelebration();

        if (!_zoombinisLeaving) {
            _zoombinisLeaving = true;

            foreach (ZoombiniController zoombini in _instance._exitGroup.Occupants) {
                // After this loop, _zoombinis holds only the zoombinis that did not reach the
                // exit; ExitPuzzle sends their ids to PuzzleDone.
                _zoombinis.Remove(zoombini);
                
            }
            _offscreenExitGroup.TransferInEntireGroup(_exitGroup);
            _offscreenExitGroup.AllZoombiniMoveIntoPositionSingleFile();
            StartCoroutine(Exit());
        } else {
            StopCoroutine(Exit());
            ExitPuzzle();
        }
    }

    /// <summary>
    /// Lifts the zoombini above the scene and limits its drag to the box of its current area. The
    /// pickup area is computed here and kept for the matching drop log.
    /// </summary>
    private void OnZoombiniPickedUp(ZoombiniController zoombini) {
        zoombini.SetSortingLayer("Foreground", false);
        zoombini.SetSortingOrder(1, false);
        zoombini.PlayAnimation(ZoombiniAnimations.DANGLE, true);

        this.SetDragArea(zoombini);

        ZMBLogData pickupLog = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
        pickupLog.eventData["objectID"] = zoombini.Data.ToDataArcadeString();
        pickupLog.eventData["instanceID"] = Zoombini.CountDuplicates(zoombini.Data, this.Zoombinis).ToString();
        // Starts as the intro area and is replaced if either waiting group holds the zoombini.
        this._dataArcadePickupLocation = ZMBLogLocation.PUZZLE_START_AREA;
        if (this._upperLeftGroup.Contains(zoombini)) {
            this._dataArcadePickupLocation = ZMBLogLocation.ZOOMBINIS_WAIT_AREA1;
        } else if (this._lowerRightGroup.Contains(zoombini)) {
            this._dataArcadePickupLocation = ZMBLogLocation.ZOOMBINIS_WAIT_AREA2;
        }
        pickupLog.eventData["location"] = ((int)this._dataArcadePickupLocation).ToString();
        pickupLog.eventData["cohortID"] = zoombini.Data.GetCohortID();
        Vector2 pickupPos = zoombini.GetPreciseLocation();
        pickupLog.eventData["Zoombini_X"] = pickupPos.x.ToString();
        pickupLog.eventData["Zoombini_Y"] = pickupPos.y.ToString();

        MainController.Instance.DataArcadeLog(pickupLog);
    }

    /// <summary>
    /// Builds the drop log first, with the location defaulting to the pickup area, as for a
    /// zoombini put back where it came from. A drop on a launch platform turns the zoombini into a
    /// travelling bubble; a drop on anything else, or on nothing, leaves it where it was.
    /// </summary>
    private void OnZoombiniDropped(ZoombiniController zoombini, DropTargetController dropTarget) {

        ZMBLogData dropLog = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
        dropLog.eventData["objectID"] = zoombini.Data.ToDataArcadeString();
        dropLog.eventData["instanceID"] = Zoombini.CountDuplicates(zoombini.Data, this.Zoombinis).ToString();
        dropLog.eventData["previousLocation"] = ((int)this._dataArcadePickupLocation).ToString();
        dropLog.eventData["location"] = dropLog.eventData["previousLocation"];
        dropLog.eventData["cohortID"] = zoombini.Data.GetCohortID();
        Vector2 dropPos = zoombini.GetPreciseLocation();
        dropLog.eventData["Zoombini_X"] = dropPos.x.ToString();
        dropLog.eventData["Zoombini_Y"] = dropPos.y.ToString();

        if (dropTarget != null) {
            BubblewonderAbyssTilePlatformButton platform = dropTarget.GetComponent<BubblewonderAbyssTilePlatformButton>();

            if (platform != null) {

                // The platform stops accepting drops while this zoombini launches. The log is sent
                // here with the platform's cell and set to null, so the check at the end does not
                // send it again.
                dropTarget.DropEnabled = false;
                dropLog.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(platform).ToString();
                MainController.Instance.DataArcadeLog(dropLog);
                dropLog = null;

                // Places the zoombini 20 units below the platform. It cannot be dragged while it
                // travels.
                zoombini.gameObject.transform.position = dropTarget.gameObject.transform.position - new Vector3(0f, 20f, 0f);
                zoombini.Draggable = false;

                ZoombiniBubble zb = new ZoombiniBubble();
                zb.zc = zoombini;

                BubblewonderAbyssDirection direction = platform.GetDirection();
                // The first tracked cell is two cells from the platform: Up subtracts 2 from y and
                // any other direction adds 2 to x. A platform at (3, 7) facing up gives (3, 5).
                Vector2 nextCoordinate = platform.Coordinates;
                if (direction == BubblewonderAbyssDirection.Up) {
                    nextCoordinate -= new Vector2(0, 2);
                } else {
                    nextCoordinate += new Vector2(2, 0);
                }
                zb.coord = nextCoordinate;

                PuzzleTile tile = _grid.GetTile(zb.coord);
                BubblewonderAbyssTile xTile = tile.GetComponent<BubblewonderAbyssTile>();

                // If that cell has a puzzle tile, the tile is triggered with the bubble's
                // direction. Otherwise the destination is taken from the next tile from the
                // platform in that direction.
                if (xTile != null) {
                    zb.direction = direction;
                    xTile.Triggered(zb);
                } else {
                    BubblewonderAbyssTile garbage = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(platform.Coordinates, direction);

                    zb.direction = direction;
                    zb.destination = garbage.Coordinates;
                }

                // The zoombini is removed from all three groups, so it no longer holds a slot in
                // any of them.
                _introGroup.Remove(zoombini);
                _lowerRightGroup.Remove(zoombini);
                _upperLeftGroup.Remove(zoombini);

                // The bubble must be in _floatingZoombinis before ZoombiniLaunched runs for this
                // zoombini, because that method finds the bubble there.
                _floatingZoombinis.Add(zb);
                platform.LaunchZoombini(zoombini);

                zoombini.PlayAnimation(ZoombiniAnimations.FRONT34);
                
                this._bubbleMachine.PlayBubbleAnimation();
            } else {
                zoombini.SetOrientation(Orient.RIGHT);
                zoombini.PlayAnimation(ZoombiniAnimations.FRONT34);
            }
        } else {

            // A drop on nothing puts the zoombini back in whichever group still holds it.
            if (_introGroup.Contains(zoombini)) {
                _introGroup.SnapIntoPosition(zoombini);
            }

            if (_upperLeftGroup.Contains(zoombini)) {
                _upperLeftGroup.SnapIntoPosition(zoombini);
            }

            if (_lowerRightGroup.Contains(zoombini)) {
                _lowerRightGroup.SnapIntoPosition(zoombini);
            }

            zoombini.SetOrientation(Orient.RIGHT);

            zoombini.PlayAnimation(ZoombiniAnimations.FRONT34);
        }

        // Sort order and sort layer are reset on every path, undoing the foreground lift from
        // pickup.
        zoombini.ReturnToDefaultSortOrder();
        zoombini.ReturnToDefaultSortLayer();
        if (dropLog != null) {
            MainController.Instance.DataArcadeLog(dropLog);
        }
    }

    /// <summary>
    /// With sound effects on, the music stops and ExitPuzzle runs when the exit sound ends;
    /// otherwise it runs after a fixed 2 second wait.
    /// </summary>
    private IEnumerator Exit() {
        if (DataManager.Instance.CurrentUserData.sfx) {
            MusicController.Instance.StopMusic();
            SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", this.ExitPuzzle);
        } else {
            yield return new WaitForSeconds(2f);
            this.ExitPuzzle();
        }
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Like Vector3.MoveTowards, it returns the target once it is within one step. A longer move
    /// takes a step of maxDistanceDelta along the direction, but with the y part scaled by 0.53.
    /// Example: 10 units straight up with delta 3 moves (0, 1.59); 10 units right moves (3, 0).
    /// </summary>
    private Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
        Vector3 directional = target - current;

        float magnitude = directional.magnitude;
        // The zero check keeps the division below from dividing by zero.
        if (magnitude <= maxDistanceDelta || magnitude == 0f) {
            return target;
        }

        directional /= magnitude;

        directional = new Vector3(
                    directional.x * maxDistanceDelta,
                    directional.y * maxDistanceDelta * 0.53f,
                    directional.z * maxDistanceDelta);

        return current + directional;

    }

    private void PlayLevelMusic() {
        int currentLevel = DataManager.Instance.CurrentPuzzleLevel;

        // Levels are stored from 0, while the track names count from 1: level 0 plays
        // "audio/music/BubbleWonderL1a".
        MusicController.Instance.PlayMusic(string.Format("audio/music/BubbleWonderL{0}a", currentLevel + 1));
    }

    /// <summary>
    /// Looks for the bubble whose stored cell equals nextDestination. A resting bubble there is set
    /// moving in the current bubble's direction and logged as released. A bubble there that is
    /// moving in another direction makes both bubbles fall, and both go to _zoombinisCollided. A
    /// moving bubble going the same way changes nothing.
    /// </summary>
    void CheckZoombiniCollision(ZoombiniBubble currentZoombiniBubble, Vector2 nextDestination) {

        foreach (ZoombiniBubble key in _floatingZoombiniDestinations.Keys) {
            // The moving and falling tests are on the current bubble, so a stopped or falling
            // current bubble passes over every entry.
            if (currentZoombiniBubble == key || !currentZoombiniBubble.moving || currentZoombiniBubble.falling) {
                continue;
            }

            Vector2 value = _floatingZoombiniDestinations[key];
            if (value == nextDestination) {

				if(!key.moving && !key.falling) {
					key.moving = true;
					key.direction = currentZoombiniBubble.direction;
					// The released bubble's destination is the next tile from its own cell in its
					// new direction. The dictionary is only read here, so changing the key's
					// fields during the loop is allowed.
					key.destination = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(key.coord, key.direction).Coordinates;

                    ZMBLogData triggerLog = new ZMBLogData(ZMBLogEventType.RELEASE_BUBBLE_FROM_SPARKLE_GRID);
                    triggerLog.eventData["objectID"] = key.zc.Data.ToDataArcadeString();
                    triggerLog.eventData["instanceID"] = Zoombini.CountDuplicates(key.zc.Data, this._zoombinis).ToString();
                    triggerLog.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)value.x, (int)value.y).ToString();
                    triggerLog.eventData["cohortID"] = key.zc.Data.GetCohortID();

                    MainController.Instance.DataArcadeLog(triggerLog);
					break;
				}

				else if(key.direction != currentZoombiniBubble.direction) {
					key.falling = true;
					currentZoombiniBubble.falling = true;

					// Both bubbles are skipped by the movement loop from now on, and FixedUpdate
					// sends them one per tick to ZoombiniCollided.
					_zoombinisCollided.Add(key);
					_zoombinisCollided.Add(currentZoombiniBubble);

                    ZMBLogData collidedLog = new ZMBLogData(ZMBLogEventType.BUBBLE_COLLISION);
                    collidedLog.eventData["objectID"] = currentZoombiniBubble.zc.Data.ToDataArcadeString();
                    collidedLog.eventData["instanceID"] = Zoombini.CountDuplicates(currentZoombiniBubble.zc.Data, this._zoombinis).ToString();
                    collidedLog.eventData["objectID2"] = key.zc.Data.ToDataArcadeString();
                    collidedLog.eventData["instanceID2"] = Zoombini.CountDuplicates(key.zc.Data, this._zoombinis).ToString();
                    collidedLog.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)value.x, (int)value.y).ToString();
                    collidedLog.eventData["cohortID"] = key.zc.Data.GetCohortID();
                    collidedLog.eventData["reason"] = "Collision_" + collidedLog.eventData["location"];

                    MainController.Instance.DataArcadeLog(collidedLog);
					break;
				}
			}
		}
	}

    /// <summary>
    /// Turns the area's collider bounds into a Rect from the minimum corner: center (0, 0) with
    /// extents (5, 3) gives Rect(-5, -3, 10, 6). A zoombini with no entry, or one in the exit area,
    /// keeps its DragRect.
    /// </summary>
    private void SetDragArea(ZoombiniController zc) {
        if (this._zoombiniLocation.ContainsKey(zc)) {
            ZoombiniLocation loc = this._zoombiniLocation[zc];

            switch (loc) {
                default:
                case ZoombiniLocation.Start:
                {
                    Bounds bounds = this._introDragBox.GetComponent<Collider2D>().bounds;
                    Rect r = new Rect(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.size.x, bounds.size.y);
                    zc.DragRect = r;
                }
                break;

                case ZoombiniLocation.UpperLeft:
                {
                    Bounds bounds = this._upperLeftDragBox.GetComponent<Collider2D>().bounds;
                    Rect r = new Rect(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.size.x, bounds.size.y);
                    zc.DragRect = r;
                }
                break;

                case ZoombiniLocation.LowerRight:
                {
                    Bounds bounds = this._lowerRightDragBox.GetComponent<Collider2D>().bounds;
                    Rect r = new Rect(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.size.x, bounds.size.y);
                    zc.DragRect = r;
                }
                break;

                case ZoombiniLocation.Exit:
                // Default Rect is fine
                break;
            }
        }
    }

    #endregion Utilities

    #region Level Loading

    /// <summary>
    /// Levels 0 to 3 map to the four folders; any other value uses the level one grids.
    /// Resources.LoadAll returns every grid asset under that path.
    /// </summary>
    private BubblewonderAbyssGridData[] LoadLevelData()
    {
        int currentLevel = DataManager.Instance.CurrentPuzzleLevel;
        string gridsToLoadPath = String.Empty;

        switch (currentLevel)
        {
            default:
            case 0:
                gridsToLoadPath = LEVEL_ONE_GRIDS;
                break;

            case 1:
                gridsToLoadPath = LEVEL_TWO_GRIDS;
                break;

            case 2:
                gridsToLoadPath = LEVEL_THREE_GRIDS;
                break;

            case 3:
                gridsToLoadPath = LEVEL_FOUR_GRIDS;
                break;
        }

        BubblewonderAbyssGridData[] gridsFromLevel = Resources.LoadAll<BubblewonderAbyssGridData>(gridsToLoadPath);

        return gridsFromLevel;
    }

    private BubblewonderAbyssGridData[] LoadTemplate3AlternateGrid(string path) {
        BubblewonderAbyssGridData[] gridsFromLevel = Resources.LoadAll<BubblewonderAbyssGridData>(path);

        return gridsFromLevel;
    }

    /// <summary>
    /// Picks trait roles for the grid's template and loads the grid. An unknown algorithm value is
    /// handled as Template1, the same default as SetTemplateGridValues.
    /// </summary>
    private void SetupLevel(BubblewonderAbyssGridData grid)
    {
        switch (grid._solutionAlgorithm)
        {
            default:
            case BubblewonderAbyssAlgorithm.Template1:
                SetupTemplateOne(grid);
                break;

            case BubblewonderAbyssAlgorithm.Template2a:
                SetupTemplateTwoA(grid);
                break;

            case BubblewonderAbyssAlgorithm.Template2b:
                SetupTemplateTwoB(grid);
                break;

            case BubblewonderAbyssAlgorithm.Template3:
                SetupTemplateThree(grid);
                break;
        }
    }

    private void SetTemplateGridValues(BubblewonderAbyssAlgorithm setupAlgorithm) {
        switch (setupAlgorithm) {
            default:
            case BubblewonderAbyssAlgorithm.Template1: {
                this.SetTemplate1GridValues();
            } break;

            case BubblewonderAbyssAlgorithm.Template2a: {
                this.SetTemplate2AGridValues();
            } break;

            case BubblewonderAbyssAlgorithm.Template2b: {
                this.SetTemplate2BGridValues();
            } break;

            case BubblewonderAbyssAlgorithm.Template3: {
                this.SetTemplate3GridValues();
            } break;
        }
    }

    #region Level Setup

    /// <summary>
    /// Chooses a key trait, then two alternative traits from the pool filtered by the key. The
    /// fields are set before the grid loads.
    /// </summary>
    private void SetupTemplateOne(BubblewonderAbyssGridData level) {
        ZoombiniAttributePool pool = new ZoombiniAttributePool(this._zoombiniAttributePool);
        bool success = false;

        // pool is not changed inside this loop, so a GetPivotInfo result of -1 ends the search.
        while (!success && pool.TraitTotal != 0) {
            // The threshold is just over half the set; with 8 zoombinis it is 5. If GetPivotInfo
            // reports -1, the key falls back to a random absent trait of the whole pool.
            float min = (pool.SetTotal / 2f) + 1f;
            AttributeInfo possibleKeyInfo = pool.GetPivotInfo(min);
            if (possibleKeyInfo.attributeValue != -1) {
                _key = possibleKeyInfo;
                success = true;
                break;
            } else {
                break;
            }
        }

        if (!success) {
            _key = this._zoombiniAttributePool.GetRandomAbsentTrait();
        }

        ZoombiniAttributePool isolation = this._zoombiniAttributePool.Filter(_key);

        List<ZoombiniAttributes> attributesToCheck = new List<ZoombiniAttributes>(new ZoombiniAttributes[]{ ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES });
        bool alt1Alt2Valid  = false;
        float half = (isolation.SetTotal / 2f) + 1f; // According to CSharp Rules, an int is the result of dividing two ints with no remainder or decimal left over.  We must trick it.

        // Tries random categories until one has at least two trait values with counts below half.
        // Each failed category is removed, so there are at most four tries.
        while(!alt1Alt2Valid && attributesToCheck.Count > 0){
            int index = UnityEngine.Random.Range(0, attributesToCheck.Count);
            ZoombiniAttributes randomAttribute = attributesToCheck[index];

            List<AttributeInfo> possibleAttributes = new List<AttributeInfo>();
            // Checks the five trait values of the category. Values counted -1 or at or above half
            // are dropped. For 7 filtered zoombinis, half is 4.5, so counts up to 4 are kept.
            for(int i = 0; i < 5; i++){
                AttributeInfo tempAttribute = new AttributeInfo((int) randomAttribute, i);
                int count = isolation.GetSetCount(tempAttribute);
                if(count != -1 && count < half){
                    // Keeps the candidates sorted by count, highest first: a new value goes before
                    // the first entry with a smaller count. Counts 1, 3, 2 arrive as [1], then [3,
                    // 1], then [3, 2, 1]; equal counts keep their arrival order. The append at the
                    // last index ends the loop, which would otherwise run on into the entry just
                    // added.
                    if(possibleAttributes.Count != 0){
                        for(int j = 0; j < possibleAttributes.Count; j++){
                            int otherCount = isolation.GetSetCount( possibleAttributes[j] );
                            if( count > otherCount ){
                                possibleAttributes.Insert(j, tempAttribute);
                                break;
                            }
                            else {
                                if(j == (possibleAttributes.Count - 1)){
                                    possibleAttributes.Add(tempAttribute);
                                    break;
                                }
                            }
                        }
                    }
                    else{
                        possibleAttributes.Add(tempAttribute);
                    }
                }
            }

            // alt1 gets the highest qualifying count and alt2 the next.
            if(possibleAttributes.Count >= 2){
                _alt1 = possibleAttributes[0];
                _alt2 = possibleAttributes[1];
                alt1Alt2Valid = true;
                break;
            }
            else{
                attributesToCheck.Remove(randomAttribute);
            }
        }
        // Fallback: alt1 is an absent trait and alt2 a random trait, and alt2 is replaced by an
        // absent trait if the random pick returns -1.
        if(!alt1Alt2Valid){
            isolation = this._zoombiniAttributePool.Filter(_key);
            _alt1 = isolation.GetRandomAbsentTrait();
            _alt2 = isolation.GetRandomTrait();

            if(_alt2.attributeValue == -1 || _alt2.traitValue == -1){
                _alt2 = isolation.GetRandomAbsentTrait();
            }
        }

        this._grid.LoadGrid(level);
    }

    /// <summary>
    /// Picks the key, switcher, switcher zoombini, helper, vulnerable and alts in that order. Each
    /// choice is tested against the ones before it, so the order of the sections matters.
    /// </summary>
    private void SetupTemplateTwoA(BubblewonderAbyssGridData level) {
        //
        // Grabbing Key Trait
        //
        ZoombiniAttributePool pool = new ZoombiniAttributePool(this._zoombiniAttributePool);
        bool success = false;

        // First pass: the key must appear on more than 2 zoombinis and be absent from at least 2.
        // With 6 zoombinis, a count of 4 passes (2 lack it), but a count of 5 fails here and
        // passes the second pass.
        while (!success && pool.TraitTotal != 0) {
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);
            float otherCount = pool.SetTotal - count;

            if (count != -1 && count > 2 && otherCount > 1) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        //
        // Key Trait Fallback
        //
        pool = new ZoombiniAttributePool(this._zoombiniAttributePool);

        // Each pass starts from a fresh copy and removes rejected traits, so each trait is tried
        // at most once per pass. The looser passes run only while success is false.
        while (!success && pool.TraitTotal != 0) {
            
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);

            if (count != -1 && count > 2) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        //
        // One More Fallback
        //
        pool = new ZoombiniAttributePool(this._zoombiniAttributePool);

        while (!success && pool.TraitTotal != 0) {
            
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);

            if (count != -1 && count > 0) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        //
        // Switcher Trait
        //
        ZoombiniAttributePool isolation = this._zoombiniAttributePool.Isolate(_key);
        ZoombiniAttributePool impossibleToSelect = this._zoombiniAttributePool.Isolate(this._key);

        bool switcherValid = false;
        // The switcher is a trait held by exactly one member of the key pool, from a different
        // category than the key. Otherwise a random trait of that pool is used.
        while (!switcherValid && impossibleToSelect.TraitTotal != 0) {
            AttributeInfo possibleSwitcher = impossibleToSelect.GetRandomTrait();
            int count = impossibleToSelect.GetSetCount(possibleSwitcher);

            if (count != -1 && count == 1 && this._key.attributeValue != possibleSwitcher.attributeValue) {
                _switcher = possibleSwitcher;
                switcherValid = true;
            } else {
                impossibleToSelect.RemoveAttributeInfo(possibleSwitcher);
            }
        }

        if(!switcherValid){
            impossibleToSelect = this._zoombiniAttributePool.Isolate(this._key);
            _switcher = impossibleToSelect.GetRandomTrait();
        }

        //
        // Switcher Zoombini
        //
        impossibleToSelect = this._zoombiniAttributePool.Isolate(this._key);
        // Isolating by the key and then by the switcher narrows the pool to the zoombinis the
        // switcher zoombini is drawn from at random.
        impossibleToSelect = impossibleToSelect.Isolate(this._switcher);
        List<Zoombini> foundZoombinis = impossibleToSelect.GetZoombinis();
        int foundIndex = UnityEngine.Random.Range(0, foundZoombinis.Count);
        _switcherZoombini = foundZoombinis[foundIndex];

        //
        // Helper
        //
        ZoombiniAttributePool keySetPool = this._zoombiniAttributePool.Isolate(this._key);

        bool helperFound = false;

        // With a single member in the key pool the helper is an absent trait. Otherwise it is a
        // random trait from that pool whose value differs from the switcher zoombini's value in
        // the same category.
        if (keySetPool.SetTotal == 1) {
            _helper = keySetPool.GetRandomAbsentTrait();
            helperFound = true;
        } else {
            while (!helperFound && keySetPool.TraitTotal > 0) {
                AttributeInfo possibleHelper = keySetPool.GetRandomTrait();
                int helperValue = this._switcherZoombini.GetTraitValue( (ZoombiniAttributes) possibleHelper.attributeValue);

                if(possibleHelper.traitValue != helperValue){
                    _helper = possibleHelper;
                    helperFound = true;
                }
                else {
                    keySetPool.RemoveAttributeInfo(possibleHelper);
                }
            }
        }

        if (!helperFound) {
            Debug.LogError ("Uh Oh! Helper unable to be found.");
            _helper = this._zoombiniAttributePool.Isolate(this._key).GetRandomAbsentTrait();
        }

        //
        // Vulnerable
        //
        ZoombiniAttributePool keyAndSwitcherPool = this._zoombiniAttributePool.Isolate(this._key);

        // With two or fewer in the key pool the vulnerable trait is an absent one. Otherwise a
        // candidate is accepted once any member of the key-and-helper set has a different value
        // for it; an empty helper set accepts none and leads to the fallback.
        if (keyAndSwitcherPool.SetTotal <= 2) {
            _vulnerable = keyAndSwitcherPool.GetRandomAbsentTrait();
        } else {
            keySetPool = isolation.Isolate(_helper);
            List<Zoombini> helperSet = keySetPool.GetZoombinis();

            bool vulnerableFound = false;
            while (!vulnerableFound && keyAndSwitcherPool.TraitTotal != 0) {
                _vulnerable = keyAndSwitcherPool.GetRandomTrait(this._switcherZoombini);

                foreach (Zoombini helperMember in helperSet) {
                    int helperValue = helperMember.GetTraitValue( (ZoombiniAttributes) _vulnerable.attributeValue);

                    if(_vulnerable.traitValue != helperValue){
                        vulnerableFound = true;
                        break;
                    }
                }

                if (!vulnerableFound) {
                    keyAndSwitcherPool.RemoveAttributeInfo(_vulnerable);
                }
            }

            if (!vulnerableFound) {
                _vulnerable = isolation.GetRandomAbsentTrait();
                vulnerableFound = true;
            }
        }
        //
        // ALTS
        //
        ZoombiniAttributePool altsPool = this._zoombiniAttributePool.Filter(_key);
        // The same alt search as template one, over the pool filtered by the key: the two most
        // common values below half in one random category.
        List<ZoombiniAttributes> attributesToCheck = new List<ZoombiniAttributes>(new ZoombiniAttributes[]{ ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES });
        bool alt1Alt2Valid  = false;
        float half = (altsPool.SetTotal / 2f) + 1f;

        while(!alt1Alt2Valid && attributesToCheck.Count > 0){

            //Grab a category to check
            int index = UnityEngine.Random.Range(0, attributesToCheck.Count);
            ZoombiniAttributes randomAttribute = attributesToCheck[index];

            //look at all attribute sets for this category
            List<AttributeInfo> possibleAttributes = new List<AttributeInfo>();
            for(int i = 0; i < 5; i++){
                AttributeInfo tempAttribute = new AttributeInfo((int) randomAttribute, i);
                int count = altsPool.GetSetCount(tempAttribute);

                //Remove impossible alts
                if(count != -1 && count < half){
                    //Make sure that the Alts are ordered by which is the least common
                    if(possibleAttributes.Count != 0){
                        for(int j = 0; j < possibleAttributes.Count; j++){
                            int otherCount = altsPool.GetSetCount( possibleAttributes[j] );
                            if( count > otherCount ){
                                possibleAttributes.Insert(j, tempAttribute);
                                break;
                            }
                            else {
                                if(j == (possibleAttributes.Count - 1)){
                                    possibleAttributes.Add(tempAttribute);
                                    break;
                                }
                            }
                        }
                    }
                    else{
                        possibleAttributes.Add(tempAttribute);
                    }
                }
            }

            //Attributes maybe Alt1 and Alt2?
            if(possibleAttributes.Count >= 2){
                _alt1 = possibleAttributes[0];
                _alt2 = possibleAttributes[1];
                alt1Alt2Valid = true;
                break;
            }
            //Choose a new category
            else{
                attributesToCheck.Remove(randomAttribute);
            }
        }
        
        //If we couldn't find anything, then who cares what Alt1 and Alt2 are!
        if(!alt1Alt2Valid){
            altsPool = this._zoombiniAttributePool.Filter(_key);
            _alt1 = altsPool.GetRandomAbsentTrait();
            _alt2 = altsPool.GetRandomTrait();
            if(_alt2.attributeValue == -1 || _alt2.traitValue == -1){
                _alt2 = altsPool.GetRandomAbsentTrait();
            }
        }

        this._grid.LoadGrid(level);
    }

    /// <summary>
    /// Follows template 2a with three differences. The switcher is searched in the pool filtered by
    /// the key rather than isolated by it. The helper is any trait of the key pool. The vulnerable
    /// search first removes the helper from its candidates.
    /// </summary>
    private void SetupTemplateTwoB(BubblewonderAbyssGridData level) {
        //
        // Grabbing Key Trait
        //
        ZoombiniAttributePool pool = new ZoombiniAttributePool(this._zoombiniAttributePool);
        bool success = false;

        while (!success && pool.TraitTotal != 0) {
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);
            float otherCount = pool.SetTotal - count;

            if (count != -1 && count > 2 && otherCount > 1) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        //
        // Key Trait Fallback
        //
        pool = new ZoombiniAttributePool(this._zoombiniAttributePool);

        while (!success && pool.TraitTotal != 0) {
            
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);

            if (count != -1 && count > 2) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        //
        // One More Fallback
        //
        pool = new ZoombiniAttributePool(this._zoombiniAttributePool);

        while (!success && pool.TraitTotal != 0) {
            
            AttributeInfo possibleKeyInfo = pool.GetRandomTrait();
            int count = pool.GetSetCount(possibleKeyInfo);

            if (count != -1 && count > 0) {
                _key = possibleKeyInfo;
                success = true;
            } else {
                pool.RemoveAttributeInfo(possibleKeyInfo);
            }
        }

        // The pool isolated by the key is kept for the helper set and the vulnerable fallback
        // further down.
        pool = this._zoombiniAttributePool.Isolate(_key);
        if (!success) {
            Debug.LogError("Should have found something.");
        }

        //
        // Switcher Trait
        //
        ZoombiniAttributePool impossibleToSelect = this._zoombiniAttributePool.Filter(_key);

        bool switcherValid = false;
        while (!switcherValid && impossibleToSelect.TraitTotal != 0) {
            AttributeInfo possibleSwitcher = impossibleToSelect.GetRandomTrait();
            int count = impossibleToSelect.GetSetCount(possibleSwitcher);

            if (count != -1 && count == 1 && this._key.attributeValue != possibleSwitcher.attributeValue) {
                _switcher = possibleSwitcher;
                switcherValid = true;
            } else {
                impossibleToSelect.RemoveAttributeInfo(possibleSwitcher);
            }
        }

        if(!switcherValid){
            impossibleToSelect = this._zoombiniAttributePool.Isolate(this._key);
            _switcher = impossibleToSelect.GetRandomTrait();
        }

        //
        // Helper
        //
        ZoombiniAttributePool keySetPool = this._zoombiniAttributePool.Isolate(this._key);

        // A key pool of one member gets an absent helper. Otherwise any trait of the key pool is
        // used, with no check against a switcher zoombini.
        if(keySetPool.SetTotal == 1){
            _helper = keySetPool.GetRandomAbsentTrait();
        }
        else{
            _helper = keySetPool.GetRandomTrait();
        }


        //
        // Vulnerable
        //
        ZoombiniAttributePool keyAndSwitcherPool = this._zoombiniAttributePool.Isolate(this._key);
        if(keyAndSwitcherPool.SetTotal == 1){
            _vulnerable = keyAndSwitcherPool.GetRandomAbsentTrait();
        }
        else{
            keyAndSwitcherPool.RemoveAttributeInfo(_helper);
            keySetPool = pool.Isolate(_helper);
            List<Zoombini> helperSet = keySetPool.GetZoombinis();


            bool vulnerableFound = false;
            while(!vulnerableFound && keyAndSwitcherPool.TraitTotal != 0){
                _vulnerable = keyAndSwitcherPool.GetRandomTrait();

                foreach (Zoombini helperMember in helperSet) {
                    int helperValue = helperMember.GetTraitValue( (ZoombiniAttributes) _vulnerable.attributeValue);

                    if(_vulnerable.traitValue != helperValue){
                        vulnerableFound = true;
                        break;
                    }
                }

                if(!vulnerableFound){
                    keyAndSwitcherPool.RemoveAttributeInfo(_vulnerable);
                }
            }
            if(!vulnerableFound){
                _vulnerable = pool.GetRandomAbsentTrait();
                vulnerableFound = true;
            }
        }


        //
        // ALTS
        //
        ZoombiniAttributePool altsPool = this._zoombiniAttributePool.Filter(_key);
        List<ZoombiniAttributes> attributesToCheck = new List<ZoombiniAttributes>(new ZoombiniAttributes[]{ ZoombiniAttributes.HAIR, ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET, ZoombiniAttributes.EYES });
        bool alt1Alt2Valid  = false;
        float half = (altsPool.SetTotal / 2f) + 1f;


        while(!alt1Alt2Valid && attributesToCheck.Count > 0){

            //Grab a category to check
            int index = UnityEngine.Random.Range(0, attributesToCheck.Count);
            ZoombiniAttributes randomAttribute = attributesToCheck[index];

            //look at all attribute sets for this category
            List<AttributeInfo> possibleAttributes = new List<AttributeInfo>();
            for(int i = 0; i < 5; i++){
                AttributeInfo tempAttribute = new AttributeInfo((int) randomAttribute, i);
                int count = altsPool.GetSetCount(tempAttribute);

                //Remove impossible alts
                if(count != -1 && count < half){
                    //Make sure that the Alts are ordered by which is the least common
                    if(possibleAttributes.Count != 0){
                        for(int j = 0; j < possibleAttributes.Count; j++){
                            int otherCount = altsPool.GetSetCount( possibleAttributes[j] );
                            if( count > otherCount ){
                                possibleAttributes.Insert(j, tempAttribute);
                                break;
                            }
                            else {
                                if(j == (possibleAttributes.Count - 1)){
                                    possibleAttributes.Add(tempAttribute);
                                    break;
                                }
                            }
                        }
                    }
                    else{
                        possibleAttributes.Add(tempAttribute);
                    }
                }
            }

            //Attributes maybe Alt1 and Alt2?
            if(possibleAttributes.Count >= 2){
                _alt1 = possibleAttributes[0];
                _alt2 = possibleAttributes[1];
                alt1Alt2Valid = true;
                break;
            }
            //Choose a new category
            else{
                attributesToCheck.Remove(randomAttribute);
            }
        }
        
        //If we couldn't find anything, then who cares what Alt1 and Alt2 are!
        if(!alt1Alt2Valid){
            // This fallback does not retry alt2 when the random pick returns -1.
            altsPool = this._zoombiniAttributePool.Filter(_key);
            _alt1 = altsPool.GetRandomAbsentTrait();
            _alt2 = altsPool.GetRandomTrait();
        }

        this._grid.LoadGrid(level);
    }

    /// <summary>
    /// Picks releaser, trigger, hero and pivot, each owned by a different randomly chosen zoombini
    /// that is then taken out of the pool. Then it splits the rest by the NL trait and finds NA
    /// traits absent from that group. With under 4 zoombinis, or when a role cannot be found, it
    /// switches to one of the fallback grid sets.
    /// </summary>
    private void SetupTemplateThree(BubblewonderAbyssGridData level) {
        if(this._zoombinis.Count < 4){
            Template3SuperSimpleSetup();
            return;
        }

        // The releaser is the least common trait of the whole pool; one zoombini holding it is
        // removed, and the following steps use the returned pool.
        this._releaser = this._zoombiniAttributePool.GetLeastCommonTrait();
        List<Zoombini> zoombinisWithReleaserTrait = this._zoombiniAttributePool.GetZoombinisWithTrait(this._releaser);

        int index = UnityEngine.Random.Range(0, zoombinisWithReleaserTrait.Count);
        Zoombini releaserZoombini = zoombinisWithReleaserTrait[index];
        ZoombiniAttributePool pool = this._zoombiniAttributePool.RemoveZoombini(releaserZoombini);


        ZoombiniAttributePool leastCheck = new ZoombiniAttributePool(pool);
        bool triggerFound = false;

        // Trigger and hero are each the least common remaining trait whose value differs from the
        // releaser zoombini's value in that category. Rejected traits are removed, so the loop
        // ends once the copy runs out of traits.
        while(leastCheck.TraitTotal != 0 && !triggerFound){
            AttributeInfo possibleTrigger = leastCheck.GetLeastCommonTrait();
            int value = releaserZoombini.GetTraitValue( (ZoombiniAttributes) possibleTrigger.attributeValue);

            if(value != possibleTrigger.traitValue){
                this._trigger = possibleTrigger;
                triggerFound = true;
            }
            else{
                leastCheck.RemoveAttributeInfo(possibleTrigger);
            }
        }
        if(!triggerFound){
            Template3SuperSimpleSetup();
            return;
        }


        zoombinisWithReleaserTrait = pool.GetZoombinisWithTrait(this._trigger);
        index = UnityEngine.Random.Range(0, zoombinisWithReleaserTrait.Count);
        Zoombini triggerZoombini = zoombinisWithReleaserTrait[index];
        pool = pool.RemoveZoombini(triggerZoombini);

        leastCheck = new ZoombiniAttributePool(pool);
        bool heroFound = false;

        while(leastCheck.TraitTotal != 0 && !heroFound){

            AttributeInfo possibleHero = leastCheck.GetLeastCommonTrait();
            int value = releaserZoombini.GetTraitValue( (ZoombiniAttributes) possibleHero.attributeValue);

            if(value != possibleHero.traitValue){
                this._hero = possibleHero;
                heroFound = true;
            }
            else{
                leastCheck.RemoveAttributeInfo(possibleHero);
            }
        }
        if(!heroFound){
            Template3SuperSimpleSetup();
            return;
        }


        zoombinisWithReleaserTrait = pool.GetZoombinisWithTrait(this._hero);
        index = UnityEngine.Random.Range(0, zoombinisWithReleaserTrait.Count);
        Zoombini heroZoombini = zoombinisWithReleaserTrait[index];
        pool = pool.RemoveZoombini(heroZoombini);


        // If no traits remain after the hero, the simplified grids are used, keeping the roles
        // already chosen.
        if(pool.TraitTotal == 0){
            this.Template3SimplifiedSetupConclusion();
            return;
        }
        this._pivot = pool.GetRandomTrait();
        zoombinisWithReleaserTrait = pool.GetZoombinisWithTrait(this._pivot);

        index = UnityEngine.Random.Range(0, zoombinisWithReleaserTrait.Count);
        Zoombini pivotZoombini = zoombinisWithReleaserTrait[index];
        pool = pool.RemoveZoombini(pivotZoombini);


        // Integer division rounds toward zero, so this is the largest count of the form 3k + 1 up
        // to SetTotal. 8 left gives 1 + 3 × 2 = 7 staying and 1 free to leave; 5 gives 4 and 1; 1
        // gives 1 and 0.
        int mustStayBehindCount = 1 + (3 * ((pool.SetTotal - 1) / 3)); //Note: divsion will remove any remainder;
        int canLeaveCount = pool.SetTotal - mustStayBehindCount;

        ZoombiniAttributePool howCheckTrait = new ZoombiniAttributePool(pool);
        bool nlFound = false;

        while(howCheckTrait.TraitTotal != 0 && !nlFound){
            AttributeInfo howPossibleCheckTrait = howCheckTrait.GetRandomTrait();
            int count = howCheckTrait.GetTraitOccurances(howPossibleCheckTrait.attributeValue, howPossibleCheckTrait.traitValue);
            int absentCount = howCheckTrait.SetTotal - count;

            // The NL trait must be absent from at least as many zoombinis as may leave.
            if(absentCount >= canLeaveCount){
                this._nl = howPossibleCheckTrait;
                nlFound = true;
            }
            else{
                howCheckTrait.RemoveAttributeInfo(howPossibleCheckTrait);
            }
        }
        if(!nlFound){
            this.Template3SimplifiedSetupConclusion();
            return;
        }

        
        List<Zoombini> howWithTrait = pool.GetZoombinisWithTrait(this._nl);
        ZoombiniAttributePool howPool = new ZoombiniAttributePool(howWithTrait);
        pool = pool.RemoveZoombini(howWithTrait);
        // Random zoombinis move from the rest into the NL group until its size is one more than a
        // multiple of 3, or the rest runs out. A group of 2 takes 2 more to reach 4.
        while((howPool.SetTotal % 3) != 1 && pool.SetTotal != 0){
            Zoombini extra = pool.GetRandomZoombini();
            pool = pool.RemoveZoombini(extra);
            howPool.Add(extra);
        }


        bool na1Found = false;
        ZoombiniAttributePool na1Pool = new ZoombiniAttributePool(pool);

        foreach (Zoombini xac in na1Pool.GetZoombinis()) {
            Debug.Log (Zoombini.GetZoombiniDescription(xac));
        }
        // NA1 is a trait from the remaining zoombinis that no NL-group member has. The fallback is
        // an absent trait of the NL group; if that group has none, the simplified grids are used.
        while(na1Pool.TraitTotal != 0 && !na1Found){
            AttributeInfo noClueWhy = na1Pool.GetRandomTrait();
            int count = howPool.GetTraitOccurances(noClueWhy.attributeValue, noClueWhy.traitValue);

            if(count == 0){
                this._na1 = noClueWhy;
                na1Found = true;
            }
            else{
                na1Pool.RemoveAttributeInfo(noClueWhy);
            }
        }
        if(!na1Found){
            if(howPool.AbsentTotal != 0){
                this._na1 = howPool.GetRandomAbsentTrait();
            }
            else{
                this.Template3SimplifiedSetupConclusion();
                return;
            }
        }


        bool na2Found = false;
        ZoombiniAttributePool na2Pool = new ZoombiniAttributePool(pool);
        // NA2 is searched the same way with NA1 removed; if none is found, NA2 repeats NA1.
        na2Pool.RemoveAttributeInfo(_na1);

        while(na2Pool.TraitTotal != 0 && !na2Found){
            AttributeInfo noClueWhy = na2Pool.GetRandomTrait();
            int count = howPool.GetTraitOccurances(noClueWhy.attributeValue, noClueWhy.traitValue);

            if(count == 0){
                this._na2 = noClueWhy;
                na2Found = true;
            }
            else{
                na2Pool.RemoveAttributeInfo(noClueWhy);
            }
        }
        if(!na2Found){
            this._na2 = this._na1;
        }

        // Distractors are random possible traits, not tied to any zoombini.
        this._distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
		this._distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();

        this._grid.LoadGrid(level);
    }

    /// <summary>
    /// Fallback for template 3 that fills every role and loads a grid from the basic set. Only
    /// hero, releaser and trigger depend on the zoombinis.
    /// </summary>
    private void Template3SuperSimpleSetup() {

        ZoombiniAttributePool leastCheck = new ZoombiniAttributePool(this._zoombiniAttributePool);
        bool heroFound = false;

        while(leastCheck.TraitTotal != 0 && !heroFound){

            AttributeInfo possibleHero = leastCheck.GetRandomTrait();
            List<Zoombini> attributeZoombinis = leastCheck.GetZoombinisWithTrait(possibleHero);

            // The hero must be a trait that not every zoombini has. If every trait is shared by
            // all, it becomes an absent trait.
            if(attributeZoombinis.Count != leastCheck.SetTotal){
                this._hero = possibleHero;
                heroFound = true;
            }
            else{
                leastCheck.RemoveAttributeInfo(possibleHero);
            }
        }
        if(!heroFound){
            this._hero = leastCheck.GetRandomAbsentTrait();
        }


        leastCheck = new ZoombiniAttributePool(this._zoombiniAttributePool);


        // Zoombinis with the hero trait are removed, and a random zoombini from the rest is chosen
        // by a random trait it holds.
        List<Zoombini> heroZoombinis = leastCheck.GetZoombinisWithTrait(this._hero);

        leastCheck = leastCheck.RemoveZoombini(heroZoombinis);

        AttributeInfo triggerCandidate = leastCheck.GetRandomTrait();
        List<Zoombini> selectZoombinis = leastCheck.GetZoombinisWithTrait(triggerCandidate);
        int selectedIndex = UnityEngine.Random.Range(0, selectZoombinis.Count);
        Zoombini selectedHero = selectZoombinis[selectedIndex];

        leastCheck = leastCheck.RemoveZoombini(selectedHero);
        // The releaser is that zoombini's least common trait measured against the others. It is
        // then added back so that the trigger is a trait absent from every non-hero zoombini.
        this._releaser = leastCheck.GetLeastCommonTrait(selectedHero);

        leastCheck.Add(selectedHero);

        this._trigger = leastCheck.GetRandomAbsentTrait();

        this._nl = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._na1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._na2 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._pivot = ZoombiniAttributePool.GetRandomPossibleTrait();

        BubblewonderAbyssGridData[] templateThreeAnswerGrids = LoadTemplate3AlternateGrid(LEVEL_FOUR_BASIC_GRIDS);
        int alternateLevelGridCount = templateThreeAnswerGrids.Length;
        int randomIndex = UnityEngine.Random.Range(0, alternateLevelGridCount);
        _grid.LoadGrid(templateThreeAnswerGrids[randomIndex]);
    }

    /// <summary>
    /// Gives the later template 3 roles random possible traits and loads a grid from the simplified
    /// set; roles already set keep their values.
    /// </summary>
    private void Template3SimplifiedSetupConclusion() {

        this._nl = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._na1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._na2 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._distractor1 = ZoombiniAttributePool.GetRandomPossibleTrait();
        this._distractor2 = ZoombiniAttributePool.GetRandomPossibleTrait();

        BubblewonderAbyssGridData[] templateThreeAnswerGrids = LoadTemplate3AlternateGrid(LEVEL_FOUR_SIMPLIFIED_CONCLUSION_GRIDS);
        int alternateLevelGridCount = templateThreeAnswerGrids.Length;
        int randomIndex = UnityEngine.Random.Range(0, alternateLevelGridCount);
        _grid.LoadGrid(templateThreeAnswerGrids[randomIndex]);
    }

    #endregion Level Setup

    #region Grid Setting

    /// <summary>
    /// Each role goes to a static setter on BubblewonderAbyssGrid, and a log string is built with
    /// the enum name and a trait index counted from 1: HAIR with trait value 2 gives "KEY=HAIR_3".
    /// </summary>
    private void SetTemplate1GridValues() {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)this._key.attributeValue, this._key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)this._alt1.attributeValue, this._alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)this._alt2.attributeValue, this._alt2.traitValue);
        this._extraSolutionAttributes = new List<String>();
        this._extraSolutionAttributes.Add("KEY=" + (ZoombiniAttributes)this._key.attributeValue + "_" + (this._key.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT1=" + (ZoombiniAttributes)this._alt1.attributeValue + "_" + (this._alt1.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT2=" + (ZoombiniAttributes)this._alt2.attributeValue + "_" + (this._alt2.traitValue + 1));
    }

    /// <summary>
    /// Templates 2a and 2b push the same six roles and log strings.
    /// </summary>
    private void SetTemplate2AGridValues() {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)this._key.attributeValue, this._key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)this._alt1.attributeValue, this._alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)this._alt2.attributeValue, this._alt2.traitValue);
        BubblewonderAbyssGrid.SetSwitcher((ZoombiniAttributes)this._switcher.attributeValue, this._switcher.traitValue);
        BubblewonderAbyssGrid.SetHelper((ZoombiniAttributes)this._helper.attributeValue, this._helper.traitValue);
        BubblewonderAbyssGrid.SetVulnerable((ZoombiniAttributes)this._vulnerable.attributeValue, this._vulnerable.traitValue);
        this._extraSolutionAttributes = new List<String>();
        this._extraSolutionAttributes.Add("KEY=" + (ZoombiniAttributes)this._key.attributeValue + "_" + (this._key.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT1=" + (ZoombiniAttributes)this._alt1.attributeValue + "_" + (this._alt1.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT2=" + (ZoombiniAttributes)this._alt2.attributeValue + "_" + (this._alt2.traitValue + 1));
        this._extraSolutionAttributes.Add("SWITCHER=" + (ZoombiniAttributes)this._switcher.attributeValue + "_" + (this._switcher.traitValue + 1));
        this._extraSolutionAttributes.Add("HELPER=" + (ZoombiniAttributes)this._helper.attributeValue + "_" + (this._helper.traitValue + 1));
        this._extraSolutionAttributes.Add("VULNERABLE=" + (ZoombiniAttributes)this._vulnerable.attributeValue + "_" + (this._vulnerable.traitValue + 1));
    }

    private void SetTemplate2BGridValues() {
        BubblewonderAbyssGrid.SetKey((ZoombiniAttributes)this._key.attributeValue, this._key.traitValue);
        BubblewonderAbyssGrid.SetAlt1((ZoombiniAttributes)this._alt1.attributeValue, this._alt1.traitValue);
        BubblewonderAbyssGrid.SetAlt2((ZoombiniAttributes)this._alt2.attributeValue, this._alt2.traitValue);
        BubblewonderAbyssGrid.SetSwitcher((ZoombiniAttributes)this._switcher.attributeValue, this._switcher.traitValue);
        BubblewonderAbyssGrid.SetHelper((ZoombiniAttributes)this._helper.attributeValue, this._helper.traitValue);
        BubblewonderAbyssGrid.SetVulnerable((ZoombiniAttributes)this._vulnerable.attributeValue, this._vulnerable.traitValue);
        this._extraSolutionAttributes = new List<String>();
        this._extraSolutionAttributes.Add("KEY=" + (ZoombiniAttributes)this._key.attributeValue + "_" + (this._key.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT1=" + (ZoombiniAttributes)this._alt1.attributeValue + "_" + (this._alt1.traitValue + 1));
        this._extraSolutionAttributes.Add("ALT2=" + (ZoombiniAttributes)this._alt2.attributeValue + "_" + (this._alt2.traitValue + 1));
        this._extraSolutionAttributes.Add("SWITCHER=" + (ZoombiniAttributes)this._switcher.attributeValue + "_" + (this._switcher.traitValue + 1));
        this._extraSolutionAttributes.Add("HELPER=" + (ZoombiniAttributes)this._helper.attributeValue + "_" + (this._helper.traitValue + 1));
        this._extraSolutionAttributes.Add("VULNERABLE=" + (ZoombiniAttributes)this._vulnerable.attributeValue + "_" + (this._vulnerable.traitValue + 1));
    }

    /// <summary>
    /// Template 3 pushes nine roles; the fallback setups give every one a value before this runs.
    /// </summary>
    private void SetTemplate3GridValues() {
        BubblewonderAbyssGrid.SetHero((ZoombiniAttributes)this._hero.attributeValue, this._hero.traitValue);
        BubblewonderAbyssGrid.SetTrigger((ZoombiniAttributes)this._trigger.attributeValue, this._trigger.traitValue);
        BubblewonderAbyssGrid.SetReleaser((ZoombiniAttributes)this._releaser.attributeValue, this._releaser.traitValue);
        BubblewonderAbyssGrid.SetPivot((ZoombiniAttributes)this._pivot.attributeValue, this._pivot.traitValue);
        BubblewonderAbyssGrid.SetNL((ZoombiniAttributes)this._nl.attributeValue, this._nl.traitValue);
        BubblewonderAbyssGrid.SetNA1((ZoombiniAttributes)this._na1.attributeValue, this._na1.traitValue);
        BubblewonderAbyssGrid.SetNA2((ZoombiniAttributes)this._na2.attributeValue, this._na2.traitValue);
        BubblewonderAbyssGrid.SetDistractor1((ZoombiniAttributes)this._distractor1.attributeValue, this._distractor1.traitValue);
        BubblewonderAbyssGrid.SetDistractor2((ZoombiniAttributes)this._distractor2.attributeValue, this._distractor2.traitValue);
        this._extraSolutionAttributes = new List<String>();
        this._extraSolutionAttributes.Add("HERO=" + (ZoombiniAttributes)this._hero.attributeValue + "_" + (this._hero.traitValue + 1));
        this._extraSolutionAttributes.Add("TRIGGER=" + (ZoombiniAttributes)this._trigger.attributeValue + "_" + (this._trigger.traitValue + 1));
        this._extraSolutionAttributes.Add("RELEASER=" + (ZoombiniAttributes)this._releaser.attributeValue + "_" + (this._releaser.traitValue + 1));
        this._extraSolutionAttributes.Add("PIVOT=" + (ZoombiniAttributes)this._pivot.attributeValue + "_" + (this._pivot.traitValue + 1));
        this._extraSolutionAttributes.Add("NL=" + (ZoombiniAttributes)this._nl.attributeValue + "_" + (this._nl.traitValue + 1));
        this._extraSolutionAttributes.Add("NA1=" + (ZoombiniAttributes)this._na1.attributeValue + "_" + (this._na1.traitValue + 1));
        this._extraSolutionAttributes.Add("NA2=" + (ZoombiniAttributes)this._na2.attributeValue + "_" + (this._na2.traitValue + 1));
        this._extraSolutionAttributes.Add("DISTRACTOR1=" + (ZoombiniAttributes)this._distractor1.attributeValue + "_" + (this._distractor1.traitValue + 1));
        this._extraSolutionAttributes.Add("DISTRACTOR2=" + (ZoombiniAttributes)this._distractor2.attributeValue + "_" + (this._distractor2.traitValue + 1));
    }

    #endregion Grid Setting

    #endregion Level Loading

    #region Mutation

    /// <summary>
    /// Runs at most once. Zoombinis still in _zoombinis after OnHUDArrow did not reach the exit;
    /// their ids go to PuzzleDone, and an empty list logs the reason as all moved.
    /// </summary>
    private void ExitPuzzle() {
        if (_puzzleExited) {
            return;
        }
        _puzzleExited = true;

        List<int> leavingZoombinis = new List<int>();

        foreach (ZoombiniController zc in _zoombinis) {
            leavingZoombinis.Add(zc.Data.id);
        }

        ZMBLogData puzzleExitLog = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
        if (leavingZoombinis.Count == 0)
        {
            puzzleExitLog.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
        }
        else
        {
            puzzleExitLog.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
        }
        // Example: 8 arrived, 2 fell, 5 walked into the exit: departing 5, left behind 6 - 5 = 1,
        // ejected 8 - 6 = 2.
        puzzleExitLog.eventData["numZoombinisDeparting"] = this._successfulZoombinis.Count.ToString();
        puzzleExitLog.eventData["leftBehindCount"] = (this._zoombiniCount - this._successfulZoombinis.Count).ToString();
        puzzleExitLog.eventData["ejectedCount"] = (this._arrivalCount - this._zoombiniCount).ToString();
        
        MainController.Instance.DataArcadeLog(puzzleExitLog);
        DataManager.Instance.PuzzleDone(leavingZoombinis);
    }

    /// <summary>
    /// Logs a quit. In practice mode, or while any zoombini that has not fallen is still short of
    /// the exit, it logs nothing departing. Otherwise the reason is chosen from the successful and
    /// finished counts.
    /// </summary>
    public override void LogLocationQuit(bool appQuit = false) {
        base.LogLocationQuit(appQuit);

        // Landed exits are subtracted from the zoombinis that have not fallen; a positive result
        // means some are still out on the grid or waiting.
        int totalZoombinisLeavingRocks = this._zoombiniCount - this._finishedCount;

        if (DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE ||
            totalZoombinisLeavingRocks > 0) {
            ZMBLogData exitLog = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            exitLog.eventData["numZoombinisDeparting"] = "0";
            exitLog.eventData["leftBehindCount"] = this._zoombiniCount.ToString();
            exitLog.eventData["ejectedCount"] = (this._arrivalCount - this._zoombiniCount).ToString();
            exitLog.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
            if (appQuit)
            {
                exitLog.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
            }

            MainController.Instance.DataArcadeLog(exitLog);
        } else {
            ZMBLogData exitLog = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
            // All moved requires every arrival to have finished the exit walk; no landed exits at
            // all counts as all ejected.
            if (this._successfulZoombinis.Count == this._arrivalCount) {
                exitLog.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
            } else if (_finishedCount == 0) {
                exitLog.eventData["reason"] = ZMBLogExitReason.ALL_EJECTED.ToString();
            } else {
                exitLog.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
            }
            exitLog.eventData["numZoombinisDeparting"] = this._finishedCount.ToString();
            exitLog.eventData["leftBehindCount"] = (this._zoombiniCount - this._finishedCount).ToString();
            exitLog.eventData["ejectedCount"] = (this._arrivalCount - this._zoombiniCount).ToString();

            MainController.Instance.DataArcadeLog(exitLog);
        }
    }

    #endregion Mutation

    #region Event Responses

    /// <summary>
    /// Called by the bubble's pop animation. It queues the zoombini in the exit group, enables the
    /// HUD arrow, and counts the zoombini as successful only once its walk ends.
    /// </summary>
    private void MoveZoombiniToExit(ZoombiniController zc) {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34);

        _instance._exitGroup.AddToNextAvailable(zc);
        _instance._exitGroup.OneZoombiniMoveIntoPosition(zc);

        zc.zoombiniTweenComplete += () => {
            zc.SetOrientation(Orient.RIGHT);
            zc.ClearOnTweenCompleteEvent();

            this._successfulZoombinis.Add(zc);
            this.ZoombiniSucceeded();
        };

        HUDController.Instance.EnableArrow(true);
    }

    /// <summary>
    /// The zoombini stays undraggable until it stands in its new slot; the handler clears itself
    /// after one run.
    /// </summary>
    private void MoveZoombiniToUpperLeftGroup(ZoombiniController zc) {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34);
        zc.zoombiniTweenComplete += () => {
            zc.Draggable = true;
            zc.ClearOnTweenCompleteEvent();
        };
        _instance._upperLeftGroup.AddToNextAvailable(zc);
        _instance._upperLeftGroup.OneZoombiniMoveIntoPosition(zc);
    }

    private void MoveZoombiniToLowerRightGroup(ZoombiniController zc) {
        zc.PlayAnimation(ZoombiniAnimations.FRONT34);
        zc.zoombiniTweenComplete += () =>
        {
            zc.Draggable = true;
            zc.ClearOnTweenCompleteEvent();
        };
        _instance._lowerRightGroup.AddToNextAvailable(zc);
        _instance._lowerRightGroup.OneZoombiniMoveIntoPosition(zc);
    }

    /// <summary>
    /// Called after the collide animation. It stops tracking the bubble, destroys the zoombini and
    /// lowers the count the puzzle-end check compares with. The loop breaks right after Remove,
    /// before the enumerator can advance on the changed list.
    /// </summary>
    private void ZoombiniFellThroughGrid(ZoombiniController zc) {

        foreach (ZoombiniBubble zb in _instance._floatingZoombinis) {
            if (zb.zc == zc) {
                _instance._floatingZoombinis.Remove(zb);
                _instance._floatingZoombiniDestinations.Remove(zb);
                break;
            }
        }

        Destroy(zc.gameObject);
        _zoombiniCount--;
    }

    /// <summary>
    /// While some zoombinis are not yet through, each arrival has a 30% chance of a short
    /// celebration; the full one is started by FixedUpdate when the puzzle ends.
    /// </summary>
    private void ZoombiniSucceeded() {
        float resultChance = UnityEngine.Random.value;
        if (_successfulZoombinis.Count != _zoombinis.Count && resultChance < 0.3f) {
            CelebrationController.Instance.DoCelebration(_successfulZoombinis, true, 0.15f, 0.15f);
        }
    }

    /// <summary>
    /// Stops tracking the bubble and lowers _zoombiniCount, then logs the ejection at the bubble's
    /// destination cell.
    /// </summary>
    public static void ZoombiniFellIntoVoid(ZoombiniBubble zb)
    {
        zb.bubble.PlayVortexAnimation();

        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);
        _instance._zoombiniCount--;

        int dataArcadeDestination = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)zb.destination.x, (int)zb.destination.y);

        ZMBLogData ejectedLog = new ZMBLogData(ZMBLogEventType.ZOOMBINI_EJECTED);
        ejectedLog.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
        ejectedLog.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, _instance._zoombinis).ToString();
        ejectedLog.eventData["location"] = dataArcadeDestination.ToString();
        ejectedLog.eventData["reason"] = "Fall_" + dataArcadeDestination;
        ejectedLog.eventData["cohortID"] = zb.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(ejectedLog);
    }

    /// <summary>
    /// Called once the platform's bubble exists. It starts the matching bubble moving and records
    /// its first cell in the destinations map; Dictionary.Add throws if the bubble is already
    /// there.
    /// </summary>
    public static void ZoombiniLaunched(ZoombiniController zc, BubblewonderAbyssBubbleAnimationController bubbleAnimationController) {
        
        foreach (ZoombiniBubble zb in _instance._floatingZoombinis) {
            if (zb.zc == zc) {
                zb.moving = true;
                zb.bubble = bubbleAnimationController;
                _instance._floatingZoombiniDestinations.Add(zb, zb.coord);

                PuzzleTile tile = _instance._grid.GetTile (zb.coord);
				// This offset lets FixedUpdate recover the path point from the zoombini's position
				// on every tick.
				zb.offset = zc.transform.position - tile.transform.position;

				// Uses the same 2 minus row depth that FixedUpdate uses, and raises the bubble 10
				// units at the zoombini's depth.
				zc.transform.localPosition = new Vector3(zc.transform.localPosition.x, zc.transform.localPosition.y, 2f-zb.coord.y);
				zb.bubble.transform.position = new Vector3(zb.bubble.transform.position.x, zb.bubble.transform.position.y + 10f, zc.transform.position.z);
                bubbleAnimationController._orderInLayer = 0;
                bubbleAnimationController.UpdateLayerSorting();

                break;
            }
        }
    }

    /// <summary>
    /// Stops tracking the bubble, pops it and then walks the zoombini to the exit. It marks the
    /// area as Exit and counts a finished zoombini, then logs the move from its last cell.
    /// </summary>
    public static void ZoombiniLandedExit(ZoombiniBubble zb) {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToExit);
        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.Exit;
        _instance._finishedCount++;

        ZMBLogData exitLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
        exitLog.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
        exitLog.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, _instance._zoombinis).ToString();
        exitLog.eventData["previousLocation"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)zb.coord.x, (int)zb.coord.y).ToString();
        exitLog.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
        exitLog.eventData["cohortID"] = zb.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(exitLog);
    }

    /// <summary>
    /// Stops tracking the bubble, pops it, sends the zoombini to the upper-left group and marks
    /// that area so the next pickup uses the upper-left drag box.
    /// </summary>
    public static void ZoombiniLandedUpperLeft(ZoombiniBubble zb) {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortLayer();
        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToUpperLeftGroup);
        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.UpperLeft;

        ZMBLogData upperLeftLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
        upperLeftLog.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
        upperLeftLog.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, _instance._zoombinis).ToString();
        upperLeftLog.eventData["previousLocation"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)zb.coord.x, (int)zb.coord.y).ToString();
        upperLeftLog.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIS_WAIT_AREA1).ToString();
        upperLeftLog.eventData["cohortID"] = zb.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(upperLeftLog);
    }

    /// <summary>
    /// Same as the upper-left landing, but for the lower-right group and drag box.
    /// </summary>
    public static void ZoombiniLandedBottomRight(ZoombiniBubble zb) {
        _instance._floatingZoombinis.Remove(zb);
        _instance._floatingZoombiniDestinations.Remove(zb);

        zb.zc.ReturnToDefaultSortLayer();
        zb.zc.ReturnToDefaultSortOrder();
        zb.bubble.PlayPopAnimation(_instance.MoveZoombiniToLowerRightGroup);
        _instance._zoombiniLocation[zb.zc] = ZoombiniLocation.LowerRight;

        ZMBLogData lowerRightLog = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
        lowerRightLog.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
        lowerRightLog.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, _instance._zoombinis).ToString();
        lowerRightLog.eventData["previousLocation"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell((int)zb.coord.x, (int)zb.coord.y).ToString();
        lowerRightLog.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIS_WAIT_AREA2).ToString();
        lowerRightLog.eventData["cohortID"] = zb.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(lowerRightLog);
    }

    public static void ZoombiniCollided(ZoombiniBubble zb) {
        zb.bubble.PlayCollideAnimation(_instance.ZoombiniFellThroughGrid);
    }

    /// <summary>
    /// Static helpers that read fields through _instance, so they need a live controller.
    /// </summary>
    public static GameObject SpawnBubblePrefab()
    {
        GameObject result = (GameObject)Instantiate(_instance._bubblePrefab);
        return result;
    }
    
    public static CustomZoombiniAnimations GetCustomZoombiniAnimationSet()
    {
        return _instance._customBubblewonderZoombiniAnimations;
    }

    #endregion Event Responses
}
