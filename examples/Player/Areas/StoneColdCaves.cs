using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Stone Cold Caves: the line of Zoombinis on the left, four path starts in the middle (drop
		/// targets) leading up or down to the four caves; the left and right trolls guard the first
		/// stretch of the left and right paths, the upper and lower trolls the last stretch of the upper
		/// and lower ones.
		/// </summary>
		[Area(Module.StoneColdCaves)]
		private static void StoneColdCaves(GameObject root) {
			Wire.Add<StoneColdCavesController>(root, "StoneColdCavesController", c => {
				CaveTrollAnimationController left = CavesTroll(c, "Left Troll", -400f, 250f, -400f, -250f);
				CaveTrollAnimationController right = CavesTroll(c, "Right Troll", 400f, 250f, 400f, -250f);
				CaveTrollAnimationController upper = CavesTroll(c, "Upper Troll", -400f, 450f, 400f, 450f);
				CaveTrollAnimationController lower = CavesTroll(c, "Lower Troll", -400f, -450f, 400f, -450f);
				Wire.Set(c, "_leftTrollController", left.GetComponent<CaveTrollController>());
				Wire.Set(c, "_rightTrollController", right.GetComponent<CaveTrollController>());
				Wire.Set(c, "_upperTrollController", upper.GetComponent<CaveTrollController>());
				Wire.Set(c, "_lowerTrollController", lower.GetComponent<CaveTrollController>());
				Wire.Set(c, "_introGroup", CavesColumn(c, "Intro", -900f, 0f, 40f));
				Wire.Set(c, "_upperLeftCaveDestinationGroup", CavesColumn(c, "Upper Left Cave", -400f, 600f, 20f));
				Wire.Set(c, "_lowerLeftCaveDestinationGroup", CavesColumn(c, "Lower Left Cave", -400f, -600f, -20f));
				Wire.Set(c, "_upperRightCaveDestinationGroup", CavesColumn(c, "Upper Right Cave", 400f, 600f, 20f));
				Wire.Set(c, "_lowerRightCaveDestinationGroup", CavesColumn(c, "Lower Right Cave", 400f, -600f, -20f));
				foreach(string exit in new[] { "upperLeft", "lowerLeft", "upperRight", "lowerRight" }) {
					Wire.Set(c, "_" + exit + "ExitDestinationGroup", CavesColumn(c, exit + " Exit", 0f, 1500f, 20f));
				}
				Wire.Set(c, "_leftUpperPathDropTarget", CavesPath(c, "_leftUpperPathDropTarget", -400f, 100f, left, upper, "_upperLeftCaveDestinationGroup", "reject_upper_left"));
				Wire.Set(c, "_leftLowerPathDropTarget", CavesPath(c, "_leftLowerPathDropTarget", -400f, -100f, left, lower, "_lowerLeftCaveDestinationGroup", "reject_lower_left"));
				Wire.Set(c, "_rightUpperPathDropTarget", CavesPath(c, "_rightUpperPathDropTarget", 400f, 100f, right, upper, "_upperRightCaveDestinationGroup", "reject_upper_right"));
				Wire.Set(c, "_rightLowerPathDropTarget", CavesPath(c, "_rightLowerPathDropTarget", 400f, -100f, right, lower, "_lowerRightCaveDestinationGroup", "reject_lower_right"));
				c._upperLeftRejectPoint = Point(c, "Upper Left Reject", -700f, 300f).transform;
				c._lowerLeftRejectPoint = Point(c, "Lower Left Reject", -700f, -300f).transform;
				c._upperRightRejectPoint = Point(c, "Upper Right Reject", 700f, 300f).transform;
				c._lowerRightRejectPoint = Point(c, "Lower Right Reject", 700f, -300f).transform;
				Wire.Set(c, "_zoombiniSpawnPoint", Point(c, "Spawn", -1200f, 0f));
				GameObject bounds = Child(c, "Restrict Bounds");
				bounds.AddComponent<BoxCollider2D>().size = new Vector2(3000f, 2000f);
				Wire.Set(c, "_zoombiniRestrictBounds", bounds);
			});
		}

		/// <summary>A troll with one intro and one outro, and a trigger region on each of the two paths it guards.</summary>
		private static CaveTrollAnimationController CavesTroll(Component parent, string name, float x1, float y1, float x2, float y2) {
			CaveTrollController troll = Wire.Add<CaveTrollController>(parent.gameObject, name);
			return Wire.Component<CaveTrollAnimationController>(troll.gameObject, a => {
				Wire.Set(a, "_introAnimations", new[] { "intro" });
				Wire.Set(a, "_outroAnimations", new[] { "outro" });
				Wire.Set(a, "_triggerRegions", new Collider2D[] { CavesRegion(troll, x1, y1), CavesRegion(troll, x2, y2) });
			});
		}

		private static Collider2D CavesRegion(Component troll, float x, float y) {
			BoxCollider2D region = Point(troll, "Trigger Region", x, y).AddComponent<BoxCollider2D>();
			region.size = new Vector2(100f, 100f);
			return region;
		}

		/// <summary>A path start at (x, y): the first troll throws a Zoombini back to the start, the second to the path's reject point.</summary>
		private static CavesDropTargetController CavesPath(StoneColdCavesController c, string name, float x, float y, CaveTrollAnimationController first,
			CaveTrollAnimationController second, string cave, string secondRejectPath) {
			return Wire.Add<CavesDropTargetController>(c.gameObject, name, t => {
				t.transform.position = new Vector3(x, y, 0f);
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
		private static DestinationGroup CavesColumn(Component parent, string name, float x, float y, float dy) {
			return Slots(parent.gameObject, name, 16, i => new Vector3(x, y + dy * i, 0f));
		}
	}
}
