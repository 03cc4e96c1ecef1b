using System.Collections.Generic;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Hotel Dimensia: the intro line and the waiting area of the Zoombinis, the length of the day
		/// at each level, the squirrel, the clock, and the grid of platforms with the placements of its
		/// platforms (intro and play, wide doors and hallways). The platforms themselves are the
		/// prefabs "HotelDimensia/DoorWide" (one door) and "HotelDimensia/DoorsNarrow" (five hallway
		/// doors).
		/// </summary>
		[Area(Module.HotelDimensia)]
		private static void HotelDimensia(GameObject root) {
			HotelDimensiaPrefabs();
			Wire.Add<HotelDimensiaController>(root, "HotelDimensiaController", c => {
				Wire.Set(c, "_introDestinationGroup", Slots(c.gameObject, "Intro", 16, i => new Vector3(-900f + 60f * i, 600f, 0f)));
				Wire.Set(c, "_mainDestinationGroup", Slots(c.gameObject, "Main", 16, i => new Vector3(-900f + 60f * i, -500f, 0f)));
				Wire.Set(c, "_dayLengthPerLevel", new List<int> { 6, 8, 8, 10 });
				Wire.Set(c, "_doors", Wire.Add<DoorGridController>(c.gameObject, "Doors", g => {
					Wire.Set(g, "_introPlacementWide", HotelDimensiaPlacement(g, "Intro Wide", 0.5f));
					Wire.Set(g, "_gamePlacementWide", HotelDimensiaPlacement(g, "Game Wide", 1f));
					Wire.Set(g, "_introPlacementNarrow", HotelDimensiaPlacement(g, "Intro Narrow", 0.5f));
					Wire.Set(g, "_gamePlacementNarrow", HotelDimensiaPlacement(g, "Game Narrow", 1f));
				}));
			});
		}

		/// <summary>A row object per row (bottom up), a marker per column in it, each marker with its cube.</summary>
		private static DoorPlacementGrid HotelDimensiaPlacement(Component parent, string name, float scale) {
			return Wire.Add<DoorPlacementGrid>(parent.gameObject, name, p => {
				p.scaleFactor = scale;
				for(int r = 0; r < 5; r++) {
					GameObject row = Child(p, "Row " + r);
					for(int col = 0; col < 5; col++) {
						Child(Point(row.transform, "Column " + col, (-400f + 250f * col) * scale, (-250f + 150f * r) * scale).transform, "Cube");
					}
				}
			});
		}

		private static void HotelDimensiaPrefabs() {
			Engine.RegisterPrefab("HotelDimensia/DoorWide", () => HotelDimensiaPlatform("DoorWide", new[] { -1 }));
			Engine.RegisterPrefab("HotelDimensia/DoorsNarrow", () => HotelDimensiaPlatform("DoorsNarrow", new[] { 0, 1, 2, 3, 4 }));
			foreach(string bg in new[] { "bg_intro", "easy_bg_level1", "easy_bg_level2", "bg_hard" }) {
				string name = "ZMB_HotelDimensia_" + bg;
				Engine.RegisterPrefab("HotelDimensia/" + name, () => new GameObject(name));
			}
		}

		private static GameObject HotelDimensiaPlatform(string name, int[] hallways) {
			return Wire.Add<TreeSpotController>(null, name, t => {
				t.doors = new List<DoorController>();
				foreach(int hall in hallways) {
					t.doors.Add(HotelDimensiaDoor(t, hall, hallways.Length == 1 ? 0f : -100f + 50f * hall));
				}
			}).gameObject;
		}

		/// <summary>A door that takes drops (and taps) on its own collider, with its room's slots and its own clip.</summary>
		private static DoorController HotelDimensiaDoor(Component platform, int hallway, float x) {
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
				GameObject doormat = Child(d, "Doormat");
				doormat.transform.localPosition = new Vector3(0f, -60f, 0f);
				Wire.Set(d, "_doormatMarker", doormat);
				Wire.Set(d, "_destinationGroup", Group(d.gameObject, 16));
				Wire.Set(d, "_interiors", new List<GameObject> { Child(d, "Interior 1"), Child(d, "Interior 2") });
				Wire.Set(d, "_bars", new List<GameObject> { Child(d, "Bars 1"), Child(d, "Bars 2") });
			});
		}
	}
}
