using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Mudball Wall: the line of Zoombinis, the catapult and the wall with its two grids of tiles
		/// (the large one of the easy walls, 5 rows of one column of 5 tiles; the small one of the hard
		/// walls, 5 x 5 x 5), the mudball machine with its buttons, and the groups on top of the wall and
		/// at the exit. The fired mudball is a prefab.
		/// </summary>
		[Area(Module.MudballWall)]
		private static void MudballWall(GameObject root) {
			Engine.RegisterPrefab("MudballWall/Mudball", () => Wire.Add<MudballController>(null, "Mudball").gameObject);
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<MudballWallController>(root, "MudballWallController", c => {
				c._mudballWallConfigData = Resources.Load<MudballWallConfigData>("MudballWall/MudballWallConfigData");
				c._zoombiniSpawnPoint = Point(c, "Spawn Point", -400f, 0f);
				c._introGroup = Slots(c.gameObject, "Intro", 16, i => new Vector3(-300f + 10f * i, 0f, 0f));
				c._preJumpGroup = Slots(c.gameObject, "Pre Jump", 3, i => new Vector3(-100f + 10f * i, 0f, 0f));
				c._catapultGroup = Slots(c.gameObject, "Catapult", 3, i => new Vector3(10f + 10f * i, 0f, 0f));
				c._wallGroup = Slots(c.gameObject, "Wall", 16, i => new Vector3(250f + 10f * i, 100f, 0f));
				c._exitGroup = Slots(c.gameObject, "Exit", 16, i => new Vector3(500f + 10f * i, 100f, 0f));
				c._catapultController = Wire.Add<MudballCatapultController>(root, "Catapult", k => {
					Wire.Set(k, "_crossEnd", Point(k, "Cross End", 0f, 0f).transform);
					Wire.Set(k, "_flightTop", Point(k, "Flight Top", 100f, 200f).transform);
					Wire.Set(k, "_landing", Point(k, "Landing", 200f, 100f).transform);
				});
				c._gridController = Wire.Add<MudballWallGridController>(root, "Wall", g => {
					g._largeGrid = MudballWallTiles(g, "Large Grid", 1);
					g._smallGrid = MudballWallTiles(g, "Small Grid", 5);
				});
				c._mudballClipController = Wire.Add<MudballClipController>(root, "Clip");
				c._mudballMachineController = Wire.Add<MudballMachineController>(root, "Machine", m => {
					Wire.Set(m, "_clip", c._mudballClipController);
					Wire.Set(m, "_disk", Wire.Add<MudBallMachineDiskController>(m.gameObject, "Disk", d => d._mudballClipController = c._mudballClipController));
					Wire.Set(m, "_arrowButton", Button(m.gameObject, "Arrow Button", m.OnArrowButton));
					Wire.Set(m, "_colorButtons", MudballWallButtons(m, "Color", m.OnColorButton));
					Wire.Set(m, "_shapeButtons", MudballWallButtons(m, "Shape", m.OnShapeButton));
					Wire.Set(m, "_fillColorButtons", MudballWallButtons(m, "Fill Color", m.OnFillColorButton));
				});
			});
		}

		/// <summary>Five rows of the given number of columns, each of five tiles.</summary>
		private static MudballWallGrid MudballWallTiles(Component parent, string name, int columns) {
			MudballWallGrid grid = Wire.Add<MudballWallGrid>(parent.gameObject, name);
			for(int r = 0; r < 5; r++) {
				MudballWallGridRow row = Wire.Add<MudballWallGridRow>(grid.gameObject, "Row " + r);
				for(int c = 0; c < columns; c++) {
					MudballWallGridColumn column = Wire.Add<MudballWallGridColumn>(row.gameObject, "Column " + c);
					for(int t = 0; t < 5; t++) {
						GameObject tile = new GameObject("Tile " + t, typeof(RectTransform), typeof(Image));
						tile.transform.SetParent(column.transform, false);
						tile.AddComponent<MudballWallTile>();
					}
				}
			}
			return grid;
		}

		/// <summary>The five buttons of one of the machine's rows, the i-th clicking onClick(i).</summary>
		private static List<Button> MudballWallButtons(Component parent, string name, Action<int> onClick) {
			List<Button> buttons = new List<Button>();
			for(int i = 0; i < 5; i++) {
				int value = i;
				buttons.Add(Button(parent.gameObject, name + " " + i, () => onClick(value)));
			}
			return buttons;
		}
	}
}
