using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of Stone Rise tiles (its children, each at its grid position) and the puzzle's stones
/// laid out on it. Power enters at the roots (the stones at the right edge, where the stair leads
/// out) and flows along the links to every stone that takes it (see the node types). The Zoombinis
/// on powered stones are the ones who can leave.
/// </summary>
public class StoneRiseGrid : MonoBehaviour {

	private const float RISE_HEIGHT = 40.0f;
	private const float RISE_SECONDS = 0.75f;

	// Where a Zoombini stands on a tile: the controller places it 20 units below the tile's centre.
	private static readonly Vector3 STANDING_OFFSET = new Vector3(0.0f, -20.0f, 0.0f);

	private static StoneRiseGrid _instance;
	public static StoneRiseGrid Instance {
		get { return _instance; }
	}

	private Dictionary<Vector2, StoneRiseTile> _tiles = new Dictionary<Vector2, StoneRiseTile>();
	private Dictionary<Vector2, StoneRiseNode> _nodes = new Dictionary<Vector2, StoneRiseNode>();
	private List<StoneRiseNode> _roots = new List<StoneRiseNode>();

	private void Awake() {
		_instance = this;
		foreach(StoneRiseTile tile in GetComponentsInChildren<StoneRiseTile>()) {
			_tiles[tile.GetTilePosition()] = tile;
		}
	}

	private void OnDestroy() {
		_instance = null;
	}

	/// <summary>The tile at the grid position, null off the grid.</summary>
	public StoneRiseTile GetTile(Vector2 position) {
		StoneRiseTile tile;
		_tiles.TryGetValue(position, out tile);
		return tile;
	}

	/// <summary>A new stone takes its position (a later one laid on the same spot replaces it there).</summary>
	internal void PlaceNode(StoneRiseNode node) {
		_nodes[node.Position] = node;
	}

	public static StoneRiseNode GetNodeAt(Vector2 position) {
		StoneRiseNode node;
		_instance._nodes.TryGetValue(position, out node);
		return node;
	}

	public static void AddRootNode(StoneRiseNode node) {
		_instance._roots.Add(node);
	}

	/// <summary>
	/// Works out which stones are powered: from the roots, power spreads to each stone that takes it
	/// until no more do. A Zoombini stone that gains or loses power changes the powered count.
	/// </summary>
	public static void TraverseNodes() {
		List<StoneRiseNode> nodes = _instance.ReachableNodes();
		HashSet<StoneRiseNode> powered = new HashSet<StoneRiseNode>(_instance._roots);
		bool spread = true;
		while(spread) {
			spread = false;
			foreach(StoneRiseNode node in nodes) {
				if(!powered.Contains(node) && node.CanBePowered(powered)) {
					powered.Add(node);
					spread = true;
				}
			}
		}
		foreach(StoneRiseNode node in nodes) {
			bool on = powered.Contains(node);
			if(node.Powered != on) {
				node.Powered = on;
				if(node is StoneRiseConnectionNode) {
					StoneRiseController.AdjustPoweredTileCount(on ? 1 : -1);
					if(on) {
						StoneRiseController.PlayPowerOnSound();
					}
					else {
						StoneRiseController.PlayPoweredOffSound();
					}
				}
			}
		}
	}

	public static List<ZoombiniController> GetPoweredZoombinis() {
		List<ZoombiniController> zoombinis = new List<ZoombiniController>();
		foreach(StoneRiseNode node in _instance.ReachableNodes()) {
			if(node is StoneRiseConnectionNode && node.Powered) {
				zoombinis.Add((node as StoneRiseConnectionNode).Zoombini);
			}
		}
		return zoombinis;
	}

	/// <summary>The powered stones rise like a stair, with the Zoombinis on them.</summary>
	public static void RaisePoweredNodes() {
		foreach(StoneRiseNode node in _instance.ReachableNodes()) {
			if(node.Powered && node.Tile != null) {
				node.Tile.Raise(RISE_HEIGHT, RISE_SECONDS);
				if(node is StoneRiseConnectionNode) {
					GameObject zoombini = (node as StoneRiseConnectionNode).Zoombini.gameObject;
					iTween.MoveTo(zoombini, iTween.Hash("position", zoombini.transform.position + new Vector3(0.0f, RISE_HEIGHT, 0.0f), "time", RISE_SECONDS));
				}
			}
		}
	}

	/// <summary>The way out from the stone: where a Zoombini stands on it and on each powered stone back to its root.</summary>
	public static List<Vector3> CalculateExit(StoneRiseConnectionNode node) {
		List<Vector3> path = new List<Vector3>();
		for(StoneRiseNode step = node; step != null; step = step.Parents.Find(parent => parent.Powered)) {
			if(step.Tile != null) {
				path.Add(step.Tile.transform.position + STANDING_OFFSET);
			}
		}
		return path;
	}

	/// <summary>Every stone linked from the roots.</summary>
	private List<StoneRiseNode> ReachableNodes() {
		List<StoneRiseNode> nodes = new List<StoneRiseNode>(_roots);
		for(int i = 0; i < nodes.Count; i++) {
			foreach(StoneRiseNode child in nodes[i].Children) {
				if(!nodes.Contains(child)) {
					nodes.Add(child);
				}
			}
		}
		return nodes;
	}
}
