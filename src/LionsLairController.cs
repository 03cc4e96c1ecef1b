/*
 * Runs one Lion's Lair puzzle. Start builds a ZoombiniController for each Zoombini in the puzzle's
 * list and lines them up on the tightrope group. It then randomly picks one or two trait rows and
 * their value orders, and from those assigns every Zoombini the tile slots it may take.
 * OnZoombiniDropped routes each drop: fitting Zoombinis are placed, abyss drops run a
 * fall-and-return chain, and wrong tiles run a fall-through, pop-up and gate chain that counts
 * mistakes until the gate crashes. The HUD arrow starts the lion's end sequence, which moves
 * placed Zoombinis to the exit group and reports who was left behind. The animation chains share
 * _animatingZoombini and the pop-up fields, so dragging stays off while one runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;

/**
 * This controls everything throughout the module: the hieroglyphs,
 * the Zoombinis, the music, the pits and tiles, the gates,
 * the lion, etc.
 **/
public class LionsLairController : ModuleControllerBase
{
  // The module always starts with 3 Zoombinis,
  // entering through the big pit.
	private const int INTRO_WALKING_ZOOMBINIS = 3;
	
	// Zoombinis in the intro pit. These all run along the tightrope
	// and get dragged to the pits.
	private List<Zoombini> _zoombinis;
  /// <summary>
  /// Every new controller is placed at this object's position before it joins the intro group.
  /// </summary>
  [SerializeField]
  private GameObject   _zoombiniSpawnPoint;
  
  // All the Zoombinis in the beginning
	[SerializeField]
	private DestinationGroup _introDestinationGroup;
	
	// Zoombinis that passed successfully
	[SerializeField]
	private DestinationGroup _exitDestinationGroup;
	
	// Zoombinis in the tile slots
	[SerializeField]
	private DestinationGroup _tileDestinationGroup;

	// Ease of Use
	private int _puzzleLevel;
  
  // Sets of parts used for hieroglyphs
	private List<ZoombiniAttributes> _bodyParts;
	// Trait values used in each hieroglyph
	private List<List<int>> _typesOfParts;

  /// <summary>
  /// Indexes into _bodyParts and _typesOfParts: PRIMARY is the top hieroglyph row, SECONDARY the
  /// bottom one, which is only used when _rowsOfHieroglyphs is 2.
  /// </summary>
  private enum PART_KEY
  {
  	PRIMARY,
  	SECONDARY
  }
  
  // 1 or 2 Hieroglyphs?
  // _rowsOfHieroglyphs should always be equal to _bodyParts.Count.
  private int _rowsOfHieroglyphs;
  
  /// <summary>
  /// _maxMistakes is set in Start to _puzzleLevel + 4, so level 0 allows 4 and level 3 allows 7;
  /// _mistakeCount grows by one after each gate animation, and the gate crashes once it reaches
  /// _maxMistakes.
  /// </summary>
  private int _maxMistakes;
  private int _mistakeCount;
  
  /// <summary>
  /// A second arrow press while _exitAnimationInProgress is set skips straight to ExitPuzzle;
  /// _puzzleExited keeps ExitPuzzle to a single run, since both that press and the exit sound or
  /// timer can call it.
  /// </summary>
  private bool _exitAnimationInProgress;
  private bool _puzzleExited;
  
  [SerializeField]
  private SortedEntityAnimationController _fireAnimation;
  
  [SerializeField]
  private TileAnimationController _tilesAnimation;
  
	[SerializeField]
	private GateAnimationController _gateAnimation;
	
	[SerializeField]
	private LionAnimationController _lionAnimation;
  
  /// <summary>
  /// The Zoombini in the abyss or wrong-tile animation chain; later steps of the chain read it, so
  /// only one chain may run at a time, which is why each chain disables dragging while it runs.
  /// </summary>
  private ZoombiniController _animatingZoombini;
  
  /// <summary>
  /// The free slot a wrongly placed Zoombini pops up into, and that slot's marker; both are chosen
  /// in OnZoombiniDropped and read by DoPopUpAnimation and PopUpAnimationComplete.
  /// </summary>
  private int _popUpSlotIndex;
  private TileMarker _popUpTileMarker;
  
  [SerializeField]
  private HieroglyphRowController _hieroglyphRowTop;
  [SerializeField]
  private HieroglyphRowController _hieroglyphRowBottom;
  
  /// <summary>
  /// Solution keys "Data1" and, with two rows, "Data2", built in RandomlySelectPartsAndTypes and
  /// logged at puzzle start.
  /// </summary>
  private Dictionary<string,string> _solutionAttributes;
  
  //-----------------------------------------------
  //
  // INIT
  //
  //-----------------------------------------------
  
