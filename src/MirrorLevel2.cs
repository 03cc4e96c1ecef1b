/*
 * Runs one round of a mirror-matching puzzle. It generates six filter shards at random and shows
 * two reflections: the left one is the current Zoombini, and the right one is built from hidden
 * shard chains. The player drags shards onto left and right drop targets until both filtered
 * results look the same. Init lays out the Zoombinis, calls ConfigureShards and brings the first
 * two Zoombinis in on carts; Submit filters both sides, compares them and sends the cart; Reset
 * destroys the shards, advances the queue and rebuilds. _solutionAttributes is shared by
 * generation and DataArcade logging: keys 1 to 6 hold filters, 7 and 8 the queued Zoombinis, 9 and
 * 10 the right image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overrides MirrorLevel's start, submit, reset, validate and animation hooks; the drop targets,
/// reflection shards and destination groups used here are inherited rather than declared in this
/// class.
/// </summary>
public class MirrorLevel2 : MirrorLevel
{
	/// <summary>
	/// Shards created per round; ConfigureShards splits them into the before, after and middle
	/// groups.
	/// </summary>
	protected const int SHARD_COUNT = 6;
	protected const int ZMB_SHARD_MATCHES = 2;
	/// <summary>
	/// Threshold on a 0 to 99 roll: a shard starts cycling only when the roll is above it, so 29 of
	/// the 100 possible rolls (71 to 99) choose cycling.
	/// </summary>
	protected const int CYCLING_ATTRIBUTE_CHANCE = 70;

	/// <summary>
	/// Index into _zoombiniControllers of the next Zoombini to move along the cart track; it starts
	/// at 0 and is advanced by InitFirstZoombinisAndCarts and QueueNextZoombini.
	/// </summary>
	protected int _usedZoombinis;
	/// <summary>
	/// Solution data keyed 1 to 10 for DataArcade events, sorted so the logged Data fields come out
	/// in key order; replaced with an empty dictionary on each reset.
	/// </summary>
	protected SortedDictionary<int, string> _solutionAttributes;
	/// <summary>
	/// Set when a shard is lifted, read as previousLocation when it drops, then reset to 0.
	/// </summary>
	protected ZMBLogLocation _dataArcadePickupLocation;

	/// <summary>
	/// Order matters: ConfigureShards writes keys 1 to 6, 9 and 10 into the fresh dictionary, then
	/// InitFirstZoombinisAndCarts adds keys 7 and 8.
	/// </summary>
	public override void Init ()
	{
		base.Init ();
		_solutionAttributes = new SortedDictionary<int, string>();
		ConfigureZoombiniStartLayout ();
		ConfigureShards ();
		InitFirstZoombinisAndCarts ();
	}

	/**
	 * These methods are responsible for logging the associated DataArcade events. These are in this class because the puzzle mechanics differ between Mirror 1 and Mirror 2,
	 * and thus the events are logged differently.
	 */
	public override void LogPuzzleStart ()
	{
		// Each solution entry becomes a field named Data plus its key, e.g. key 9 gives Data9; the
		// highest level is reported one above the stored value. Setting _puzzleStartLogged
		// afterwards is what lets LogRefreshWall emit events.
		ZMBLogData zmbLogEvent = new ZMBLogData (ZMBLogEventType.PUZZLE_START, null);
		zmbLogEvent.eventData ["highestLevel"] = (DataManager.Instance.CurrentUserData.visitedModules.HighestLevelForPuzzle(Module.MirrorMachine)+1).ToString();
		zmbLogEvent.eventData ["numZoombinisEntering"] = MirrorMachineController.PuzzleZoombinis.Count.ToString ();
		zmbLogEvent.eventData ["zoombinisEntering"] = Zoombini.GetListAsString (MirrorMachineController.PuzzleZoombinis);
		if (_solutionAttributes != null) {
			foreach (var attribute in _solutionAttributes) {
				zmbLogEvent.eventData ["Data" + attribute.Key] = attribute.Value;
			}
		}
		MainController.Instance.DataArcadeLog (zmbLogEvent);
		_puzzleStartLogged = true;
	}

	public override void LogRefreshWall ()
	{
		// Refresh events before the puzzle start has been logged are dropped, including the one
		// ConfigureShards issues during Init if the start is not yet logged.
		if (_puzzleStartLogged) {
			ZMBLogData zmbLogEvent = new ZMBLogData (ZMBLogEventType.REFRESH_WALL, null);
			if (_solutionAttributes != null) {
				foreach (var attribute in _solutionAttributes) {
					zmbLogEvent.eventData ["Data" + attribute.Key] = attribute.Value;
				}
			}
			MainController.Instance.DataArcadeLog (zmbLogEvent);
		}
	}

	protected void ConfigureZoombiniStartLayout ()
	{
		// Each Zoombini is locked from dragging, snapped into the intro group and posed facing
		// front before any cart moves.
		for (int i = 0; i < _zoombiniControllers.Count; i++) {
			var zmb = _zoombiniControllers [i];
			zmb.Draggable = false;
			_zmbIntroDestinationGroup.SnapIntoPosition (zmb);

			zmb.PlayAnimation (ZoombiniAnimations.FRONT34, false);
		}
	}

	protected void InitFirstZoombinisAndCarts ()
	{
		// Needs at least two Zoombini controllers, since indices 0 and 1 are both read here: with
		// _usedZoombinis at 0, the first Zoombini rides cart 0 to position 2 and the second rides
		// cart 1 to position 1.
		var zmbFirst = _zoombiniControllers [_usedZoombinis];
		var firstSync = ZMBCartSync (zmbFirst, "enter_through_position2", "enter", "position2_end", MirrorMachineController.CartGenerator.GetCartAtIndex (_usedZoombinis));
		_usedZoombinis++;
		var secondSync = ZMBCartSync (_zoombiniControllers [_usedZoombinis], "enter_through_position1", "enter", "position1", MirrorMachineController.CartGenerator.GetCartAtIndex (_usedZoombinis));

		// The second cart only starts once the first finishes; the left reflection shard takes the
		// first Zoombini's data after the face beam plays, and ANIMATION_END is logged when the
		// second cart arrives.
		firstSync.SyncAndPlay (() => {
			MirrorMachineController.BeamsController.PlayFaceBeamAnimation (()=>{
				_leftReflectionShard.InitWithDataPlatform (zmbFirst.Data);
			});
			secondSync.SyncAndPlay (()=>{
				ZMBLogData zmbLogEvent = new ZMBLogData (ZMBLogEventType.ANIMATION_END, null);
				MainController.Instance.DataArcadeLog (zmbLogEvent);
			});
		});

		// Key 7 describes the Zoombini now at position 2; key 8 describes the one waiting at
		// position 1, or is a dot when none remains.
		_solutionAttributes [7] = "MATCH_ZOOMBINI1_" + zmbFirst.Data.ToDataArcadeString ();
		_solutionAttributes [8] = ".";
		if (_usedZoombinis < _zoombiniControllers.Count) {
			_solutionAttributes [8] = "MATCH_ZOOMBINI2_" + _zoombiniControllers [_usedZoombinis].Data.ToDataArcadeString ();
		}
	}

	protected virtual void QueueNextZoombini (Action callbackOnComplete = null)
	{
		// Moves the Zoombini at position 1 on to position 2 and, if another remains, brings it to
		// position 1. Example: with three controllers and the counter at 1, index 1 advances, the
		// counter becomes 2 and index 2 enters; called again, index 2 advances, the counter
		// becomes 3 and only the else branch runs.
		var zmbFirst = _zoombiniControllers [_usedZoombinis];
		var firstSync = ZMBCartSync (zmbFirst, "position1_through_position2", "position1", "position2_end", MirrorMachineController.CartGenerator.GetCartAtIndex (_usedZoombinis));
		_usedZoombinis++;
		if (_usedZoombinis < _zoombiniControllers.Count) {
			var secondSync = ZMBCartSync (_zoombiniControllers [_usedZoombinis], "enter_through_position1", "enter", "position1", MirrorMachineController.CartGenerator.GetCartAtIndex (_usedZoombinis));
			firstSync.SyncAndPlay (() => {
				MirrorMachineController.BeamsController.PlayFaceBeamAnimation (() => {
					_leftReflectionShard.InitWithDataPlatform (zmbFirst.Data);
					// The callback runs only after the face beam finishes and the left shard holds
					// the advanced Zoombini's data.
					if (callbackOnComplete != null) {
						callbackOnComplete();
					}
				});
				secondSync.SyncAndPlay ();
			});
		} else {
			firstSync.SyncAndPlay (() => {
				MirrorMachineController.BeamsController.PlayFaceBeamAnimation (() => {
					_leftReflectionShard.InitWithDataPlatform (zmbFirst.Data);
					if (callbackOnComplete != null) {
						callbackOnComplete();
					}
				});
			});
		}

		// Keys 7 and 8 are refreshed only when no callback is given, as on the reset path right
		// after DestroyShards has emptied the dictionary.
		if (callbackOnComplete == null) {
			_solutionAttributes [7] = "MATCH_ZOOMBINI1_" + zmbFirst.Data.ToDataArcadeString ();
			_solutionAttributes [8] = ".";
			if (_usedZoombinis < _zoombiniControllers.Count) {
				_solutionAttributes [8] = "MATCH_ZOOMBINI2_" + _zoombiniControllers [_usedZoombinis].Data.ToDataArcadeString ();
			}
		}
	}

	protected virtual void DestroyShards (Action callbackOnComplete)
	{
		// Solution data and both drop targets are reset before the platforms clear; the shard
		// objects are destroyed only once the right platform has finished clearing.
		_solutionAttributes = new SortedDictionary<int, string>();
		_leftDropTargets.Clear ();
		_rightDropTargets.Clear ();
		_leftReflectionShard.ClearDataPlatform(null, true);
		_rightReflectionShard.ClearDataPlatform(()=>{
			// Walks backwards so removing entries from MirrorShards does not shift the indices
			// still to visit.
			for (int i = MirrorMachineController.MirrorShards.Count - 1; i >= 0; i--) {
				var shard = MirrorMachineController.MirrorShards [i];
				_shardIntroDestinationGroup.Remove (shard);
				MirrorMachineController.MirrorShards.Remove (shard);
				GameObject.Destroy (shard.gameObject);
			}

			if (callbackOnComplete != null) {
				// QueueNextZoombini runs before the callback, so with Reset passing
				// ConfigureShards, keys 7 and 8 are already written when the rebuilt shards log
				// their refresh event.
				QueueNextZoombini ();
				callbackOnComplete ();
			}
		}, true);
	}

	protected virtual void ConfigureShards()
	{
		// Replaces the shard list; each new shard is parented to this level and wired to the
		// pickup and drop handlers.
		MirrorMachineController.MirrorShards = new List <MirrorShard> ();

		//Create 6 shards
		for (int i = 0; i < SHARD_COUNT; i++) {
			var shardObject = MirrorMachineController.GetLargeShard ();
			shardObject.transform.parent = this.transform;
			var shard = shardObject.GetComponent<MirrorShard> ();
			shard.shardPickedUp += OnShardPickedUp;
			shard.shardDropped += OnShardDropped;
			MirrorMachineController.MirrorShards.Add (shard);
		}

		//Decide how many shards are into the machine, and how many are after the machine
		var rand = new System.Random();
		// Next excludes its upper bound, so the before and after groups each get 2 or 3 shards and
		// the middle group 0 to 2; e.g. 3 before and 2 after leave 1. The 6 equals SHARD_COUNT, so
		// every shard created above lands in one group.
		int shardCountBefore = rand.Next (2, 4);
		int shardCountAfter = rand.Next (2, 4);
		int shardCountRemaining = 6 - shardCountBefore - shardCountAfter;
		int shardCounter = 0;

		//Init Shards before the machine
		var before = new List<MirrorShard>();
		for (int i = 0; i < shardCountBefore; i++) {
			before.Add(MirrorMachineController.MirrorShards[shardCounter]);
			shardCounter++;
		}


		//SECTION 1
		var zmb = _zoombiniControllers [MirrorMachineController.CartsSent.Count];
		// values maps each attribute to the trait values already used so random picks can avoid
		// repeats; it is seeded with the four traits of the Zoombini at index CartsSent.Count, the
		// same one Submit sends.
		var values = new Dictionary<ZoombiniAttributes, List<int>> ();
		values = PrimeDictionary (values);

		//Log which attributes are accounted for by the left reflection.
		for (int i = 0; i < 4; i++) {
			values[(ZoombiniAttributes)i].Add(zmb.Data.GetTraitValue((ZoombiniAttributes)i));
		}

		//Init Layer 1
		for (int i = 0; i < before.Count; i++) {
			//Add up to two traits to this one
			int numberOfTraits = rand.Next (1, 3);
			// Each before shard gets one or two picks of the least used attribute. A pick either
			// makes the shard cycle that attribute, at most once per shard, or sets a value not
			// yet used for it; a cycling pick records no value.
			for (int j = 0; j < numberOfTraits; j++) {
				ZoombiniAttributes trait = GetLeastUsedRandomAttribute(values);
				int value = Zoombini.GetRandomZoombiniTrait();

				if (before[i].CyclingAttribute == ZoombiniAttributes.NONE && rand.Next(0,100) > CYCLING_ATTRIBUTE_CHANCE) {
					before[i].StartCyclingAttribute (trait);
				} else {
					while(values[trait].Contains(value)) {
						value = Zoombini.GetRandomZoombiniTrait();
					}
					values[trait].Add(value);
					before[i].Data.SetAttributeValue (trait, value);
				}
			}
			before[i].InitWithData (null);
		}


		//SECTION 2
		var final = new List<MultipartBodyController> ();
		//Add left platform reflection shard data to list
		final.Add (zmb);

		//Add all shard data, in order, to list
		for (int i = 0; i < before.Count; i++) {
			// The chain is the Zoombini followed by the before shards in list order;
			// FilterZoombiniList on it gives the center Zoombini that seeds the after chain.
			final.Add (before [i]);
			Debug.Log (GetFilterDescription (before [i]));
		}

		//Get instance of Zoombini sent through
		var newZMB = FilterZoombiniList(final);
		Debug.Log ("Center Zoombini Result: " + Zoombini.GetZoombiniDescription(newZMB));

		//SECTION 3
		///Make identical MirrorShards
		var after = new List<MirrorShard>();
		// after becomes start, the after shards, then end; start holds the center Zoombini and end
		// a blank one, and both are temporary shards destroyed once the right reflection is read.
		for (int i = 0; i < shardCountAfter; i++) {
			after.Add(MirrorMachineController.MirrorShards[shardCounter]);
			shardCounter++;
		}

		//Make Start Shard For Boundary Group
		var start = MirrorMachineController.GetLargeShard().GetComponent<MirrorShard>();
		start.InitWithData (newZMB);

		//Make End Shard For Boundary Group
		var end = MirrorMachineController.GetLargeShard().GetComponent<MirrorShard>();
		end.InitWithData (new Zoombini ());

		//Insert these new shards into the container
		after.Insert (0, start);
		after.Add (end);

		// Traits set on the start shard count as used for the uniqueness checks below.
		for (int i = 0; i < 4; i++) {
			var attribute = (ZoombiniAttributes)i;

			if (after [0].Data.IsAttributeSet (attribute)) {
				var val = after [0].Data.GetTraitValue ((ZoombiniAttributes)i);
				values [attribute].Add (val);
			}
		}

		//Init Layer 2
		for (int i = 1; i < after.Count - 1; i++) {
			//Add one or two traits to this one
			int numberOfTraits = rand.Next (1, 3);

			// A trait already set here was written by the previous shard's cycling step; such a
			// shard gets only one new pick, and the value is recorded as used.
			for (int j = 0; j < 4; j++) {
				var attribute = (ZoombiniAttributes)j;

				//Check if an attribute was set on init, if it was then this NEEDS to be set as a static attribute
				if (after [i].Data.IsAttributeSet (attribute)) {
					numberOfTraits = 1;
					var val = after [i].Data.GetTraitValue ((ZoombiniAttributes)j);
					values [attribute].Add (val);
				}
			}

			for (int j = 0; j < numberOfTraits; j++) {
				ZoombiniAttributes trait = GetLeastUsedRandomAttribute (values);

				// Cycling pick: the start value is this shard's own value for the trait, or else
				// the nearest earlier value found walking back from i, where -1 means unset. The
				// next shard, possibly end, is then given the decremented value.
				if (after [i].CyclingAttribute == ZoombiniAttributes.NONE && rand.Next (0, 100) > CYCLING_ATTRIBUTE_CHANCE) {
					//We need to make sure to set up other shards accordingly
					int val = -1;

					if (after [i].Data.IsAttributeSet (trait)) {
						val = after [i].Data.GetTraitValue (trait);
					} else {
						//Start cycling at this trait BASED ON THE PREVIOUS traits value
						int prevTraitValue = -1;
						int j2 = i;
						while (prevTraitValue == -1) {
							prevTraitValue = after [j2].Data.GetTraitValue (trait);
							j2--;
						}
						val = prevTraitValue;
					}

					after [i].StartCyclingAttribute (trait, val);
					after [i + 1].Data.SetAttributeValue (trait, Zoombini.GetDecrementedTraitValue(val));
					values [trait].Add (val);
				} else {
					// Static pick: rerolls the attribute until this shard lacks it. If no earlier
					// inner shard set it, the start shard's value is copied so the trait passes
					// through unchanged; otherwise a fresh unused value is drawn.
					while (after [i].Data.IsAttributeSet (trait)) {
						trait = Zoombini.ChooseRandomZoombiniAttribute();
					}
					//Set this traits value to the value of the same trait as the first shard
					bool wasTraitSet = false;
					for (int j2 = 1; j2 < i; j2++) {
						wasTraitSet |= after [j2].Data.IsAttributeSet(trait);
					}

					if (!wasTraitSet) {
						after [i].Data.SetAttributeValue (trait, after [0].Data.GetTraitValue (trait));
					} else {
						//Make sure it is unique
						int value = Zoombini.GetRandomZoombiniTrait();
						while (values [trait].Contains (value)) {
							value = Zoombini.GetRandomZoombiniTrait();
						}
						values [trait].Add (value);
						after [i].Data.SetAttributeValue (trait, value);
					}
				}
			}
			after [i].InitWithData (null);
		}

		//Last shard needs a re-check
		for (int i = 0; i < 4; i++) {
			// For each attribute the end shard still lacks, the start value is copied when no
			// inner shard touched it, else a random value is drawn; this completes the right
			// reflection.
			var attribute = (ZoombiniAttributes)i;
			bool wasSet = false;
			for (int j = 1; j < after.Count - 1; j++) {
				wasSet |= after [j].Data.IsAttributeSet (attribute);
			}

			//Check if an attribute was set on init, if it was then this NEEDS to be set as a static attribute
			if (!after [after.Count - 1].Data.IsAttributeSet (attribute)) {
				if (!wasSet) {
					after [after.Count - 1].Data.SetAttributeValue (attribute, after [0].Data.GetTraitValue (attribute));
				} else {
					var val = Zoombini.GetRandomZoombiniTrait();
					values [attribute].Add (val);
					after [after.Count - 1].Data.SetAttributeValue (attribute, val);
				}
			}
		}

		//Clear up any cycling attributes
		for (int i = 0; i < 4; i++) {
			var attribute = (ZoombiniAttributes)i;

			// Cycling shards keep their generation value only until here; it is reset to -1 so the
			// stored data no longer fixes that trait.
			for(int j = 1; j < after.Count - 1; j++) {
				if (after [j].CyclingAttribute == attribute) {
					after [j].Data.SetAttributeValue (attribute, -1);
				}
			}
		}
			
		// The end shard's data is cloned before start and end are destroyed; key 9 records it and
		// key 10 is a dot.
		var rightReflection = after [after.Count - 1].Data.Clone();
		Debug.Log ("End Result Zoombini: " + Zoombini.GetZoombiniDescription(rightReflection));

		_rightReflectionShard.InitWithDataPlatform(rightReflection);
		_solutionAttributes [9] = "MATCH_IMAGE2_" + rightReflection.ToDataArcadeString();
		_solutionAttributes [10] = ".";

		//Clean up!
		after.Remove (start);
		after.Remove (end);
		GameObject.Destroy (start.gameObject);
		GameObject.Destroy (end.gameObject);

		//Init Layer 3 shards
		var middle = new List<MirrorShard>();
		// The remaining shards get the same random treatment as the before group but play no part
		// in either reflection computed above.
		for (int i = 0; i < shardCountRemaining; i++) {
			middle.Add(MirrorMachineController.MirrorShards[shardCounter]);
			shardCounter++;
		}

		for (int i = 0; i < middle.Count; i++) {
			//Add up to two traits to this one
			int numberOfTraits = rand.Next (1, 3);
			for (int j = 0; j < numberOfTraits; j++) {
				ZoombiniAttributes trait = GetLeastUsedRandomAttribute(values);
				int value = Zoombini.GetRandomZoombiniTrait();

				if (middle[i].CyclingAttribute == ZoombiniAttributes.NONE && rand.Next(0,100) > CYCLING_ATTRIBUTE_CHANCE) {
					middle[i].StartCyclingAttribute (trait);
				} else {
					while(values[trait].Contains(value)) {
						value = Zoombini.GetRandomZoombiniTrait();
					}
					values[trait].Add(value);
					middle[i].Data.SetAttributeValue (trait, value);
				}
			}
			middle[i].InitWithData (null);
		}

		values.Clear ();

		//LOGGING DATA
		var Result = "";

		//Pre fill solution attributes with '.'
		for (int i = 1; i <= 6; i++) {
			// Keys 1 to 6 default to a dot so positions without a shard still appear in the log.
			_solutionAttributes [i] = ".";
		}

		Result += "Left Side (Left To Right): ";
		Result += Environment.NewLine;
		for (int i = 0; i < before.Count; i++) {
			Result += GetFilterDescription (before [i]);
			Result += Environment.NewLine;

			// Keys follow GetLocationOfShard's left numbering: with 3 before shards, index 0 gets
			// key 3 and index 2 gets key 1.
			_solutionAttributes [before.Count - i] = "FILTER" + (before.Count - i) + "_" + GetDataArcadeFilterDescription (before [i]);
		}

		Result += Environment.NewLine;
		Result += Environment.NewLine;

		Result += "Right Side (Right To Left): ";
		Result += Environment.NewLine;
		// After reversing, right keys run from 3 plus the count down to 4; with 2 after shards
		// they are 5 and 4, and key 6 keeps its dot.
		after.Reverse ();
		for (int i = 0; i < after.Count; i++) {
			Result += GetFilterDescription (after [i]);
			Result += Environment.NewLine;

			_solutionAttributes [3 + after.Count - i] = "FILTER" + (3 + after.Count - i) + "_" + GetDataArcadeFilterDescription (after [i]);
		}


		DebugText.Instance.SetText (Result);

		// Shuffling hides which group each shard came from; each shard is then flattened and
		// snapped into a random free wall slot.
		MirrorMachineController.MirrorShards.Randomize();
		//Flatten all the shards, so they can recieve input, and add them
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
			MirrorMachineController.MirrorShards [i].FlattenImage ();
			_shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards [i]);
			_shardIntroDestinationGroup.SnapIntoPosition (MirrorMachineController.MirrorShards [i]);
		}

		LogRefreshWall ();

		Debug.Log ("Complete");
	}

	/// <summary>
	/// Counts used values per attribute, shuffles the four pairs and returns the first strictly
	/// smallest count, so ties are broken at random. Example: counts 2, 1, 1, 3 for attributes 0 to
	/// 3 yield 1 or 2 depending on the shuffle. If every count reaches 100, attribute 0 is
	/// returned.
	/// </summary>
	private ZoombiniAttributes GetLeastUsedRandomAttribute(Dictionary <ZoombiniAttributes, List<int>> attributesSet) {
		List<KeyValuePair<int, int>> randomizedValues = new List<KeyValuePair<int, int>>() { new KeyValuePair<int, int>(0,0), new KeyValuePair<int, int>(1,0), new KeyValuePair<int, int>(2,0), new KeyValuePair<int, int> (3,0) };

		for (int i = 0; i < 4; i++) {
			randomizedValues [i] = new KeyValuePair<int, int> (i, randomizedValues [i].Value + attributesSet [(ZoombiniAttributes)i].Count);
		}

		randomizedValues.Randomize ();

		int min = 0;
		int minVal = 100;
		for (int i = 0; i < 4; i++) {
			if (randomizedValues [i].Value < minVal) {
				minVal = randomizedValues [i].Value;
				min = randomizedValues [i].Key;
			}
		}

		return (ZoombiniAttributes)min;
	}

	/// <summary>
	/// Clears the map and adds an empty list for each attribute value 0 to 3, returning the same
	/// instance.
	/// </summary>
	private Dictionary<ZoombiniAttributes, List<int>> PrimeDictionary(Dictionary <ZoombiniAttributes, List<int>> attributesSet) {
		attributesSet.Clear ();
		for (int i = 0; i < 4; i++) {
			attributesSet.Add ((ZoombiniAttributes)i, new List<int> ());
		}
		return attributesSet;
	}

	/// <summary>
	/// Pairs a Zoombini with a cart animation between two named frames, and loads the custom
	/// animation plus a sound whose name ends with the TRAIT_NAMES entry in row 3 for the
	/// Zoombini's feet value.
	/// </summary>
	private CustomZoombiniAnimationSync ZMBCartSync(ZoombiniController zmb, string customAnimationName, string cartAnimationStartFrame, string cartAnimationEndName, MirrorMachineCartAnimationController cart) {

		CustomZoombiniAnimationSync animationSync = new CustomZoombiniAnimationSync ();
		animationSync.SetSyncedZoombiniController (zmb);
		animationSync.SetAnimationController (cart);

		var zmbAnimationName = customAnimationName;
		animationSync.SetAnimationBeginFrameName (cartAnimationStartFrame, cartAnimationEndName);

		var soundName = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[3, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];

		animationSync.LoadDataForAnimation (soundName, zmbAnimationName, true, MirrorMachineController.CustomMirrorAnimations);

		return animationSync;
	}

	/// <summary>
	/// Snapshots locations on the lifted shard's side, removes the shard from both sides, then logs
	/// LIFT_FILTER and FILTER_MOVED for each other shard whose location changed. Example: left [A,
	/// B, C] gives A 3, B 2, C 1; if lifting C leaves [A, B], A becomes 2 and B 1, so both are
	/// logged.
	/// </summary>
	protected void OnShardPickedUp(MirrorShard shard) {

		//Log the location of the shard
		_dataArcadePickupLocation = GetLocationOfShard(shard);

		bool DoIncludeDropTarget = false;
		MirrorDropTargetController dropTargets = null;
		// Keyed by the shard's DataArcade string, so shards with equal data share one entry.
		var LocationOfAllShards = new SortedDictionary<string, ZMBLogLocation>();

		//Log locations of other shards
		if (_dataArcadePickupLocation != ZMBLogLocation.WALL_OF_FILTERS) {
			DoIncludeDropTarget = true;
			dropTargets = _leftDropTargets;
			// Once the wall case is excluded, a shard not found on the right targets is taken to
			// be on the left.
			if(_rightDropTargets.Shards.IndexOf(shard) > -1) {
				dropTargets = _rightDropTargets;
			}

			foreach (var s in dropTargets.Shards) {
				LocationOfAllShards[s.Data.ToDataArcadeString()] = GetLocationOfShard(s);
			}
		}

		MirrorSoundController.PlayPickup ();
		_leftDropTargets.RemoveShard (shard);
		_rightDropTargets.RemoveShard (shard);
		_leftDropTargets.TurnOnTargetVisual ();
		_rightDropTargets.TurnOnTargetVisual ();

		_shardIntroDestinationGroup.Remove (shard);

		shard.MoveToDragLayer (true);
		shard.StartCyclingAttribute (shard.CyclingAttribute, -1);
		shard.FlattenImage ();

		ZMBLogData zmbLogEvent = new ZMBLogData (ZMBLogEventType.LIFT_FILTER, null);
		zmbLogEvent.eventData ["objectID"] = GetDataArcadeFilterDescription (shard);
		// instanceID counts every shard with the same filter description, the lifted one included.
		zmbLogEvent.eventData ["instanceID"] = CountFilterDuplicates(shard, MirrorMachineController.MirrorShards).ToString();
		zmbLogEvent.eventData ["location"] = ((int)_dataArcadePickupLocation).ToString();
		MainController.Instance.DataArcadeLog (zmbLogEvent);

		if (DoIncludeDropTarget && dropTargets != null) {
			foreach (var s in dropTargets.Shards) {
				var key = s.Data.ToDataArcadeString ();
				if (LocationOfAllShards.ContainsKey (key)) {
					var loc = GetLocationOfShard (s);
					var prevLoc = LocationOfAllShards [key];
					if (loc != prevLoc) {
						zmbLogEvent = new ZMBLogData (ZMBLogEventType.FILTER_MOVED, null);
						zmbLogEvent.eventData ["objectID"] = key;
						zmbLogEvent.eventData ["instanceID"] = CountFilterDuplicates(s, MirrorMachineController.MirrorShards).ToString();
						zmbLogEvent.eventData ["location"] = ((int)loc).ToString();
						zmbLogEvent.eventData ["previousLocation"] = ((int)prevLoc).ToString();
						MainController.Instance.DataArcadeLog (zmbLogEvent);
					}
				}
			}
		}
	}

	/// <summary>
	/// Places the shard if it lands on an enabled mirror drop target, otherwise returns it. It then
	/// logs DROP_FILTER from the pickup location to the new one, plus FILTER_MOVED for each shard
	/// on that side that moved between snapshot and now. Validate runs last so the switch reflects
	/// the new placement.
	/// </summary>
	protected void OnShardDropped(MirrorShard shard, DropTargetController dt) {
		MirrorSoundController.PlayPickup();
		var dropTarget = dt as MirrorDropTarget;
		_leftDropTargets.TurnOffTargetsVisual ();
		_rightDropTargets.TurnOffTargetsVisual ();

		bool DoIncludeDropTarget = false;
		MirrorDropTargetController dropTargets = null;
		var LocationOfAllShards = new SortedDictionary<string, ZMBLogLocation>();

		//Log locations of other shards
		if (dropTarget != null && dt.DropEnabled) {
			DoIncludeDropTarget = true;
			dropTargets = _leftDropTargets;
			if(_rightDropTargets.GetIndexOfDropTarget(dt) > -1) {
				dropTargets = _rightDropTargets;
			}

			foreach (var s in dropTargets.Shards) {
				LocationOfAllShards[s.Data.ToDataArcadeString()] = GetLocationOfShard(s);
			}

			//Move the manually placed shard
			shard.MoveToDragLayer(false);
			// A target with a negative x scale is mirrored, so the shard is oriented left;
			// otherwise it is oriented right.
			shard.DropOnPlatform(dt.transform.localScale.x < 0 ? Orient.LEFT : Orient.RIGHT);
			dropTarget.AddShard( shard );

		} else {
			ReturnDroppedShard(shard);
		}

		var zmbLogEvent = new ZMBLogData (ZMBLogEventType.DROP_FILTER, null);
		zmbLogEvent.eventData ["objectID"] = GetDataArcadeFilterDescription(shard);
		zmbLogEvent.eventData ["instanceID"] = CountFilterDuplicates(shard, MirrorMachineController.MirrorShards).ToString();
		zmbLogEvent.eventData ["previousLocation"] = ((int)_dataArcadePickupLocation).ToString();
		zmbLogEvent.eventData ["location"] = ((int)GetLocationOfShard(shard)).ToString();
		MainController.Instance.DataArcadeLog (zmbLogEvent);

		//At the end, reset the pickup location
		_dataArcadePickupLocation = 0;

		//Log how many shards moved during the pickup of one shard
		if (DoIncludeDropTarget && dropTargets != null) {
			var locationsOfAllShards = new Dictionary<string, ZMBLogLocation> ();
			foreach (var s in dropTargets.Shards) {
				locationsOfAllShards [s.Data.ToDataArcadeString ()] = GetLocationOfShard (s);
			}
			foreach (var obj in LocationOfAllShards) {
				var key = obj.Key;
				if (locationsOfAllShards.ContainsKey (key)) {
					var loc = locationsOfAllShards [key];
					var prevLoc = obj.Value;
					if (loc != prevLoc) {
						zmbLogEvent = new ZMBLogData (ZMBLogEventType.FILTER_MOVED, null);
						zmbLogEvent.eventData ["objectID"] = key;
						zmbLogEvent.eventData ["instanceID"] = CountFilterDuplicates(shard, MirrorMachineController.MirrorShards).ToString();
						zmbLogEvent.eventData ["location"] = ((int)loc).ToString();
						zmbLogEvent.eventData ["previousLocation"] = ((int)prevLoc).ToString();
						MainController.Instance.DataArcadeLog (zmbLogEvent);
					}
				}
			}
		}

		Validate ();
	}

	/// <summary>
	/// Left positions count from the end of the list, e.g. index 0 of 3 left shards is 3 and index
	/// 2 is 1; right positions add 3, so index 0 of 2 right shards is 5. A shard on neither side
	/// stays WALL_OF_FILTERS, and the enum needs a FILTER_LOCATION_ name for each number produced.
	/// </summary>
	protected ZMBLogLocation GetLocationOfShard (MirrorShard shard) {
		var location = ZMBLogLocation.WALL_OF_FILTERS;
		var LI = _leftDropTargets.Shards.IndexOf (shard);
		var RI = _rightDropTargets.Shards.IndexOf (shard);
		int i = 0;

		if (LI > -1) {
			i = _leftDropTargets.Shards.Count - LI;
		} else if (RI > -1) {
			i = 3 + _rightDropTargets.Shards.Count - RI;
		}

		if (i > 0) {
			location = (ZMBLogLocation)(int)Enum.Parse (typeof(ZMBLogLocation), "FILTER_LOCATION_" + i);
		}

		return location;
	}

	protected override void Validate() {
		// The switch is enabled as soon as either side holds a shard.
		if (_leftDropTargets.Shards.Count > 0 || _rightDropTargets.Shards.Count > 0) {
			SwitchEnable ();
			SwitchPromptToStart ();
		} else {
			SwitchDisable ();
			SwitchRemoveHighlight ();
		}

		base.Validate ();
	}

	public override void Submit()
	{
		// Each side's chain starts with its reflection shard followed by the placed shards in list
		// order; FilterZoombiniList reduces each chain to one Zoombini for comparison.
		var leftMatchList = new List<MultipartBodyController> ();
		var rightMatchList = new List<MultipartBodyController> ();

		leftMatchList.Add (_leftReflectionShard);
		for (int i = 0; i < _leftDropTargets.Shards.Count; i++) {
			leftMatchList.Add (_leftDropTargets.Shards [i]);
		}

		rightMatchList.Add (_rightReflectionShard);
		for(int i = 0; i < _rightDropTargets.Shards.Count; i++) {
			rightMatchList.Add( _rightDropTargets.Shards [i]);
		}

		//Get the two Zoombinis created at each reflectd source
		var zmb1 = FilterZoombiniList (leftMatchList);
		var zmb2 = FilterZoombiniList (rightMatchList);

		var zmbLogEvent = new ZMBLogData (ZMBLogEventType.PULL_LEVER, null);
		zmbLogEvent.eventData ["reflection1Left"] = zmb1.ToDataArcadeString ();
		zmbLogEvent.eventData ["reflection1Right"] = zmb2.ToDataArcadeString ();
		MainController.Instance.DataArcadeLog (zmbLogEvent);

		//Create Reflected Zoombini from the Wall of Filters
		DoMirrorAnimation(_zoombiniControllers [MirrorMachineController.CartsSent.Count], zmb1, zmb2);

		//Set the result in the PuzzleZoombinis list
		MirrorMachineController.PuzzleZoombinis.Remove (_zoombiniControllers [MirrorMachineController.CartsSent.Count].Data);

		PostSubmit ();		
	}

	protected override void PostSubmit() {

		// Locks every shard and marks the puzzle busy until the cart animation in
		// SendCartAndZoombini clears the flag.
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++) {
			MirrorMachineController.MirrorShards [i].Draggable = false;
		}

		MirrorMachineController.IsPuzzleBusy = true;
		MirrorMachineController.CrystalController.PlayCrystalSparkle ();
	}

	public override void Reset() {

		Debug.Log ("Reset");

		var zmbLogEvent = new ZMBLogData (ZMBLogEventType.RELEASE_LEVER, null);
		MainController.Instance.DataArcadeLog (zmbLogEvent);

		// ConfigureShards is the callback, so new shards are built only after the old ones are
		// destroyed and the next Zoombini is queued.
		DestroyShards (ConfigureShards);

		MirrorMachineController.CrystalController.ResetCrystalReflection ();
		MirrorMachineController.CrystalController.ReturnCrystal (SparkleAllTheCrystals);
	}

	public override void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini) {
		MirrorMachineController.CrystalController.UpdateCrystalReflection (leftZoombini, rightZoombini);

		// Success depends only on appearance equality of the two filtered Zoombinis; the crystal
		// rises or lowers in the first beam callback, and the cart is sent in the second.
		var isCorrect = Zoombini.CheckAppearanceEquality (leftZoombini, rightZoombini);
		MirrorSoundController.PlayRadiation ();
		MirrorMachineController.BeamsController.PlayBigBeamAnimation (()=>{
			if (isCorrect) {
				MirrorMachineController.CrystalController.RaiseCrystal ();
			} else {
				MirrorMachineController.CrystalController.LowerCrystal ();
			}
		}, ()=>{
			SendCartAndZoombini(zmb, isCorrect);
		});

		LogMirrorAcceptReject (zmb, leftZoombini, rightZoombini);
	}

	public override void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true) {
		// Each call appends one cart to CartsSent and one entry to SentZoombiniControllers, null
		// on failure, so both lists grow together.
		if (wasCorrect) {
			MirrorSoundController.PlaySuccess ();
			MirrorMachineController.SuccessfulZoombinis++;
			MirrorMachineController.PlayZoombiniCheer (false);
			MirrorMachineController.SentZoombiniControllers.Add (zmb);
		} else {
			MirrorSoundController.PlayFail ();
			MirrorMachineController.ReportLostZoombini (zmb.Data);
			MirrorMachineController.SentZoombiniControllers.Add (null);
		}

		// Computed before the cart is added: with no carts sent yet this is 1, the end frame is
		// position3_1 and the cart at index 0 is used.
		int cartNumber = MirrorMachineController.CartsSent.Count + 1;
		var fin = "position3_" + cartNumber;

		var cart = MirrorMachineController.CartGenerator.GetCartAtIndex(MirrorMachineController.CartsSent.Count);
		MirrorMachineController.CartsSent.Add (cart);

		//Send the Zoombini and Cart on it's Path
		var animationSync = BuildZoombiniSync (zmb, wasCorrect, cartNumber, "start", fin, cart);

		// These handlers are added on every call and bring the Zoombini to the foreground as the
		// cart passes its layer switch points; the first also prompts for reset and logs
		// ANIMATION_END.
		cart.OnLayerSwitch += () => {
			zmb.SetSortingLayer ("Foreground");
			zmb.SetSortingOrder (103);
			PromptToResetSwitch ();
			var zmbLogEvent = new ZMBLogData (ZMBLogEventType.ANIMATION_END, null);
			zmbLogEvent.eventData ["objectID"] = zmb.Data.ToDataArcadeString();
			zmbLogEvent.eventData ["instanceID"] = (Zoombini.CountDuplicates(zmb.Data, MirrorMachineController.PuzzleZoombinis) + 1).ToString();
			zmbLogEvent.eventData ["location"] = ((int)ZMBLogLocation.WALKWAY_FRONT_SCENE3).ToString();
			MainController.Instance.DataArcadeLog (zmbLogEvent);
		};

		cart.OnLayerSwitchFurther += () => {
			zmb.SetSortingLayer ("Foreground");
			zmb.SetSortingOrder (120);
		};

		if (!wasCorrect) {
			cart.OnZMBSmackGem += () => {
				ZoombiniSoundController.PlaySound (zmb, ZoombiniSound.Ouch);
			};
		}

		// The puzzle leaves its busy state only when the cart and Zoombini animation has finished.
		animationSync.SyncAndPlay (()=>{
			zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP, false);
			MirrorMachineController.IsPuzzleBusy = false;

			Debug.Log("AnimationComplete");
		});
	}

	/// <summary>
	/// Builds a debug line listing all four traits, printing RANDOM for the one the shard cycles.
	/// </summary>
	private string GetFilterDescription(MirrorShard shard) {

		string results = string.Empty;

		results += "Hair: ";

		if (shard.CyclingAttribute == ZoombiniAttributes.HAIR) {
			results += "RANDOM";
		} else {
			results += Zoombini.GetTraitName(ZoombiniAttributes.HAIR, shard.Data.hair);
		}

		results += ", Eyes: ";

		if (shard.CyclingAttribute == ZoombiniAttributes.EYES) {
			results += "RANDOM";
		} else {
			results += Zoombini.GetTraitName(ZoombiniAttributes.EYES, shard.Data.eyes);
		}

		results += ", Nose: ";

		if (shard.CyclingAttribute == ZoombiniAttributes.NOSE) {
			results += "RANDOM";
		} else {
			results += Zoombini.GetTraitName(ZoombiniAttributes.NOSE, shard.Data.nose);
		}

		results += ", Feet: ";

		if (shard.CyclingAttribute == ZoombiniAttributes.FEET) {
			results += "RANDOM";
		} else {
			results += Zoombini.GetTraitName(ZoombiniAttributes.FEET, shard.Data.feet);
		}

		return results;
	}

	/// <summary>
	/// Overwrites the character for the cycling attribute with 'm', using positions 0 to 3 for
	/// hair, eyes, nose and feet; for a shard cycling NOSE, a string wxyz becomes wxmz.
	/// </summary>
	protected string GetDataArcadeFilterDescription(MirrorShard shard) {
		var DA_Result = shard.Data.ToDataArcadeString ();
		var output = DA_Result.ToCharArray ();
		if (shard.CyclingAttribute == ZoombiniAttributes.HAIR) {
			output [0] = 'm';
		}
		if (shard.CyclingAttribute == ZoombiniAttributes.EYES) {
			output [1] = 'm';
		}
		if (shard.CyclingAttribute == ZoombiniAttributes.NOSE) {
			output [2] = 'm';
		}
		if (shard.CyclingAttribute == ZoombiniAttributes.FEET) {
			output [3] = 'm';
		}

		return new string (output);
	}

	/// <summary>
	/// Compares filter descriptions, so a cycling shard matches only shards cycling the same
	/// attribute with the other characters equal; the match itself counts when it is in the list.
	/// </summary>
	private int CountFilterDuplicates(MirrorShard match, List<MirrorShard> all) {
		int count = 0;
		foreach (var shard in all) {
			if (GetDataArcadeFilterDescription (match) == GetDataArcadeFilterDescription (shard)) {
				count++;
			}
		}
		return count;
	}

}
