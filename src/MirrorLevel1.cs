/*
 * Runs a mirror-machine puzzle level in which each zoombini is combined with two left filter
 * shards and each mirror shard with two right filter shards, and a zoombini and shard count as a
 * match when both filtered results look alike. ConfigureShards builds eight random shards and
 * rerolls them until none looks like a puzzle zoombini or like another shard. It then randomizes
 * the left filters and copies traits from one zoombini's filtered result into the right filters
 * and one target shard. Submit, CountRemainingMatches and GenerateMatchList all build the left and
 * right body lists the same way. Events go out through DataArcadeLog, and refresh events are sent
 * only after the start event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MirrorLevel1 : MirrorLevel0
{
	protected const int ZMB_SHARD_MATCHES = 1;
	
	/// <summary>
	/// Each filter is appended after the zoombini in index order when the list for
	/// FilterZoombiniList is built.
	/// </summary>
	[SerializeField] List<MirrorShard> _leftFilters;
	/// <summary>
	/// These are appended after a shard in reverse index order, so index 1 comes before index 0
	/// everywhere.
	/// </summary>
	[SerializeField] List<MirrorShard> _rightFilters;
	
	public override void LogPuzzleStart()
	{
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PUZZLE_START);
		// Adds one to the highest level stored for this puzzle.
		logData.eventData["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.MirrorMachine)+1).ToString();
		logData.eventData["numZoombinisEntering"] = MirrorMachineController.PuzzleZoombinis.Count.ToString();
		logData.eventData["zoombinisEntering"] = Zoombini.GetListAsString(MirrorMachineController.PuzzleZoombinis);
		logData.eventData["Data1"] = GenerateMatchList();
		// The labels follow reverse index order: FILTER1 is left index 1 and FILTER4 is right
		// index 1. Each list needs at least two entries or this indexing throws.
		logData.eventData["Data2"] = "FILTER1_"+_leftFilters[1].Data.ToDataArcadeString();
		logData.eventData["Data3"] = "FILTER2_"+_leftFilters[0].Data.ToDataArcadeString();
		logData.eventData["Data4"] = "FILTER4_"+_rightFilters[1].Data.ToDataArcadeString();
		logData.eventData["Data5"] = "FILTER5_"+_rightFilters[0].Data.ToDataArcadeString();
		MainController.Instance.DataArcadeLog(logData);		
		
		// LogRefreshWall checks this flag.
		_puzzleStartLogged = true;
	}
	
	public override void LogRefreshWall()
	{
		// ConfigureShards calls this at its end, so a configuration built before the start event
		// is logged produces no refresh event.
		if (_puzzleStartLogged)
		{
			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.REFRESH_WALL);
			logData.eventData["Data1"] = GenerateMatchList();
			logData.eventData["Data2"] = "FILTER1_"+_leftFilters[1].Data.ToDataArcadeString();
			logData.eventData["Data3"] = "FILTER2_"+_leftFilters[0].Data.ToDataArcadeString();
			logData.eventData["Data4"] = "FILTER4_"+_rightFilters[1].Data.ToDataArcadeString();
			logData.eventData["Data5"] = "FILTER5_"+_rightFilters[0].Data.ToDataArcadeString();
			MainController.Instance.DataArcadeLog(logData);
		}
	}
	
	protected override void ConfigureShards()
	{
		// Replaces the shared shard list that the match checks and Submit read.
		MirrorMachineController.MirrorShards = new List<MirrorShard>();
		
		for (int i = 0; i < 8; i++)
		{
			var shard = MirrorMachineController.GetSmallShard();
			shard.transform.parent = this.transform;
			
			MirrorShard mirror = shard.GetComponent<MirrorShard>();
			mirror.InitWithRandom();
			
			mirror.shardPickedUp += OnShardPickedUp;
			mirror.shardDropped += OnShardDropped;
			
			MirrorMachineController.MirrorShards.Add(mirror);
		}
		
		// Repeats full passes until one pass rerolls nothing. Any shard that looks like a puzzle
		// zoombini or like another shard is rerolled in place and forces another pass.
		bool foundGoodConfig = false;
		while (!foundGoodConfig)
		{
			foundGoodConfig = true;
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				for (int z = 0; z < MirrorMachineController.PuzzleZoombinis.Count; z++)
				{
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[i].Data, MirrorMachineController.PuzzleZoombinis[z]))
					{
						MirrorMachineController.MirrorShards[i].InitWithRandom();
						foundGoodConfig = false;
					}
				}
			}
			
			for (int a = 0; a < MirrorMachineController.MirrorShards.Count; a++)
			{
				for (int b = 0; b < MirrorMachineController.MirrorShards.Count; b++)
				{
					if (b == a)
					{
						continue;
					}
					
					if (Zoombini.CheckAppearanceEquality(MirrorMachineController.MirrorShards[a].Data, MirrorMachineController.MirrorShards[b].Data))
					{
						MirrorMachineController.MirrorShards[a].InitWithRandom();
						foundGoodConfig = false;
					}
				}
			}
		}
		
		System.Random rng = new System.Random();
		Dictionary<ZoombiniAttributes, List<int>> usedTraits = new Dictionary<ZoombiniAttributes, List<int>>();
		
		for (int i = 0; i < _leftFilters.Count; i++)
		{
			// Next(1, 3) returns 1 or 2, so each left filter gets one or two traits.
			int traitUseCount = rng.Next(1, 3);
			for (int a = 0; a < traitUseCount; a++)
			{
				ZoombiniAttributes attrib = Zoombini.GetRandomZoombiniAttribute();
				
				int traitValue = Zoombini.GetRandomZoombiniTrait();
				// usedTraits is shared by both left filters, so a value already given to an
				// attribute is rerolled until it is new. The two filters therefore never set the
				// same value on the same attribute.
				if (usedTraits.ContainsKey(attrib))
				{
					while(usedTraits[attrib].Contains(traitValue))
					{
						traitValue = Zoombini.GetRandomZoombiniTrait();
					}
					usedTraits[attrib].Add(traitValue);
				}
				else
				{
					usedTraits.Add(attrib, new List<int>(){ traitValue });
				}
				
				_leftFilters[i].Data.SetAttributeValue(attrib, traitValue);
			}
				
			_leftFilters[i].InitWithDataPlatform();
		}
		
		List<MultipartBodyController> leftBodies = new List<MultipartBodyController>();
		// One random zoombini filtered through the left filters becomes the reference result that
		// the right side copies from.
		var activeZoombini = _zoombiniControllers.GetRandomElement();
		leftBodies.Add(activeZoombini);
		for (int i = 0; i < _leftFilters.Count; i++)
		{
			leftBodies.Add(_leftFilters[i]);
		}
		var zmb = FilterZoombiniList(leftBodies);
		
		var targetZmb = Zoombini.GenerateRandomSet(1)[0];
		List<int> usedAttribs = new List<int>();
		List<int> usedValues = new List<int>();
		// Three rounds each pick a different slot from 1 to 3 and a different attribute from 0 to
		// 3. Slot 1 is right filter 1, slot 2 is right filter 0 and slot 3 is the target, and the
		// reference's trait for that attribute is copied into the chosen slot. For example, draws
		// (2,0), (1,3), (3,1) give right filter 0 attribute 0, right filter 1 attribute 3 and the
		// target attribute 1.
		while (usedAttribs.Count < 3)
		{
			int attrib = rng.Next(1, 4);
			int value = rng.Next(0, 4);
			while (usedAttribs.Contains(attrib))
			{
				attrib = rng.Next(1, 4);
			}
			while (usedValues.Contains(value))
			{
				value = rng.Next(0, 4);
			}
			usedAttribs.Add(attrib);
			usedValues.Add(value);
			
			if (attrib == 1)
			{
				_rightFilters[1].Data.SetAttributeValue((ZoombiniAttributes)value, zmb.GetTraitValue((ZoombiniAttributes)value));
			}
			if (attrib == 2)
			{
				_rightFilters[0].Data.SetAttributeValue((ZoombiniAttributes)value, zmb.GetTraitValue((ZoombiniAttributes)value));
			}
			if (attrib == 3)
			{
				targetZmb.SetAttributeValue((ZoombiniAttributes)value, zmb.GetTraitValue((ZoombiniAttributes)value));
			}
		}
		// Three of the four attributes are already used, so the loop settles on the one left over.
		// With 0, 3 and 1 used, lastValue becomes 2. The slot is drawn freely and may repeat an
		// earlier one.
		int lastAttrib = rng.Next(1, 4);
		int lastValue = rng.Next(0, 4);
		while (usedValues.Contains(lastValue))
		{
			lastValue = rng.Next(0, 4);
		}
		if (lastAttrib == 1)
		{
			_rightFilters[1].Data.SetAttributeValue((ZoombiniAttributes)lastValue, zmb.GetTraitValue((ZoombiniAttributes)lastValue));
		}
		if (lastAttrib == 2)
		{
			_rightFilters[0].Data.SetAttributeValue((ZoombiniAttributes)lastValue, zmb.GetTraitValue((ZoombiniAttributes)lastValue));
		}
		if (lastAttrib == 3)
		{
			targetZmb.SetAttributeValue((ZoombiniAttributes)lastValue, zmb.GetTraitValue((ZoombiniAttributes)lastValue));
		}
		
		for (int i = 0; i < _rightFilters.Count; i++)
		{
			_rightFilters[i].InitWithDataPlatform();
		}
		
		// One random shard takes a clone of the target, which carries whatever reference traits
		// slot 3 received.
		MirrorMachineController.MirrorShards.GetRandomElement().InitWithData(targetZmb.Clone());
		
		// The debug text lists the chosen zoombini and every shard whose right-side result looks
		// like the reference.
		string debugString = "";
		debugString += "Left: ";
		debugString += System.Environment.NewLine;
		debugString += Zoombini.GetZoombiniDescription(activeZoombini.Data);
		{{
			debugString += System.Environment.NewLine;
			debugString += "Right: ";
			debugString += System.Environment.NewLine;
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				List<MultipartBodyController> rightBodies = new List<MultipartBodyController>();
				rightBodies.Add(MirrorMachineController.MirrorShards[i]);
				for (int l = _rightFilters.Count-1; l >= 0; l--)
				{
					rightBodies.Add(_rightFilters[l]);
				}
				var testResultZmb = FilterZoombiniList(rightBodies);
				
				if (Zoombini.CheckAppearanceEquality(zmb, testResultZmb))
				{
					debugString += Zoombini.GetZoombiniDescription(MirrorMachineController.MirrorShards[i].Data);
					debugString += System.Environment.NewLine;
				}
			}
		}}
		DebugText.Instance.SetText(debugString);
		
		// Shuffles the list after the target was placed, then flattens each shard and snaps it
		// into a random free intro slot.
		MirrorMachineController.MirrorShards.Randomize();
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
		{
			MirrorMachineController.MirrorShards[i].FlattenImage();
			_shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
			_shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
		}		
		
		LogRefreshWall();
	}
	
	public override void Submit()
	{
		// The dropped occupants come first, then the left filters in index order, matching the
		// order CountRemainingMatches uses.
		List<MultipartBodyController> leftBodies = new List<MultipartBodyController>();
		
		leftBodies.AddRange(_leftDroppedGroup.Occupants);
		
		for (int i = 0; i < _leftFilters.Count; i++)
		{
			leftBodies.Add(_leftFilters[i]);
		}
		
		List<MultipartBodyController> rightBodies = new List<MultipartBodyController>();
		
		rightBodies.AddRange(_rightDroppedGroup.Occupants);
		
		// Right filters go in reverse order here too, so the result agrees with the match checks.
		for (int i = _rightFilters.Count-1; i >= 0; i--)
		{
			rightBodies.Add(_rightFilters[i]);
		}
		
		var zmb = FilterZoombiniList(leftBodies);
		var shard = FilterZoombiniList(rightBodies);
		
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PULL_LEVER);
		logData.eventData["reflection1Left"] = zmb.ToDataArcadeString();
		logData.eventData["reflection1Right"] = shard.ToDataArcadeString();
		MainController.Instance.DataArcadeLog(logData);
		
		DoMirrorAnimation(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController, zmb, shard);
		// Removes the zoombini from both PuzzleZoombinis and _zoombiniControllers, keeping the two
		// lists index-aligned for the match loops.
		MirrorMachineController.PuzzleZoombinis.Remove(_leftDroppedGroup.GetFirstZoombiniController().Data);
		_zoombiniControllers.Remove(_leftDroppedGroup.GetFirstZoombiniController() as ZoombiniController);
		PostSubmit();
	}
	
	/// <summary>
	/// Tests every zoombini against every shard. Three zoombinis and eight shards give 24
	/// comparisons, and each matching pair adds one. Index z reads _zoombiniControllers while
	/// bounded by PuzzleZoombinis, so both lists must have the same length and order.
	/// </summary>
	protected override int CountRemainingMatches()
	{
		int count = 0;
		for (int z = 0; z < MirrorMachineController.PuzzleZoombinis.Count; z++)
		{
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				List<MultipartBodyController> leftBodies = new List<MultipartBodyController>();
				leftBodies.Add(_zoombiniControllers[z]);
				for (int l = 0; l < _leftFilters.Count; l++)
				{
					leftBodies.Add(_leftFilters[l]);
				}
				
				List<MultipartBodyController> rightBodies = new List<MultipartBodyController>();
				rightBodies.Add(MirrorMachineController.MirrorShards[i]);
				for (int l = _rightFilters.Count-1; l >= 0; l--)
				{
					rightBodies.Add(_rightFilters[l]);
				}
				
				var zmb = FilterZoombiniList(leftBodies);
				var shard = FilterZoombiniList(rightBodies);
				
				if (Zoombini.CheckAppearanceEquality(zmb, shard))
				{
					count++;
				}
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Builds a "z&lt;zoombini&gt;_i&lt;shard&gt;" entry for each matching pair, joined by commas,
	/// and returns an empty string when nothing matches.
	/// </summary>
	private string GenerateMatchList()
	{
		List<String> list = new List<String>();
		for (int z = 0; z < MirrorMachineController.PuzzleZoombinis.Count; z++)
		{
			for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
			{
				ZoombiniController zmb = _zoombiniControllers[z];
				MirrorShard shard = MirrorMachineController.MirrorShards[i];
				
				List<MultipartBodyController> leftBodies = new List<MultipartBodyController>();
				leftBodies.Add(zmb);
				for (int l = 0; l < _leftFilters.Count; l++)
				{
					leftBodies.Add(_leftFilters[l]);
				}
				
				List<MultipartBodyController> rightBodies = new List<MultipartBodyController>();
				rightBodies.Add(shard);
				for (int l = _rightFilters.Count-1; l >= 0; l--)
				{
					rightBodies.Add(_rightFilters[l]);
				}
				
				var leftZmb = FilterZoombiniList(leftBodies);
				var rightZmb = FilterZoombiniList(rightBodies);
				
				if (Zoombini.CheckAppearanceEquality(leftZmb, rightZmb))
				{
					list.Add("z" + zmb.Data.ToDataArcadeString() + "_i"+ shard.Data.ToDataArcadeString());
				}
			}
		}
		
		string final = string.Join(",", list.ToArray());
		return final;
	}
	
	protected override void DestroyShards(Action callbackOnComplete)
	{
		// The platform filters are cleared first, and the base shard destruction starts only when
		// that clearing calls back.
		ClearPlatformShards(() =>
			base.DestroyShards(callbackOnComplete)
		);
	}
	
	protected void ClearPlatformShards(Action callbackOnComplete)
	{
		for (int i = 0; i < _leftFilters.Count; i++)
		{
			_leftFilters[i].ClearDataPlatform();
		}
		
		for (int i = 0; i < _rightFilters.Count; i++)
		{
			// Only the last right filter receives the callback, so completion follows that
			// filter's clear alone. The left filters and earlier right filters get no callback.
			_rightFilters[i].ClearDataPlatform(i == _rightFilters.Count-1 ? callbackOnComplete : null);
		}
	}
	
	protected override void SparkleAllTheCrystals()
	{
		// Plays the crystal effect on the machine, every filter shard and both drop-target groups.
		MirrorMachineController.CrystalController.PlayCrystalSparkle();
		
		for (int i = 0; i < _leftFilters.Count; i++)
		{
			_leftFilters[i].PlayCrystalVisual();
		}
		
		for (int i = 0; i < _rightFilters.Count; i++)
		{
			_rightFilters[i].PlayCrystalVisual();
		}
		
		_leftDropTargets.PlayCrystalVisual();
		_rightDropTargets.PlayCrystalVisual();
	}
}
