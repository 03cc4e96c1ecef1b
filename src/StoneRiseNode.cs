using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stone of the Stone Rise puzzle at a grid position (column, row), on the grid's tile there.
/// Stones are linked parent to child, from the root at the right edge toward the left; power flows
/// from the roots along the links (StoneRiseGrid.TraverseNodes). A plain stone holds no Zoombini:
/// an always active one is powered by itself, an always empty one passes on the power of its
/// parents, any other is an inactive stone.
/// </summary>
public class StoneRiseNode {

	private Vector2 _position;
	private StoneRiseTile _tile;
	private List<StoneRiseNode> _children = new List<StoneRiseNode>();
	private List<StoneRiseNode> _parents = new List<StoneRiseNode>();
	private bool _alwaysActive;
	private bool _alwaysEmpty;

	public StoneRiseNode(Vector2 position) {
		_position = position;
		_tile = StoneRiseGrid.Instance.GetTile(position);
		StoneRiseGrid.Instance.PlaceNode(this);
	}

	public Vector2 Position {
		get { return _position; }
	}

	public StoneRiseTile Tile {
		get { return _tile; }
	}

	/// <summary>A copy: the caller may add to it.</summary>
	public List<StoneRiseNode> Children {
		get { return new List<StoneRiseNode>(_children); }
	}

	/// <summary>A copy: the caller may add to it.</summary>
	public List<StoneRiseNode> Parents {
		get { return new List<StoneRiseNode>(_parents); }
	}

	/// <summary>Whether power reached this stone at the last traversal of the grid.</summary>
	public bool Powered { get; internal set; }

	/// <summary>Links node as a child of this one; the direction is where it lies from this stone.</summary>
	public void AddConnection(StoneRiseConnection direction, StoneRiseNode node) {
		_children.Add(node);
		node._parents.Add(this);
	}

	public void SetAlwaysActive() {
		_alwaysActive = true;
	}

	public void SetAlwaysEmpty() {
		_alwaysEmpty = true;
	}

	/// <summary>Whether this stone takes power, given the stones powered so far.</summary>
	internal virtual bool CanBePowered(HashSet<StoneRiseNode> powered) {
		return _alwaysActive || (_alwaysEmpty && ParentsPowered(powered));
	}

	/// <summary>A stone with parents takes power only when all of them have it (a join needs both branches).</summary>
	protected bool ParentsPowered(HashSet<StoneRiseNode> powered) {
		return _parents.Count > 0 && _parents.TrueForAll(powered.Contains);
	}

	/// <summary>Every neighbour of this stone, parents and children.</summary>
	protected List<StoneRiseNode> Neighbours() {
		List<StoneRiseNode> nodes = Children;
		nodes.AddRange(_parents);
		return nodes;
	}
}
