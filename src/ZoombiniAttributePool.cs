using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of Zoombinis and the traits they hold, from which a puzzle picks the traits its tiles
/// react to. A trait is "present" when someone in the set holds it and it was not removed with
/// RemoveAttributeInfo, "absent" when nobody holds it. Filter, Isolate and RemoveZoombini give new
/// pools; RemoveAttributeInfo and Add change this one. A failed pick returns (-1, -1).
/// </summary>
public class ZoombiniAttributePool {
	private const int TRAIT_VALUE_COUNT = 5;

	private List<Zoombini> _zoombinis;
	private List<AttributeInfo> _removed = new List<AttributeInfo>();

	public ZoombiniAttributePool(List<Zoombini> zoombinis) {
		_zoombinis = new List<Zoombini>(zoombinis);
	}

	public ZoombiniAttributePool(ZoombiniAttributePool other) {
		_zoombinis = new List<Zoombini>(other._zoombinis);
		_removed = new List<AttributeInfo>(other._removed);
	}

	/// <summary>The number of Zoombinis in the set.</summary>
	public int SetTotal {
		get { return _zoombinis.Count; }
	}

	/// <summary>The number of present traits.</summary>
	public int TraitTotal {
		get { return Candidates(null).Count; }
	}

	/// <summary>The number of traits nobody in the set holds.</summary>
	public int AbsentTotal {
		get { return AbsentTraits().Count; }
	}

	/// <summary>Holders of a present trait, or -1 for a trait that is not present.</summary>
	public int GetSetCount(AttributeInfo info) {
		if(!Candidates(null).Contains(info)) {
			return -1;
		}
		return GetTraitOccurances(info.attributeValue, info.traitValue);
	}

	public int GetTraitOccurances(int attributeValue, int traitValue) {
		return GetZoombinisWithTrait(new AttributeInfo(attributeValue, traitValue)).Count;
	}

	public List<Zoombini> GetZoombinis() {
		return new List<Zoombini>(_zoombinis);
	}

	public List<Zoombini> GetZoombinisWithTrait(AttributeInfo info) {
		return _zoombinis.FindAll(z => z.GetTraitValue((ZoombiniAttributes)info.attributeValue) == info.traitValue);
	}

	public Zoombini GetRandomZoombini() {
		return _zoombinis[Random.Range(0, _zoombinis.Count)];
	}

	/// <summary>The present trait whose holder count is nearest the pivot count (ties at random).</summary>
	public AttributeInfo GetPivotInfo(float pivot) {
		return Pick(Candidates(null), info => Mathf.Abs(GetTraitOccurances(info.attributeValue, info.traitValue) - pivot));
	}

	/// <summary>
	/// The present trait with the fewest holders (ties at random); given a Zoombini, the one of
	/// its own four traits (not removed) that the fewest in the set share, which may be none.
	/// </summary>
	public AttributeInfo GetLeastCommonTrait(Zoombini zoombini = null) {
		return Pick(Candidates(zoombini), info => GetTraitOccurances(info.attributeValue, info.traitValue));
	}

	/// <summary>A random present trait; given a Zoombini, a random one of its own traits (not removed).</summary>
	public AttributeInfo GetRandomTrait(Zoombini zoombini = null) {
		return Pick(Candidates(zoombini), info => 0f);
	}

	public AttributeInfo GetRandomAbsentTrait() {
		return Pick(AbsentTraits(), info => 0f);
	}

	/// <summary>Any of the traits a Zoombini can have.</summary>
	public static AttributeInfo GetRandomPossibleTrait() {
		return new AttributeInfo((int)Zoombini.ChooseRandomZoombiniAttribute(), Zoombini.GetRandomZoombiniTrait());
	}

	public void RemoveAttributeInfo(AttributeInfo info) {
		_removed.Add(info);
	}

	public void Add(Zoombini zoombini) {
		_zoombinis.Add(zoombini);
	}

	/// <summary>A pool of those who lack the trait.</summary>
	public ZoombiniAttributePool Filter(AttributeInfo info) {
		return RemoveZoombini(GetZoombinisWithTrait(info));
	}

	/// <summary>A pool of those who hold the trait.</summary>
	public ZoombiniAttributePool Isolate(AttributeInfo info) {
		return new ZoombiniAttributePool(GetZoombinisWithTrait(info));
	}

	public ZoombiniAttributePool RemoveZoombini(Zoombini zoombini) {
		return RemoveZoombini(new List<Zoombini> { zoombini });
	}

	public ZoombiniAttributePool RemoveZoombini(List<Zoombini> zoombinis) {
		return new ZoombiniAttributePool(_zoombinis.FindAll(z => !zoombinis.Contains(z)));
	}

	/// <summary>The traits held in the set (or the Zoombini's own traits) that were not removed.</summary>
	private List<AttributeInfo> Candidates(Zoombini zoombini) {
		List<AttributeInfo> traits = new List<AttributeInfo>();
		foreach(Zoombini z in zoombini != null ? new List<Zoombini> { zoombini } : _zoombinis) {
			for(int a = 0; a < (int)ZoombiniAttributes.NUM_ATTRIBUTES; a++) {
				AttributeInfo info = new AttributeInfo(a, z.GetTraitValue((ZoombiniAttributes)a));
				if(!traits.Contains(info) && !_removed.Contains(info)) {
					traits.Add(info);
				}
			}
		}
		return traits;
	}

	private List<AttributeInfo> AbsentTraits() {
		List<AttributeInfo> absent = new List<AttributeInfo>();
		for(int a = 0; a < (int)ZoombiniAttributes.NUM_ATTRIBUTES; a++) {
			for(int t = 0; t < TRAIT_VALUE_COUNT; t++) {
				if(GetTraitOccurances(a, t) == 0) {
					absent.Add(new AttributeInfo(a, t));
				}
			}
		}
		return absent;
	}

	/// <summary>A random one of the traits with the lowest score, or (-1, -1) when there are none.</summary>
	private static AttributeInfo Pick(List<AttributeInfo> traits, System.Func<AttributeInfo, float> score) {
		if(traits.Count == 0) {
			return new AttributeInfo(-1, -1);
		}
		float best = float.MaxValue;
		List<AttributeInfo> bestTraits = new List<AttributeInfo>();
		foreach(AttributeInfo info in traits) {
			float s = score(info);
			if(s < best) {
				best = s;
				bestTraits.Clear();
			}
			if(s == best) {
				bestTraits.Add(info);
			}
		}
		return bestTraits[Random.Range(0, bestTraits.Count)];
	}
}
