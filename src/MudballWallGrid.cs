/*
 * Holds the wall's rows, collected from child objects at Start, and a lookup from (color, shape,
 * fill color) values to tiles, so a mudball's attributes resolve to the tile it targets.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;

public class MudballWallGrid : MonoBehaviour
{
	private List<MudballWallGridRow>	_rows;
	private Dictionary<Tuple<int, int, int>, MudballWallTile> _tileLookup;
	
	protected void Start ()
	{
		_rows = new List<MudballWallGridRow>();
		_rows.AddRange(gameObject.GetComponentsInChildren<MudballWallGridRow>());
		_tileLookup = new Dictionary<Tuple<int, int, int>, MudballWallTile> ();
	}
	
	public void HideGrid()
	{
		foreach(MudballWallGridRow row in _rows)
		{
			row.HideRow();
		}
	}
	
	public MudballWallTile GetRandomTile()
	{
		// Integer Random.Range excludes the upper bound; the row's pick is returned as is.
		int rowIndex = Random.Range(0, _rows.Count);
		MudballWallGridRow row = _rows[rowIndex];
		MudballWallTile tile = row.GetRandomTile();
		return tile;
	}

	public MudballWallTile GetTile(int rowIndex, int columnIndex, int panelIndex)
	{
		MudballWallGridRow row = _rows[rowIndex];
		return row.GetTile(columnIndex, panelIndex);
	}

	public void SetTile(MudballWallTile tile, List<Tuple<MudballAttributes, int>> parameters)
	{
		// Attributes absent from parameters keep the value 5; Row, Column and Panel entries are
		// ignored.
		int colorValue = 5;
		int shapeValue = 5;
		int shapeColorValue = 5;
		foreach (Tuple<MudballAttributes, int> p in parameters)
		{
			switch(p.Item1)
			{
			case MudballAttributes.Color:
				colorValue = p.Item2;
				break;
			case MudballAttributes.Shape:
				shapeValue = p.Item2;
				break;
			case MudballAttributes.FillColor:
				shapeColorValue = p.Item2;
				break;
			// Ignore Row, Column, Panel
			default:
				break;
			}
		}

		SetTile(tile, colorValue, shapeValue, shapeColorValue);
	}

	public void SetTile(MudballWallTile tile, int colorValue, int shapeValue, int shapeColorValue)
	{
		Tuple<int, int, int> key = new Tuple<int, int, int>(colorValue, shapeValue, shapeColorValue);
		// A duplicate triple keeps the first tile and logs an error, so each attribute combination
		// maps to one tile.
		if (_tileLookup.ContainsKey(key))
		{
			Debug.LogError("Tile lookup key already exists - this is bad.");
			return;
		}
		_tileLookup.Add(key, tile);
	}

	public MudballWallTile GetTile(MudballWallColors color, MudballWallShapes shape, MudballWallColors shapeColor)
	{
		// The enums are cast to int to match the keys SetTile stores; null when no tile has that
		// combination.
		Tuple<int, int, int> key = new Tuple<int, int, int>((int)color, (int)shape, (int)shapeColor);
		if (_tileLookup.ContainsKey(key))
		{
			return _tileLookup[key];
		}
		return null;
	}
}
