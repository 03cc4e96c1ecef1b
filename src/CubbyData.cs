using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// A camp's wall of cubbies: columns of five cubbies, each holding a Zoombini's id or -1 when
/// empty. The wall starts five columns wide and grows a column at either end as it fills.
/// </summary>
public class CubbyData : ISaveable {
	private const int NUM_ROWS = 5;
	private const int START_COLUMNS = 5;
	private const int EMPTY = -1;

	private List<List<int>> _columns = new List<List<int>>();

	public CubbyData() {
		for(int i = 0; i < START_COLUMNS; i++) {
			AddNewColumn();
		}
	}

	public int ColumnCount {
		get { return _columns.Count; }
	}

	/// <summary>
	/// A column past either end of the wall reads as empty.
	/// </summary>
	public List<int> GetColumn(int index) {
		if(index < 0 || index >= _columns.Count) {
			return NewColumn();
		}
		return _columns[index];
	}

	public bool ColumnIsEmpty(int index) {
		return GetColumn(index).TrueForAll(id => id == EMPTY);
	}

	public void AddNewColumn() {
		_columns.Add(NewColumn());
	}

	public void AddNewColumnAtBeginning() {
		_columns.Insert(0, NewColumn());
	}

	public void PutZoombiniInCubby(int column, int row, int id) {
		_columns[column][row] = id;
	}

	public void RemoveZoombiniFromCubby(int column, int row) {
		_columns[column][row] = EMPTY;
	}

	/// <summary>
	/// The first empty cubby, column by column from the left; a full wall gets a new column.
	/// </summary>
	public CubbyDataLocation FindFirstAvailableLocation() {
		for(int column = 0; column < _columns.Count; column++) {
			int row = _columns[column].IndexOf(EMPTY);
			if(row > -1) {
				return new CubbyDataLocation(column, row);
			}
		}
		AddNewColumn();
		return new CubbyDataLocation(_columns.Count - 1, 0);
	}

	public List<int> GetAllZoombiniIds() {
		List<int> ids = new List<int>();
		foreach(List<int> column in _columns) {
			ids.AddRange(column.FindAll(id => id != EMPTY));
		}
		return ids;
	}

	public int CountZoombinis() {
		return GetAllZoombiniIds().Count;
	}

	private static List<int> NewColumn() {
		List<int> column = new List<int>();
		for(int i = 0; i < NUM_ROWS; i++) {
			column.Add(EMPTY);
		}
		return column;
	}

	public JSONNode ToJSON() {
		JSONArray columns = new JSONArray();
		foreach(List<int> column in _columns) {
			columns.Add(JSONLists.ToJSON(column));
		}
		return columns;
	}

	public void FromJSON(JSONNode input) {
		_columns = new List<List<int>>();
		for(int i = 0; i < input.Count; i++) {
			_columns.Add(JSONLists.IntsFromJSON(input[i]));
		}
	}
}
