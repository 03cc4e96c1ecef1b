/*
 * Runs a mirror puzzle round in which one or two zoombinis are judged one after the other against
 * the same shards. ConfigureShards creates six shards and splits them into left filters,
 * right-side lower filters and bottom shards. It fills their traits from the run results of the
 * left filters, stores the two right-side images and writes the solution strings. Submit filters
 * each side and animates the outcome. On the first pass, DoMirrorAnimation chains to DoSecondRun,
 * which rotates the platform through SetRightImages and submits again with the shards unchanged.
 * isFirstRun and shouldShowSecond link these steps, and Reset rotates the platform and rebuilds
 * the shards through DestroyShards followed by ConfigureShards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MirrorLevel3 : MirrorLevel2
{
	/// <summary>
	/// Reflection shards on the rotating platform. SetRightImages reads indices 0, 4, 5, 6 and 7,
	/// so the array needs at least eight entries.
	/// </summary>
	[SerializeField]
	protected MirrorShard[] _rightSecondReflectionShards;
	[SerializeField]
	protected MirrorPlatformController _rotatingPlatformController;

	/// <summary>
	/// Right-side image for the first zoombini, cloned from the first extra reflection built in
	/// ConfigureShards.
	/// </summary>
	private Zoombini firstImage;
	/// <summary>
	/// Right-side image for the second zoombini. It is null when ConfigureShards found no second
	/// zoombini.
	/// </summary>
	private Zoombini secondImage;
	
	/// <summary>
	/// True while a first pass is pending. ConfigureShards clears it when there is no second
	/// zoombini, and DoMirrorAnimation clears it after the first pass. It also decides whether
	/// SendCartAndZoombini may prompt a reset.
	/// </summary>
	private bool isFirstRun = true;
	/// <summary>
	/// Whether the second image is shown; ConfigureShards sets it from whether a second zoombini
	/// exists.
	/// </summary>
	private bool shouldShowSecond  = true;

	/// <summary>
	/// Zoombinis sent during the current round, read when the ANIMATION_END log is built.
	/// </summary>
	private List<ZoombiniController> _zoombinisInRun;

	/// <summary>
	/// The shards are destroyed only inside the right reflection shard's clear callback. So
	/// callbackOnComplete, which is ConfigureShards when called from Reset, runs after the old
	/// shards are gone.
	/// </summary>
	protected override void DestroyShards(Action callbackOnComplete)
	{
        _solutionAttributes = new SortedDictionary<int, string>();

        _leftDropTargets.Clear();
		_rightDropTargets.Clear();

		_leftReflectionShard.ClearDataPlatform( null, true);

		_rightReflectionShard.ClearDataPlatform( () =>
			{
				// Walks backwards because each shard is removed from the same list it is
				// iterating.
				for (int j = MirrorMachineController.MirrorShards.Count - 1; j >= 0; j--)
				{
					MirrorShard s = MirrorMachineController.MirrorShards[j];
					_shardIntroDestinationGroup.Remove( s );
					MirrorMachineController.MirrorShards.Remove( s );
					Destroy( s.gameObject );
				}

				// With a null callback the shards are still destroyed, but no next zoombini is
				// queued.
				if ( callbackOnComplete != null )
				{
					QueueNextZoombini( null );
					callbackOnComplete();
				}
			}, true);
	}

	protected override void ConfigureShards()
	{

		#region Shard creation
		MirrorMachineController.MirrorShards = new List<MirrorShard>();
		// Exactly six shards, which the up, down and middle split below uses up.
		for (int i = 0; i < 6; i++)
		{
			GameObject shardObj = MirrorMachineController.GetLargeShard();
			shardObj.transform.parent = transform;
			MirrorShard shard = shardObj.GetComponent<MirrorShard>();
			shard.shardPickedUp += OnShardPickedUp;
			shard.shardDropped += OnShardDropped;

			MirrorMachineController.MirrorShards.Add( shard.GetComponent<MirrorShard>() );
		}

		System.Random random = new System.Random();
		// Next(2, 4) returns 2 or 3, so middle is between 0 and 2. For example, up 3 and down 2
		// give middle 1.
		int upRange = random.Next(2,4);
		int downRange = random.Next(2, 4);
		int middle = 6 - upRange - downRange;


		// index walks the shard list in order: first the upRange left filters, then the downRange
		// lower filters, then the middle bottom shards.
		int index = 0;
		List<MirrorShard> upShards = new List<MirrorShard>();
		for (int i = 0; i < upRange; i++)
		{
			upShards.Add( MirrorMachineController.MirrorShards[index]);
			index++;
		}



		#endregion Shard creation

     
		#region Shard generation
		// The current zoombini sits at the index equal to the number of carts already sent, and
		// the second one is the next entry if there is one.
		MultipartBodyController firstZoombin = _zoombiniControllers[MirrorMachineController.CartsSent.Count];
		MultipartBodyController secondZoombini = null;
		if (MirrorMachineController.CartsSent.Count + 1 < _zoombiniControllers.Count)
			secondZoombini = _zoombiniControllers[MirrorMachineController.CartsSent.Count + 1];
		else
		{
			// With no second zoombini the round runs a single pass.
			isFirstRun = false;
		}

		Debug.Log("Start Zoombini 1: " + Zoombini.GetZoombiniDescription(_zoombiniControllers[MirrorMachineController.CartsSent.Count].Data));
		if (secondZoombini != null)
			Debug.Log("Start Zoombini 2: " + Zoombini.GetZoombiniDescription(_zoombiniControllers[MirrorMachineController.CartsSent.Count+1].Data));

		//Pre-seed the randomly assigned Trait Dictionary with the zoombini's attributes
		Dictionary<ZoombiniAttributes, List<int>> attributesSet = new Dictionary<ZoombiniAttributes, List<int>>();
		// attributesSet maps each attribute to the values already used for it. Its list sizes
		// drive GetLeastUsedRandomAttribute, and the values are avoided when random traits are
		// picked.
		attributesSet = PrimeDictionary(attributesSet);

		for (int j = 0; j < 4; j++)
		{
			// Seeds each of the four attributes with the first zoombini's own trait.
			attributesSet[(ZoombiniAttributes)j].Add(firstZoombin.Data.GetTraitValue((ZoombiniAttributes)j) );
		}

		//Generate the filters involved in these upperFilters
		for (int i = 0; i < upShards.Count; i++)
		{
			// Each left filter gets one or two attribute passes.
			int cycleTimes = random.Next(1, 3);
			for (int j = 0; j < cycleTimes; j++)
			{
				ZoombiniAttributes at = GetLeastUsedRandomAttribute(attributesSet);
				int val = Zoombini.GetRandomZoombiniTrait();

				// Next(0, 100) > 70 holds for 71 through 99, a 29 in 100 chance, and only while
				// the shard is not already cycling. A cycling attribute gets no value, and nothing
				// is recorded in attributesSet.
				if (upShards[i].CyclingAttribute == ZoombiniAttributes.NONE && random.Next(0, 100) > 70)
					upShards[i].StartCyclingAttribute(at, -1);
				else
				{
					// Up to 100 rerolls look for a value not yet used for this attribute. After
					// that, the last roll is kept even if it repeats.
					int tries = 0;
					while (attributesSet[at].Contains(val) && tries++ < 100)
					{
						val = Zoombini.GetRandomZoombiniTrait();
					}
					attributesSet[at].Add(val);

					upShards[i].Data.SetAttributeValue(at, val);
				}
			}

			upShards[i].InitWithData(null, true);
		}

		List<MultipartBodyController> firstLayerZmb = new List<MultipartBodyController>();
		List<MultipartBodyController> secondLayerZmb = new List<MultipartBodyController>();

		firstLayerZmb.Add(firstZoombin);
		if (secondZoombini != null)
			secondLayerZmb.Add(secondZoombini);

		for (int i = 0; i < upShards.Count; i++)
		{
			firstLayerZmb.Add(upShards[i]);
			secondLayerZmb.Add(upShards[i]);
		}

		// Each list starts with a zoombini followed by all left filters, so the two results are
		// what each zoombini looks like after the left side.
		Zoombini firstRunResult = FilterZoombiniList(firstLayerZmb);
		Zoombini secondRunResult = FilterZoombiniList(secondLayerZmb);

		Debug.Log("Center Zoombini Result1: " + Zoombini.GetZoombiniDescription(firstRunResult));
		Debug.Log("Center Zoombini Result2: " + Zoombini.GetZoombiniDescription(secondRunResult));
		Debug.Log("Start Right Generation");


		//get attributes that don't match
		//set them as unavailable so that we don't use them again.
		List<ZoombiniAttributes> dontSet = new List<ZoombiniAttributes>();
		// Attributes whose two results differ go into dontSet, so the lower filters below reroll
		// away from them.
		for (int i = 0; i < 4; i++)
		{
			ZoombiniAttributes attribute = (ZoombiniAttributes)i;

			if (firstRunResult.GetTraitValue(attribute) != secondRunResult.GetTraitValue(attribute))
			{
				dontSet.Add(attribute);
				Debug.Log("Don't Set: " + attribute);
			}
		}
		//Assign Lower Filters
		#region LowerFilter Creation

		List<MirrorShard> lowerFilters = new List<MirrorShard>();
		// The lower filters take the next downRange shards after the left filters.
		for (int i = 0; i < downRange; i++)
		{
			lowerFilters.Add(MirrorMachineController.MirrorShards[index]);
			index++;
		}

		Zoombini firstExtraReflection = new Zoombini();
		Zoombini secondExtraReflection = new Zoombini();
		// Records the run results' values so the random values chosen later avoid them.
		for (int i = 0; i < 4; i++)
		{
			ZoombiniAttributes attribute = (ZoombiniAttributes)i;
			if (firstRunResult.IsAttributeSet(attribute))
			{
				attributesSet[attribute].Add(firstRunResult.GetTraitValue((ZoombiniAttributes)i));
				
			}

			if (secondRunResult.IsAttributeSet(attribute))
			{
				attributesSet[attribute].Add(secondRunResult.GetTraitValue((ZoombiniAttributes)i));
			}
		}

		//Generate the filters involved in these lowerFilters
		for (int i = 0; i < lowerFilters.Count; i++)
		{
			int cycleTimes = random.Next(1, 3);

			//If we are currently assigning an attribute thats from an unmatched attribute,
			//we can only do this once.
			for (int j = 0; j < 4; j++)
			{
				ZoombiniAttributes attribute = (ZoombiniAttributes)j;
				// A value already present on this filter can only come from the previous filter's
				// cycling branch. It forces a single pass and is recorded as used.
				if (lowerFilters[i].Data.IsAttributeSet(attribute))
				{
					cycleTimes = 1;
					attributesSet[attribute].Add(lowerFilters[i].Data.GetTraitValue(attribute));
				} 
			}




			for (int j = 0; j < cycleTimes; j++)
			{
				ZoombiniAttributes at = GetLeastUsedRandomAttribute(attributesSet);

				//AVOID Contrasting
				int tires = 0;
				// Rerolls to a random attribute while the pick is in dontSet, for at most 1000
				// tries, so the final pick can still be in dontSet.
				while(dontSet.Contains(at) && tires++ < 1000)
				{
					if (tires > 998)
						Debug.Log("Uh oh");
					at = Zoombini.GetRandomZoombiniAttribute();
				}

				Debug.Log("Setting: " + at);
				//Cycle Filter
				if (lowerFilters[i].CyclingAttribute == ZoombiniAttributes.NONE && random.Next(0, 100) > 70)
				{

					// The cycle's start value is this filter's own trait if set. Otherwise it is
					// the first value other than -1 found walking back from this filter to the
					// first one, and failing that, the first run result's trait.
					int v = -1;
					if (lowerFilters[i].Data.IsAttributeSet(at))
					{
						v = lowerFilters[i].Data.GetTraitValue(at);
					}
					else
					{
						for (int n = i; v == -1 && n >= 0; n--)
						{
							v = lowerFilters[n].Data.GetTraitValue(at);
						}

						if(v == -1)
						{
							v = firstRunResult.GetTraitValue(at);
						}
					}

					// After the cycle starts, the decremented start value is written to the next
					// lower filter. For the last filter, it is written to both extra reflections
					// instead.
					lowerFilters[i].StartCyclingAttribute(at, v);

					//Set ER
					if (i != lowerFilters.Count - 1)
						lowerFilters[i + 1].Data.SetAttributeValue(at, Zoombini.GetDecrementedTraitValue(v));
					else
					{
						Debug.Log("Setting ER shards for previous filer random");
						firstExtraReflection.SetAttributeValue(at, Zoombini.GetDecrementedTraitValue(v));
						secondExtraReflection.SetAttributeValue(at, Zoombini.GetDecrementedTraitValue(v));
					}

					attributesSet[at].Add(v);
				}
				//No Change needed
				else if( lowerFilters[i].Data.IsAttributeSet(at) )
				{
					// A value placed here earlier, for example by the previous filter's cycle, is
					// kept as it is.
					Debug.Log("Attribute is already set. Leaving it alone.");
				}
				else
				{

					//First check to see if it's already already covered, so we don't need a match
					bool isCovered = false;
					// The attribute counts as covered when any earlier lower filter already sets
					// it.
					for (int n = 0; n < i; n++)
					{
						isCovered |= lowerFilters[n].Data.IsAttributeSet( at );
					}

					int val = -1;

					if (!isCovered)
					{
						//Assign Match Same Image attribute
						val = firstRunResult.GetTraitValue(at);
						// An uncovered attribute copies the first run result's value. The warning
						// fires when the second result has a different value for that attribute.
						if(val != secondRunResult.GetTraitValue(at))
						{
							Debug.LogWarning("Not Matched: " + i + " " + at);
						}
					}
					else
					{
						Debug.Log("Covered: " + i + " " + at);
						// A covered attribute gets a random value, retried up to 100 times to
						// avoid values already used.
						val = Zoombini.GetRandomZoombiniTrait();
						tires = 0;
						while (attributesSet[at].Contains(val) && tires++ < 100)
						{
							val = Zoombini.GetRandomZoombiniTrait();
						}
					}

					attributesSet[at].Add(val);
					lowerFilters[i].Data.SetAttributeValue(at, val);
				}
			}
			// The shard is initialised only after all of its passes are done.
			lowerFilters[i].InitWithData(null, true);
		}

		//Update the extrareflections that weren't covered
		for (int i = 0; i < 4; i++)
		{
			// Fills each attribute still missing on the extra reflections. Attributes no lower
			// filter sets copy that run's result, and the rest get a random trait.
			ZoombiniAttributes att = (ZoombiniAttributes)i;
			bool isCovered = false;
			for (int n = 0; n < lowerFilters.Count; n++)
			{
				isCovered |= lowerFilters[n].Data.IsAttributeSet(att);
			}

			if(!firstExtraReflection.IsAttributeSet(att))
			{
				if(!isCovered)
				{
					Debug.Log("Final NOT Covered ER1: " + att);
					firstExtraReflection.SetAttributeValue(att, firstRunResult.GetTraitValue(att));
				}
				else
				{

					Debug.Log("Final Covered ER1: " + att);
					int val = Zoombini.GetRandomZoombiniTrait();
					firstExtraReflection.SetAttributeValue(att, val);
				}
			}

			if (!secondExtraReflection.IsAttributeSet(att))
			{
				if (!isCovered)
				{
					secondExtraReflection.SetAttributeValue(att, secondRunResult.GetTraitValue(att));
					Debug.Log("Final NOT Covered ER2: " + att);

				}
				else
				{
					Debug.Log("Final Covered ER2: " + att);
					int val = Zoombini.GetRandomZoombiniTrait();
					secondExtraReflection.SetAttributeValue(att, val);
				}
			}
		}


		#endregion LowerFilter Creation

		#region ExtraReflection Creation

		// The second image exists only when there is a second zoombini.
		firstImage = firstExtraReflection.Clone();
		if (secondZoombini != null ) 
			secondImage = secondExtraReflection.Clone();
		else
		{
			secondImage = null;
		}

		
#endregion ExtraReflection Creation

		#endregion Shard generation

		#region InitialImagesSetup
		//initialize two images based on img
		//set presence based on last image pull

		//Clear LowerFilter2 cycle so that we don't show the wrong datai

		for (int i = 0; i < 4; i++)
		{
			// For each attribute, any lower filter cycling it has that trait set to -1. This
			// happens only after the start values above were passed on to the next filter and to
			// the extra reflections.
			ZoombiniAttributes aB = (ZoombiniAttributes)i;
			for (int j = 0; j < lowerFilters.Count; j++)
			{
				if (lowerFilters[j].CyclingAttribute == aB)
					lowerFilters[j].Data.SetAttributeValue(aB, -1);
			}
		}

		shouldShowSecond = secondZoombini != null;
		// Position 0 is the platform's starting rotation, with the first image on shard 0.
		SetRightImages(0);
		#endregion InitialImagesSetup

		//Second Filters
		List<MirrorShard> bottomShards = new List<MirrorShard>();
		// The bottom shards are whatever is left of the six, possibly none.
		for (int i = 0; i < middle; i++)
		{
			bottomShards.Add(MirrorMachineController.MirrorShards[index]);
			index++;
		}
		for (int i = 0; i < bottomShards.Count; i++)
		{
			int cycleTimes = random.Next(1, 3);
			for (int k = 0; k < cycleTimes; k++)
			{

				ZoombiniAttributes at = GetLeastUsedRandomAttribute(attributesSet);
				int val = Zoombini.GetRandomZoombiniTrait();
				//Cycle Filter
				if (bottomShards[i].CyclingAttribute == ZoombiniAttributes.NONE && random.Next(0, 100) > 70)
					bottomShards[i].StartCyclingAttribute(at, -1);
				else
				{
					// Unlike the filters above, this value is not checked against the values
					// already used.
					val = Zoombini.GetRandomZoombiniTrait();
					attributesSet[at].Add(val);
					bottomShards[i].Data.SetAttributeValue( at, val );
				}
			}

			bottomShards[i].InitWithData(null, true);
		}

		attributesSet.Clear();

		string rootSolutionString = string.Empty;

		// Solution keys 1 to 6 default to "." so filter slots left unused still have an entry.
		// Keys 9 and 10 are written further down.
		for (int i = 1; i <= 6; i++)
		{
			_solutionAttributes[i] = ".";
		}
		//Set Solutions attributes
		rootSolutionString += "Left Side (Left To Right): ";
		rootSolutionString += Environment.NewLine;

		for (int j = 0; j < upShards.Count; j++)
		{
			rootSolutionString += GetFilterDescription(upShards[j]);
			rootSolutionString += Environment.NewLine;

			// Left filters fill keys from upShards.Count down to 1. For example, with three
			// filters, j = 0, 1, 2 write keys 3, 2, 1.
			_solutionAttributes[upShards.Count - j] = "FILTER" + (upShards.Count - j) + "_" + GetDataArcadeFilterDescription(upShards[j]);
		}
		rootSolutionString += Environment.NewLine;
		rootSolutionString += Environment.NewLine;
		rootSolutionString += "Right Side (Right To Left): ";
		rootSolutionString += Environment.NewLine;

		// After the reverse, lower filters fill keys from 3 + count down to 4. Two filters write
		// keys 5 and 4, three write 6, 5 and 4, and with two left filters key 3 stays ".".
		lowerFilters.Reverse();
		for (int j = 0; j < lowerFilters.Count; j++)
		{
			rootSolutionString += GetFilterDescription(lowerFilters[j]);
			rootSolutionString += Environment.NewLine;
			
			_solutionAttributes[3 + lowerFilters.Count - j] = "FILTER" + (3 + lowerFilters.Count - j) + "_" + GetDataArcadeFilterDescription(lowerFilters[j]);
		}

		DebugText.Instance.SetText(rootSolutionString);

		// The shards are shuffled, then each one is flattened, put into a random free intro slot
		// and snapped there.
		MirrorMachineController.MirrorShards.Randomize();
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
		{
			MirrorMachineController.MirrorShards[i].FlattenImage();
			_shardIntroDestinationGroup.AddToRandomAvailable(MirrorMachineController.MirrorShards[i]);
			_shardIntroDestinationGroup.SnapIntoPosition(MirrorMachineController.MirrorShards[i]);
		}

		_solutionAttributes[9] = "MATCH_IMAGE1_" + firstImage.ToDataArcadeString();
		_solutionAttributes[10] = ".";
		if( secondImage != null )
			_solutionAttributes[10] = "MATCH_IMAGE2_" + secondImage.ToDataArcadeString();

		LogRefreshWall();
	}

	//Setup the images based on the part of the turn
	private void SetRightImages(int rotatePosition)
	{
		// Passed as the per-step callback of PlayRotate. Positions 1 to 3 show the second image on
		// shards 5 to 7, position 4 swaps the two images between shards 4 and 0, and positions 5
		// to 7 show the first image. Other values do nothing. RightReflectionShard is shard 0 in
		// both cases, so after position 4 Submit's right side starts from the second image.
		switch (rotatePosition)
		{
			case 0:
				_rightSecondReflectionShards[0].InitWithDataPlatform(firstImage,true);
				_rightSecondReflectionShards[4].InitWithDataPlatform(secondImage,shouldShowSecond);
				MirrorLevel.RightReflectionShard = _rightSecondReflectionShards[0];
				break;
			case 1:
				_rightSecondReflectionShards[5].InitWithData(secondImage, shouldShowSecond);
				break;
			case 2:
				_rightSecondReflectionShards[6].InitWithData(secondImage, shouldShowSecond);
				break;
			case 3:
				_rightSecondReflectionShards[7].InitWithData(secondImage, shouldShowSecond);
				break;
			case 4:
				_rightSecondReflectionShards[4].InitWithData(firstImage, true);
				_rightSecondReflectionShards[0].InitWithData(secondImage, shouldShowSecond);
				MirrorLevel.RightReflectionShard = _rightSecondReflectionShards[0];
				break;
			case 5:
				_rightSecondReflectionShards[5].InitWithData(firstImage, true);
				break;
			case 6:
				_rightSecondReflectionShards[6].InitWithData(firstImage, true);
				break;
			case 7:
				_rightSecondReflectionShards[7].InitWithData(firstImage, true);
				break;
		}
	}

	private ZoombiniAttributes GetLeastUsedRandomAttribute(Dictionary<ZoombiniAttributes,List<int>> attributesSet)
	{

		// Each pair is an attribute index and how many values it has used.
		List<KeyValuePair<int, int>> randomAttributes = new List<KeyValuePair<int, int>>() {
			new KeyValuePair<int, int>(0,0), new KeyValuePair<int, int>(1,0) ,
				new KeyValuePair<int, int>(2,0) , new KeyValuePair<int, int>(3,0) };

		//Set values
		for (int j = 0; j < 4; j++)
		{
			randomAttributes[j] = new KeyValuePair<int, int>(j, randomAttributes[j].Value + attributesSet[(ZoombiniAttributes)j].Count);
		}

		// The shuffle breaks ties at random, because the strict less-than keeps the first minimum
		// it meets. For counts 2, 1, 1, 3, whichever of attributes 1 and 2 comes first after
		// shuffling is returned.
		randomAttributes.Randomize();

		int ret = 0;
		// Starting from 100 means that if every count reaches 100 or more, attribute 0 is
		// returned.
		int val = 100;

		for (int j = 0; j < 4; j++)
		{
			if (randomAttributes[j].Value < val )
			{
				val = randomAttributes[j].Value;
				ret = randomAttributes[j].Key;
			}
		}


		return (ZoombiniAttributes)ret;
	}

	/// <summary>
	/// Clears the map and gives each of the four attributes an empty list, so the Add calls cannot
	/// hit duplicate keys.
	/// </summary>
	private Dictionary<ZoombiniAttributes,List<int>> PrimeDictionary(Dictionary<ZoombiniAttributes, List<int>> attributesSet)
	{
		attributesSet.Clear();
		for (int j = 0; j < 4; j++)
		{
			attributesSet.Add((ZoombiniAttributes)j, new List<int>());
		}

		return attributesSet;
	}

	/// <summary>
	/// Links a zoombini to a cart animation. The custom animation key is built from the name of the
	/// zoombini's feet trait, taken from row 3 of TRAIT_NAMES.
	/// </summary>
	private CustomZoombiniAnimationSync ZMBCartSync(ZoombiniController zmb, string customAnimationName, string cartAnimationStartFrame, string cartAnimationEndName, MirrorMachineCartAnimationController cart)
	{
		CustomZoombiniAnimationSync ret = new CustomZoombiniAnimationSync();
		ret.SetSyncedZoombiniController(zmb);
		ret.SetAnimationController(cart);

		string zmbStatic = customAnimationName;
		ret.SetAnimationBeginFrameName(cartAnimationStartFrame, cartAnimationEndName);

		string animationKey = "zmb_MirrorMachine_" + Zoombini.TRAIT_NAMES[3, zmb.Data.GetTraitValue(ZoombiniAttributes.FEET)];
		ret.LoadDataForAnimation(animationKey, zmbStatic, true, MirrorMachineController.CustomMirrorAnimations);

		return ret;
	}

	protected override void Validate()
	{
        // The switch is enabled as soon as either side has a dropped shard.
        if (_leftDropTargets.Shards.Count > 0 || _rightDropTargets.Shards.Count > 0)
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
		List<MultipartBodyController> leftAttributes = new List<MultipartBodyController>();
		List<MultipartBodyController> rightAttributes = new List<MultipartBodyController>();

		// Each side's list starts with its reflection shard, followed by the dropped shards in
		// drop-target order, and FilterZoombiniList reduces it to one zoombini.
		leftAttributes.Add(_leftReflectionShard);
		for (int k = 0; k < _leftDropTargets.Shards.Count; k++)
		{
			leftAttributes.Add(_leftDropTargets.Shards[k]);
		}

		// The right side starts from whichever shard SetRightImages last set as
		// RightReflectionShard.
		rightAttributes.Add(MirrorLevel.RightReflectionShard);
		for (int k = 0; k < _rightDropTargets.Shards.Count; k++)
		{
			rightAttributes.Add(_rightDropTargets.Shards[k]);
		}

		//Get Final Zoombinis
		Zoombini leftZoombini = FilterZoombiniList(leftAttributes);
		Zoombini rightZoombini = FilterZoombiniList(rightAttributes);

		// Only the first pass logs PULL_LEVER, and the log covers both passes.
		if(isFirstRun)
		{
			ZMBLogData logData = new ZMBLogData(ZMBLogEventType.PULL_LEVER);
			logData.eventData["reflection1Left"] = leftZoombini.ToDataArcadeString();
			logData.eventData["reflection1Right"] = rightZoombini.ToDataArcadeString();
			logData.eventData["reflection2Left"] = ".";
			logData.eventData["reflection2Right"] = ".";

			// Predicts the second pass by swapping in the next zoombini and shard 4, which holds
			// the second image at rotation 0. Without that zoombini, the second reflection fields
			// stay ".".
			if (_usedZoombinis < _zoombiniControllers.Count)
			{
				leftAttributes[0] = _zoombiniControllers[_usedZoombinis];
				rightAttributes[0] = _rightSecondReflectionShards[4];
				Zoombini leftZoombiniSecondReflection = FilterZoombiniList(leftAttributes);
				Zoombini rightZoombiniSecondReflection = FilterZoombiniList(rightAttributes);

				logData.eventData["reflection2Left"] = leftZoombiniSecondReflection.ToDataArcadeString();
				logData.eventData["reflection2Right"] = rightZoombiniSecondReflection.ToDataArcadeString();
				
			}

			MainController.Instance.DataArcadeLog(logData);
		}

		//Animate the cart to the center
		DoMirrorAnimation(_zoombiniControllers[MirrorMachineController.CartsSent.Count], leftZoombini, rightZoombini);

		//Get the zoombini
		MirrorMachineController.PuzzleZoombinis.Remove(_zoombiniControllers[MirrorMachineController.CartsSent.Count].Data);

		//Reset Variables/shards
		PostSubmit();
	}

	/// <summary>
	/// Locks every shard and marks the puzzle busy until the cart animation's completion callback
	/// in SendCartAndZoombini clears the flag.
	/// </summary>
	protected override void PostSubmit()
	{
		for (int i = 0; i < MirrorMachineController.MirrorShards.Count; i++)
		{
			MirrorMachineController.MirrorShards[i].Draggable = false;
		}

		MirrorMachineController.IsPuzzleBusy = true;

		MirrorMachineController.CrystalController.PlayCrystalSparkle();
	}

	public override void Reset()
	{
		//Send Reflection Reset Log
		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.RELEASE_LEVER);
		MainController.Instance.DataArcadeLog(logData);

		// ConfigureShards can clear this again when no second zoombini remains.
		isFirstRun = true;
		// The platform rotates with SetRightImages called per step, and only when rotation
		// completes are the shards destroyed and rebuilt.
		_rotatingPlatformController.PlayRotate(SetRightImages, 
			() =>
		{
			//Reconfigure Shards
			DestroyShards(ConfigureShards);
		});

		MirrorMachineController.CrystalController.ResetCrystalReflection();
		MirrorMachineController.CrystalController.ReturnCrystal(SparkleAllTheCrystals);
	}

	/// <summary>
	/// The run list is restarted on the first pass or in a single-pass round, so the second pass
	/// appends the second zoombini to the same list.
	/// </summary>
	public override void DoMirrorAnimation(ZoombiniController zmb, Zoombini leftZoombini, Zoombini rightZoombini)
	{
		if (isFirstRun || !shouldShowSecond)
		{
			_zoombinisInRun = new List<ZoombiniController>();
		}

		_zoombinisInRun.Add(zmb);

		//Set Crystal Reflection
		MirrorMachineController.CrystalController.UpdateCrystalReflection(leftZoombini, rightZoombini);

		// Decided once here and captured by both animation callbacks.
		bool isCorrect = Zoombini.CheckAppearanceEquality(leftZoombini, rightZoombini);

		MirrorSoundController.PlayRadiation();
		MirrorMachineController.BeamsController.PlayBigBeamAnimation(
			() => //on Reflected
				{
					if (isCorrect)
					{
						MirrorMachineController.CrystalController.RaiseCrystal();
					}
					else
					{
						MirrorMachineController.CrystalController.LowerCrystal();
					}
				},
			() => //On Complete
				{
					// canReset is false for the first of two passes, so the reset prompt and
					// ANIMATION_END log come only after the last pass.
					SendCartAndZoombini(zmb, isCorrect, !isFirstRun);
					if (isFirstRun)
					{
						isFirstRun = false;
						// The left reflection is cleared before the second pass starts.
						_leftReflectionShard.ClearDataPlatform(null, true);

						StartSecondRun();

					}
				});

		// Logged immediately rather than when the beam animation ends.
		LogMirrorAcceptReject(zmb, leftZoombini, rightZoombini);
	}

	private void StartSecondRun()
	{
		StartCoroutine(DoSecondRun());
	}

	private IEnumerator DoSecondRun()
	{
		// After two seconds the steps chain one inside another: the crystal returns, the next
		// zoombini is queued, the platform rotates, both sides' shards are redistributed, and
		// Submit runs again with the same arrangement.
		yield return new WaitForSeconds(2.0f);

		MirrorMachineController.CrystalController.ReturnCrystal(
			() =>
			{
				QueueNextZoombini(
					() =>
					{
						_rotatingPlatformController.PlayRotate(
							SetRightImages,
							() =>
							{
								_leftDropTargets.RedistributeShards();
								_rightDropTargets.RedistributeShards();
								Submit();
							});
					});
			});
	}

	public override void SendCartAndZoombini(ZoombiniController zmb, bool wasCorrect, bool canReset = true)
	{
		
			if (wasCorrect)
			{
				MirrorSoundController.PlaySuccess();
				MirrorMachineController.SuccessfulZoombinis++;

				MirrorMachineController.PlayZoombiniCheer(false);
				MirrorMachineController.SentZoombiniControllers.Add(zmb);
			}
			else
			{
				MirrorSoundController.PlayFail();
				MirrorMachineController.ReportLostZoombini(zmb.Data);
				// A null entry keeps one SentZoombiniControllers entry per cart, even for a lost
				// zoombini.
				MirrorMachineController.SentZoombiniControllers.Add(null);
			}

			// Computed before the cart is added. With no carts sent, the cart at index 0 is used
			// with frame "position3_1".
			int cartPosition = MirrorMachineController.CartsSent.Count + 1;
			string cartFrame = "position3_" + cartPosition;
			MirrorMachineCartAnimationController cart = MirrorMachineController.CartGenerator.GetCartAtIndex(MirrorMachineController.CartsSent.Count);
			MirrorMachineController.CartsSent.Add(cart);
			CustomZoombiniAnimationSync sync = BuildZoombiniSync(zmb, wasCorrect, cartPosition, "start", cartFrame, cart);

			cart.OnLayerSwitch += () =>
			{
			zmb.SetSortingLayer("Foreground", false);
			zmb.SetSortingOrder(103,false);

			// Only the final pass of a round prompts a reset and sends the ANIMATION_END log.
			if (canReset)
				{
					PromptToResetSwitch();
					List<Zoombini> allLastOutputZoombinis = new List<Zoombini>();
					foreach (ZoombiniController z in _zoombinisInRun)
					{
						allLastOutputZoombinis.Add(z.Data);
					}

					ZMBLogData logData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
					if (_zoombinisInRun.Count > 0)
					{
						ZoombiniController zmb1 = _zoombinisInRun[0];

						logData.eventData["objectID"] = zmb1.Data.ToDataArcadeString();
						// The instance count adds the duplicates of this zoombini among the
						// remaining puzzle zoombinis and among this run's zoombinis.
						int zmbInstance = Zoombini.CountDuplicates(zmb1.Data, MirrorMachineController.PuzzleZoombinis) + Zoombini.CountDuplicates(zmb1.Data, allLastOutputZoombinis);
						logData.eventData["instanceID"] = zmbInstance.ToString();
						logData.eventData["location"] = ((int)ZMBLogLocation.LEVER).ToString();
					}

					if (_zoombinisInRun.Count > 1)
					{
						ZoombiniController zmb2 = _zoombinisInRun[1];

						logData.eventData["objectID2"] = zmb2.Data.ToDataArcadeString();
						int zmbInstance2 = Zoombini.CountDuplicates(zmb2.Data, MirrorMachineController.PuzzleZoombinis) + Zoombini.CountDuplicates(zmb2.Data, allLastOutputZoombinis);
						logData.eventData["instanceID2"] = zmbInstance2.ToString();
						logData.eventData["location2"] = ((int)ZMBLogLocation.LEVER).ToString();
					}
					MainController.Instance.DataArcadeLog(logData);
				}
			};

			cart.OnLayerSwitchFurther += () =>
			{
				zmb.SetSortingLayer("Foreground", false);
				zmb.SetSortingOrder(120, false);
			};
			

			if (!wasCorrect)
			{
				// Only a rejected zoombini plays the hurt sound when it hits the gem.
				cart.OnZMBSmackGem += () =>
				{
					ZoombiniSoundController.PlaySound(zmb, ZoombiniSound.Ouch);
				};
			}
			// The busy flag set in PostSubmit is cleared only when the synced animation completes.
			sync.SyncAndPlay(
				() =>
				{
					zmb.PlayAnimation(ZoombiniAnimations.IDLE_BOP);
					MirrorMachineController.IsPuzzleBusy = false;
				});
	}

	/// <summary>
	/// Lists all four traits, writing RANDOM for the one the shard cycles.
	/// </summary>
	private string GetFilterDescription(MirrorShard shard)
	{
		string ret = string.Empty;

		ret += "Hair: ";
		if (shard.CyclingAttribute == ZoombiniAttributes.HAIR)
			ret += "RANDOM";
		else
			ret += Zoombini.GetTraitName(ZoombiniAttributes.HAIR, shard.Data.hair);

		ret += ", Eyes: ";
		if (shard.CyclingAttribute == ZoombiniAttributes.EYES)
			ret += "RANDOM";
		else
			ret += Zoombini.GetTraitName(ZoombiniAttributes.EYES, shard.Data.eyes);

		ret += ", Nose: ";
		if (shard.CyclingAttribute == ZoombiniAttributes.NOSE)
			ret += "RANDOM";
		else
			ret += Zoombini.GetTraitName(ZoombiniAttributes.NOSE, shard.Data.nose);

		ret += ", Feet: ";
		if (shard.CyclingAttribute == ZoombiniAttributes.FEET)
			ret += "RANDOM";
		else
			ret += Zoombini.GetTraitName(ZoombiniAttributes.FEET, shard.Data.feet);

		return ret;
	}
}
