/*
 * Holds a level's solution algorithm and its tile records; AddTile and RemoveTile grow or shrink
 * the list at its end and create the list when it is null.
 */
using UnityEngine;
using System.Collections.Generic;


public class BubblewonderAbyssGridData : ScriptableObject
{
	public BubblewonderAbyssAlgorithm _solutionAlgorithm;
	public List<BubblewonderAbyssTileData> _tiles;

	public void AddTile()
	{
		if(_tiles == null)
		{
			_tiles = new List<BubblewonderAbyssTileData>();
		}

		_tiles.Add(new BubblewonderAbyssTileData());
	}

	public void RemoveTile()
	{
		if(_tiles == null)
		{
			_tiles = new List<BubblewonderAbyssTileData>();
		}

		if(_tiles.Count > 0)
		{
			_tiles.RemoveAt(_tiles.Count - 1);
		}
	}
}
