/// <summary>
/// Two pairs that share a Zoombini: the shared one sits between the other two, linked to each by
/// the attribute of its pair.
/// </summary>
public class ZoombiniSimilarityTrio {

	public ZoombiniSimilarityPair _pairA;
	public ZoombiniSimilarityPair _pairB;

	public ZoombiniSimilarityTrio(ZoombiniSimilarityPair pairA, ZoombiniSimilarityPair pairB) {
		_pairA = pairA;
		_pairB = pairB;
	}
}
