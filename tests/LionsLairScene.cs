using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;

/// <summary>
/// The Lion's Lair scene as the play touches it: the tightrope of Zoombinis on the left, the sixteen
/// floor tiles (drop targets, one per slot of the tile group) with their clip, the abyss below the
/// rope, the two hieroglyph rows of five glyphs, the gate, the lion and the exit line.
/// </summary>
public static class LionsLairScene {

	public static readonly Vector3 Abyss = new Vector3(-600f, -500f, 0f);

	public static void Build(GameObject root) {
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<LionsLairController>(root, "LionsLairController", c => {
			Wire.Set(c, "_introDestinationGroup", Areas.Slots(root, "Tightrope", 16, i => new Vector3(-900f + 40f * i, 0f, 0f)));
			Wire.Set(c, "_exitDestinationGroup", Areas.Slots(root, "Exit", 3, i => new Vector3(900f + 40f * i, 0f, 0f)));
			Wire.Set(c, "_tileDestinationGroup", Areas.Slots(root, "Tiles", 16, TilePosition));
			Wire.Set(c, "_tilesAnimation", Wire.Add<TileAnimationController>(root, "Tiles Animation", t => {
				t.customZoombiniAnimationSync = new CustomZoombiniAnimationSync();
				t.customZoombiniAnimationSync.SetAnimationController(t);
			}));
			Wire.Set(c, "_hieroglyphRowTop", Row(root, "Top Hieroglyphs"));
			Wire.Set(c, "_hieroglyphRowBottom", Row(root, "Bottom Hieroglyphs"));
		});
		DestinationGroup tiles = root.GetComponentsInChildren<DestinationGroup>().First(g => g.name == "Tiles");
		for(int i = 0; i < 16; i++) {
			GameObject marker = tiles.SlotAtIndex(i).marker;
			TileMarker tm = marker.AddComponent<TileMarker>();
			tm.index = i;
			tm.dataArcadeLocationID = i + 1;
			tm.orientation = Orient.RIGHT;
			tm.pose = (i % 2 == 0) ? ZoombiniAnimations.FRONT : ZoombiniAnimations.FRONT34;
			DropTarget(marker, new Vector2(100f, 100f));
		}
		GameObject abyss = new GameObject("TheAbyss");
		abyss.transform.SetParent(root.transform, false);
		abyss.transform.position = Abyss;
		DropTarget(abyss, new Vector2(800f, 300f));
	}

	/// <summary>Tiles lie in a grid of four by four right of the rope.</summary>
	public static Vector3 TilePosition(int index) {
		return new Vector3(100f + 120f * (index % 4), 300f - 120f * (index / 4), 0f);
	}

	private static void DropTarget(GameObject go, Vector2 size) {
		go.layer = LayerMask.NameToLayer("DropTarget");
		go.AddComponent<BoxCollider2D>().size = size;
		Wire.Component<DropTargetController>(go);
	}

	private static HieroglyphRowController Row(GameObject root, string name) {
		return Wire.Add<HieroglyphRowController>(root, name, r =>
			Wire.Set(r, "_glyphs", Wire.Many<EntityAnimationController>(r.gameObject, "Glyph", 5).ToArray()));
	}
}
