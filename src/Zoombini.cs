using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// One Zoombini: its id, its name index and its four traits (hair, eyes, nose, feet), each a
/// value from 0 to 4, or -1 while not chosen. It also keeps the cohort it last departed with.
/// </summary>
public class Zoombini : ISaveable {
	private const int TRAIT_VALUE_COUNT = 5;

	/// <summary>
	/// Trait value names by [attribute, value]. The feet names pick the feet's animation sets
	/// (e.g. "zmb_PizzaPass_" + name); the other traits have no names of their own.
	/// </summary>
	public static readonly string[,] TRAIT_NAMES = {
		{ "hair1", "hair2", "hair3", "hair4", "hair5" },
		{ "eyes1", "eyes2", "eyes3", "eyes4", "eyes5" },
		{ "nose1", "nose2", "nose3", "nose4", "nose5" },
		{ "wheels", "propeller", "spring", "shoes", "skates" }
	};

	/// <summary>
	/// -1 until the player's created Zoombinis give it one.
	/// </summary>
	public int id = -1;
	public int name_id = -1;
	public int hair = -1;
	public int eyes = -1;
	public int nose = -1;
	public int feet = -1;
	public Module Cohort_Module;
	public int Cohort_Number;

	public int GetTraitValue(ZoombiniAttributes attribute) {
		switch(attribute) {
			case ZoombiniAttributes.HAIR:
				return hair;
			case ZoombiniAttributes.EYES:
				return eyes;
			case ZoombiniAttributes.NOSE:
				return nose;
			case ZoombiniAttributes.FEET:
				return feet;
			default:
				return -1;
		}
	}

	public void SetAttributeValue(ZoombiniAttributes attribute, int value) {
		switch(attribute) {
			case ZoombiniAttributes.HAIR:
				hair = value;
				break;
			case ZoombiniAttributes.EYES:
				eyes = value;
				break;
			case ZoombiniAttributes.NOSE:
				nose = value;
				break;
			case ZoombiniAttributes.FEET:
				feet = value;
				break;
		}
	}

	public bool IsAttributeSet(ZoombiniAttributes attribute) {
		return GetTraitValue(attribute) != -1;
	}

	/// <summary>
	/// Whether all four traits are chosen.
	/// </summary>
	public bool IsComplete() {
		return hair != -1 && eyes != -1 && nose != -1 && feet != -1;
	}

	public Zoombini Clone() {
		return (Zoombini)MemberwiseClone();
	}

	/// <summary>
	/// The site prefix and the cohort number in four digits, e.g. "SR0007", as BreakCamp logs it.
	/// </summary>
	public string GetCohortID() {
		return CohortCounts.GetCohortNamePrefix(Cohort_Module) + Cohort_Number.ToString().PadLeft(4, '0');
	}

	/// <summary>
	/// The four trait values one-based, in attribute order, an unchosen trait as 0: hair 0, eyes 2,
	/// nose 4 and feet 1 give "1352".
	/// </summary>
	public string ToDataArcadeString() {
		return string.Format("{0}{1}{2}{3}", hair + 1, eyes + 1, nose + 1, feet + 1);
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["id"] = new JSONData(id);
		node["name_id"] = new JSONData(name_id);
		node["hair"] = new JSONData(hair);
		node["eyes"] = new JSONData(eyes);
		node["nose"] = new JSONData(nose);
		node["feet"] = new JSONData(feet);
		node["cohortModule"] = new JSONData((int)Cohort_Module);
		node["cohortNumber"] = new JSONData(Cohort_Number);
		return node;
	}

	public void FromJSON(JSONNode input) {
		id = input["id"].AsInt;
		name_id = input["name_id"].AsInt;
		hair = input["hair"].AsInt;
		eyes = input["eyes"].AsInt;
		nose = input["nose"].AsInt;
		feet = input["feet"].AsInt;
		Cohort_Module = (Module)input["cohortModule"].AsInt;
		Cohort_Number = input["cohortNumber"].AsInt;
	}

	/// <summary>
	/// The name of a trait value; "none" for an unchosen one (-1).
	/// </summary>
	public static string GetTraitName(ZoombiniAttributes attribute, int value) {
		return value == -1 ? "none" : TRAIT_NAMES[(int)attribute, value];
	}

	/// <summary>
	/// The next trait value, wrapping from 4 to 0.
	/// </summary>
	public static int GetIncrementedTraitValue(int value) {
		return (value + 1) % TRAIT_VALUE_COUNT;
	}

	/// <summary>
	/// The previous trait value, wrapping from 0 to 4; undoes GetIncrementedTraitValue.
	/// </summary>
	public static int GetDecrementedTraitValue(int value) {
		return (value + TRAIT_VALUE_COUNT - 1) % TRAIT_VALUE_COUNT;
	}

	/// <summary>
	/// One number per look (0 to 624 for complete Zoombinis): the traits as base-5 digits.
	/// </summary>
	public static int EncodeAppearance(Zoombini z) {
		return ((z.hair * TRAIT_VALUE_COUNT + z.eyes) * TRAIT_VALUE_COUNT + z.nose) * TRAIT_VALUE_COUNT + z.feet;
	}

