using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stone a Zoombini stands on. It is powered when it holds a Zoombini and all its parents are
/// powered (a trait stone before it powers only when this Zoombini matches).
/// </summary>
public class StoneRiseConnectionNode : StoneRiseNode {

	private ZoombiniController _zoombini;

	public StoneRiseConnectionNode(Vector2 position) : base(position) {
	}

	public bool HasZoombini {
		get { return _zoombini != null; }
	}

	public ZoombiniController Zoombini {
		get { return _zoombini; }
	}

	public void AssignZoombini(ZoombiniController zc) {
		_zoombini = zc;
	}

	public void RemoveZoombini() {
		_zoombini = null;
	}

	/// <summary>The value of the symbol's trait of the Zoombini on this stone.</summary>
	public int GetZoombiniTraitValue(StoneRiseSymbols symbol) {
		return _zoombini.Data.GetTraitValue(StoneRiseController.GetZoombiniAttributeFromSymbol(symbol));
	}

	internal override bool CanBePowered(HashSet<StoneRiseNode> powered) {
		return HasZoombini && ParentsPowered(powered);
	}
}
