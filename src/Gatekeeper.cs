using System.Collections.Generic;

/// <summary>
/// The rule of one gate (a bridge's face, a troll): the criteria it is given, each a trait value of
/// an attribute. A Zoombini has the criteria when it has any one of them. The controller is the gate
/// that rejects the Zoombinis with the criteria (it is "allergic" to them); the other gate takes
/// only those, so each Zoombini is taken by one gate of a pair.
/// </summary>
public class Gatekeeper {

	private List<ZoombiniAttribute> _attributes = new List<ZoombiniAttribute>();

	public bool Controller { get; set; }

	/// <summary>A gate that rejects every Zoombini, whatever its criteria.</summary>
	public bool RejectAll { get; set; }

	public void AddAttribute(ZoombiniAttribute attribute) {
		_attributes.Add(attribute);
	}

	public bool CheckZoombini(Zoombini z) {
		return !RejectAll && _attributes.Exists(a => Matches(z, a)) != Controller;
	}

	/// <summary>
	/// Why the gate rejects z, as the log gives it: the attributes of the criteria it has (controller)
	/// or lacks (the other gate), e.g. "Mismatch_NOSE_ONLY" or "Mismatch_HAIR_AND_FEET".
	/// </summary>
	public string GetMismatchString(Zoombini z) {
		if(RejectAll) {
			return "Mismatch_ALL";
		}
		List<string> reasons = new List<string>();
		foreach(ZoombiniAttribute a in _attributes) {
			string name = ((ZoombiniAttributes)a.attributeValue).ToString();
			if(Matches(z, a) == Controller && !reasons.Contains(name)) {
				reasons.Add(name);
			}
		}
		if(reasons.Count == 0) {
			return "Mismatch";
		}
		return "Mismatch_" + string.Join("_AND_", reasons) + (reasons.Count == 1 ? "_ONLY" : "");
	}

	private static bool Matches(Zoombini z, ZoombiniAttribute a) {
		return z.GetTraitValue((ZoombiniAttributes)a.attributeValue) == a.traitValue;
	}
}
