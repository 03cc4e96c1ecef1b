/// <summary>
/// One trait value of one attribute, e.g. NOSE value 2: a criterion that a gatekeeper checks.
/// </summary>
public class ZoombiniAttribute {
	/// <summary>
	/// The attribute, as an int of ZoombiniAttributes.
	/// </summary>
	public int attributeValue;
	public int traitValue;

	public ZoombiniAttribute(int attributeValue, int traitValue) {
		this.attributeValue = attributeValue;
		this.traitValue = traitValue;
	}

	/// <summary>
	/// E.g. "NOSE_3": the attribute and the one-based value.
	/// </summary>
	public string ToDataArcadeString() {
		return (ZoombiniAttributes)attributeValue + "_" + (traitValue + 1);
	}

	public override string ToString() {
		return (ZoombiniAttributes)attributeValue + ": " + Zoombini.GetTraitName((ZoombiniAttributes)attributeValue, traitValue);
	}
}