  // Use this for initialization
	void Start ()
	{
    // The whole setup only runs when CheckForMainScene returns true; otherwise nothing here is
    // initialized.
    if(CheckForMainScene())
    {
      _puzzleLevel = DataManager.Instance.CurrentPuzzleLevel;
      
      HUDController.Instance.EnableArrow(false);
      HUDController.Instance.onArrowButton += OnHUDArrow;
      
  		_zoombinis = DataManager.Instance.GetZoombinisForPuzzle((int) Module.LionsLair);
  		int zoombiniCount = _zoombinis.Count;
  		
  		GameObject collisionZMBPrefab = (GameObject) Resources.Load("Main/ZoombiniController");
  		for(int i = 0; i < zoombiniCount; i++)
  		{
  			GameObject zoombiniGO = (GameObject) Instantiate(collisionZMBPrefab);			
  			ZoombiniController zc = zoombiniGO.GetComponent<ZoombiniController>();
  			zoombiniGO.transform.parent = gameObject.transform;
  			zoombiniGO.transform.position = _zoombiniSpawnPoint.transform.position;
  			
  			Zoombini z = _zoombinis[i];
  			zc.InitWithData(z);
  			zc.ReturnToDefaultSortLayer();
  			zc.zoombiniPickedUp += OnZoombiniPickedUp;
  			zc.zoombiniDropped += OnZoombiniDropped;
  			
  			// Every Zoombini joins the intro group, but only those before the last
  			// INTRO_WALKING_ZOOMBINIS snap in place; the rest walk in when PostStart moves the
  			// group single file. With 10 Zoombinis, indices 0–6 snap and 7–9 walk; with three or
  			// fewer, none snap.
  			_introDestinationGroup.AddToNextAvailable(zc);
  				if(i < (zoombiniCount - INTRO_WALKING_ZOOMBINIS))
  				{
  					_introDestinationGroup.SnapIntoPosition(zc);
  				}
  				
  				// The last Zoombini can't be dragged until its first tween ends; the handler then
  				// logs ANIMATION_END, re-enables dragging and clears the tween event so it fires
  				// only once.
  				if(i == (zoombiniCount - 1))
  				{
  					// LAST ZMB WAIT TO DRAG
  					zc.Draggable = false;
  					zc.zoombiniTweenComplete += delegate() 
  						{
  							ZMBLogData zld = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
  							MainController.Instance.DataArcadeLog(zld);
  							
  							zc.Draggable = true;
  							zc.ClearOnTweenCompleteEvent();
  						};
  				}
  		}
  		
  		// Order matters: the rows must exist before slots are assigned, and slots must be assigned
  		// before ShowHieroglyphs, which overwrites some entries of the same _typesOfParts lists
  		// with -1 at levels 1 and 2.
  		RandomlySelectPartsAndTypes();
  		AssignPossibleSpotsToZoombinis();
  		
  		_fireAnimation.SetFrameAndPlay(1);
  		
  		_maxMistakes = _puzzleLevel + 4;
  		_mistakeCount = 0;
  		_gateAnimation.MaxPegCount = _maxMistakes;
  		
	  	ShowHieroglyphs();
    }
    else
    {
    }
	}
	
	/// <summary>
	/// Walks the group into place, faces each Zoombini, plays the roar whose end starts the music,
	/// waits for the base PostStart, then logs PUZZLE_START with the entering Zoombinis and the
	/// solution keys.
	/// </summary>
	protected override IEnumerator PostStart()
	{
		// Snap in place
		_introDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f);

		// Set proper orientation and pose for each zombini in group
		foreach (ZoombiniController zc in _introDestinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}

		// Call this when the starting locations have been set
		SecondaryAudioController.PlayResource("swf/LionsLair/audio/SORroar", IntroSFXComplete);
		yield return StartCoroutine(base.PostStart());

