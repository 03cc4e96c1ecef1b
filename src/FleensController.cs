using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FleensController : ModuleControllerBase
{
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	private const float kRunSpeed = 1100f;
	private const float kWalkSpeed = 600f;

	private const string kBaseAudioPath = "audio/Fleens/";
	private const string kTreeSpin = "FLETreespin";
	private const string kLastChase = "FLElastChase";
	private const string kBranchJump = "FLEbranchjump";
	private const string kPlatformJump = "FLEledgeJump";
	private const string kFleenLandHive = "FLEland_hive1";
	private const string kSwarmExplosion = "FLEswarm_explosion";
	private const string kFleenNotice = "FLEnotice{0:00}";

	[SerializeField]
	private GameObject _zoombiniSpawnPoint;
	private List<Zoombini> _zoombinis;
	private List<Fleen> _fleens;

	[SerializeField]
	private GameObject _fleensPrefab;

	[SerializeField]
	private DestinationGroup _zmbIntroSequenceGroup;

	[SerializeField]//DestinationGroup is made up of an arbitrary number of DestinationGroupSlot and acts as a container or bucket that is supposed to contain Zoombinis.
	private DestinationGroup _zmbIntroDestinationGroup;

	[SerializeField]
	private DestinationGroup _zmbChaseEndDestination;

	[SerializeField]
	private DestinationGroup _zmbMoveToTreeGroup;
	[SerializeField]
	private DestinationGroup _zmbMoveBehindTreeGroup;
	[SerializeField]
	private DestinationGroup _zmbMoveForwardTreeGroup;
	[SerializeField]
	private DestinationGroup _zmbMoveBeforeTreeGroup;

	[SerializeField]
	private DropTargetController _zmbPathDropTarget;

	[SerializeField]
	private DropTargetController _rearrangeDropTargetController;

	[SerializeField]
	private DestinationGroup _fleensPlatformPositions; //The place where you add Fleens who will jump off of the platform.

	[SerializeField]
	private DestinationGroup _fleensCliffPositions;  //The place where you add Fleens who will jump off of the cliff.

	[SerializeField]
	private DestinationGroup _fleensBeeBranchPositions;  //The place where you add Fleens who will shake the branch and release the bees.

	[SerializeField]
	private DestinationGroup _fleensChaseEndPosition;

	[SerializeField]
	private DestinationGroup _fleensMoveToTreeGroup;

	[SerializeField]
	private DestinationGroup _fleensMoveBehindTreeGroup;

	[SerializeField]
	private DestinationGroup _fleensMoveForwardTreeGroup;

	[SerializeField]
	private DestinationGroup _fleensMoveBeforeTreeGroup;

	[SerializeField]
	private DestinationGroup _fleensRunFromBeesGroup1;

	[SerializeField]
	private DestinationGroup _fleensRunFromBeesGroup2;

	[SerializeField]
	private DestinationGroup _fleensRunOffScreenGroup;

	[SerializeField]
	private DestinationGroup _zmbExitGroupFromTree;

	[SerializeField]
	private DestinationGroup _zmbExitGroupFromIntro;

	[SerializeField]
	private FleensBeehiveController _beeHiveBranch;

	[SerializeField]
	private FleensChaseBlurController _blurController;

	[SerializeField]//Which zombini is chasing which Fleen?
	private Dictionary<Zoombini,FleenController> _zmbFleenMatch; //This is for matching zoombinis to fleens in 1-1.

	[SerializeField]
	CustomZoombiniAnimations _fleensCustomAnimations;//For Zoombinis fallen in custom Animations on the Fleens.

	private int _levelTwoSlotsToRemove = 2;
	private SecondaryAudioSource _lastWalkingSrc;

	private readonly List<string> kFleenHeadHits = new List<string>{
		"FLEheadhit01",
		"FLEheadhit02",
		"FLEhit01",
		"FLEhit02",
		"FLEhit03",
		"FLEhit04",
		"FLEhit05",
		"FLEhit06",
		"FLEhit07",
		"FLEhit08",
		"FLEhit09",
		"FLEhit10",
		"FLEhit11",
		"FLEhit12",
		"FLEhit13",
		"FLEhit14",
		"FLEhit15"
	};

	private readonly List<List<string>> _fleensWalkingSFX = new List<List<string>>{
		new List<string>{//bouncyLegs
			"FLEboots1",
			"FLEboots2"
		},
		new List<string>{//squishyLegs
			"FLEheels1",
			"FLEheels2"
		},
		new List<string>{//roboLegs
			"FLErocket1",
			"FLErocket2"
		},
		new List<string>{//heavyLegs
			"FLEtank1",
			"FLEtank2"
		},
		new List<string>{//motorLegs
			"FLEmotorcycle1",
			"FLEmotorcycle2"
		}
	};
	
	private bool hasClickedArrow;

	[SerializeField]
	private GameObject _fleenDropStart;

	private ZoombiniController _currentZoombini;
	private ZoombiniController _waitingZoombini;
	private FleenController _currentFleen;

	private string attributeMap = string.Empty;
	
	//Randomizing
	private System.Random rand = new System.Random();

	private EventSequencer _mainEventSequencer;

	List<int> _lostZoombinis = new List<int>();
	private bool canProceed = false;

	private bool isPlayingFleenSound = false;
	
	//data arcade
	private List<string> _mappingStrings;
	private int[] traitOutput;
	private int[][] attribOutput;
	private bool _doneForDataArcade = false;
	private bool _fleensExitingScreen = false;

	//Ensures at least one of the hints states that they were swapped 
	//Ensures no Fleen has same attribute as zoombini it is chasing

	//MAIN
	void Start()
	{
		if(CheckForMainScene()) //This is called so that the debug start doesn't load the wrong puzzle, it will stop the from going further if you load from debug
		{
			
			//bind the forward arrow
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
			
			//Load the Zoombinis who are trying to get somewhere.
			LoadZoombinis();

			//Where do the Fleens go? This function adds Fleens to sections of the tree.
			PreparePuzzle();

			_mainEventSequencer = EventSequencer.GetNewSequencer();
			_lostZoombinis = new List<int>();
		}
	}
	
	//For copying into notepad
	private Converter<int,string> hl = delegate(int n)
	{
		return(n+1).ToString();
	};

	protected override IEnumerator PostStart()
	{
		_zmbIntroDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, () => 
		{
			foreach(ZoombiniController zc in _zmbIntroDestinationGroup.Occupants)
			{
				// Sorting order falls as y rises, so lower figures are drawn in front; for
				// example, y = 3.2 gives -30.
				zc.SetSortingOrder((int)-zc.gameObject.transform.position.y * 10, false);
			}
		});

		foreach(ZoombiniController zc in _zmbIntroDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34);
			zc.SetSortingOrder((int)-zc.gameObject.transform.position.y * 10, false);
		}
		
		//give control to the player during the intro
		DoIntroSequence();

		yield return StartCoroutine(base.PostStart());

		ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		d0.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.Fleens) + 1).ToString();
		d0.eventData["numZoombinisEntering"] = _zoombinis.Count.ToString();
		d0.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
		
		// These are stored by Fleen trait index, so Data1-Data4 list them in the order 2, 1, 3, 0.
		d0.eventData["Data1"] = _mappingStrings[2];
		d0.eventData["Data2"] = _mappingStrings[1];
		d0.eventData["Data3"] = _mappingStrings[3];
		d0.eventData["Data4"] = _mappingStrings[0];
		d0.eventData["Data5"] = ".";
		d0.eventData["Data6"] = ".";
		d0.eventData["Data7"] = ".";

		int fleensOnBranch = _fleensBeeBranchPositions.CountFilledSlots();

		// There are at most three branch Fleens. Unfilled entries stay ".".
		if(fleensOnBranch >= 1)
			d0.eventData["Data5"] = "FLEEN_MATCH1_" + ((FleenController)_fleensBeeBranchPositions.GetControllerAtIndex(0)).Data.ToDataArcadeString();
		if(fleensOnBranch >= 2)
			d0.eventData["Data6"] = "FLEEN_MATCH2_" + ((FleenController)_fleensBeeBranchPositions.GetControllerAtIndex(1)).Data.ToDataArcadeString();
		if(fleensOnBranch >= 3)
			d0.eventData["Data7"] = "FLEEN_MATCH3_" + ((FleenController)_fleensBeeBranchPositions.GetControllerAtIndex(2)).Data.ToDataArcadeString();
		

		d0.eventData["Data8"] = ".";
		d0.eventData["Data9"] = ".";

		MainController.Instance.DataArcadeLog(d0);
	}
	protected override void Update()
	{
		// The arrow appears only after LevelSucceed has set canProceed and no chase is in progress
		// or queued.
		HUDController.Instance.EnableArrow(_currentZoombini == null &&
		                                   _currentFleen == null && 
		                                   _waitingZoombini == null &&
		                                   canProceed == true);
		base.Update(); //Locks the cursor if not over a object.
	}
	//END MAIN

	EventSequence_TimeDelay GetDelay(float delay)
	{
		EventSequence_TimeDelay tDelay = EventSequence_TimeDelay.GetNewTimeDelay();
		tDelay.delay = delay;

		return tDelay;
	}

	void DoIntroSequence()
	{
		//give control to the player during the intro
		EventSequencer eSeq = EventSequencer.GetNewSequencer();

		ZoombiniController zc;
		zc = _zmbIntroDestinationGroup.GetFirstZoombiniController() as ZoombiniController;
		zc.IdleAllowed = false;

		EventSequence_Action eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			//Run the zoombini to the start of the destination group sequence
			_zmbIntroSequenceGroup.AddToSlot(zc,0);
			_zmbIntroSequenceGroup.OneZoombiniMoveIntoPosition(zc, -1);
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(3.2f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () => 
		{
			zc.PlayAnimation(ZoombiniAnimations.JUMP);
			ZoombiniSoundController.PlaySound(zc,ZoombiniSound.Warning);
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(1f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			zc.PlayAnimation(ZoombiniAnimations.JUMP);
			ZoombiniSoundController.PlaySound(zc,ZoombiniSound.Warning);
			zc.Speed = kRunSpeed;
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(1f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			_zmbIntroDestinationGroup.AddToSlot(zc,0);
			
			_zmbIntroDestinationGroup.OneZoombiniMoveIntoPosition(zc, -1);
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(1.4f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			ZoombiniSoundController.PlaySound(zc,ZoombiniSound.Warning);
			zc.PlayAnimation(ZoombiniAnimations.JUMP);
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(0.5f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34);
			zc.SetOrientation(Orient.RIGHT);
			zc.Speed = kWalkSpeed;
		};
		eSeq.AddDataToQueue(eAct);
		
		eSeq.AddDataToQueue(GetDelay(.5f));
		
		eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () =>
		{
			_zmbIntroDestinationGroup.SetAllDraggable(true);

			ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
			MainController.Instance.DataArcadeLog(d0);
		};
		eSeq.AddDataToQueue(eAct);

		eSeq.StartQueue();
	}

	void LoadZoombinis()
	{
		//Determine how many zoombinis to start the level with (will persist across puzzles)
		//Ask DataManager to initiate any zoombinis it has for this level that it doesn't already know about or have rosters assigned
		//  - This could be a number or list of the user editing names and pressing GO - or a few if we have more name options and they skipped over it 
		//  - OR this could be premade groups for this level
		//Initiate the number of zoombinis for this level

		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle((int) Module.Fleens);

		int zmbCount = _zoombinis.Count;

		for(int i = 0; i < zmbCount; i++)
		{
			//Instantiate a zoombini from the prefab
			GameObject zoombiniPrefab = Resources.Load("Main/ZoombiniController") as GameObject;
			ZoombiniController zc = (Instantiate(zoombiniPrefab) as GameObject).GetComponent<ZoombiniController>();
			zc.gameObject.transform.parent = this.gameObject.transform;

			zc.gameObject.transform.position = _zoombiniSpawnPoint.transform.position;

			Zoombini data = _zoombinis[i];
			zc.InitWithData(data, true);
			//Initially we will disable dragging from all Zoombinis because they are already in order
			
			zc.Draggable = false;

			zc.zoombiniPickedUp += OnZoombiniPickedUp;
			zc.zoombiniDropped += OnZoombiniDropped;
			
			_zmbIntroDestinationGroup.AddToNextAvailable(zc);
			
			// With more than three Zoombinis, the last three are left at the spawn point so they
			// walk in during PostStart. With three or fewer, all are snapped into place.
			if(i < zmbCount - INTRO_WALKING_ZOOMBINIS || zmbCount <= INTRO_WALKING_ZOOMBINIS) //all but the last three should show up
			{
				_zmbIntroDestinationGroup.SnapIntoPosition(zc);
				zc.SetSortingOrder((int)-zc.gameObject.transform.position.y * 10, false);
			}
		}

		// The hive state depends on how many Zoombinis start the level.
		_beeHiveBranch.SetStateForLevelStart(zmbCount);
	}
	
	///LEVEL SETUP
	void PreparePuzzle()
	{
		//DestinationGroup is made up of an arbitrary number of DestinationGroupSlot and acts as a container or bucket that is supposed to contain Zoombinis.

		Debug.Log("Fleens Level: " + DataManager.Instance.CurrentPuzzleLevel);
		switch(DataManager.Instance.CurrentPuzzleLevel)
		{
			case 0:
			{
				StartLevel0();
				}
				break;
			case 1:
				{
				StartLevel1();
				}
				break;
			
			case 2:
				{
				StartLevel2();
				}
				break;
			
			case 3:
				{
				StartLevel3();
				}
				break;
			
			default:
				{
				Debug.LogError("Invalid Difficulty: " + DataManager.Instance.CurrentPuzzleLevel);
				}
				return;
		}

	}

	void StartLevel0()
	{
		/*
		 Level 1 : 16 Zoombinis –All three Fleens are identical to their Zoombinis but two Fleens 
		 have swapped attributes (meaning the Fleens exhibit one matching Zoombini attribute and one swapped) 
		 and in each case the matching attribute that is highlighted in the hints is never the attribute that ultimately 
		 makes the match between Zoombini and Fleen.
		*/
		
		BuildFleens(0,_zoombinis);
	}

	void StartLevel1()
	{
		StartLevel0();

		// Level 1 shortens both end rows by two slots, so Zoombinis get pushed off the end sooner.
		// Both rows must keep the same length because ShiftEndGroups pairs their last slots.
		for(int i=0;i<_levelTwoSlotsToRemove;i++)
		{
			_zmbChaseEndDestination.RemoveSlot(_zmbChaseEndDestination.CountAllSlots()-1);
			_fleensChaseEndPosition.RemoveSlot(_fleensChaseEndPosition.CountAllSlots()-1);
		}
	}
	
	/*
	 Level 2 : 20 Zoombinis –Identical Fleens, with one swapped (meaning the Fleens exhibit two 
	 matching Zoombini attributes and one swapped but the swapped attribute is always
	highlighted in the hints and the matching attribute is never highlighted in the hints)
	*/

	void StartLevel2()
	{
		BuildFleens(4,_zoombinis);
	}
	
	/*
	Level 3 : 24 Zoombinis –Identical Fleens (an easy level as you have taught them what happens 
	when all Fleens and Zoombinis have the same attributes)
	*/
	void StartLevel3()
	{
		BuildFleens(5,_zoombinis);
	}

	//DROP TARGET CONTROLLERS

	void OnZoombiniPickedUp(ZoombiniController zc)
	{
		zc.ReturnToDefaultSortLayer();
		zc.MoveToDragLayer(true);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);

		//DataArcade Logging
		ZMBLogData d01 = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		d01.eventData["objectID"] = zc.Data.ToDataArcadeString();
		d01.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data,_zoombinis).ToString();
		d01.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIS_WAIT_AREA1).ToString();
		d01.eventData["cohortID"] = zc.Data.GetCohortID();
		
		Vector2 pos = zc.GetPreciseLocation();
		
		d01.eventData["Zoombini_X"] = pos.x.ToString();
		d01.eventData["Zoombini_Y"] = pos.y.ToString();
		
		MainController.Instance.DataArcadeLog(d01);
	}

	void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		d0.eventData["objectID"] = zc.Data.ToDataArcadeString();
		d0.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data,_zoombinis).ToString();
		d0.eventData["previousLocation"] = ((int)ZMBLogLocation.ZOOMBINIS_WAIT_AREA1).ToString();
		d0.eventData["cohortID"] = zc.Data.GetCohortID();
		
		Vector2 pos = zc.GetPreciseLocation();
		
		d0.eventData["Zoombini_X"] = pos.x.ToString();
		d0.eventData["Zoombini_Y"] = pos.y.ToString();

		if(dt != null)
		{
			//Want to make sure our drop target is active and not just one re-used from another puzzle
			if(dt == _rearrangeDropTargetController)
			{
				//Re-arrange returns our Zoombini to the line
				zc.MoveToDragLayer(false);
				zc.SetSortingOrder((int)-zc.gameObject.transform.position.y * 10, false);
				zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
			}
			else
			{
				//Snap the Zoombini to your drop target
				zc.MoveToDragLayer(false);
				zc.gameObject.transform.position = dt.gameObject.transform.position;
				zc.Draggable = false;
				zc.SetOrientation(Orient.RIGHT);
				zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);

				//This is where the chase can be initialized.
				if(_currentZoombini == null && !isPlayingFleenSound)
				{
					InitChaseScene(zc);
					d0.eventData["location"] = ((int)ZMBLogLocation.MATCHING_SPOT).ToString();
				}
				else if(_waitingZoombini == null && !isPlayingFleenSound)
				{
					_waitingZoombini = zc;
					d0.eventData["location"] = ((int)ZMBLogLocation.MATCHING_SPOT).ToString();
				}
				else 
				{
					ReturnDroppedZoombini(zc);
				}
			}
		}
		else 
		{
			ReturnDroppedZoombini(zc);
		}


		if(!d0.eventData.ContainsKey("location")) d0.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINIS_WAIT_AREA1).ToString();
		MainController.Instance.DataArcadeLog(d0);
	}

	void ReturnDroppedZoombini(ZoombiniController zc)
	{
		if(_zmbIntroDestinationGroup.Contains(zc))
		{
			zc.Draggable = true;
			_zmbIntroDestinationGroup.SnapIntoPosition(zc);
			zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
			zc.SetOrientation(Orient.RIGHT);
		}
	}

	void InitChaseScene(ZoombiniController zc)
	{
		// Set before the clip starts and cleared in DoGroundChase, so drops in that window are
		// refused.
		isPlayingFleenSound = true;
		PlayFleenNotice(() => 
		{
			//remove zoombini from intro group
			_waitingZoombini = null;
			
			_currentZoombini = zc;
			
			//store zoombini data to find corresponding Fleen
			Zoombini zData = _currentZoombini.Data;
			
			//GetFleenForZoombini
			_currentFleen = _zmbFleenMatch[zData];
			
			// -1 means the Fleen is not on the branch. Any other value is its branch slot, which
			// picks the jump animation and wakes the hive.
			int branchPos = CheckForBranchFleen(_currentFleen);
			
			ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.FLEEN_CHASES_ZOOMBINI);
			d0.eventData["objectID"] = _currentFleen.Data.ToDataArcadeString();
			d0.eventData["instanceID"] = Fleen.CountFleenDuplicates(_currentFleen.Data,_fleens).ToString();
			
			ZMBLogLocation chaseLoc = branchPos == -1 ? ZMBLogLocation.GROUND_IN_FLEENS : ZMBLogLocation.BRANCH;
			
			d0.eventData["location"] = ((int)chaseLoc).ToString();
			
			MainController.Instance.DataArcadeLog(d0);
			
			
			if(branchPos != -1)
			{
				//Count Bees
				int hives = _beeHiveBranch.IncrementState();
				_beeHiveBranch.PlayState(hives);
				
				//remove Fleen from Branch Group
				_fleensBeeBranchPositions.Remove(_currentFleen);
				// Once the branch is empty, the quit log treats the puzzle as complete.
				if(_fleensBeeBranchPositions.CountFilledSlots() == 0) _doneForDataArcade = true;

				//if Fleen is one the third Hive
				if(hives == 3)
				{
					_zmbIntroDestinationGroup.SetAllDraggable(false);
					MoveFleensOffScreen();

					CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(branchPos,_currentFleen),15,
                     	                                                                                        () =>
					{
						PlayLandingFinal();
					});

					PlaySound(kLastChase);
					
					//Data Arcade stuff
					ZMBLogData d1 = new ZMBLogData(ZMBLogEventType.BEES_RELEASED);
					d1.eventData["objectID"] = _currentFleen.Data.ToDataArcadeString();
					d1.eventData["instanceID"] = Fleen.CountFleenDuplicates(_currentFleen.Data,_fleens).ToString();
					d1.eventData["location"] = ((int)ZMBLogLocation.BEEHIVE).ToString();
					MainController.Instance.DataArcadeLog(d1);
					// Returns so that the normal landing below does not also start for this Fleen.
					return;
				}
				else
				{
				//Data Arcade stuff
					ZMBLogData d1 = new ZMBLogData(ZMBLogEventType.BEEHIVE_STIRS);
					d1.eventData["objectID"] = _currentFleen.Data.ToDataArcadeString();
					d1.eventData["instanceID"] = Fleen.CountFleenDuplicates(_currentFleen.Data,_fleens).ToString();
					d1.eventData["location"] = ((int)ZMBLogLocation.BRANCH).ToString();
					MainController.Instance.DataArcadeLog(d1);
				}
			
			}

			CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(branchPos, _currentFleen), 15,
                             	                                                                                 () =>
			{
				PlayLanding();
			});
		});
	}

	//Get whether to store to move up the tree after.
	int CheckForBranchFleen (FleenController fc)
	{
		//Find the index of our Fleen from among those on the branch by reference.
		return _fleensBeeBranchPositions.GetIndexOfController(fc);
	}

	//set custom animation data
	CustomFleenAnimationSync GetFleenJumpSync(int positionOnBranch, FleenController currentFleen)
	{
		CustomFleenAnimationSync jumpSync = new CustomFleenAnimationSync();
		jumpSync.SetSyncedFleenController(currentFleen);
		
		string animMapStr = "fleens_custom_";
		animMapStr += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
		
		if(positionOnBranch == -1)
		{
			//on platform aka positionOnBranch == -1
			PlaySound(kPlatformJump);
			jumpSync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, "jumpOffPlatform", true);
		}
		else
		{
			PlayZoombiniCheer(false);
			PlaySound(kBranchJump);
			PlaySound(kFleenLandHive);
			
			string customAnimString = "jumpOffBranch_slot"+(positionOnBranch+1);
			
			jumpSync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, customAnimString, true);
		}
		
		return jumpSync;
	}

	
	void PlayLanding()
	{
		_currentFleen.gameObject.transform.position = _fleenDropStart.transform.position;

		CustomFleenAnimationSync landSync = new CustomFleenAnimationSync();
		landSync.SetSyncedFleenController(_currentFleen);

		string animMapStr = "fleens_custom_";
		animMapStr += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,_currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];

		landSync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, "land", true);

		CustomAnimationUpdate.StartCustomAnimationUpdateObject(landSync, 15, 
                             	                               () => 
                                 	                           {
			DoGroundChase();
		});
	}

	void PlayLandingFinal()
	{
		_currentFleen.gameObject.transform.position = _fleenDropStart.transform.position;
		
		CustomFleenAnimationSync landSync = new CustomFleenAnimationSync();
		landSync.SetSyncedFleenController(_currentFleen);
		
		string animMapStr = "fleens_custom_";
		animMapStr += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,_currentFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
		
		landSync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, "land", true);
		
		CustomAnimationUpdate.StartCustomAnimationUpdateObject(landSync, 15, 
                             	                               () => 
                                 	                           {
			DoGroundChaseFinal();
		});
	}

	//do the first half of the chase
	void DoGroundChase()
	{
		isPlayingFleenSound = false;

		_currentZoombini.LastSlot = -1;
		_currentFleen.LastSlot = -1;
		_currentZoombini.Speed = kRunSpeed;
		_currentFleen.Speed = kRunSpeed;

		_currentZoombini.SetSortingLayer("Midground", false);
		_currentZoombini.SetSortingOrder(2, false);
		_currentFleen.SetSortingLayer("Midground", false);
		_currentFleen.SetSortingOrder(3, false);

		//remove onCompleteEvents
		_currentZoombini.ClearOnTweenCompleteEvent();
		_currentFleen.ClearOnTweenCompleteEvent();

		//place callback (position in destination group goes to zero and teleports when moveToDestinationComplete)
		if(_zmbChaseEndDestination.CountFilledSlots() == 0)
		{
			_currentZoombini.zoombiniTweenComplete += ZMBMoveToTree;
			_currentFleen.zoombiniTweenComplete += FleenMoveToTree;
		}
		else
		{
			// ShiftEndGroups is hooked before FinishChaseZoombini, so the row moves right before
			// this Zoombini takes the freed first slot.
			_currentZoombini.zoombiniTweenComplete += ShiftEndGroups;
			_currentZoombini.zoombiniTweenComplete += FinishChaseZoombini;
			_currentFleen.zoombiniTweenComplete += FinishChaseFleen;
		}
		
		//move before tree
		_zmbMoveBeforeTreeGroup.AddToNextAvailable(_currentZoombini);
		_zmbMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini, -1);
		_fleensMoveBeforeTreeGroup.AddToNextAvailable(_currentFleen);
		_fleensMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen, -1);

		//Kill the last one
		if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();

		//grab used sfx from footstyle
		_lastWalkingSrc = PlaySound(_fleensWalkingSFX[_currentFleen.Data.feet][0]);//previous walk clip
	}

	//do the first half of the chase
	void DoGroundChaseFinal()
	{
		_currentZoombini.LastSlot = -1;
		_currentFleen.LastSlot = -1;
		_currentZoombini.Speed = kRunSpeed;
		_currentFleen.Speed = kRunSpeed;

		_currentZoombini.SetSortingLayer("Midground", false);
		_currentZoombini.SetSortingOrder(2, false);
		_currentFleen.SetSortingLayer("Midground", false);
		// Sorting order 30, against 3 in DoGroundChase, keeps the final Fleen drawn above
		// everything else on the Midground layer.
		_currentFleen.SetSortingOrder(30, false);

		//remove onCompleteEvents
		_currentZoombini.ClearOnTweenCompleteEvent();
		_currentFleen.ClearOnTweenCompleteEvent();

		_currentZoombini.zoombiniTweenComplete += ShiftEndGroups;
		_currentZoombini.zoombiniTweenComplete += FinishChaseZoombini;
		
		// This lambda reads the field, not a captured copy, so it relies on _currentFleen still
		// being the same Fleen when the tween completes.
		_currentFleen.zoombiniTweenComplete += () => 
		{
			_currentFleen.ReturnToDefaultSortLayer();
			_currentFleen.ReturnToDefaultSortOrder();
			_currentFleen.LastSlot = -1;
			_currentFleen.ClearOnTweenCompleteEvent();
			_currentFleen.zoombiniTweenComplete += FleensAllRunOffScreen;

			_fleensRunFromBeesGroup2.AddToNextAvailable(_currentFleen);
			_fleensRunFromBeesGroup2.OneZoombiniMoveIntoPosition(_currentFleen, -1);
		};
		
		//move before tree
		_zmbMoveBeforeTreeGroup.AddToNextAvailable(_currentZoombini);
		_zmbMoveBeforeTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini, -1);
		_fleensRunFromBeesGroup1.AddToNextAvailable(_currentFleen);
		_fleensRunFromBeesGroup1.OneZoombiniMoveIntoPosition(_currentFleen, -1);
	}

	void ZMBMoveToTree()
	{
		_currentZoombini.LastSlot = -1;
		_currentZoombini.ClearOnTweenCompleteEvent();
		_currentZoombini.zoombiniTweenComplete += ZMBMoveBehindTree;
		
		//move to tree
		_zmbMoveToTreeGroup.AddToNextAvailable(_currentZoombini);
		_zmbMoveToTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini, -1);
	}

	void FleenMoveToTree()
	{
		_currentFleen.LastSlot = -1;
		_currentFleen.ClearOnTweenCompleteEvent();
		_currentFleen.zoombiniTweenComplete += FleenMoveBehindTree;
		
		//move to tree
		_fleensMoveToTreeGroup.AddToNextAvailable(_currentFleen);
		_fleensMoveToTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen, -1);
	}

	void ZMBMoveBehindTree()
	{
		// put as back as you can so Zoombini is hidden by the tree!
		_currentZoombini.LastSlot = -1;
		_currentZoombini.ClearOnTweenCompleteEvent();
		
		//move behind tree
		_zmbMoveBehindTreeGroup.AddToNextAvailable(_currentZoombini);
		_zmbMoveBehindTreeGroup.OneZoombiniMoveIntoPosition(_currentZoombini, -1);
		_currentZoombini.SetSortingLayer("Midground", false);
		_currentZoombini.SetSortingOrder(0, false);
	}

	void FleenMoveBehindTree()
	{
		// put as back as you can so Zoombini is hidden by the tree!
		_currentFleen.LastSlot = -1;
		_currentFleen.ClearOnTweenCompleteEvent();
		_currentFleen.zoombiniTweenComplete += DoBlur;
		
		
		//move behind tree
		_fleensMoveBehindTreeGroup.AddToNextAvailable(_currentFleen);
		_fleensMoveBehindTreeGroup.OneZoombiniMoveIntoPosition(_currentFleen, -1);
		_currentFleen.SetSortingLayer("Midground", false);
		_currentFleen.SetSortingOrder(0, false);
	}

	//this is where Tree Spaz gets kicked off
	void DoBlur()
	{
		// Both are hidden while the blur plays, then made visible again and snapped past the tree
		// in ContinueChase.
		_currentFleen.gameObject.SetActive(false);
		_currentZoombini.gameObject.SetActive(false);

		//Kill the last one
		if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();

		_lastWalkingSrc = PlaySound(kTreeSpin);//Play clip
		_blurController.PlayBlur( ContinueChase );
	}

	//Hooked up from DoBlur
	void ContinueChase()
	{
		_currentFleen.gameObject.SetActive(true);
		_currentZoombini.gameObject.SetActive(true);
		
		_currentFleen.LastSlot = -1;
		_currentZoombini.LastSlot = -1;

		_currentZoombini.ReturnToDefaultSortLayer();
		_currentZoombini.ReturnToDefaultSortOrder();
		_currentFleen.ReturnToDefaultSortLayer();
		_currentFleen.ReturnToDefaultSortOrder();

		//put in after tree
		_zmbMoveForwardTreeGroup.AddToNextAvailable(_currentZoombini);
		_zmbMoveForwardTreeGroup.SnapIntoPosition(_currentZoombini);
		_fleensMoveForwardTreeGroup.AddToNextAvailable(_currentFleen);
		_fleensMoveForwardTreeGroup.SnapIntoPosition(_currentFleen);
		
		FinishChaseZoombini();
		FinishChaseFleen();
	}
	
	void FinishChaseZoombini()
	{
		_currentZoombini.ReturnToDefaultSortLayer();
		_currentZoombini.ReturnToDefaultSortOrder();
		_currentZoombini.ClearOnTweenCompleteEvent();
		_currentZoombini.LastSlot = -1;
		_currentZoombini.zoombiniTweenComplete += 
                   	                         (() => 
                     	                                   {
			_currentZoombini.SetOrientation(Orient.RIGHT);
			_currentZoombini.ClearOnTweenCompleteEvent();
		});

		//move into final position
		_zmbChaseEndDestination.AddToNextAvailable(_currentZoombini);
		_zmbChaseEndDestination.OneZoombiniMoveIntoPosition(_currentZoombini, -1);
	}

	void FinishChaseFleen()
	{
		//Kill the last one
		if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
		_lastWalkingSrc = PlaySound(_fleensWalkingSFX[_currentFleen.Data.feet][0]);//Start walking
		
		_currentFleen.ReturnToDefaultSortLayer();
		_currentFleen.ReturnToDefaultSortOrder();
		
		//remoeove callbacks
		_currentFleen.ClearOnTweenCompleteEvent();
		_currentFleen.LastSlot = -1;
		
		_currentFleen.zoombiniTweenComplete += (() => 
		{
			_currentFleen.SetOrientation(Orient.RIGHT);
		});
		_currentFleen.zoombiniTweenComplete += ChaseComplete;
		
		//move into final position
		_fleensChaseEndPosition.AddToNextAvailable(_currentFleen);
		// No delay argument is passed here, unlike the other OneZoombiniMoveIntoPosition calls.
		_fleensChaseEndPosition.OneZoombiniMoveIntoPosition(_currentFleen);
		
		//Kill the last one
		//transition sfx from walk to walk
		if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
		_lastWalkingSrc = PlaySound (_fleensWalkingSFX [_currentFleen.Data.feet] [1]);//Play clip
	}

	//Transfer the groups and move them off screen.
	void FleensAllRunOffScreen()
	{
		_currentFleen.ReturnToDefaultSortLayer();
		_currentFleen.ReturnToDefaultSortOrder();

		//----Used as actual movements off screen.
		_fleensRunOffScreenGroup.TransferInEntireGroup(_fleensRunFromBeesGroup1, false);
		_fleensRunOffScreenGroup.TransferInEntireGroup(_fleensChaseEndPosition, false);
		
		for (int i = 0; i < _fleensRunOffScreenGroup.CountAllSlots(); i++)
		{
			MultipartBodyController fc = _fleensRunOffScreenGroup.GetControllerAtIndex(i);
			if(fc != null)
			{
				fc.ClearOnTweenCompleteEvent();
				fc.Speed = kRunSpeed;
			}
		}
		
		FleenController firstFleen = null;
		
		// Searches from the last slot for the nearest Fleen and treats its arrival as the end of
		// the level. This throws if the group holds no Fleen.
		for (int i = _fleensRunOffScreenGroup.CountAllSlots() - 1; i >= 0; i--)
		{
			firstFleen = _fleensRunOffScreenGroup.GetControllerAtIndex(i) as FleenController;
			if(firstFleen != null)
				break;
		}

		// This is the only caller of LevelSucceed, so success waits for that Fleen's tween to
		// finish.
		firstFleen.zoombiniTweenComplete += () => 
		{
			firstFleen.ClearOnTweenCompleteEvent();
			_currentZoombini = null;
			_currentFleen = null;
			
			//Let's play the success narration
			LevelSucceed();
		};
		//Move the Fleens off-screen.
		_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
	}

	void ShiftEndGroups()
	{
		//shift zoombinis & fleens that had been in back to the right by 1
		_zmbChaseEndDestination.IncrementAll(1);
		for(int i = 0; i < _zmbChaseEndDestination.Occupants.Count; i++)
		{
			ZoombiniController zc = _zmbChaseEndDestination.Occupants[i] as ZoombiniController;
			if(zc != null)
			{
				zc.ClearOnTweenCompleteEvent();
				zc.zoombiniTweenComplete += () => 
				{
					zc.SetOrientation(Orient.RIGHT);
					zc.ClearOnTweenCompleteEvent();
				};
			}
		}
		_zmbChaseEndDestination.AllZoombinisMoveIntoPosition();
		
		//shift fleens
		_fleensChaseEndPosition.IncrementAll(1);
		for(int i = 0; i < _fleensChaseEndPosition.Occupants.Count; i++)
		{
			FleenController fc = _fleensChaseEndPosition.Occupants[i] as FleenController;
			if(fc != null)
			{
				fc.ClearOnTweenCompleteEvent();
				fc.zoombiniTweenComplete += () => 
				{
					fc.SetOrientation(Orient.RIGHT);
					fc.ClearOnTweenCompleteEvent();
				};
			}
		}
		_fleensChaseEndPosition.AllZoombinisMoveIntoPosition();
		
		//grab edge zoombini
		//Destination is slightly larger than slots containers
		if(_zmbChaseEndDestination.SlotIsOccupied(_zmbChaseEndDestination.CountAllSlots() - 1))
		{
			ZoombiniController zc = _zmbChaseEndDestination.GetControllerAtIndex(_zmbChaseEndDestination.CountAllSlots()-1) as ZoombiniController;
			// Assumes the Fleen row's last slot holds the partner of the Zoombini in the Zoombini
			// row's last slot. This holds as long as both rows are filled and shifted in step.
			FleenController fc = _fleensChaseEndPosition.GetControllerAtIndex(_fleensChaseEndPosition.CountAllSlots()-1) as FleenController;

			zc.Speed = kRunSpeed;
			fc.Speed = kRunSpeed;
			
			//remove from destination groups
			_lostZoombinis.Add(zc.Data.id);
			_zmbChaseEndDestination.Remove(zc);
			zc.ClearOnTweenCompleteEvent();

			ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.ZOOMBINI_EJECTED);
			d0.eventData["objectID"] = zc.Data.ToDataArcadeString();
			d0.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data,_zoombinis).ToString();
			d0.eventData["location"] = ((int)ZMBLogLocation.BRANCH).ToString();
			d0.eventData["reason"] = "Kicked_off_branch";
			d0.eventData["cohortID"] = zc.Data.GetCohortID();
			MainController.Instance.DataArcadeLog(d0);

			// Removing these keeps the departing count and the instance ID counts limited to those
			// still present.
			_zoombinis.RemoveAt(_zoombinis.IndexOf(zc.Data));
			_fleens.RemoveAt(_fleens.IndexOf(fc.Data));
			
			//do zmb fall
			zc.zoombiniTweenComplete += () => 
			{
				//don't clear the event if we're going to hit the platform

				CustomZoombiniAnimationSync sync = new CustomZoombiniAnimationSync();
				sync.SetSyncedZoombiniController(zc);

				string animMapStr = "zmb_fleens_";
				animMapStr += Zoombini.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,zc.Data.GetTraitValue(ZoombiniAttributes.FEET)];
				
				sync.LoadDataForAnimation(animMapStr, "fallOnFleen", true, _fleensCustomAnimations);
				
				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, () => 
				{
					//clearHandler
					if(!_fleensExitingScreen) zc.ClearOnTweenCompleteEvent();
					
					//move Zoombini to side off screen
					_fleensRunOffScreenGroup.AddToNextAvailable(zc);
					_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
					
				});
			};

			//walk off screen after hit
			fc.ClearOnTweenCompleteEvent();
			fc.zoombiniTweenComplete += () => 
			{
				//hit the headPort
				PlaySound(ListEx.GetRandomElement<string>(kFleenHeadHits));

				CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
				sync.SetSyncedFleenController(fc);

				string animMapStr = "fleens_custom_";
				animMapStr += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,fc.Data.GetTraitValue(ZoombiniAttributes.FEET)];

				sync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, "zoombiniFall", true);

				CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, () => 
				{
					//clearHandler
					if(!_fleensExitingScreen) fc.ClearOnTweenCompleteEvent();
					
					//move Fleen to side off screen
					_fleensRunOffScreenGroup.AddToNextAvailable(fc);
					_fleensRunOffScreenGroup.AllZoombinisMoveIntoPosition();
					
				});
			};
		}
	}
	
	void ChaseComplete()
	{
		//wrap up
		if(_lastWalkingSrc != null) _lastWalkingSrc.DestroySource();
		
		// Range(0,100) gives 0..99, so the celebratory jump plays about 30% of the time.
		int chance = UnityEngine.Random.Range(0,100);

		if(chance >= 70)
		{
			FleenController jumpingFleen = _currentFleen;
			
			CustomFleenAnimationSync sync = new CustomFleenAnimationSync();
			sync.SetSyncedFleenController(jumpingFleen);
			
			string animMapStr = "fleens_custom_";
			animMapStr += Fleen.TRAIT_NAMES[(int)ZoombiniAttributes.FEET,jumpingFleen.Data.GetTraitValue(ZoombiniAttributes.FEET)];
			
			sync.LoadDataForAnimation(_fleensCustomAnimations, animMapStr, "jumpAfterZoombini", true);
			
			CustomAnimationUpdate.StartCustomAnimationUpdateObject(sync, 15, () => 
			{
				//clearHandler
				jumpingFleen.PlayAnimation(FleenController.FleenAnimations.IDLE_BOP);
			});
		}
		
		//reset speed of Zoombini and Fleen
		_currentZoombini.ClearOnTweenCompleteEvent();
		_currentFleen.ClearOnTweenCompleteEvent();

		//remove Fleen from branch, platform or cliff groups
		_fleensCliffPositions.Remove(_currentFleen);
		_fleensPlatformPositions.Remove(_currentFleen);

		//remove Fleen and Zoombini from all groups except final one
		_fleensMoveToTreeGroup.Remove(_currentFleen);
		_fleensMoveForwardTreeGroup.Remove(_currentFleen);
		_fleensMoveBehindTreeGroup.Remove(_currentFleen);
		_fleensMoveBeforeTreeGroup.Remove(_currentFleen);
		
		_zmbIntroDestinationGroup.Remove(_currentZoombini);
		_zmbMoveToTreeGroup.Remove(_currentZoombini);
		_zmbMoveForwardTreeGroup.Remove(_currentZoombini);
		_zmbMoveBehindTreeGroup.Remove(_currentZoombini);
		_zmbMoveBeforeTreeGroup.Remove(_currentZoombini);

		_currentZoombini.Speed = kWalkSpeed;
		_currentFleen.Speed = kWalkSpeed;
		
		PrepareNextChase();
	}

	void PrepareNextChase()
	{
		//remove zoombini and Fleen
		//set the next Zoombini as current if there is one
		_currentFleen = null;
		_currentZoombini = null;

		if(_waitingZoombini != null)
		{
			InitChaseScene(_waitingZoombini);
		}
	}

	void MoveFleensOffScreen()
	{
		_fleensExitingScreen = true;
		
		print("setting fleensExitingScreen");
		
		EventSequence_Action eAct = EventSequence_Action.GetNewAction();
		eAct.actionToExecute = () => 
		{
			// Platform Fleens jump 2s after the third wake, and cliff Fleens 0.5s after that, both
			// using the platform jump animation (-1).
			for (int i = 0; i < _fleensPlatformPositions.CountAllSlots(); i++)
			{
				FleenController fc = _fleensPlatformPositions.GetControllerAtIndex(i) as FleenController;
				if(fc != null)
				{
					CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(-1, fc), 15, () =>
					{
						//on complete
						fc.gameObject.SetActive(false);
					});
				}
			}
		};
		
		EventSequence_Action eAct2 = EventSequence_Action.GetNewAction();
		eAct2.actionToExecute = () => 
		{
			for (int i = 0; i < _fleensCliffPositions.CountAllSlots(); i++)
			{
				FleenController fc = _fleensCliffPositions.GetControllerAtIndex(i) as FleenController;
				if(fc != null)
				{
					CustomAnimationUpdate.StartCustomAnimationUpdateObject(GetFleenJumpSync(-1, fc), 15, () =>
					{
						//on complete
						fc.gameObject.SetActive(false);
					});
				}
			}
		};

		EventSequence_TimeDelay eTime1 = EventSequence_TimeDelay.GetNewTimeDelay();
		EventSequence_TimeDelay eTime2 = EventSequence_TimeDelay.GetNewTimeDelay();

		eTime1.delay = 2f;
		eTime2.delay = 0.5f;
		
		_mainEventSequencer.AddDataToQueue(eTime1);
		_mainEventSequencer.AddDataToQueue(eAct);
		_mainEventSequencer.AddDataToQueue(eTime2);
		_mainEventSequencer.AddDataToQueue(eAct2);
		_mainEventSequencer.StartQueue();
	}

	void LevelSucceed()
	{
		//play the voice over note depending on if we are loosing Zoombinis

		if(_lostZoombinis.Count > 0)
			MainController.Instance.PlayNarratorLose(Module.Fleens);
		else
			MainController.Instance.PlayNarratorSucceed();

		//start celebration
		PlayZoombiniCheer(true);

		//enable exit arrow
		canProceed = true;
		_currentFleen = null;
		_currentZoombini = null;
		_waitingZoombini = null;
	}
	
	//END DROP TARGET CONTROLLERS

	 

	void PuzzleComplete()
	{
		StartCoroutine(RemoveZoombinisFromTree());
	}

	
	private IEnumerator RemoveZoombinisFromTree()
	{
		while (_zmbChaseEndDestination.CountFilledSlots() > 0)
		{
			// Each pass moves the end row one slot left and sends the Zoombini returned first to
			// the exit, one per second, until the row is empty. This relies on the returned list
			// putting a Zoombini first.
			List<MultipartBodyController> zcs = _zmbChaseEndDestination.IncrementAll(-1);
			
			_zmbChaseEndDestination.AllZoombinisMoveIntoPosition();
			_zmbChaseEndDestination.SetAllLastSlots(-1);
			
			_zmbExitGroupFromTree.AddToNextAvailable(zcs[0]);
			_zmbExitGroupFromTree.SetAllLastSlots(-1);
			_zmbExitGroupFromTree.OneZoombiniMoveIntoPosition(zcs[0],-1f);
			yield return new WaitForSeconds(1f);
		}
		
		SendRemainingIntroGroupToExit();
	}

	void SendRemainingIntroGroupToExit()
	{
		_zmbExitGroupFromIntro.TransferInEntireGroup(_zmbIntroDestinationGroup,false);
		
		_zmbExitGroupFromIntro.SetAllLastSlots(-1);
		_zmbExitGroupFromIntro.AllZoombiniMoveIntoPositionSingleFile(1f, -1);
	}
	
	private void BuildFleens(int traitsToSwap, List<Zoombini> zmbs)
	{
		//remember to swap traits!

		_fleens = new List<Fleen>();

		// Only level 3 passes 5, so only there does one Fleen trait get overwritten with random
		// values further down.
		bool randomLevel = traitsToSwap > 4;

		// The count passed in is one less than the number of traits taken into the reordering.
		// Level 0 passes 0 and reorders 1 trait, which swaps nothing; level 2 passes 4 and
		// reorders all 4.
		traitsToSwap++;

		// There are four traits, so level 3's 5 + 1 = 6 is clamped to 4.
		if(traitsToSwap > 4) // when levels have created values greater than 4 it will be set to 4 becuse there are only 4 traits.
		traitsToSwap = 4;

		 
		int[] kTRAIT_OFFSETS = new int[]{0,1,2,3,4}; // the keys to each Trait shifted
		// traitOutput[i] is the Fleen trait that shows Zoombini trait i. It starts as the identity
		// and is permuted below.
		traitOutput = new int[]{0,1,2,3};
		attribOutput = new int[traitOutput.Length][];

		for(int i = 0; i < traitOutput.Length;i++)
		{
			// Each trait's map is deranged relative to the previous trait's map, not to the
			// identity. Only attribOutput[0] is guaranteed to move every value away from its own
			// index.
			kTRAIT_OFFSETS = GetUniqueRandomIntArray(kTRAIT_OFFSETS); // randomly shift the keys to a unique length of five for each attribute
			attribOutput[i] = new int[kTRAIT_OFFSETS.Length];
			Array.Copy(kTRAIT_OFFSETS,attribOutput[i],kTRAIT_OFFSETS.Length); // copy the new shifted keys for each Fleen Trait into one array
		}

		List<int> newOrder = new List<int>(); // used for trait shifting

		// Picks traitsToSwap distinct trait indices in random order. This relies on traitsToSwap
		// staying at 4 or less; a larger value would never end the loop.
		while(newOrder.Count < traitsToSwap) // run this while loop until the order has traits to swap
		{
			int swapRange = rand.Next(0,4); // select a random int between 0 - 3 but never the same one,
			
			if(!newOrder.Contains(swapRange)) // double check to make sure there is no instance of the selected int before adding it.
				newOrder.Add(swapRange); //This will select the traits to be swapped.
		}

		// Adjacent swaps along newOrder rotate the chosen traits by one. For example, newOrder
		// {2,0,3} turns {0,1,2,3} into {3,1,0,2}: Zoombini trait 2 shows as Fleen trait 0, trait 0
		// shows as 3, and trait 3 shows as 2.
		for(int i = 0;i < newOrder.Count-1;i++)
		{
			int tmpHold = traitOutput[newOrder[i]];
			
			// i is at most Count - 2 here, so this branch is always taken.
			if(i <= newOrder.Count) // If not the last shift then set the current index to the next index
			{
				traitOutput[newOrder[i]] = traitOutput[newOrder[i+1]];
				traitOutput[newOrder[i+1]] = tmpHold;
			}
			else // if the last shift then set the last index to zero.
			{
				traitOutput[newOrder[i]] = traitOutput[newOrder[0]];
				traitOutput[newOrder[0]] = tmpHold;
			}
		}

		for(int i = 0;i < zmbs.Count;i++)
		{
			Fleen f = new Fleen();
			
			for(int j = 0; j<traitOutput.Length;j++)
			{
				switch (j) 
				{
				case 0:
					// Each Zoombini value (0..4) is looked up in that trait's value map, and the
					// result is written into the Fleen trait chosen by traitOutput.
					f.SetTraitByInt(traitOutput[j],attribOutput[j][zmbs[i].GetTraitValue(ZoombiniAttributes.HAIR)]);//shift the Traits for each Fleen
					break;
				case 1:
					f.SetTraitByInt(traitOutput[j],attribOutput[j][zmbs[i].GetTraitValue(ZoombiniAttributes.EYES)]);//shift the Traits for each Fleen
					break;
				case 2:
					f.SetTraitByInt(traitOutput[j],attribOutput[j][zmbs[i].GetTraitValue(ZoombiniAttributes.NOSE)]);//shift the Traits for each Fleen
					break;
				case 3:
					f.SetTraitByInt(traitOutput[j],attribOutput[j][zmbs[i].GetTraitValue(ZoombiniAttributes.FEET)]);//shift the Traits for each Fleen
					break;
				default:
					break;
				}
			}
			//we shift the traits identical to the traits of the zoombinis.
			_fleens.Add(f);
		}

		// randStat is a Fleen trait index. On the random level every Fleen gets a random value
		// 0..4 for it, so that trait carries no clue.
		int randStat = rand.Next(0,4);//picking a random trait to randomize on every Fleen if level is set to do so.

		if(randomLevel)
		{
		for(int i = 0; i < _fleens.Count; i++) // for every Fleen run until the count of Fleens has been reached
		{
			int add = rand.Next(0,5);
			_fleens[i].SetTraitByInt(randStat,add);//Create a new random Fleen from this given attribute
		}
		}

		List<FleenController> fleenControllers = new List<FleenController>();
		
		//Tree Sections
		//-----
		for(int i = 0; i < _fleens.Count; i++)
		{
			GameObject prefab = Instantiate(_fleensPrefab) as GameObject;
			prefab.transform.parent = this.gameObject.transform;
			FleenController fc = prefab.GetComponent<FleenController>();
			fleenControllers.Add(fc);
			
			// Ids match list positions, so fleenControllers[i] belongs to _zoombinis[i]. The
			// matching dictionary below relies on this order, so it must be built before the
			// shuffle.
			_fleens[i].id = i; //give fleen int ID
			fc.InitWithData(_fleens[i]);

			fc.SetOrientation(Orient.LEFT);

			prefab.name = _fleens[i].encode();
		}
		
		//Which zombinis are chasing which Fleens?

		_zmbFleenMatch = new Dictionary<Zoombini, FleenController>();
		// Keyed by Zoombini data object. Two Zoombinis with equal keys under Zoombini's equality
		// would make Add throw.
		for (int i = 0; i < _zoombinis.Count; i++)
		{
			_zmbFleenMatch.Add(_zoombinis[i],fleenControllers[i]);
		}

		//Randomize the order of your selection pool
		ListEx.Randomize(fleenControllers);
		
		// After the shuffle, the first 3 Fleens go on the bee branch, the next 5 on the platform,
		// and all the rest on the cliff.
		for(int i = 0; i < 3 && i < fleenControllers.Count; i++)
		{
			//add the first three to the Branch
			_fleensBeeBranchPositions.AddToNextAvailable(fleenControllers[i]);
			_fleensBeeBranchPositions.SnapIntoPosition(fleenControllers[i]);
		}

		for(int i = 3; i < 8 && i < fleenControllers.Count; i++)
		{
			//This select from a pool of remaining Fleen Controllers
			_fleensPlatformPositions.AddToNextAvailable(fleenControllers[i]);
			_fleensPlatformPositions.SnapIntoPosition(fleenControllers[i]);
		}

		for(int i = 8; i < fleenControllers.Count && i < fleenControllers.Count; i++)
		{
			_fleensCliffPositions.AddToNextAvailable(fleenControllers[i]);
			_fleensCliffPositions.SnapIntoPosition(fleenControllers[i]);
		}

		//Debug using our shifted values
		attributeMap = string.Empty;
		string data = string.Empty;//used for Data Arcade
		_mappingStrings = new List<string>{string.Empty,string.Empty,string.Empty,string.Empty};
		
		for(int i = 0; i < traitOutput.Length; i++)//runs four times *Number of Traits* for each trait inside to find its attribute reference
		{
			string zCat = Enum.GetName(typeof(ZoombiniAttributes), i).ToString();//Uses the Enum to Map the attribute to its Int (Order or Trait Position)
			string fCat = Enum.GetName(typeof(ZoombiniAttributes), traitOutput[i]).ToString();//Uses this to Y value to hold the represented Int value of the X Value
			
			attributeMap += "Z: " + zCat + " > F: " + fCat + Environment.NewLine;
			
			data = String.Format("FLEEN_{0}_ZOOMBINI_{1}_",fCat,zCat);
			
			// On the random level the trait that was overwritten is logged as RANDOM with "00000",
			// because its map no longer applies.
			if(traitOutput[i] != randStat || !randomLevel)
			{
				for(int j = 0; j < attribOutput[i].Length; j++)
				{
					attributeMap += Zoombini.TRAIT_NAMES[i, j] + " > " + Fleen.TRAIT_NAMES[traitOutput[i],attribOutput[i][j]]; // This grabs the name for the trait value + its reassigned name if trait is shifted
					attributeMap += Environment.NewLine;
				}
				
				// hl turns each value into its one-based digit, so the map {2,0,4,1,3} is logged
				// as "31524".
				data += String.Join("",(new List<int>(attribOutput[i])).ConvertAll<string>(hl).ToArray());
			}
			else
			{
				attributeMap += "RANDOM";
				attributeMap += Environment.NewLine;
				data += "00000";
			}
			attributeMap += Environment.NewLine;
			// Indexed by Fleen trait. PostStart reads these entries in a fixed, non-sequential
			// order for Data1-Data4.
			_mappingStrings[traitOutput[i]] = data;
		}

		DebugText.Instance.SetText(attributeMap);
	}
	/// <summary>
	/// Returns the same array instance, reshuffled in place until no position keeps the value it
	/// held on entry (a derangement). The loop is a Fisher-Yates pass, retried until that holds;
	/// for five entries about 37% of shuffles pass, so it usually ends within a few passes.
	/// </summary>
	private int[] GetUniqueRandomIntArray(int[] array)
	{
		int[] orig = new int[array.Length];
		Array.Copy(array, orig, array.Length);
		//unique random int array < 0-5 >
		int value = 0;
		int temp = 0;
		bool unique = false;
		while(!unique)
		{
			unique = true;
			for (int i = 0; i < (array.Length); i++)
			{
				// Next(i + 1) yields 0..i, so every element can swap with itself or with an
				// earlier one.
				value = rand.Next(i + 1);
				temp = array[i];
				array[i] = array[value];
				array[value] = temp;
			}
			//Check to Ensure no Fleen has same attribute as zoombini it is chasing
			for(int j = 0; j < array.Length; j++)
			{
				if(array[j] == orig[j]) // if the Trait matches the orignal value then you need to select a new Unique Int Array
				{
					unique = false;
				}
			}
		}
		return array;
	}

	private void OnHUDArrow()
	{
		// The first press runs the exit sequence. A second press, which can only come after the
		// puzzle is complete, skips the rest and leaves at once.
		if(!hasClickedArrow) { // has clicked arrow is used because there is a button and a different methodd used to complete the puzzle
			//lock the arrow and move on
			MainController.Instance.StopNarration();//used to stop Narration when arrow is pressed
			hasClickedArrow = true;
			
			EventSequence_PauseUntilEvent pauseThisSequence = EventSequence_PauseUntilEvent.GetNewPauseEvent();
			pauseThisSequence.name = "PauseUntilSoundIsDone";
			
			EventSequence_TimeDelay tempTimeDelay = EventSequence_TimeDelay.GetNewTimeDelay();
			
			tempTimeDelay.delay = 2f;
			
			EventSequence_Action eAct = EventSequence_Action.GetNewAction();
			eAct.actionToExecute = () => 
			{
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ",pauseThisSequence.ContinueExecution);
				
				PuzzleComplete();
			};
			
			EventSequence_Action eAct2 = EventSequence_Action.GetNewAction();
			eAct2.name = "CallPuzzleDoneInDataManager";
			eAct2.actionToExecute = () => 
			{
				LogPuzzleExit();
				
				if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
				{
					DataManager.Instance.PuzzleDone();
				}
				else
				{
					DataManager.Instance.PuzzleDone(_lostZoombinis);
				}
			};
			
			// With sound on, the sequence waits for the exit clip to finish; with sound off it
			// waits a fixed 2s.
			if(DataManager.Instance.CurrentUserData.sfx == true)
			{
				_mainEventSequencer.AddDataToQueue(eAct);
				_mainEventSequencer.AddDataToQueue(pauseThisSequence);
				_mainEventSequencer.AddDataToQueue(eAct2);
			}
			else
			{
				_mainEventSequencer.AddDataToQueue(eAct);
				_mainEventSequencer.AddDataToQueue(tempTimeDelay);
				_mainEventSequencer.AddDataToQueue(eAct2);
			}
			_mainEventSequencer.StartQueue();
		}
		else
		{
			CelebrationController.Instance.HaltCelebration();
			_mainEventSequencer.DestroySequencer();

			//immediately release user from puzzle as they can only get here once the puzzle is already complete
			LogPuzzleExit();

			if(DataManager.Instance.CurrentPuzzleMode == PuzzleMode.PRACTICE)
			{
				DataManager.Instance.PuzzleDone();
			}
			else
			{
				DataManager.Instance.PuzzleDone(_lostZoombinis);
			}
		}
		
	}
	
	private void LogPuzzleExit()
	{
		ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
		
		//this assumes you don't have any zoombinis in the chasing area
		if(_lostZoombinis.Count == 0)
			d0.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
		else
			d0.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
		
		d0.eventData["numZoombinisDeparting"] = _zoombinis.Count.ToString();
		d0.eventData["leftBehindCount"] = "0";
		d0.eventData["ejectedCount"] = _lostZoombinis.Count.ToString();
		
		MainController.Instance.DataArcadeLog(d0);
	}
	
	public override void LogLocationQuit(bool appQuit = false)
	{
		base.LogLocationQuit(appQuit);
		bool puzzleComplete = _doneForDataArcade;
		// Practice mode, or quitting before the branch is emptied, is logged as a quit with every
		// remaining Zoombini left behind.
		if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || !puzzleComplete)
		{
			ZMBLogData d0 = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
			
			d0.eventData["numZoombinisDeparting"] = "0";
			d0.eventData["leftBehindCount"] = _zoombinis.Count.ToString();
			d0.eventData["ejectedCount"] = _lostZoombinis.Count.ToString();
			d0.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
			if(appQuit) d0.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
			
			MainController.Instance.DataArcadeLog(d0);
		}
		else
		{
			LogPuzzleExit();
		}
	}
	
	public void PlayZoombiniCheer(bool playSFX)
	{
		// The first call cheers only the end row. With playSFX set, a second call adds the intro
		// line too, so the end row is cheered twice.
		CelebrationController.Instance.DoCelebration(_zmbChaseEndDestination.Occupants,playSFX,0.15f,0.4f);
		if(playSFX)
		{
			List<MultipartBodyController> group = new List<MultipartBodyController>();
			for(int i=0;i<_zmbChaseEndDestination.Occupants.Count;i++) group.Add(_zmbChaseEndDestination.Occupants[i]);
			for(int i=0;i<_zmbIntroDestinationGroup.Occupants.Count;i++) group.Add(_zmbIntroDestinationGroup.Occupants[i]);
			CelebrationController.Instance.DoCelebration(group,playSFX,0.15f,0.4f);
		}
	}

	private void PlayFleenNotice (System.Action callback)
	{
		// Range(1,26) on integers gives 1..25, formatted with two digits, e.g. "FLEnotice07".
		SecondaryAudioController.PlayResource(BuildAudioPath(string.Format(kFleenNotice, UnityEngine.Random.Range(1,26))), callback);
	}
	
	public void StopZoombiniCheer()
	{
		CelebrationController.Instance.HaltCelebration();
	}
	
	private SecondaryAudioSource PlaySound(string clipName)
	{
		return SecondaryAudioController.PlayResource(BuildAudioPath(clipName));
	}
	
	private string BuildAudioPath(string clipName)
	{
		return kBaseAudioPath + clipName;
	}
	
	void OnDestroy()
	{
		// Unhooks the arrow handler so the HUD, which outlives this scene, does not call into a
		// destroyed controller.
		if(HUDController.Instance != null)
			HUDController.Instance.onArrowButton -= OnHUDArrow;
	}
}
