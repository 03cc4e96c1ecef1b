using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Draws the three overlaid grids on the 12 rows of tile views: a lily (and its glow) per lily
/// value, and one flower sprite per flower shape and colour, listed shape by shape.
/// </summary>
public class ToadsTileGridView : MonoBehaviour {
	private const int NUM_COLORS = 5;

	[SerializeField]
	private List<ToadsTileRowView> _rows;
	[SerializeField]
	private List<Sprite> _lilySprites;
	[SerializeField]
	private List<Sprite> _lilyGlowSprites;
	[SerializeField]
	private List<Sprite> _flowerSprites;

	public List<ToadsTileRowView> Rows {
		get {
			return _rows;
		}
	}

	public void SetLilies(ToadsTileGrid lilies) {
		for (int y = 0; y < ToadsController.NUM_COLS; y++) {
			for (int x = 0; x < ToadsController.NUM_COLS; x++) {
				int lily = lilies._tiles[ToadsController.ConvertTwoToOneDimension(x, y)];
				_rows[y].SetLily(x, _lilySprites[lily]);
				_rows[y].SetLilyGlow(x, _lilyGlowSprites[lily]);
			}
		}
	}

	/// <summary>
	/// Flower 1 in colour 3 shows sprite 1 * 5 + 3 = 8.
	/// </summary>
	public void SetFlowers(ToadsTileGrid flowers, ToadsTileGrid colors) {
		for (int y = 0; y < ToadsController.NUM_COLS; y++) {
			for (int x = 0; x < ToadsController.NUM_COLS; x++) {
				int index = ToadsController.ConvertTwoToOneDimension(x, y);
				_rows[y].SetFlower(x, _flowerSprites[flowers._tiles[index] * NUM_COLORS + colors._tiles[index]]);
			}
		}
	}

	public Vector2 GetTileWorldPosition(int x, int y) {
		return _rows[y].GetTileWorldPosiiton(x);
	}
}
