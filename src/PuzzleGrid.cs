using UnityEngine;

/// <summary>
/// A board of width x height cells, each a child object with a PuzzleTile, made in Awake. Cell
/// (x, y) sits at x column steps plus y row steps from the grid's own position, so a scene can
/// lay the board out square or slanted.
/// </summary>
public class PuzzleGrid : MonoBehaviour {
	[SerializeField] private int _width;
	[SerializeField] private int _height;
	[SerializeField] private Vector2 _columnStep;
	[SerializeField] private Vector2 _rowStep;

	private PuzzleTile[,] _tiles;

	protected virtual void Awake() {
		_tiles = new PuzzleTile[_width, _height];
		for(int y = 0; y < _height; y++) {
			for(int x = 0; x < _width; x++) {
				GameObject cell = new GameObject("Tile " + x + "," + y);
				cell.transform.parent = transform;
				cell.transform.localPosition = (Vector3)(_columnStep * x + _rowStep * y);
				_tiles[x, y] = cell.AddComponent<PuzzleTile>();
			}
		}
	}

	public PuzzleTile GetTile(int x, int y) {
		return _tiles[x, y];
	}

	public PuzzleTile GetTile(Vector2 coordinate) {
		return GetTile((int)coordinate.x, (int)coordinate.y);
	}
}
