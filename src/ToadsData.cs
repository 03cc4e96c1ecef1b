/*
 * Stores puzzle layouts as 12 by 12 integer grids, sorted into lily, flower and color lists that a
 * ScriptableObject asset can hold. Each grid keeps two flat arrays of 144 cells, one of tile
 * values and one of crab start values, indexed row by row as y * 12 + x. The flip and rotate
 * methods transform both arrays the same way, so tiles and crab starts stay aligned. The swap and
 * randomize methods change only the tile array.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Asset wrapper whose only data is the serialized grid collection.
/// </summary>
public class ToadsData : ScriptableObject
{
    public ToadsTileGridCollection gridCollection;

}

/// <summary>
/// The three lists may be null after deserialization, so the add and remove methods check for null
/// before using them.
/// </summary>
[System.Serializable]
public class ToadsTileGridCollection
{
    public List<ToadsTileGrid> _lilyGridCollection;
    public List<ToadsTileGrid> _flowerGridCollection;
    public List<ToadsTileGrid> _colorGridCollection;

    /// <summary>
    /// The list is created on the first add, so a collection with no lily grids can stay null until
    /// then. The same pattern is used for flower and color grids.
    /// </summary>
    public void AddLilyGrid(ToadsTileGrid grid)
    {
        if (_lilyGridCollection == null)
            _lilyGridCollection = new List<ToadsTileGrid>();
        _lilyGridCollection.Add(grid);
    }

    public void AddFlowerGrid(ToadsTileGrid grid)
    {
        if (_flowerGridCollection == null)
            _flowerGridCollection = new List<ToadsTileGrid>();
        _flowerGridCollection.Add(grid);
    }

    public void AddColorGrid(ToadsTileGrid grid)
    {
        if (_colorGridCollection == null)
            _colorGridCollection = new List<ToadsTileGrid>();
        _colorGridCollection.Add(grid);
    }

    /// <summary>
    /// A null list or a grid that is not in it is ignored. Only the first matching entry is
    /// removed.
    /// </summary>
    public void RemoveLilyGrid(ToadsTileGrid grid)
    {
        if (_lilyGridCollection != null && _lilyGridCollection.Contains(grid))
            _lilyGridCollection.Remove(grid);
    }

    public void RemoveFlowerGrid(ToadsTileGrid grid)
    {
        if (_flowerGridCollection != null && _flowerGridCollection.Contains(grid))
            _flowerGridCollection.Remove(grid);
    }

    public void RemoveColorGrid(ToadsTileGrid grid)
    {
        if (_colorGridCollection != null && _colorGridCollection.Contains(grid))
            _colorGridCollection.Remove(grid);
    }
}

[System.Serializable]
public class ToadsTileGrid
{
    public int[] _tiles;
    public int[] _crabStartLocations;

    public ToadsTileGrid()
    {
        _tiles = new int[12 * 12];
        _crabStartLocations = new int[12 * 12];
    }

    /// <summary>
    /// The crab array is copied only when it has exactly 144 entries; otherwise the clone gets an
    /// all-zero crab array.
    /// </summary>
    public ToadsTileGrid Clone()
    {
        int[] newTiles = new int[12 * 12];
        System.Array.Copy(_tiles, newTiles, 12 * 12);
        int[] newCrabs = new int[12 * 12];
        if (_crabStartLocations != null && _crabStartLocations.Length == 12 * 12)
        {
            System.Array.Copy(_crabStartLocations, newCrabs, 12 * 12);
        }
        ToadsTileGrid newGrid = new ToadsTileGrid
        {
            _tiles = newTiles,
            _crabStartLocations = newCrabs
        };

        return newGrid;
    }

    /// <summary>
    /// Each pass fills a temporary array and then copies it back, because writing in place would
    /// overwrite cells that are still needed. Row y takes old row 11 - y, so index 2 (x 2, y 0)
    /// reads from index 134.
    /// </summary>
    public void FlipVertical()
    {
        int[] tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + x] = _tiles[12 * (12 - 1 - y) + x];
            }
        }
        System.Array.Copy(tempTiles, _tiles, 12 * 12);

        tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + x] = _crabStartLocations[12 * (12 - 1 - y) + x];
            }
        }
        System.Array.Copy(tempTiles, _crabStartLocations, 12 * 12);
    }

    /// <summary>
    /// Mirrors each row, so the cell at x moves to 11 - x within the same row. For example, index 0
    /// moves to index 11.
    /// </summary>
    public void FlipHorizontal()
    {
        int[] tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + (12 - x - 1)] = _tiles[y * 12 + x];
            }
        }
        System.Array.Copy(tempTiles, _tiles, 12 * 12);

        tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + (12 - x - 1)] = _crabStartLocations[y * 12 + x];
            }
        }
        System.Array.Copy(tempTiles, _crabStartLocations, 12 * 12);
    }

    /// <summary>
    /// New cell (x, y) takes old cell (y, 11 - x). For example, new (0, 0) reads old index 132, and
    /// old (0, 0) ends up at (11, 0).
    /// </summary>
    public void Rotate90()
    {
        int[] tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + x] = _tiles[12 * (12 - 1 - x) + y];
            }
        }
        System.Array.Copy(tempTiles, _tiles, 12 * 12);

        tempTiles = new int[12 * 12];
        for (int x = 0; x < 12; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                tempTiles[y * 12 + x] = _crabStartLocations[12 * (12 - 1 - x) + y];
            }
        }
        System.Array.Copy(tempTiles, _crabStartLocations, 12 * 12);
    }

    /// <summary>
    /// Crab start values are left untouched. Swapping a cell with itself leaves the grid unchanged.
    /// </summary>
    public void SwapTiles(int x1, int y1, int x2, int y2)
    {
        int oneIndex = ToadsController.ConvertTwoToOneDimension(x1, y1);
        int twoIndex = ToadsController.ConvertTwoToOneDimension(x2, y2);

        int oneNumber = _tiles[oneIndex];
        int twoNumber = _tiles[twoIndex];

        _tiles[twoIndex] = oneNumber;
        _tiles[oneIndex] = twoNumber;
    }

    /// <summary>
    /// Each matching cell gets its own value from Random.Range. For integers, the upper bound is
    /// exclusive, so bounds 1 and 4 give 1, 2 or 3.
    /// </summary>
    public void RandomizeTilesOfType(int tileType, int lowerBound, int upperBound)
    {
        for (int i = 0; i < _tiles.Length; i++)
        {
            if (_tiles[i] == tileType)
            {
                _tiles[i] = UnityEngine.Random.Range(lowerBound, upperBound);
            }
        }
    }

    /// <summary>
    /// Returns 1-based positions as strings, so a match at index 0 gives "1" and one at index 143
    /// gives "144". Returns an empty array when nothing matches.
    /// </summary>
    public string[] FindAllDataArcadeIndicesOf(int find)
    {
        List<string> occurances = new List<string>();
        for (int i = 0; i < _tiles.Length; i++)
        {
            if (_tiles[i] == find)
            {
                occurances.Add((i + 1).ToString());
            }
        }
        return occurances.ToArray();
    }
}
