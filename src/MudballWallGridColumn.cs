/*
 * Keeps a column's tiles, collected from child objects at Start, and hides them or picks one at
 * random.
 */
using UnityEngine;
using System.Collections.Generic;

public class MudballWallGridColumn : MonoBehaviour
{
	private List<MudballWallTile>		_tiles;

	protected void Start ()
	{
		_tiles = new List<MudballWallTile> ();
		_tiles.AddRange (gameObject.GetComponentsInChildren<MudballWallTile> ());
	}
	
	public void HideColumn()
	{
		foreach (MudballWallTile tile in _tiles)
		{
			tile.ImageEnabled = false;
		}
	}
	
	public MudballWallTile GetRandomTile()
	{
		// A single random pick: it returns null if that tile's image is showing, with no retry.
		int tileIndex = Random.Range(0, _tiles.Count);
		MudballWallTile tile = _tiles[tileIndex];
		if (!tile.ImageEnabled)
			return tile;
		return null;
	}

	public MudballWallTile GetTile(int columnIndex)
	{
		// The index follows the order of the child components.
		return _tiles[columnIndex];
	}
}