    ZMBLogData data = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
    // Logged as one more than the stored highest level for this puzzle.
    int highestLevel = DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.LionsLair) + 1;
    data.eventData["highestLevel"] = highestLevel.ToString();
    data.eventData["numZoombinisEntering"] = _zoombinis.Count.ToString();
    data.eventData["zoombinisEntering"] = Zoombini.GetListAsString(_zoombinis);
    foreach(KeyValuePair<string, string> kvp in _solutionAttributes)
    {
    	data.eventData[kvp.Key] = kvp.Value;
    }
    MainController.Instance.DataArcadeLog(data);
    
  }
  
  private void IntroSFXComplete()
  {
  	// The track number is one-based: level 0 plays LionsLairL1, level 3 plays LionsLairL4.
  	MusicController.Instance.PlayMusic("audio/music/LionsLairL" + (_puzzleLevel+1));
  }
  
  void OnDestroy()
  {
  	// Unsubscribes from the HUD event so it can't call into a destroyed controller, and stops any
  	// running chain coroutines.
  	if(HUDController.Instance != null)
  	{
  		HUDController.Instance.onArrowButton -= OnHUDArrow;
  	}
  	
  	StopAllCoroutines();
	}
  
  /// <summary>
  /// The first press stops music and celebration, freezes dragging and starts the lion's end
  /// sequence; a press while that runs exits at once.
  /// </summary>
  void OnHUDArrow ()
  {
  	if(!_exitAnimationInProgress)
  	{
  		MusicController.Instance.StopMusic();
  		CelebrationController.Instance.HaltCelebration();
  		
  		_exitAnimationInProgress = true;
      EnableDragging(false);
      _lionAnimation.PlayEndSequence(LionEndSequenceComplete);
    }
    else
    {
        ExitPuzzle();
    }
  }
  
  //-----------------------------------------------
  //
  // PARTS AND TYPES
  //
  //-----------------------------------------------
  
  private void RandomlySelectPartsAndTypes()
  {
  	// Levels 0 and 1 use one row, levels 2 and 3 use two.
  	_rowsOfHieroglyphs = (_puzzleLevel < 2) ? 1 : 2;

  	_bodyParts = new List<ZoombiniAttributes>();
  	_typesOfParts = new List<List<int>>();
  	
		List<ZoombiniAttributes> parts = new List<ZoombiniAttributes>() {
		ZoombiniAttributes.HAIR, ZoombiniAttributes.EYES,
		ZoombiniAttributes.NOSE, ZoombiniAttributes.FEET };
		
		// We can accept hints for the nose, so the first time
		// the player encounters Lion's Lair, the nose should be
		// the first row chosen
		parts.Randomize();
		// On level 0, when this puzzle's total visit count is at most one, the shuffled list is
		// replaced by NOSE alone; only parts[0] is read then, because level 0 has one row.
		if(_puzzleLevel == 0)
		{
			if(DataManager.Instance.CurrentUserData.visitedModules.CountTotalVisits(Module.LionsLair) <= 1)
			{
				parts = new List<ZoombiniAttributes>()
				{ ZoombiniAttributes.NOSE };
			}
		}
		
		_solutionAttributes = new Dictionary<string, string>();
		for(int i = 0; i < _rowsOfHieroglyphs; i++)
		{

			_bodyParts.Add(parts[i]);
			// Each row gets its own random order of the trait values 0–4; a value's position in
			// this list decides the bucket, and so the tile slots, of a Zoombini with that value.
			List<int> typeList = new List<int>()
			{ 0, 1, 2, 3, 4 };
			
			typeList.Randomize();
			_typesOfParts.Add(typeList);
			
			
			if (i == 0)
				DebugText.Instance.SetText("Upper Hieroglyph Row: " + parts[i]);
			else
				DebugText.Instance.AppendText("Lower Hieroglyph Row: " + parts[i]);

			
			// The key walks typeList backwards, adding each value plus one: for NOSE with typeList
			// [3,0,4,1,2] the key is "NOSE_25314". The debug line lists trait names in that same
			// reversed order, separated by " | ".
			string key = parts[i] + "_";
			string info = string.Empty;
			for(int k = typeList.Count - 1; k >= 0; k--)
			{
				string traitName = Zoombini.GetTraitName(parts[i], typeList[k]);
				info += traitName;
				if(k > 0)
				{
					info += " | ";
				}
				key += (typeList[k] + 1).ToString();
			}
			DebugText.Instance.AppendText(info);
			DebugText.Instance.AppendText(string.Empty);
			DebugText.Instance.AppendText(string.Empty);
			
			_solutionAttributes["Data" + (i+1)] = key;
		}
  }
  
  /// <summary>
  /// Groups Zoombinis by where their row trait values sit in the shuffled lists, then numbers tile
  /// slots bucket by bucket, so every Zoombini in a bucket may take any slot of that bucket.
  /// </summary>
  private void AssignPossibleSpotsToZoombinis()
  {
  	// "buckets" are having certain traits
  	// NOSE1: HAT-DONTCARE; NOSE2: NECKLACE-SHOES
  	// NOSE3: BROOM-DONTCARE; NOSE4: WINGS-SKATES
  	// NOSE5: HELICOPTER-DONTCARE
  	
  	// The lowest values always go to the first hieroglyph,
  	// and go to the right-hand side.
  	
  	// This is a multidimensional array:
  	// The first axis is the index in the _typesOfParts[0]
  	// The second axis is the index in the _typesOfParts[1]
  	// The third value corresponds to a list of Zmbs that have
  	// matching traits in those indexes.
  	List<List<List<int>>> buckets = new List<List<List<int>>>();
  	// A fixed 5×5 grid because each row has five trait values; with one row, index2 stays 0 and
  	// only the [x][0] buckets are filled.
  	for(int primaryIndex = 0; primaryIndex < 5; primaryIndex++)
  	{
  		List<List<int>> level1list = new List<List<int>>(); 
  		for(int secondaryIndex = 0; secondaryIndex < 5; secondaryIndex++)
  		{
  			List<int> level2list = new List<int>();
  			level1list.Add(level2list);
  		}
  		buckets.Add(level1list);
  	}
  	
  	List<MultipartBodyController> zmbControllers = _introDestinationGroup.Occupants;
  	for(int j = 0; j < zmbControllers.Count; j++)
  	{
  		ZoombiniController zc = zmbControllers[j] as ZoombiniController;
  		Zoombini z = zc.Data;
  		
  		// The trait value must be one of 0–4 for IndexOf to find it. Example: with
  		// _typesOfParts[0] = [3,0,4,1,2], a Zoombini whose primary value is 4 gets index1 = 2.
  		int type1value = z.GetTraitValue(_bodyParts[(int)PART_KEY.PRIMARY]);
  		int index1 = _typesOfParts[(int)PART_KEY.PRIMARY].IndexOf(type1value);
  		int index2 = 0;
  		if(_rowsOfHieroglyphs > 1)
  		{
  			int type2value = z.GetTraitValue(_bodyParts[(int)PART_KEY.SECONDARY]);
  			index2 = _typesOfParts[(int)PART_KEY.SECONDARY].IndexOf(type2value);
  		}
  		
  		// Stores the Zoombini's position in the Occupants list, which the second pass uses to
  		// reach its controller again.
  		buckets[index1][index2].Add(j);
  	}

		// count is the first slot of the current bucket. Example: if bucket [0][0] holds two
		// Zoombinis and [0][1] holds one, the first two each get tiles {0,1} and the third gets
		// {2}, so slots run from 0 upward with no gaps.
		int count = 0;
  	for(int primaryIndex = 0; primaryIndex < buckets.Count; primaryIndex ++)
  	{
  		List<List<int>> level1list = buckets[primaryIndex];
	  	for(int secondaryIndex = 0; secondaryIndex < level1list.Count; secondaryIndex++)
  		{
  			List<int> bucket = level1list[secondaryIndex];
		  	for(int indexInItsOwnBucket = 0; indexInItsOwnBucket < bucket.Count; indexInItsOwnBucket ++)
		  	{
		  		int zmbIndex = bucket[indexInItsOwnBucket];
		  		
		  		ZoombiniController zmbController = zmbControllers[zmbIndex] as ZoombiniController;
			  	zmbController.gameObject.AddComponent<PossibleTiles>();
		  		PossibleTiles possibleTiles = zmbController.gameObject.GetComponent<PossibleTiles>();
		  		List<int> possibles = new List<int>();
		  		for(int l = 0; l < bucket.Count; l++)
		  		{
		  			possibles.Add(count + l);
		  		}
		  		
		  		possibleTiles.tiles = possibles;
		  	}
		  	count += bucket.Count;
  		}
  	}
  }
  
  /// <summary>
  /// Level 0 shows the whole top row and blinks it, while levels 1 and 2 hide three of the five
  /// values in each shown row by setting them to -1. beginningValues and endingValues are the lists
  /// stored in _typesOfParts, so the hiding changes those lists too.
  /// </summary>
  private void ShowHieroglyphs()
  {
  	_hieroglyphRowTop.Attribute = _bodyParts[(int)PART_KEY.PRIMARY];
  	List<int> beginningValues = _typesOfParts[(int)PART_KEY.PRIMARY];
  	
  	List<int> endingValues = new List<int>();
  	// With one row, endingValues stays an empty list and the bottom row's attribute is left as it
  	// was.
  	if(_rowsOfHieroglyphs == 2)
  	{
  		_hieroglyphRowBottom.Attribute = _bodyParts[(int)PART_KEY.SECONDARY];
  		endingValues = _typesOfParts[(int)PART_KEY.SECONDARY];
  	}

	  switch(_puzzleLevel)
	  {
	    case 0:
  			_hieroglyphRowTop.TraitValues = beginningValues;
				break;
			case 1:
				ReplaceRandomItemsWith(beginningValues, 3, -1);
				_hieroglyphRowTop.TraitValues = beginningValues;
				break;
			case 2:
				ReplaceRandomItemsWith(beginningValues, 3, -1);
				ReplaceRandomItemsWith(endingValues, 3, -1);
				
  			_hieroglyphRowTop.TraitValues = beginningValues;
  			_hieroglyphRowBottom.TraitValues = endingValues;
				
				break;
			case 3:
				break;
	  }
	  
		_hieroglyphRowTop.UpdateDisplay();
		_hieroglyphRowBottom.UpdateDisplay();
		
		if(_puzzleLevel == 0)
		{
			StartCoroutine(_hieroglyphRowTop.BlinkSequence());
		}
  }
  
  /// <summary>
  /// Shuffles a list of indexes and overwrites the positions named by its first replaceCount
  /// entries, so no index is replaced twice; replaceCount must not exceed input.Count. Five values
  /// with replaceCount 3 leave two visible.
  /// </summary>
  private void ReplaceRandomItemsWith(List<int> input, int replaceCount, int replaceValue)
  {
  	List<int> listOfIndexes = new List<int>();
  	for(int i = 0; i < input.Count; i ++)
  	{
  		listOfIndexes.Add(i);
  	}
  	listOfIndexes.Randomize();
  	for(int j = 0; j < replaceCount; j++)
  	{
  		input[listOfIndexes[j]] = replaceValue;
  	}
  }
  
  /// <summary>
  /// Only affects Zoombinis still in the intro group; placed ones have their Draggable flag set one
  /// by one.
  /// </summary>
  private void EnableDragging(bool enable)
	{
		_introDestinationGroup.SetAllDraggable(enable);	
	}

  //-----------------------------------------------
  //
  // DRAGGING AND DROPPING ZOOMBINIS
  //
  //-----------------------------------------------
  
  // Called by the ZoombiniController to let us know the player has
  // grabbed a zoombini
  private void OnZoombiniPickedUp(ZoombiniController zc)
  {
    // Moves the held Zoombini to the Foreground layer at order 100 so it draws over the others
    // while dangling.
    zc.SetSortingLayer("Foreground", false);
    zc.SetSortingOrder(100, false);
    zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
    
    ZMBLogData zld = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
    zld.eventData["objectID"] = zc.Data.ToDataArcadeString();
    zld.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
    zld.eventData["cohortID"] = zc.Data.GetCohortID();

    Vector2 vec = zc.GetPreciseLocation();
    zld.eventData["Zoombini_X"] = vec.x.ToString();
    zld.eventData["Zoombini_Y"] = vec.y.ToString();
    
    // Pick-ups are always logged as coming from the tightrope.
    zld.eventData["location"] = ((int) LocationID.TIGHTROPE).ToString();
    MainController.Instance.DataArcadeLog(zld);
  }

  // Called by the ZoombiniController when the player drags a
  // Zoombini and then releases it
  private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
  {
    // Builds one DROP_OBJECT event; each branch that logs it sets zld to null, and the block at
    // the end logs whatever is left, with the tightrope as location.
    ZMBLogData zld = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
    zld.eventData["objectID"] = zc.Data.ToDataArcadeString();
    zld.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
    zld.eventData["cohortID"] = zc.Data.GetCohortID();
    Vector2 vec = zc.GetPreciseLocation();
    zld.eventData["Zoombini_X"] = vec.x.ToString();
    zld.eventData["Zoombini_Y"] = vec.y.ToString();
    
    zld.eventData["previousLocation"] = ((int) LocationID.TIGHTROPE).ToString();
    
    if (dt != null)
    {
      TileMarker tm = dt.gameObject.GetComponent<TileMarker>();

      if (tm != null)
      {
        // The Zoombini is now in a tile
        // Disable dragging of the rest of the tightrope
        // until the Zoombini makes his decision

        EnableDragging(false);

        // The Zoombini moves into the tile slot before fit is checked, so a wrong one sits on that
        // tile until DoPopUpAnimation moves it.
        _introDestinationGroup.Remove(zc);
        _tileDestinationGroup.AddToSlot(zc, tm.index);
        _tileDestinationGroup.SnapIntoPosition(zc);
	      zc.Draggable = false;

        bool fitsTile = false;

        PossibleTiles pt = zc.gameObject.GetComponent<PossibleTiles>();
        // A Zoombini fits when the tile's index is one of the slots given to it in
        // AssignPossibleSpotsToZoombinis.
        fitsTile = pt.tiles.IndexOf(tm.index) > -1;
        
        zld.eventData["location"] = tm.dataArcadeLocationID.ToString();
        MainController.Instance.DataArcadeLog(zld);
        zld = null;
        
        if (fitsTile)
        {
        	// he fits, he goes, it's all wright
        	
					if(_tileDestinationGroup.CountFilledSlots() == 1)
					{
						// first zombini has been placed
						HUDController.Instance.EnableArrow(true);
					}

	        // Re-enable dragging for any other Zoombinis in tight-rope
	        EnableDragging(true);

	        // Set the zoombini to the tile's pose.
	        zc.SetOrientation(tm.orientation);
	        zc.PlayAnimation(tm.pose, false);
			if(tm.pose == ZoombiniAnimations.FRONT)
			{
				zc.IdleAllowed = false;
			}
	        // Disable dragging of this tile's drop target
	        dt.DropEnabled = false;
	        
	        
	        
	     		ZMBLogData zld2 = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
	     		zld2.eventData["objectID"] = zc.Data.ToDataArcadeString();
	    		zld2.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
	      	zld2.eventData["previousLocation"] = ((int) LocationID.TIGHTROPE).ToString();
	     		zld2.eventData["location"] = tm.dataArcadeLocationID.ToString();
	     		zld2.eventData["cohortID"] = zc.Data.GetCohortID();
	     		MainController.Instance.DataArcadeLog(zld2);
	     		
	     		
	     		// When no Zoombini is left on the tightrope, the whole tile group celebrates;
	     		// otherwise only this one jumps.
	     		if(_introDestinationGroup.CountFilledSlots() == 0)
	     		{
			      // Excellent job, niiiiiice
            MainController.Instance.PlayNarratorSucceed();
			      CelebrationController.Instance.DoCelebration(_tileDestinationGroup.Occupants, false, 0.15f, 0.4f);
	     		}
	     		else
	     		{
	     			StartCoroutine(OneZoombiniCelebrate(zc, tm));
	     		}
        }
        else
        {
          // Whoops, play the animation
          _animatingZoombini = zc;
          
          // Only free slots from this Zoombini's own set are candidates for the pop-up. The tile
          // it fell through keeps its drop target enabled, while the chosen slot's drop target is
          // disabled so no other Zoombini can be dropped there.
          List<int> randomizedIndices = new List<int>();
          for(int i = 0; i < pt.tiles.Count; i++)
          {
          	int possibleIndex = pt.tiles[i];
          	if(!_tileDestinationGroup.SlotIsOccupied(possibleIndex))
          	{
          		randomizedIndices.Add(possibleIndex);
          	}
          }
          _popUpSlotIndex = randomizedIndices.GetRandomElement();
          
          TileMarker[] tms = _tileDestinationGroup.GetComponentsInChildren<TileMarker>();
          foreach (TileMarker item in tms) 
          {
          	if(item.index == _popUpSlotIndex)
          	{
          		_popUpTileMarker = item;
          		DropTargetController popUpdtc = _popUpTileMarker.gameObject.GetComponent<DropTargetController>();
          		popUpdtc.DropEnabled = false;
          		break;
          	}
          }
          
     			ZMBLogData zld2 = new ZMBLogData(ZMBLogEventType.OBJECT_MOVE_REJECTED);
     			zld2.eventData["objectID"] = zc.Data.ToDataArcadeString();
    			zld2.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
     			zld2.eventData["previousLocation"] = ((int) LocationID.TIGHTROPE).ToString();
     			zld2.eventData["location"] = tm.dataArcadeLocationID.ToString();
     			zld2.eventData["cohortID"] = zc.Data.GetCohortID();
     			zld2.eventData["reason"] = GetMismatchStringForTile(tm, zc);
     			MainController.Instance.DataArcadeLog(zld2);
     			
     			// Logs where the Zoombini will end up, which is the slot chosen for its pop-up.
     			ZMBLogData zld3 = new ZMBLogData(ZMBLogEventType.OBJECT_PLACED_IN_CORRECT_LOCATION);
     			zld3.eventData["objectID"] = zc.Data.ToDataArcadeString();
    			zld3.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
     			zld3.eventData["location"] = _popUpTileMarker.dataArcadeLocationID.ToString();
     			zld3.eventData["cohortID"] = zc.Data.GetCohortID();
     			MainController.Instance.DataArcadeLog(zld3);
     			
          // TileXFallThrough => TileXPopUp
          _tilesAnimation.PlayZoombiniFallThrough(tm.index, zc, FallThroughAnimationComplete);
        }
      }
      else if(dt.gameObject.name == "TheAbyss")
      {
        // Dropped in the abyss
        // Disable dragging of the rest of the tight-rope until the Zoombini
        // finishes falling and returns to his place

        EnableDragging(false);
        
        _animatingZoombini = zc;

        zld.eventData["location"] = ((int) LocationID.ABYSS).ToString();
        MainController.Instance.DataArcadeLog(zld);
        zld = null;
        
        ZMBLogData zld2 = new ZMBLogData(ZMBLogEventType.OBJECT_RECOVERED);
    		zld2.eventData["objectID"] = zc.Data.ToDataArcadeString();
    		zld2.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, _zoombinis).ToString();
    		zld2.eventData["location"] = ((int) LocationID.TIGHTROPE).ToString();
    		zld2.eventData["cohortID"] = zc.Data.GetCohortID();
    		MainController.Instance.DataArcadeLog(zld2);
    		
        // Starts the abyss chain: DropIntoAbyss, AbyssDropAnimationComplete, DoDropResetAnimation,
        // DropResetAnimationComplete, then SitOnButt, which re-enables dragging.
        DropIntoAbyss();
      }
      else
      {
        // dropped elsewhere in the tight=rope, send him back home
        zc.ReturnToDefaultSortLayer();
        _introDestinationGroup.DepthSortOccupants();
        zc.SetOrientation(Orient.RIGHT);
        zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
      }
    }
    else if (_introDestinationGroup.Contains(zc))
    {
      // wasn't dropped, just picked up and put down right away
      // send him back home
      
      zc.SendBackHome();
      zc.ReturnToDefaultSortLayer();
      zc.ReturnToDefaultSortOrder();
      zc.SetOrientation(Orient.RIGHT);
      zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
    }
    
    if(zld != null)
    {
      zld.eventData["location"] = ((int) LocationID.TIGHTROPE).ToString();
      MainController.Instance.DataArcadeLog(zld);
    }
  }
  
  /*********************************************
  ** ABYSS
  **********************************************/
  private void DropIntoAbyss()
  {
    // Tweens the Zoombini 1000 units straight down in 0.5 s; iTween then calls
    // AbyssDropAnimationComplete by name on this object, so that method name must stay in step
    // with the string.
    _animatingZoombini.IdleAllowed = false;
    _animatingZoombini.ShowSingleFrame(ZoombiniAnimations.FLY);
    Vector3 endPosition = new Vector3();
    endPosition.x = _animatingZoombini.gameObject.transform.position.x;
    endPosition.y = _animatingZoombini.gameObject.transform.position.y - 1000;
    endPosition.z = _animatingZoombini.gameObject.transform.position.z;
    
    iTween.MoveTo(_animatingZoombini.gameObject, iTween.Hash(  "position", endPosition, 
                                                          "time", 0.5f, 
                                                          "easeType", iTween.EaseType.easeInCubic, 
                                                          "oncomplete", "AbyssDropAnimationComplete", 
                                                          "oncompletetarget", this.gameObject ));
    ZoombiniSoundController.PlaySound(_animatingZoombini, ZoombiniSound.Scared);
    
  }
  
  private void AbyssDropAnimationComplete()
  {
    // Started by name, like the other chain steps, so the string must match the method name.
    StartCoroutine("DoDropResetAnimation");
  }
  
  private IEnumerator DoDropResetAnimation()
  {
    yield return new WaitForSeconds(0.8f);
    // endPosition is read after SendBackHome and the sort resets, so it is wherever SendBackHome
    // leaves the Zoombini; the Zoombini is then put 1000 units above that spot and tweened down
    // onto it.
    _animatingZoombini.SendBackHome();
    _animatingZoombini.ReturnToDefaultSortLayer();
    _animatingZoombini.ReturnToDefaultSortOrder();

    Vector3 endPosition = _animatingZoombini.gameObject.transform.position;

    Vector3 startPosition = new Vector3();
    startPosition.x = endPosition.x;
    startPosition.y = endPosition.y + 1000;
    startPosition.z = endPosition.z;
    
    _animatingZoombini.gameObject.transform.position = startPosition;
    _animatingZoombini.SetOrientation(Orient.RIGHT);
    
    iTween.MoveTo(_animatingZoombini.gameObject, iTween.Hash(  "position", endPosition, 
                                                          "time", 0.5f, 
                                                          "easeType", iTween.EaseType.easeInCubic, 
                                                          "oncomplete", "DropResetAnimationComplete", 
                                                          "oncompletetarget", this.gameObject ));
  }
  
  private void DropResetAnimationComplete()
  {
    StartCoroutine(SitOnButt());
  }
  
  private IEnumerator SitOnButt()
  {
    // After 1.5 s on its butt, the Zoombini returns to its standing pose and the tightrope becomes
    // draggable again, ending the abyss chain.
    _animatingZoombini.PlayAnimation(ZoombiniAnimations.FALL_ON_BUTT, false);
    ZoombiniSoundController.PlaySound(_animatingZoombini, ZoombiniSound.Ouch);
    yield return new WaitForSeconds(1.5f);
    _animatingZoombini.PlayAnimation(ZoombiniAnimations.FRONT34, false);
    EnableDragging(true);  
    _animatingZoombini.IdleAllowed = true;  
  }
  
  /************************************************
   ** TILE ANIMATIONS
   ***********************************************/
  
  private void FallThroughAnimationComplete()
  {
    StartCoroutine("DoPopUpAnimation");
  }
  
  private IEnumerator DoPopUpAnimation()
  {
    // After 0.5 s, the Zoombini leaves the tile it fell through for the chosen free slot, and the
    // pop-up plays there.
    yield return new WaitForSeconds(0.5f);
    
    _tileDestinationGroup.Remove(_animatingZoombini);
	  _tileDestinationGroup.AddToSlot(_animatingZoombini, _popUpSlotIndex);
	  _tileDestinationGroup.SnapIntoPosition(_animatingZoombini);
    _tilesAnimation.PlayZoombiniPopUp(_popUpSlotIndex, _animatingZoombini, PopUpAnimationComplete);
  }
  
  private void PopUpAnimationComplete()
  {
    // Takes the pose and orientation of the slot it popped up into, the same way a fitting drop
    // does.
    _animatingZoombini.SetOrientation(_popUpTileMarker.orientation);
    _animatingZoombini.PlayAnimation(_popUpTileMarker.pose, false);
		if(_popUpTileMarker.pose == ZoombiniAnimations.FRONT)
		{
			_animatingZoombini.IdleAllowed = false;
		}
		
    StartCoroutine("DoGateAnimation");
  }
  
  /*****************************************
   ** GATE
   ****************************************/
   
  private IEnumerator DoGateAnimation()
  {
    yield return new WaitForSeconds(0.5f);
    // Passes the count before it is incremented, so the first mistake plays gate animation 0.
    _gateAnimation.PlayGateAnimation(_mistakeCount, GateAnimationComplete);
  }
   
  private void GateAnimationComplete()
  {
    _mistakeCount ++;
    // Example: level 0 allows 4, so the fourth mistake starts the gate crash and dragging stays
    // off; earlier mistakes re-enable dragging.
    if(_mistakeCount >= _maxMistakes)
    {
    	// game over, lose
    	StartCoroutine("DoGateCrash");
    }
    else
    {
    	EnableDragging(true);
    }
		// A Zoombini placed by pop-up counts too, so the arrow appears after the first placement
		// whether or not it fit.
		if(_tileDestinationGroup.CountFilledSlots() == 1)
		{
			// first zombini has been placed
			HUDController.Instance.EnableArrow(true);
		}
  }
  
  /*********************************************
   ** GATE CRASH
   *********************************************/
   
   private IEnumerator DoGateCrash()
   {
   	yield return new WaitForSeconds(0.1f);
    _gateAnimation.PlayGateCrash(GateCrashComplete);
   }
   
   private void GateCrashComplete()
   {
    MainController.Instance.PlayNarratorLose(Module.LionsLair);
   }
   
  /*********************************************
  ** EXIT ANIM
  **********************************************/
  private void LionEndSequenceComplete()
  {
    // Only tile slots 0–2 are read; each occupant moves to the exit slot with the same index, and
    // the group then walks out single file.
    for(int i = 0; i < 3; i ++)
    {
    	ZoombiniController zc = _tileDestinationGroup.GetControllerAtIndex(i) as ZoombiniController;
			if(zc != null)
			{
			 // is there a Zoombini at this slot?
	      _tileDestinationGroup.Remove(zc);
	      zc.LastSlot = -1;
	      _exitDestinationGroup.AddToSlot(zc, i);
      }
    }

		_exitDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1.5f, 5.0f);
		
		StartCoroutine("Exit");
  }
    
  private IEnumerator Exit()
  {
    // With sound effects on, ExitPuzzle runs when the exit sound ends; otherwise it runs after a 2
    // s wait.
    if(DataManager.Instance.CurrentUserData.sfx)
    {
      SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", ExitPuzzle);
    }
    else
    {
      yield return new WaitForSeconds(2.0f);
      ExitPuzzle();
    }
  }

  private void ExitPuzzle()
  {
    if(_puzzleExited)
    {
      return;
    }
    _puzzleExited = true;
    // Zoombinis still on the tightrope count as left behind; departing is the total minus those,
    // so every placed Zoombini departs.
    List<int> leftBehindIDs = _introDestinationGroup.GetIdsForAll();
    
    
    ZMBLogData zmbData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
    if(leftBehindIDs.Count == 0)
    {
      zmbData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
    }
    else
    {
      zmbData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString();
    }
    zmbData.eventData["numZoombinisDeparting"] = (_zoombinis.Count - leftBehindIDs.Count).ToString();
    zmbData.eventData["leftBehindCount"] = leftBehindIDs.Count.ToString();
    zmbData.eventData["ejectedCount"] = "0";
    MainController.Instance.DataArcadeLog(zmbData);
    
    DataManager.Instance.PuzzleDone(leftBehindIDs);
  }
  
  /// <summary>
  /// In practice mode, or with any Zoombini still on the tightrope, every Zoombini is logged as
  /// left behind even if some were placed; otherwise all are logged as moved.
  /// </summary>
  public override void LogLocationQuit(bool appQuit = false)
  {//override the usual one because we could be in drag mode, so the Logs are all weird
    base.LogLocationQuit(appQuit);
    int zmbCount = _zoombinis.Count;
    int zmbStillInSortingCount = _introDestinationGroup.CountFilledSlots();
    if(DataManager.Instance.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE || zmbStillInSortingCount > 0)
    {
      ZMBLogData zLogData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
      zLogData.eventData["numZoombinisDeparting"] = "0";
      zLogData.eventData["leftBehindCount"] = zmbCount.ToString();
      zLogData.eventData["ejectedCount"] = "0";
      zLogData.eventData["reason"] = ZMBLogExitReason.QUIT_TO_MAP.ToString();
      if(appQuit)
      {
        zLogData.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
      }
      MainController.Instance.DataArcadeLog(zLogData);
    }
    else
    {
      ZMBLogData zmbData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);
      zmbData.eventData["reason"] = ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString();
      zmbData.eventData["numZoombinisDeparting"] = zmbCount.ToString();
      zmbData.eventData["leftBehindCount"] = "0";
      zmbData.eventData["ejectedCount"] = "0";
      MainController.Instance.DataArcadeLog(zmbData);
    }
  }
  
  /******************************************
  ** FEEDBACK
  ******************************************/
  
  private IEnumerator OneZoombiniCelebrate(ZoombiniController zc, TileMarker tm)
  {
  	// Jumps for 0.5 s, then returns to the tile's pose.
  	zc.PlayAnimation(ZoombiniAnimations.JUMP, false);
  	yield return new WaitForSeconds(0.5f);
  	zc.PlayAnimation(tm.pose, false);
  }
  
  /********************************************
   ** LOG OUTPUT
   ********************************************/
   
   private string GetMismatchStringForTile(TileMarker tm, ZoombiniController zc)
   {
   	// Finds the first Zoombini still on the tightrope whose possible tiles include this tile, and
   	// lists the rows where the dropped Zoombini's trait differs from it. One difference gives e.g.
   	// "Mismatch_EYES_ONLY", two give "Mismatch_HAIR_AND_NOSE"; with no such Zoombini or no
   	// difference the result is just "Mismatch".
   	int tmIndex = tm.index;
   	List<MultipartBodyController> possibleZmbControllers = _introDestinationGroup.Occupants;
   	Zoombini correctZmb = null;
		foreach(MultipartBodyController mbc in possibleZmbControllers)
		{
			if(mbc != null)
			{
				PossibleTiles pt = mbc.GetComponent<PossibleTiles>();
				if(pt != null && pt.tiles.IndexOf(tmIndex) > -1)
				{
					correctZmb = mbc.Data;
					break;
				}
			}
		}
			
		List<ZoombiniAttributes> differences = new List<ZoombiniAttributes>();
		string mismatchString = "Mismatch";
		if(correctZmb != null)
		{
			foreach(ZoombiniAttributes attr in _bodyParts)
   		{
   			if(zc.Data.GetTraitValue(attr) != correctZmb.GetTraitValue(attr))
   			{
   				differences.Add(attr);
   			}
   		}
   	}
   	
   	if(differences.Count == 1)
   	{
   		mismatchString += "_" + differences[0] + "_ONLY";
   	}
   	else if(differences.Count > 1)
   	{
   		for(int i = 0; i < differences.Count; i++)
   		{
   			if(i > 0) mismatchString += "_AND";
   			mismatchString += "_" + differences[i];
   		}
   	}
   	return mismatchString;
   }
}
