using System.Collections.Generic;
using Player;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Mudball Wall scene as the test host builds it: the line of Zoombinis, the catapult and the
/// wall with its two grids of tiles (the large one of the easy walls, 5 rows of one column of 5
/// tiles; the small one of the hard walls, 5 x 5 x 5), the mudball machine with its buttons, and
/// the groups on top of the wall and at the exit. The fired mudball is a prefab.
/// </summary>
public static class MudballWallScene {

	public static void Build(GameObject root) {
		Engine.RegisterPrefab("MudballWall/Mudball", () => Wire.Add<MudballController>(null, "Mudball").gameObject);
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<MudballWallController>(root, "MudballWallController", c => {
			c._mudballWallConfigData = Resources.Load<MudballWallConfigData>("MudballWall/MudballWallConfigData");
			c._zoombiniSpawnPoint = At(c, "Spawn Point", -400f, 0f).gameObject;
			c._introGroup = Group(c, 16, -300f, 0f);
			c._preJumpGroup = Group(c, 3, -100f, 0f);
			c._catapultGroup = Group(c, 3, 10f, 0f);
			c._wallGroup = Group(c, 16, 250f, 100f);
			c._exitGroup = Group(c, 16, 500f, 100f);
			c._catapultController = Wire.Add<MudballCatapultController>(root, "Catapult", k => {
				Wire.Set(k, "_crossEnd", At(k, "Cross End", 0f, 0f));
				Wire.Set(k, "_flightTop", At(k, "Flight Top", 100f, 200f));
				Wire.Set(k, "_landing", At(k, "Landing", 200f, 100f));
			});
			c._gridController = Wire.Add<MudballWallGridController>(root, "Wall", g => {
				g._largeGrid = Grid(g, "Large Grid", 1);
				g._smallGrid = Grid(g, "Small Grid", 5);
			});
			c._mudballClipController = Wire.Add<MudballClipController>(root, "Clip");
			c._mudballMachineController = Wire.Add<MudballMachineController>(root, "Machine", m => {
				Wire.Set(m, "_clip", c._mudballClipController);
				Wire.Set(m, "_disk", Wire.Add<MudBallMachineDiskController>(m.gameObject, "Disk", d => d._mudballClipController = c._mudballClipController));
				Wire.Set(m, "_colorButtons", Buttons(m, "Color"));
				Wire.Set(m, "_shapeButtons", Buttons(m, "Shape"));
				Wire.Set(m, "_fillColorButtons", Buttons(m, "Fill Color"));
			});
		});
	}

	private static Transform At(Component parent, string name, float x, float y) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.position = new Vector3(x, y, 0f);
		return go.transform;
	}

	private static DestinationGroup Group(Component parent, int slots, float x, float y) {
		DestinationGroup g = Areas.Group(parent.gameObject, slots, (marker, i) => marker.transform.localPosition = new Vector3(i * 10f, 0f, 0f));
		g.transform.position = new Vector3(x, y, 0f);
		return g;
	}

	/// <summary>Five rows of the given number of columns, each of five tiles.</summary>
	private static MudballWallGrid Grid(Component parent, string name, int columns) {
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

	private static List<Button> Buttons(Component parent, string name) {
		List<Button> buttons = new List<Button>();
		for(int i = 0; i < 5; i++) {
			buttons.Add(Wire.Add<Button>(parent.gameObject, name + " " + i));
		}
		return buttons;
	}
}
