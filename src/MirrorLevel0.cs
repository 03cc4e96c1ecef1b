/*
 * Runs one mirror-machine puzzle level in which the player drags one zoombini onto the left
 * holding area and one shard onto the right platform. Init lays out the zoombinis and builds eight
 * random shards, of which up to two copy a puzzle zoombini's appearance. Each pickup and drop
 * handler records where the object came from, logs a lift or drop event, and calls Validate, which
 * enables the switch once both areas hold one object. Submit runs the mirror step and removes the
 * used zoombini. Reset clears the played shard and rebuilds every shard once no shard still
 * matches a remaining zoombini.
 */
using UnityEngine;
using System.Collections.Generic;

public class MirrorLevel0 : MirrorLevel
{
	/// <summary>
	/// The last three controllers are not snapped into place at start. With 10 controllers, indices
	/// 0 to 6 are snapped, 7 and 8 are left alone, and 9 gets the tween handler. If there are three
	/// or fewer puzzle zoombinis, every controller is snapped.
	/// </summary>
	protected const int INTRO_WALKING_ZOOMBINIS = 3;
	protected const int SHARD_COUNT = 8;
	protected const int ZMB_SHARD_MATCHES = 2;
	
	/// <summary>
	/// Holds the data-arcade strings of the zoombinis whose appearance was copied onto shards.
	/// ConfigureShards fills it, and both log methods read it. It stays null until the first
	/// ConfigureShards call.
	/// </summary>
	private List<string> _zmbsWithMatches;
	/// <summary>
	/// Set on pickup and reported as previousLocation on the next drop, then reset to 0.
	/// </summary>
	private ZMBLogLocation _dataArcadePickupLocation;
	private ZMBLogLocation _dataArcadeShardPickupLocation;
	
	public MirrorLevel0()
	{
	}
	
	public override void Init()
	{
		// ConfigureShards ends by calling LogRefreshWall, which logs nothing until LogPuzzleStart
		// has run.
		base.Init();
		ConfigureZoombiniStartLayout();
		ConfigureShards();
		MirrorMachineController.CartGenerator.AllocateInitialCarts();
	}
	
