using Player;
using UnityEngine;

/// <summary>
/// The Stone Rise scene as the test host builds it: the line of Zoombinis on the left, the drag box
/// over the whole scene and the grid of stone tiles on the right, twelve rows of eight (even rows)
/// and nine (odd rows) tiles, numbered for the log row by row from 1.
/// </summary>
public static class StoneRiseScene {

	public const int Rows = 12;

	public static void Build(GameObject root) {
		Wire.Add<StoneRiseController>(root, "StoneRiseController", c => {
			DestinationGroup intro = Areas.Group(c.gameObject, 16);
			intro.transform.position = new Vector3(-1500f, 0f, 0f);
			Wire.Set(c, "_introGroup", intro);
			GameObject box = new GameObject("Intro Drag Box");
			box.transform.SetParent(c.transform, false);
			box.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 2000f);
			Wire.Set(c, "_introDragBox", box);
		});
		Wire.Add<StoneRiseGrid>(root, "StoneRiseGrid", g => {
			int id = 1;
			for(int row = 0; row < Rows; row++) {
				for(int column = 1; column <= Columns(row); column++) {
					int r = row, col = column, tileId = id++;
					Wire.Add<StoneRiseTile>(g.gameObject, "Tile " + col + "," + r, t => {
						Wire.Set(t, "_column", col);
						Wire.Set(t, "_row", r);
						Wire.Set(t, "_dataArcadeID", tileId);
						t.transform.position = TilePosition(new Vector2(col, r));
						t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
						t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 50f);
						Wire.Component<DropTargetController>(t.gameObject);
					});
				}
			}
		});
	}

	public static int Columns(int row) {
		return row % 2 == 1 ? 9 : 8;
	}

	public static Vector3 TilePosition(Vector2 at) {
		return new Vector3(at.x * 100f - (at.y % 2 == 1 ? 50f : 0f), 400f - at.y * 60f, 0f);
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
