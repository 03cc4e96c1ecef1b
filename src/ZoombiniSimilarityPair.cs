/// <summary>
/// Two Zoombinis and the attribute they share (NONE when they share none; then _zoombiniB may be
/// null: _zoombiniA found no partner).
/// </summary>
public class ZoombiniSimilarityPair {

	public ZoombiniController _zoombiniA;
	public ZoombiniController _zoombiniB;
	public ZoombiniAttributes _commonAttribute;

	public ZoombiniSimilarityPair(ZoombiniController zoombiniA, ZoombiniController zoombiniB, ZoombiniAttributes commonAttribute) {
		_zoombiniA = zoombiniA;
		_zoombiniB = zoombiniB;
		_commonAttribute = commonAttribute;
	}
}
