/*
 * Groups the MudballWallGridColumn children of one grid row, caches them in Start, and forwards
 * hiding, random picks and indexed lookups to them.
 */
using UnityEngine;
using System.Collections.Generic;

public class MudballWallGridRow : MonoBehaviour
{
	private List<MudballWallGridColumn> _columns;

	// Use this for initialization
	protected void Start() 
	{
		_columns = new List<MudballWallGridColumn>();
		
		_columns.AddRange(GetComponentsInChildren<MudballWallGridColumn>());
	}

	public void HideRow()
	{
		foreach(MudballWallGridColumn column in _columns)
		{
			column.HideColumn();
		}
	}

	public MudballWallTile GetRandomTile()
	{
		// Picks a column uniformly; the result is null whenever that column returns null.
		int columnIndex = Random.Range(0, _columns.Count);
		MudballWallGridColumn column = _columns[columnIndex];
		MudballWallTile tile = column.GetRandomTile();

		return tile;
	}

	public MudballWallTile GetTile(int columnIndex, int panelIndex)
	{
		// panelIndex selects the entry in _columns, and columnIndex is passed on to that column.
		MudballWallGridColumn column = _columns[panelIndex];
		return column.GetTile(columnIndex);
	}
}
