using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Lion's Lair: the tightrope of Zoombinis on the left, the sixteen floor tiles (drop targets,
		/// one per slot of the tile group, in a grid of four by four right of the rope) with their clip,
		/// the abyss below the rope, the two hieroglyph rows of five glyphs, the gate, the lion and the
		/// exit line.
		/// </summary>
		[Area(Module.LionsLair)]
		private static void LionsLair(GameObject root) {
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<LionsLairController>(root, "LionsLairController", c => {
				Wire.Set(c, "_introDestinationGroup", Slots(root, "Tightrope", 16, i => new Vector3(-900f + 40f * i, 0f, 0f)));
				Wire.Set(c, "_exitDestinationGroup", Slots(root, "Exit", 3, i => new Vector3(900f + 40f * i, 0f, 0f)));
				Wire.Set(c, "_tileDestinationGroup", Slots(root, "Tiles", 16, i => new Vector3(100f + 120f * (i % 4), 300f - 120f * (i / 4), 0f), (marker, i) => {
					TileMarker tm = marker.AddComponent<TileMarker>();
					tm.index = i;
					tm.dataArcadeLocationID = i + 1;
					tm.orientation = Orient.RIGHT;
					tm.pose = (i % 2 == 0) ? ZoombiniAnimations.FRONT : ZoombiniAnimations.FRONT34;
					LionsLairDropTarget(marker, new Vector2(100f, 100f));
				}));
				Wire.Set(c, "_tilesAnimation", Wire.Add<TileAnimationController>(root, "Tiles Animation", t => {
					t.customZoombiniAnimationSync = new CustomZoombiniAnimationSync();
					t.customZoombiniAnimationSync.SetAnimationController(t);
				}));
				Wire.Set(c, "_hieroglyphRowTop", LionsLairGlyphs(root, "Top Hieroglyphs"));
				Wire.Set(c, "_hieroglyphRowBottom", LionsLairGlyphs(root, "Bottom Hieroglyphs"));
			});
			GameObject abyss = Point(root.transform, "TheAbyss", -600f, -500f);
			LionsLairDropTarget(abyss, new Vector2(800f, 300f));
		}

		private static void LionsLairDropTarget(GameObject go, Vector2 size) {
			go.layer = LayerMask.NameToLayer("DropTarget");
			go.AddComponent<BoxCollider2D>().size = size;
			Wire.Component<DropTargetController>(go);
		}

		private static HieroglyphRowController LionsLairGlyphs(GameObject root, string name) {
			return Wire.Add<HieroglyphRowController>(root, name, r =>
				Wire.Set(r, "_glyphs", Wire.Many<EntityAnimationController>(r.gameObject, "Glyph", 5).ToArray()));
		}
	}
}
