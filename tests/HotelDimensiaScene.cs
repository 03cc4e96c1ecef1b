using System.Collections.Generic;
using Player;
using UnityEngine;

/// <summary>
/// The Hotel Dimensia scene as the test host builds it: the intro line and the waiting area of the
/// Zoombinis, the squirrel, the clock, and the grid of platforms with the placements of its
/// platforms (intro and play, wide doors and hallways). The platforms themselves are the prefabs
/// "HotelDimensia/DoorWide" (one door) and "HotelDimensia/DoorsNarrow" (five hallway doors).
/// </summary>
public static class HotelDimensiaScene {

	public static readonly List<int> DayLengthPerLevel = new List<int> { 6, 8, 8, 10 };

	public static void Build(GameObject root) {
		RegisterPrefabs();
		Wire.Add<HotelDimensiaController>(root, "HotelDimensiaController", c => {
			Wire.Set(c, "_introDestinationGroup", Group(c, "Intro", -900f, 600f));
			Wire.Set(c, "_mainDestinationGroup", Group(c, "Main", -900f, -500f));
			Wire.Set(c, "_dayLengthPerLevel", DayLengthPerLevel);
			Wire.Set(c, "_doors", Wire.Add<DoorGridController>(c.gameObject, "Doors", g => {
				Wire.Set(g, "_introPlacementWide", Placement(g, "Intro Wide", 0.5f));
				Wire.Set(g, "_gamePlacementWide", Placement(g, "Game Wide", 1f));
				Wire.Set(g, "_introPlacementNarrow", Placement(g, "Intro Narrow", 0.5f));
				Wire.Set(g, "_gamePlacementNarrow", Placement(g, "Game Narrow", 1f));
			}));
		});
	}

	private static DestinationGroup Group(Component parent, string name, float x, float y) {
		DestinationGroup g = Areas.Group(parent.gameObject, 16);
		g.name = name;
		g.transform.position = new Vector3(x, y, 0f);
		return g;
	}

	/// <summary>A row object per row (bottom up), a marker per column in it, each marker with its cube.</summary>
	private static DoorPlacementGrid Placement(Component parent, string name, float scale) {
		return Wire.Add<DoorPlacementGrid>(parent.gameObject, name, p => {
			p.scaleFactor = scale;
			for(int r = 0; r < 5; r++) {
				GameObject row = new GameObject("Row " + r);
				row.transform.SetParent(p.transform, false);
				for(int col = 0; col < 5; col++) {
					GameObject marker = new GameObject("Column " + col);
					marker.transform.SetParent(row.transform, false);
					marker.transform.position = new Vector3((-400f + 250f * col) * scale, (-250f + 150f * r) * scale, 0f);
					new GameObject("Cube").transform.SetParent(marker.transform, false);
				}
			}
		});
	}

	private static void RegisterPrefabs() {
		Engine.RegisterPrefab("HotelDimensia/DoorWide", () => Platform("DoorWide", new[] { -1 }));
		Engine.RegisterPrefab("HotelDimensia/DoorsNarrow", () => Platform("DoorsNarrow", new[] { 0, 1, 2, 3, 4 }));
		foreach(string bg in new[] { "bg_intro", "easy_bg_level1", "easy_bg_level2", "bg_hard" }) {
			string name = "ZMB_HotelDimensia_" + bg;
			Engine.RegisterPrefab("HotelDimensia/" + name, () => new GameObject(name));
		}
	}

	private static GameObject Platform(string name, int[] hallways) {
		return Wire.Add<TreeSpotController>(null, name, t => {
			t.doors = new List<DoorController>();
			foreach(int hall in hallways) {
				t.doors.Add(Door(t, hall, hallways.Length == 1 ? 0f : -100f + 50f * hall));
			}
		}).gameObject;
	}

	/// <summary>A door that takes drops (and taps) on its own collider, with its room's slots and its own clip.</summary>
	private static DoorController Door(Component platform, int hallway, float x) {
		return Wire.Add<DoorController>(platform.gameObject, "Door " + hallway, d => {
			d.hallwayIndex = hallway;
			d.transform.localPosition = new Vector3(x, 0f, 0f);
			d.gameObject.layer = LayerMask.NameToLayer("DropTarget");
			d.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(40f, 100f);
			d.gameObject.AddComponent<DropTargetController>();
			Wire.Set(d, "_doorAnimation", Wire.Add<DoorAnimationController>(d.gameObject, "Door Animation", a => {
				a.customZoombiniAnimationSync = new CustomZoombiniAnimationSync();
				a.customZoombiniAnimationSync.SetAnimationController(a);
			}));
			GameObject doormat = new GameObject("Doormat");
			doormat.transform.SetParent(d.transform, false);
			doormat.transform.localPosition = new Vector3(0f, -60f, 0f);
			Wire.Set(d, "_doormatMarker", doormat);
			Wire.Set(d, "_destinationGroup", Areas.Group(d.gameObject, 16));
			Wire.Set(d, "_interiors", new List<GameObject> { Child(d, "Interior 1"), Child(d, "Interior 2") });
			Wire.Set(d, "_bars", new List<GameObject> { Child(d, "Bars 1"), Child(d, "Bars 2") });
		});
	}

	private static GameObject Child(Component parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
