using System.Collections.Generic;
using System.Linq;
using pumpkin.display;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Toads: the 12x12 lilypad grid (tile (x, y) at -450 + 90x, 500 - 90y), a drop target left of
		/// each row, twelve toads on the shore, three crabs, the fairy, the wand, the tile mover and
		/// the three Zoombini groups.
		/// </summary>
		[Area(Module.Toads)]
		private static void Toads(GameObject root) {
			Wire.Add<ToadsTileMovementController>(root, "TileMovement");
			Wire.Add<ToadsFairyModeController>(root, "FairyMode", f => Wire.Set(f, "_fadeSpeedMultiplier", 4));
			Wire.Add<ToadsFairyWandController>(root, "Wand");
			Wire.Add<ToadsDropTargetController>(root, "DropTargets", d => Wire.Set(d, "_dropTargetCollection", Wire.Many<ToadsDropTarget>(d.gameObject, "Row", 12, (t, y) => {
				t.transform.position = new Vector3(-560, 500 - 90 * y, 0);
				t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
				t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80, 80);
			})));
			Wire.Add<ToadsController>(root, "ToadsController", c => {
				Wire.Set(c, "_gridDataFile", Resources.Load<ToadsData>("Toads/ToadsData"));
				Wire.Set(c, "_gridView", Wire.Add<ToadsTileGridView>(c.gameObject, "Grid", g => {
					Wire.Set(g, "_rows", Wire.Many<ToadsTileRowView>(g.gameObject, "Row", 12, (r, y) => Wire.Set(r, "_tilesInRow",
						Wire.Many<ToadsTileView>(r.gameObject, "Tile", 12, (t, x) => t.transform.position = new Vector3(-450 + 90 * x, 500 - 90 * y, 0)))));
					Wire.Set(g, "_lilySprites", ToadsSprites("lily", 4));
					Wire.Set(g, "_lilyGlowSprites", ToadsSprites("glow", 4));
					Wire.Set(g, "_flowerSprites", ToadsSprites("flower", 15));
				}));
				Wire.Set(c, "_toadControllers", Wire.Many<ToadController>(c.gameObject, "Toad", 12, (t, i) => ToadsEntity(t, new Vector3(-900, 500 - 90 * i, 0))));
				Wire.Set(c, "_crabControllers", Wire.Many<CrabController>(c.gameObject, "Crab", 3, (t, i) => {
					ToadsEntity(t, new Vector3(0, 900, 0));
					t._entityType = ToadsTileMovementEntity.EntityType.CRAB;
				}));
				Wire.Set(c, "_zmbIntroDestinationGroup", Slots(c.gameObject, "Destination Group", 16, i => new Vector3(-1000 + 60 * i, -700, 0)));
				Wire.Set(c, "_zmbExitDestinationGroup", Slots(c.gameObject, "Destination Group", 16, i => new Vector3(650 + 60 * i, -300, 0)));
				Wire.Set(c, "_zmbOffScreenDestinationGroup", Slots(c.gameObject, "Destination Group", 16, i => new Vector3(1200 + 60 * i, -300, 0)));
			});
			// The scene holds no rider yet: drop the one that wiring made for the empty field.
			foreach(ToadsTileMovementEntity e in root.GetComponentsInChildren<ToadsTileMovementEntity>()) {
				Object.Destroy(e._ridingZoombini.gameObject);
				e._ridingZoombini = null;
			}
		}

		private static List<Sprite> ToadsSprites(string name, int n) {
			return Enumerable.Range(0, n).Select(i => new Sprite { name = name + i }).ToList();
		}

		/// <summary>A toad or crab: its art (clip and renderer) on a child, a jump of half a second.</summary>
		private static void ToadsEntity(ToadsTileMovementEntity e, Vector3 home) {
			e.transform.position = home;
			GameObject art = Child(e, "Art");
			art.AddComponent<MovieClipBehaviour>();
			art.AddComponent<SpriteRenderer>();
			Wire.Set(e, "_childObject", art);
			e._animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			e._animationPlaybackSpeed = 0.5f;
		}
	}
}
