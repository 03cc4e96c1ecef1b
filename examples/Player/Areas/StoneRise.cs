using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Stone Rise: the line of Zoombinis on the left, the drag box over the whole scene and the
		/// grid of stone tiles on the right, twelve rows of eight (even rows) and nine (odd rows)
		/// tiles, numbered for the log row by row from 1.
		/// </summary>
		[Area(Module.StoneRise)]
		private static void StoneRise(GameObject root) {
			Wire.Add<StoneRiseController>(root, "StoneRiseController", c => {
				Wire.Set(c, "_introGroup", Slots(c.gameObject, "Destination Group", 16, i => new Vector3(-1500f + 60f * i, 0f, 0f)));
				GameObject box = Child(c, "Intro Drag Box");
				box.AddComponent<BoxCollider2D>().size = new Vector2(4000f, 2000f);
				Wire.Set(c, "_introDragBox", box);
			});
			Wire.Add<StoneRiseGrid>(root, "StoneRiseGrid", g => {
				int id = 1;
				for(int row = 0; row < 12; row++) {
					for(int column = 1; column <= (row % 2 == 1 ? 9 : 8); column++) {
						int r = row, col = column, tileId = id++;
						Wire.Add<StoneRiseTile>(g.gameObject, "Tile " + col + "," + r, t => {
							Wire.Set(t, "_column", col);
							Wire.Set(t, "_row", r);
							Wire.Set(t, "_dataArcadeID", tileId);
							t.transform.position = new Vector3(col * 100f - (r % 2 == 1 ? 50f : 0f), 400f - r * 60f, 0f);
							t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
							t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 50f);
							Wire.Component<DropTargetController>(t.gameObject);
						});
					}
				}
			});
		}
	}
}
