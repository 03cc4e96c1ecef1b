using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Which Zoombinis of a set share a trait, for laying out the Stone Rise puzzle. A Zoombini's
/// connections are the others still in the map that share at least one trait value with it; a
/// Zoombini leaves the map once the layout has placed it. Zoombinis given priority (the singles of
/// an earlier try) count as the least, or the most, connected before all others.
/// </summary>
public class ZoombiniSimilarityMap {

	private List<ZoombiniController> _zoombinis;
	private List<ZoombiniController> _leastConnectedFirst = new List<ZoombiniController>();
	private List<ZoombiniController> _mostConnectedFirst = new List<ZoombiniController>();

	public ZoombiniSimilarityMap(List<ZoombiniController> zoombinis) {
		_zoombinis = new List<ZoombiniController>(zoombinis);
	}

	public ZoombiniSimilarityMap(ZoombiniSimilarityMap other) : this(other._zoombinis) {
		_leastConnectedFirst.AddRange(other._leastConnectedFirst);
		_mostConnectedFirst.AddRange(other._mostConnectedFirst);
	}

	public void PrioritizeZoombinisAsLeastConnected(List<ZoombiniController> zoombinis) {
		_leastConnectedFirst.AddRange(zoombinis);
	}

	public void PrioritizeZoombinisAsMostConnected(List<ZoombiniController> zoombinis) {
		_mostConnectedFirst.AddRange(zoombinis);
	}

	public bool HasZoombinisRemaining() {
		return _zoombinis.Count > 0;
	}

	public List<ZoombiniController> GetZoombiniControllers() {
		return new List<ZoombiniController>(_zoombinis);
	}

	public void RemoveZoombini(ZoombiniController zc) {
		_zoombinis.Remove(zc);
		_leastConnectedFirst.Remove(zc);
		_mostConnectedFirst.Remove(zc);
	}

	/// <summary>Whether any two Zoombinis left share a trait.</summary>
	public bool MoreSimilaritiesExist() {
		return _zoombinis.Exists(zc => CountConnections(zc) > 0);
	}

	/// <summary>
	/// Takes the least connected Zoombini out of the map together with its least connected match;
	/// with no match it comes out alone, in a pair whose attribute is NONE.
	/// </summary>
	public ZoombiniSimilarityPair GetLeastConnectedPair() {
		ZoombiniSimilarityPair pair = GetMatchWithLeastConnections(Ranked(false)[0]);
		RemoveZoombini(pair._zoombiniA);
		RemoveZoombini(pair._zoombiniB);
		return pair;
	}

	public ZoombiniController GetMostConnectedZoombini() {
		return Ranked(true)[0];
	}

	public ZoombiniController GetSecondMostConnectedZoombini() {
		return Ranked(true)[1];
	}

	public ZoombiniSimilarityPair GetMatchWithLeastConnections(ZoombiniController zc) {
		return Match(zc, null, false);
	}

	/// <summary>The best connected Zoombini that shares a trait with zc, leaving out zc and excluded.</summary>
	public ZoombiniSimilarityPair GetMatchWithMostConnections(ZoombiniController zc, ZoombiniController excluded = null) {
		return Match(zc, excluded, true);
	}

	/// <summary>The Zoombinis left, other than a and b, that share a trait with a and one with b.</summary>
	public List<ZoombiniController> FindMatchesInCommon(ZoombiniController a, ZoombiniController b) {
		return _zoombinis.FindAll(zc => zc != a && zc != b && SharedAttributes(zc, a).Count > 0 && SharedAttributes(zc, b).Count > 0);
	}

	/// <summary>
	/// The least connected of the matches (the better connected stay free for other branches), as
	/// its pair with a (_pairA) and its pair with b (_pairB).
	/// </summary>
	public ZoombiniSimilarityTrio DetermineBestMatchInCommon(ZoombiniController a, ZoombiniController b, List<ZoombiniController> matches) {
		ZoombiniController best = matches.OrderBy(CountConnections).First();
		return new ZoombiniSimilarityTrio(Pair(a, best), Pair(b, best));
	}

	private ZoombiniSimilarityPair Match(ZoombiniController zc, ZoombiniController excluded, bool most) {
		IEnumerable<ZoombiniController> matches = _zoombinis.Where(other => other != zc && other != excluded && SharedAttributes(zc, other).Count > 0);
		ZoombiniController best = (most ? matches.OrderByDescending(CountConnections) : matches.OrderBy(CountConnections)).FirstOrDefault();
		return best == null ? new ZoombiniSimilarityPair(zc, null, ZoombiniAttributes.NONE) : Pair(zc, best);
	}

	/// <summary>The Zoombinis left, those given priority first, then by connections (most or fewest first).</summary>
	private List<ZoombiniController> Ranked(bool most) {
		List<ZoombiniController> first = most ? _mostConnectedFirst : _leastConnectedFirst;
		IEnumerable<ZoombiniController> rest = _zoombinis.Where(zc => !first.Contains(zc));
		return first.Concat(most ? rest.OrderByDescending(CountConnections) : rest.OrderBy(CountConnections)).ToList();
	}

	private int CountConnections(ZoombiniController zc) {
		return _zoombinis.Count(other => other != zc && SharedAttributes(zc, other).Count > 0);
	}

	/// <summary>A pair linked by one of the attributes the two share, picked at random.</summary>
	private static ZoombiniSimilarityPair Pair(ZoombiniController a, ZoombiniController b) {
		return new ZoombiniSimilarityPair(a, b, SharedAttributes(a, b).GetRandomElement());
	}

	private static List<ZoombiniAttributes> SharedAttributes(ZoombiniController a, ZoombiniController b) {
		List<ZoombiniAttributes> shared = new List<ZoombiniAttributes>();
		for(ZoombiniAttributes attribute = ZoombiniAttributes.HAIR; attribute < ZoombiniAttributes.NUM_ATTRIBUTES; attribute++) {
			if(a.Data.GetTraitValue(attribute) == b.Data.GetTraitValue(attribute)) {
				shared.Add(attribute);
			}
		}
		return shared;
	}
}
