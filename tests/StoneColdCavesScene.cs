using System.Collections.Generic;
using Player;
using UnityEngine;

/// <summary>
/// The Stone Cold Caves scene as the test host builds it: the line of Zoombinis on the left, four
/// path starts in the middle (drop targets) leading up or down to the four caves; the left and
/// right trolls guard the first stretch of the left and right paths, the upper and lower trolls the
/// last stretch of the upper and lower ones.
/// </summary>
public static class StoneColdCavesScene {

	/// <summary>Path starts, by the drop target's field name.</summary>
	public static readonly Dictionary<string, Vector3> PathStarts = new Dictionary<string, Vector3> {
		{ "_leftUpperPathDropTarget", new Vector3(-400f, 100f, 0f) },
		{ "_leftLowerPathDropTarget", new Vector3(-400f, -100f, 0f) },
		{ "_rightUpperPathDropTarget", new Vector3(400f, 100f, 0f) },
		{ "_rightLowerPathDropTarget", new Vector3(400f, -100f, 0f) }
	};

	public static void Build(GameObject root) {
		Wire.Add<StoneColdCavesController>(root, "StoneColdCavesController", c => {
			CaveTrollAnimationController left = Troll(c, "Left Troll", -400f, 250f, -400f, -250f);
			CaveTrollAnimationController right = Troll(c, "Right Troll", 400f, 250f, 400f, -250f);
			CaveTrollAnimationController upper = Troll(c, "Upper Troll", -400f, 450f, 400f, 450f);
			CaveTrollAnimationController lower = Troll(c, "Lower Troll", -400f, -450f, 400f, -450f);
			Wire.Set(c, "_leftTrollController", left.GetComponent<CaveTrollController>());
			Wire.Set(c, "_rightTrollController", right.GetComponent<CaveTrollController>());
			Wire.Set(c, "_upperTrollController", upper.GetComponent<CaveTrollController>());
			Wire.Set(c, "_lowerTrollController", lower.GetComponent<CaveTrollController>());
			Wire.Set(c, "_introGroup", Group(c, "Intro", -900f, 0f, 40f));
			Wire.Set(c, "_upperLeftCaveDestinationGroup", Group(c, "Upper Left Cave", -400f, 600f, 20f));
			Wire.Set(c, "_lowerLeftCaveDestinationGroup", Group(c, "Lower Left Cave", -400f, -600f, -20f));
			Wire.Set(c, "_upperRightCaveDestinationGroup", Group(c, "Upper Right Cave", 400f, 600f, 20f));
			Wire.Set(c, "_lowerRightCaveDestinationGroup", Group(c, "Lower Right Cave", 400f, -600f, -20f));
			foreach(string exit in new[] { "upperLeft", "lowerLeft", "upperRight", "lowerRight" }) {
				Wire.Set(c, "_" + exit + "ExitDestinationGroup", Group(c, exit + " Exit", 0f, 1500f, 20f));
			}
			Wire.Set(c, "_leftUpperPathDropTarget", Path(c, "_leftUpperPathDropTarget", left, upper, "_upperLeftCaveDestinationGroup", "reject_upper_left"));
			Wire.Set(c, "_leftLowerPathDropTarget", Path(c, "_leftLowerPathDropTarget", left, lower, "_lowerLeftCaveDestinationGroup", "reject_lower_left"));
			Wire.Set(c, "_rightUpperPathDropTarget", Path(c, "_rightUpperPathDropTarget", right, upper, "_upperRightCaveDestinationGroup", "reject_upper_right"));
			Wire.Set(c, "_rightLowerPathDropTarget", Path(c, "_rightLowerPathDropTarget", right, lower, "_lowerRightCaveDestinationGroup", "reject_lower_right"));
			c._upperLeftRejectPoint = Point(c, "Upper Left Reject", -700f, 300f);
			c._lowerLeftRejectPoint = Point(c, "Lower Left Reject", -700f, -300f);
			c._upperRightRejectPoint = Point(c, "Upper Right Reject", 700f, 300f);
			c._lowerRightRejectPoint = Point(c, "Lower Right Reject", 700f, -300f);
			Wire.Set(c, "_zoombiniSpawnPoint", Point(c, "Spawn", -1200f, 0f).gameObject);
			GameObject bounds = new GameObject("Restrict Bounds");
			bounds.transform.SetParent(c.transform, false);
			bounds.AddComponent<BoxCollider2D>().size = new Vector2(3000f, 2000f);
			Wire.Set(c, "_zoombiniRestrictBounds", bounds);
		});
	}

	/// <summary>A troll with one intro and one outro, and a trigger region on each of the two paths it guards.</summary>
	private static CaveTrollAnimationController Troll(Component parent, string name, float x1, float y1, float x2, float y2) {
		CaveTrollController troll = Wire.Add<CaveTrollController>(parent.gameObject, name);
		return Wire.Component<CaveTrollAnimationController>(troll.gameObject, a => {
			Wire.Set(a, "_introAnimations", new[] { "intro" });
			Wire.Set(a, "_outroAnimations", new[] { "outro" });
			Wire.Set(a, "_triggerRegions", new Collider2D[] { Region(troll, x1, y1), Region(troll, x2, y2) });
		});
	}

	private static Collider2D Region(Component troll, float x, float y) {
		BoxCollider2D region = Point(troll, "Trigger Region", x, y).gameObject.AddComponent<BoxCollider2D>();
		region.size = new Vector2(100f, 100f);
		return region;
	}

	/// <summary>A path start: the first troll throws a Zoombini back to the start, the second to the path's reject point.</summary>
	private static CavesDropTargetController Path(StoneColdCavesController c, string name, CaveTrollAnimationController first,
		CaveTrollAnimationController second, string cave, string secondRejectPath) {
		return Wire.Add<CavesDropTargetController>(c.gameObject, name, t => {
			t.transform.position = PathStarts[name];
			t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
			t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
			t._firstTroll = first;
			t._secondTroll = second;
			t._destinationGroup = (DestinationGroup)Wire.Get(c, cave);
			t._firstRejectPath = "reject_to_start";
			t._secondRejectPath = secondRejectPath;
		});
	}

	/// <summary>Sixteen slots in a column from (x, y), dy apart.</summary>
	private static DestinationGroup Group(Component parent, string name, float x, float y, float dy) {
		return Wire.Add<DestinationGroup>(parent.gameObject, name, g => {
			List<DestinationGroup.Slot> slots = new List<DestinationGroup.Slot>();
			for(int i = 0; i < 16; i++) {
				slots.Add(new DestinationGroup.Slot { marker = Point(g, "Slot " + i, x, y + dy * i).gameObject });
			}
			Wire.Set(g, "_slots", slots);
		});
	}

	private static Transform Point(Component parent, string name, float x, float y) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.position = new Vector3(x, y, 0f);
		return go.transform;
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
