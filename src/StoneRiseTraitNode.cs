using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stone showing a trait symbol between Zoombini stones. Its rule: the Zoombinis on the stones it
/// links have the same value of that trait. It is powered when its parents are, every Zoombini
/// stone it links holds a Zoombini and they all follow the rule.
/// </summary>
public class StoneRiseTraitNode : StoneRiseNode {

	private StoneRiseSymbols _symbol;

	public StoneRiseTraitNode(StoneRiseSymbols symbol, Vector2 position) : base(position) {
		_symbol = symbol;
	}

	public StoneRiseSymbols Symbol {
		get { return _symbol; }
	}

	internal override bool CanBePowered(HashSet<StoneRiseNode> powered) {
		if(!ParentsPowered(powered)) {
			return false;
		}
		int value = -1;
		foreach(StoneRiseNode node in Neighbours()) {
			StoneRiseConnectionNode cn = node as StoneRiseConnectionNode;
			if(cn == null) {
				continue;
			}
			if(!cn.HasZoombini || (value != -1 && cn.GetZoombiniTraitValue(_symbol) != value)) {
				return false;
			}
			value = cn.GetZoombiniTraitValue(_symbol);
		}
		return true;
	}
}