	public static bool CheckAppearanceEquality(Zoombini a, Zoombini b) {
		return a.hair == b.hair && a.eyes == b.eyes && a.nose == b.nose && a.feet == b.feet;
	}

	/// <summary>
	/// How many in the list look like z (z itself counted if it is there): the instance number
	/// that tells identical Zoombinis apart in the log.
	/// </summary>
	public static int CountDuplicates(Zoombini z, IEnumerable<Zoombini> zoombinis) {
		int count = 0;
		foreach(Zoombini other in zoombinis) {
			if(CheckAppearanceEquality(z, other)) {
				count++;
			}
		}
		return count;
	}

	public static int CountDuplicates(Zoombini z, IEnumerable<MultipartBodyController> controllers) {
		List<Zoombini> zoombinis = new List<Zoombini>();
		foreach(MultipartBodyController controller in controllers) {
			zoombinis.Add(controller.Data);
		}
		return CountDuplicates(z, zoombinis);
	}

	/// <summary>
	/// A random trait value (0 to 4) other than the one to exclude (-1 excludes none).
	/// </summary>
	public static int GetRandomZoombiniTrait(int exclude = -1) {
		int value = UnityEngine.Random.Range(0, TRAIT_VALUE_COUNT);
		while(value == exclude) {
			value = UnityEngine.Random.Range(0, TRAIT_VALUE_COUNT);
		}
		return value;
	}

	/// <summary>
	/// A random attribute that is not among those already used.
	/// </summary>
	public static ZoombiniAttributes GetRandomZoombiniAttribute(List<ZoombiniAttributes> used = null) {
		List<ZoombiniAttributes> free = new List<ZoombiniAttributes>();
		for(int i = 0; i < (int)ZoombiniAttributes.NUM_ATTRIBUTES; i++) {
			if(used == null || !used.Contains((ZoombiniAttributes)i)) {
				free.Add((ZoombiniAttributes)i);
			}
		}
		return free.GetRandomElement();
	}

	public static ZoombiniAttributes ChooseRandomZoombiniAttribute() {
		return GetRandomZoombiniAttribute(null);
	}

	/// <summary>
	/// Complete Zoombinis with random names whose looks differ from each other and from those in
	/// existing (may be null). Ids stay -1.
	/// </summary>
	public static List<Zoombini> GenerateRandomSet(int count, List<Zoombini> existing = null) {
		List<Zoombini> taken = existing != null ? new List<Zoombini>(existing) : new List<Zoombini>();
		List<Zoombini> set = new List<Zoombini>();
		while(set.Count < count) {
			Zoombini z = new Zoombini();
			for(int i = 0; i < (int)ZoombiniAttributes.NUM_ATTRIBUTES; i++) {
				z.SetAttributeValue((ZoombiniAttributes)i, GetRandomZoombiniTrait());
			}
			if(CountDuplicates(z, taken) == 0) {
				z.name_id = DataManager.Instance.names.GetRandomIndex();
				taken.Add(z);
				set.Add(z);
			}
		}
		return set;
	}

	/// <summary>
	/// The party for a practice-mode puzzle: a random set that is not saved.
	/// </summary>
	public static List<Zoombini> GenerateRandomSetFreeplay(int count) {
		return GenerateRandomSet(count, null);
	}

	/// <summary>
	/// The object ids of the Zoombinis, comma-separated.
	/// </summary>
	public static string GetListAsString(List<Zoombini> zoombinis) {
		List<string> ids = new List<string>();
		foreach(Zoombini z in zoombinis) {
			ids.Add(z.ToDataArcadeString());
		}
		return string.Join(",", ids);
	}

	/// <summary>
	/// E.g. "Hair: hair2, Eyes: eyes1, Nose: nose5, Feet: spring".
	/// </summary>
	public static string GetZoombiniDescription(Zoombini z) {
		return "Hair: " + GetTraitName(ZoombiniAttributes.HAIR, z.hair) + ", Eyes: " + GetTraitName(ZoombiniAttributes.EYES, z.eyes)
			+ ", Nose: " + GetTraitName(ZoombiniAttributes.NOSE, z.nose) + ", Feet: " + GetTraitName(ZoombiniAttributes.FEET, z.feet);
	}

	/// <summary>
	/// The reason two looks differ, as the log gives it: "Mismatch" when they match,
	/// "Mismatch_NOSE_ONLY" for one trait, else the traits joined by "_AND_" (or "_OR_").
	/// </summary>
	public static string GetMismatchString(Zoombini a, Zoombini b, bool joinWithOr) {
		List<string> differences = new List<string>();
		for(int i = 0; i < (int)ZoombiniAttributes.NUM_ATTRIBUTES; i++) {
			ZoombiniAttributes attribute = (ZoombiniAttributes)i;
			if(a.GetTraitValue(attribute) != b.GetTraitValue(attribute)) {
				differences.Add(attribute.ToString());
			}
		}
		if(differences.Count == 0) {
			return "Mismatch";
		}
		if(differences.Count == 1) {
			return "Mismatch_" + differences[0] + "_ONLY";
		}
		return "Mismatch_" + string.Join(joinWithOr ? "_OR_" : "_AND_", differences);
	}
}