	public override void LogPuzzleStart()
	{
		ZMBLogData puzzleStartEvent = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		// The stored highest level is reported plus one.
		puzzleStartEvent.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.MirrorMachine) + 1).ToString();
		puzzleStartEvent.eventData["numZoombinisEntering"] = MirrorMachineController.PuzzleZoombinis.Count.ToString();
		puzzleStartEvent.eventData["zoombinisEntering"] = Zoombini.GetListAsString(MirrorMachineController.PuzzleZoombinis);
		if (_zmbsWithMatches != null) {
			// Always fills Data1 to Data9. With two matches, Data1 and Data2 hold MATCH_ZOOMBINI
			// strings and Data3 to Data9 hold ".".
			for (int i = 1; i < 10; i++) {
				if (i <= _zmbsWithMatches.Count) {
					puzzleStartEvent.eventData["Data" + i] = string.Format("MATCH_ZOOMBINI{0}_{1}", i, _zmbsWithMatches[i - 1]);
				} else {
					puzzleStartEvent.eventData["Data" + i] = ".";
				}
			}
		}
		MainController.Instance.DataArcadeLog(puzzleStartEvent);
		// From here on, LogRefreshWall emits an event each time the shards are rebuilt.
		_puzzleStartLogged = true;
	}
	
	public override void LogRefreshWall()
	{
		if (_puzzleStartLogged) {
			ZMBLogData refreshEvent = new ZMBLogData(ZMBLogEventType.REFRESH_WALL);
			for (int i = 1; i < 10; i++) {
				if (i <= _zmbsWithMatches.Count) {
					refreshEvent.eventData["Data" + i] = string.Format("MATCH_ZOOMBINI{0}_{1}", i, _zmbsWithMatches[i - 1]);
				} else {
					refreshEvent.eventData["Data" + i] = ".";
				}
			}
			MainController.Instance.DataArcadeLog(refreshEvent);
		}
	}
	
	/// <summary>
	/// Wires the drag events on every controller and decides which controllers are placed at once
	/// and which walk in with the group move.
	/// </summary>
	protected void ConfigureZoombiniStartLayout()
	{
		for (int i = 0; i < _zoombiniControllers.Count; i++)
		{
			ZoombiniController zc = _zoombiniControllers[i];
			zc.Draggable = true;
			zc.zoombiniPickedUp += OnZoombiniPickedUp;
			zc.zoombiniDropped   += OnZoombiniDropped;
			
			// The first condition snaps every controller except the last three. The second
			// condition snaps all of them when there are too few zoombinis to have walkers.
			if (i < (_zoombiniControllers.Count - INTRO_WALKING_ZOOMBINIS) || MirrorMachineController.PuzzleZoombinis.Count <= INTRO_WALKING_ZOOMBINIS)
			{
				_zmbIntroDestinationGroup.SnapIntoPosition(zc);
				zc.PlayAnimation(ZoombiniAnimations.FRONT34);
			}
			// The Walking Zoombini right at the end
			else if (i == _zoombiniControllers.Count - 1)
			{
				// The last walker cannot be dragged until its tween finishes. The handler then
				// re-enables dragging, clears the event and logs ANIMATION_END.
				zc.Draggable = false;
				zc.zoombiniTweenComplete += delegate { 
					zc.Draggable = true;
					zc.ClearOnTweenCompleteEvent();
					ZMBLogData puzzleStartEvent =  new ZMBLogData(ZMBLogEventType.ANIMATION_END);
					MainController.Instance.DataArcadeLog(puzzleStartEvent);
				};
			}
		}
		
		// Starts the walk-in only after every controller has been wired above.
		_zmbIntroDestinationGroup.AllZoombiniMoveIntoPositionSingleFile(1f, -1f, null, null);
		
	}
	
	protected virtual void DestroyShards(System.Action callbackOnComplete)
	{
		
		// Iterates backwards because each shard is removed from the same list it is indexed from.
		// The callback runs synchronously after every shard is gone.
		for (int i = MirrorMachineController.MirrorShards.Count - 1; i >= 0; i--)
		{
			MirrorShard shard = MirrorMachineController.MirrorShards[i];
			_shardIntroDestinationGroup.Remove(shard);
			MirrorMachineController.MirrorShards.Remove(shard);
			Destroy(shard.gameObject);
		}
		
		if (callbackOnComplete != null) 
			callbackOnComplete();
	}
	
	protected virtual void ConfigureShards()
	{
		// Replaces any previous list, so shards from earlier rounds are no longer tracked.
		MirrorMachineController.MirrorShards = new List<MirrorShard>();
		
		for (int i = 0; i < SHARD_COUNT; i++)
		{
			GameObject go = MirrorMachineController.GetSmallShard();
			go.transform.parent = transform;
			MirrorShard shard = go.GetComponent<MirrorShard>();
			shard.InitWithRandom();
			shard.shardPickedUp += OnShardPickedUp;
			shard.shardDropped  += OnShardDropped;
			MirrorMachineController.MirrorShards.Add(shard);
		}
		
		bool matchEncountered = false;
		// Repeats whole passes until a pass rerolls nothing. A reroll can create a new clash, and
		// the next pass catches it.
		while (!matchEncountered)
		{
			matchEncountered = true;
			// See if any shards are matches with any MirrorMachineController.PuzzleZoombinis
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				for (int j = 0; j < MirrorMachineController.PuzzleZoombinis.Count; j++)
				{
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, 
					                                     MirrorMachineController.PuzzleZoombinis[j]))
					{
						// If so, re-do this one
						MirrorMachineController.MirrorShards[i].InitWithRandom();
						matchEncountered = false;
					}
				}
			}
			
			// See if any shards are matches with each other
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				for (int j = 0; j < MirrorMachineController.MirrorShards.Count; j++)
				{
					// Skips comparing a shard with itself.
					if (j == i)
						continue;
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, 
					                                     MirrorMachineController.MirrorShards[j].Data))
					{
						// If so, re-do this one
						MirrorMachineController.MirrorShards[i].InitWithRandom();
						matchEncountered = false;
					}
				}
			}
		}
		
		// Make a couple matches.  Make sure you don't match the same zoombini twice!!!
		string debugString = string.Empty;
		_zmbsWithMatches = new List<string>();
        
        System.Random rnd = new System.Random();
        List<int> usedRandomInts = new List<int>();
        
		// Makes at most two matches, and fewer if there are fewer zoombinis. With one zoombini,
		// only shard 0 gets a match.
		for (int i = 0; i < 2 && i < MirrorMachineController.PuzzleZoombinis.Count; i++)
		{
			// The upper bound is exclusive, so the index stays in range.
			int zmbRnd = rnd.Next(0, MirrorMachineController.PuzzleZoombinis.Count);
			// Draws again until it gets an index not used yet, so no zoombini is matched twice.
			while(usedRandomInts.Contains(zmbRnd))
			{
				zmbRnd = rnd.Next(0, MirrorMachineController.PuzzleZoombinis.Count);
			}
			usedRandomInts.Add(zmbRnd);
			
			// The matches are written into shards 0 and 1. The shuffle below hides their
			// positions.
			MirrorMachineController.MirrorShards[i].InitWithData(MirrorMachineController.PuzzleZoombinis[zmbRnd], true);
			debugString += (i + 1).ToString() + " - " + Zoombini.GetZoombiniDescription(MirrorMachineController.MirrorShards[i].Data) + System.Environment.NewLine;
			_zmbsWithMatches.Add(MirrorMachineController.MirrorShards[i].Data.ToDataArcadeString());
		}
		DebugText.Instance.SetText(debugString);
		// Without this shuffle, the matching shards would always sit first in the list.
		ListEx.Randomize<MirrorShard>(MirrorMachineController.MirrorShards);
		
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
		{
			MirrorMachineController.MirrorShards[i].FlattenImage();
			// Each shard takes a random free slot on the wall and jumps straight to it.
			_shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
			_shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
		}
		
		// Log matches.
		LogRefreshWall();
	}
	
	protected void OnZoombiniPickedUp(ZoombiniController zc)
	{
		// A zoombini found in the holding group came from the holding area; any other came from
		// the wall.
		if (_leftDroppedGroup.Contains(zc))
			_dataArcadePickupLocation = ZMBLogLocation.ZOOMBINI1_HOLDING_AREA;
		else
			_dataArcadePickupLocation = ZMBLogLocation.WALL_OF_ZOOMBINIS;
		
		zc.MoveToDragLayer(true);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		// Removing it from both groups frees whichever slot it held.
		_leftDroppedGroup.Remove(zc);
		_zmbIntroDestinationGroup.Remove(zc);
		
		_leftReflectionShard.ClearDataPlatform(null, true);
		
		// The left target accepts a drop only when the holding area is empty. The right targets
		// are disabled so no shard can land during the drag.
		_leftDropTargets.SetCurrentEnabled(_leftDroppedGroup.CountFilledSlots() == 0);
		_rightDropTargets.SetCurrentEnabled(false);
		_leftDropTargets.TurnOnTargetVisual();
		
		//ZMBLog
		ZMBLogData dropEvent = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		dropEvent.eventData["objectID"] = zc.Data.ToDataArcadeString();
		// The instance ID is the number of puzzle zoombinis that look like this one.
		dropEvent.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, MirrorMachineController.PuzzleZoombinis).ToString();
		dropEvent.eventData["location"] = ((int)_dataArcadePickupLocation).ToString();
		dropEvent.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 location = zc.GetPreciseLocation();
		dropEvent.eventData["Zoombini_X"] = location.x.ToString();
		dropEvent.eventData["Zoombini_Y"] = location.y.ToString();
		MainController.Instance.DataArcadeLog(dropEvent);
	}
	
	protected void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		_leftDropTargets.TurnOffTargetsVisual();
		if (dt != null && dt.DropEnabled)
		{
			// Special logic for dropping back on the intro group - just swap spots
			if (dt.name == "RearrangeTarget")
			{
				// Set it's new spot
				Vector3 startSpot = zc.gameObject.transform.position;
				// Keeps the dropped x position but snaps y to the target's height.
				startSpot.y = dt.transform.position.y;
				zc.gameObject.transform.position = startSpot;
				
				zc.MoveToDragLayer(false);
				_zmbIntroDestinationGroup.AddToSlot(zc, zc.LastSlot);
				zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
				
				// Ensure we can pick back up now
				_zmbIntroDestinationGroup.SetAllDraggable(true);
				DepthSortIntroGroup();
				
				LogZoombiniDropped(zc, ZMBLogLocation.WALL_OF_ZOOMBINIS);
				Validate();
				// Returns early, so Validate runs only once on this path.
				return;
			}
			else
			{
				zc.gameObject.transform.position = dt.gameObject.transform.position;
				zc.SetOrientation(Orient.RIGHT);
				zc.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
				_leftDroppedGroup.AddToNextAvailable(zc);
				
				// Disable other zoombinis
				_zmbIntroDestinationGroup.SetAllDraggable(false);
				
				// Add after animating this time.
				PlayFaceBeam(delegate { _leftReflectionShard.InitWithDataPlatform(zc.Data, true); } );
                _leftDropTargets.SetCurrentEnabled(false);
				
				LogZoombiniDropped(zc, ZMBLogLocation.ZOOMBINI1_HOLDING_AREA);
			}
		}
		else
		{
			// A drop with no target, or on a disabled target, sends the zoombini back.
			ReturnDroppedZoombini(zc);
			LogZoombiniDropped(zc, ZMBLogLocation.WALL_OF_ZOOMBINIS);
		}
        
        Validate();
	}
	
	private void LogZoombiniDropped(ZoombiniController zc, ZMBLogLocation loc)
	{
		ZMBLogData dropEvent = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		dropEvent.eventData["objectID"] = zc.Data.ToDataArcadeString();
		dropEvent.eventData["instanceID"] = Zoombini.CountDuplicates(zc.Data, MirrorMachineController.PuzzleZoombinis).ToString();
		dropEvent.eventData["cohortID"] = zc.Data.GetCohortID();
		dropEvent.eventData["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
		dropEvent.eventData["location"] = ((int)loc).ToString();
		Vector2 location = zc.GetPreciseLocation();
		dropEvent.eventData["Zoombini_X"] = location.x.ToString();
		dropEvent.eventData["Zoombini_Y"] = location.y.ToString();
		MainController.Instance.DataArcadeLog(dropEvent);
		// Clears the location so a stale value is not reported on a later drop.
		_dataArcadePickupLocation = 0;
	}
	
	protected void OnShardPickedUp(MirrorShard shard)
	{
		// A shard found in the right group came from the platform; any other came from the wall of
		// filters.
		if (_rightDroppedGroup.Contains(shard))
			_dataArcadeShardPickupLocation = ZMBLogLocation.IMAGE1_LOCATION;
		else
			_dataArcadeShardPickupLocation = ZMBLogLocation.WALL_OF_FILTERS;
		MirrorSoundController.PlayPickup();
		_rightDroppedGroup.Remove(shard);
		_shardIntroDestinationGroup.Remove(shard);
		shard.MoveToDragLayer(true);
		shard.FlattenImage();
		// Same rule as for zoombinis: the platform accepts a drop only when empty, and the left
		// side is locked.
		_rightDropTargets.SetCurrentEnabled(_rightDroppedGroup.CountFilledSlots() == 0);
		_leftDropTargets.SetCurrentEnabled(false);
		_rightDropTargets.TurnOnTargetVisual();
		
		//ZMBLog
		ZMBLogData dropEvent = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		dropEvent.eventData["objectID"] = shard.Data.ToDataArcadeString();
		// Duplicates are counted among the shards, not the zoombinis.
		dropEvent.eventData["instanceID"] = Zoombini.CountDuplicates(shard.Data, MirrorMachineController.MirrorShards).ToString();
		dropEvent.eventData["location"] = ((int)_dataArcadeShardPickupLocation).ToString();
		Vector2 location = shard.GetPreciseLocation();
		dropEvent.eventData["Shard_X"] = location.x.ToString();
		dropEvent.eventData["Shard_Y"] = location.y.ToString();
		MainController.Instance.DataArcadeLog(dropEvent);
	}
	
	protected void OnShardDropped(MirrorShard shard, DropTargetController dt)
	{
		MirrorSoundController.PlayPickup();
		_rightDropTargets.TurnOffTargetsVisual();
		
		ZMBLogData dropEvent = new ZMBLogData(ZMBLogEventType.DROP_OBJECT);
		dropEvent.eventData["objectID"] = shard.Data.ToDataArcadeString();
		dropEvent.eventData["instanceID"] = Zoombini.CountDuplicates(shard.Data, MirrorMachineController.MirrorShards).ToString();
		dropEvent.eventData["previousLocation"] = ((int)_dataArcadeShardPickupLocation).ToString();
		Vector2 location = shard.GetPreciseLocation();
		dropEvent.eventData["Shard_X"] = location.x.ToString();
		dropEvent.eventData["Shard_Y"] = location.y.ToString();
		
		if (dt != null && dt.DropEnabled)
		{
			
			shard.MoveToDragLayer(false);
			shard.gameObject.transform.position = dt.gameObject.transform.position;
			// A negative x scale on the target means the target is mirrored, so the shard faces
			// left.
			shard.DropOnPlatform((dt.gameObject.transform.localScale.x < 0f) ? Orient.LEFT : Orient.RIGHT);
			_rightDroppedGroup.AddToNextAvailable(shard);
			// Locks the wall shards while one sits on the platform.
			_shardIntroDestinationGroup.SetAllDraggable(false);
			_rightDropTargets.SetCurrentEnabled(false);
			dropEvent.eventData["location"] = ((int)ZMBLogLocation.IMAGE1_LOCATION).ToString();
		}
		else
		{
			ReturnDroppedShard(shard);
			dropEvent.eventData["location"] = ((int)ZMBLogLocation.WALL_OF_FILTERS).ToString();
		}
		
		// ZMBLog
		MainController.Instance.DataArcadeLog(dropEvent);
        // Reset after logging, as for zoombinis.
        _dataArcadeShardPickupLocation = 0;
		Validate();
	}
	
	protected override void Validate()
	{
		// The switch turns on only when each side holds exactly one object.
		if (_leftDroppedGroup.CountFilledSlots() == 1 && _rightDroppedGroup.CountFilledSlots() == 1)
		{
			SwitchEnable();
			SwitchPromptToStart();
		}
		else
		{
			SwitchDisable();
			SwitchRemoveHighlight();
		}
		base.Validate();
	}
	
	public override void Submit()
	{
		// Each side is reduced to one Zoombini value, and these are logged as the two reflection
		// halves.
		Zoombini left = FilterDestinationGroup(_leftDroppedGroup);
		Zoombini right = FilterDestinationGroup(_rightDroppedGroup);
		
		ZMBLogData levelFinished = new ZMBLogData(ZMBLogEventType.PULL_LEVER);
		levelFinished.eventData["reflection1Left"] = left.ToDataArcadeString();
		levelFinished.eventData["reflection1Right"] = right.ToDataArcadeString();
		MainController.Instance.DataArcadeLog(levelFinished);
		
		DoMirrorAnimation(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController, left, right);
		// Removing the used zoombini means CountRemainingMatches only considers zoombinis still in
		// play.
		MirrorMachineController.PuzzleZoombinis.Remove(_leftDroppedGroup.GetFirstZoombiniController().Data);
		PostSubmit();
	}
	
	public override void Reset()
	{
		_leftReflectionShard.ClearDataPlatform(null, true);
		
		// Checks every platform slot. The cast skips empty slots and anything that is not a shard.
		for (int i = 0; i < _rightDroppedGroup.CountAllSlots(); i++)
		{
			MirrorShard playedShard = _rightDroppedGroup.GetControllerAtIndex(i) as MirrorShard;
			
			if (playedShard)
			{
				// The shard is dropped from the list before the delayed Destroy, so the match
				// count below already excludes it.
				MirrorMachineController.MirrorShards.Remove(playedShard);
				playedShard.ClearDataPlatform(delegate { Destroy(playedShard.gameObject); }, true);
			}
		}
		
		//ZMBLog
		ZMBLogData releaseLeverEvent = new ZMBLogData(ZMBLogEventType.RELEASE_LEVER);
		MainController.Instance.DataArcadeLog(releaseLeverEvent);
		
		if (ShouldRebuildShards())
		{
			// ConfigureShards is passed as the callback, so new shards are built right after the
			// old ones are destroyed.
			DestroyShards(ConfigureShards);
		}
		base.Reset();
	}
	
	protected bool ShouldRebuildShards()
	{
		// Rebuilds only when no shard can match a remaining zoombini and the puzzle is still in
		// progress.
		return CountRemainingMatches() == 0 && !MirrorMachineController.IsPuzzleFinished;
	}
	
	/// <summary>
	/// Counts shard–zoombini pairs, so one shard that looks like two identical zoombinis counts as
	/// 2. Only whether the count is zero is used.
	/// </summary>
	protected virtual int CountRemainingMatches()
	{
		int matchCount = 0;
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
		{
			for (int j = 0; j < MirrorMachineController.PuzzleZoombinis.Count; j++)
			{
				if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, 
				                                     MirrorMachineController.PuzzleZoombinis[j]))
				{
					matchCount++;
				}
			}
		}
		return matchCount;
	}
}
