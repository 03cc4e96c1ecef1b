using System.Collections.Generic;

/// <summary>
/// One Fleen: like a Zoombini it has an id and four traits, each a value from 0 to 4, but it shows
/// them its own way (its own part names). Fleens mirrors each Zoombini with a Fleen whose traits
/// are the Zoombini's, mapped through the level's trait and value maps.
/// </summary>
public class Fleen : Zoombini {

	/// <summary>
	/// Trait value names by [trait, value]. The legs names pick the Fleen's animation sets
	/// ("fleens_custom_" + name); the others name the parts of its look.
	/// </summary>
	public static new readonly string[,] TRAIT_NAMES = {
		{ "fleenHair1", "fleenHair2", "fleenHair3", "fleenHair4", "fleenHair5" },
		{ "fleenEyes1", "fleenEyes2", "fleenEyes3", "fleenEyes4", "fleenEyes5" },
		{ "fleenNose1", "fleenNose2", "fleenNose3", "fleenNose4", "fleenNose5" },
		{ "bouncyLegs", "squishyLegs", "roboLegs", "heavyLegs", "motorLegs" }
	};

	/// <summary>Sets the trait given by its index (ZoombiniAttributes order) to the value.</summary>
	public void SetTraitByInt(int trait, int value) {
		SetAttributeValue((ZoombiniAttributes)trait, value);
	}

	/// <summary>The Fleen's look as its part names, e.g. "fleenHair2_fleenEyes1_fleenNose5_roboLegs".</summary>
	public string encode() {
		List<string> parts = new List<string>();
		for(int i = 0; i < (int)ZoombiniAttributes.NUM_ATTRIBUTES; i++) {
			parts.Add(TRAIT_NAMES[i, GetTraitValue((ZoombiniAttributes)i)]);
		}
		return string.Join("_", parts);
	}

	/// <summary>How many Fleens in the list look like f: the instance number of the log.</summary>
	public static int CountFleenDuplicates(Fleen f, List<Fleen> fleens) {
		return CountDuplicates(f, fleens);
	}
}
