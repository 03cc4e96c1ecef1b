/*
 * Builds the Bubblewonder Abyss scene under the given root: a celebration object, then the area
 * controller, whose setter fills its slot groups, three drag boxes, spawn point, bubble prefab
 * and, last, its grid. The Area attribute puts this builder into Areas.Builders under
 * Module.BubblewonderAbyss. The grid is configured by BubblewonderAbyssBoard, which sets its size
 * and steps by field name and assigns the part sprites and the prefabs made by the helper
 * factories below. Each prefab helper hands a factory to Engine.MakePrefab, so those objects are
 * built inside that factory rather than directly under root.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Bubblewonder Abyss: the 13x13 grid (cells 6 units apart, y of the grid growing downwards),
		/// the waiting areas and their drag boxes, the exit lines, and the prefabs the grid and the
		/// controller make (launch pads, hoops, bubbles, vortices, stasis fields, switches).
		/// </summary>
		[Area(Module.BubblewonderAbyss)]
		private static void BubblewonderAbyss(GameObject root) {
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<BubblewonderAbyssController>(root, "BubblewonderAbyssController", c => {
				// Two rows of eight, 8 units apart: slot 9 has i % 8 = 1 and i / 8 = 1, so it sits
				// at (-192, -48).
				c._introGroup = Slots(c.gameObject, "Intro", 16, i => new Vector3(-200f + 8f * (i % 8), -40f - 8f * (i / 8), 0f));
				// The other groups are single rows of 16 going right from their start x, e.g.
				// offscreen exit slot 15 sits at x 400 + 120 = 520.
				c._upperLeftGroup = Slots(c.gameObject, "Upper Left", 16, i => new Vector3(-100f + 8f * i, 40f, 0f));
				c._lowerRightGroup = Slots(c.gameObject, "Lower Right", 16, i => new Vector3(100f + 8f * i, -120f, 0f));
				c._exitGroup = Slots(c.gameObject, "Exit", 16, i => new Vector3(150f + 8f * i, 0f, 0f));
				c._offscreenExitGroup = Slots(c.gameObject, "Offscreen Exit", 16, i => new Vector3(400f + 8f * i, 0f, 0f));
				// The three drag boxes are built the same way, each a child with one 1000 x 1000
				// collider.
				c._introDragBox = BubblewonderAbyssDragBox(c, "Intro Drag Box");
				c._upperLeftDragBox = BubblewonderAbyssDragBox(c, "Upper Left Drag Box");
				c._lowerRightDragBox = BubblewonderAbyssDragBox(c, "Lower Right Drag Box");
				// The spawn point at (-300, -40) lies 100 left of the first intro slot, on the
				// first row's height.
				c._zoombiniSpawnPoint = Point(c, "Spawn Point", -300f, -40f);
				c._bubblePrefab = BubblewonderAbyssPrefab<BubblewonderAbyssBubbleAnimationController>("Bubble");
				// The grid is added last, with BubblewonderAbyssBoard passed as its setter.
				c._grid = Wire.Add<BubblewonderAbyssGrid>(c.gameObject, "Grid", BubblewonderAbyssBoard);
			});
		}

		private static void BubblewonderAbyssBoard(BubblewonderAbyssGrid g) {
			g.gameObject.AddComponent<SortedEntityAnimationController>();
			// Width, height and steps are set by field name; the steps place columns 6 units apart
			// along +x and rows 6 units apart going down in y.
			Wire.Set(g, "_width", 13);
			Wire.Set(g, "_height", 13);
			Wire.Set(g, "_columnStep", new Vector2(6f, 0f));
			Wire.Set(g, "_rowStep", new Vector2(0f, -6f));
			// Each feature gets its own array of five sprites from BubblewonderAbyssParts.
			g._zoombiniEyes = BubblewonderAbyssParts("eyes");
			g._zoombiniHair = BubblewonderAbyssParts("hair");
			g._zoombiniNose = BubblewonderAbyssParts("nose");
			g._zoombiniFeet = BubblewonderAbyssParts("feet");
			g._glowPrefab = BubblewonderAbyssPrefab<SortedEntityAnimationController>("Glow");
			g._vortexPrefab = BubblewonderAbyssPrefab<SortedEntityAnimationController>("Vortex");
			g._stasisPrefab = BubblewonderAbyssPrefab<SortedEntityAnimationController>("Stasis");
			g._switchPrefab = BubblewonderAbyssPrefab<SortedEntityAnimationController>("Switch");
			g._platformButtonPrefabUp = BubblewonderAbyssPad("Pad Up");
			g._platformButtonPrefabRight = BubblewonderAbyssPad("Pad Right");
			g._upBubbleHoopPrefab = BubblewonderAbyssHoop("Hoop Up", BubblewonderAbyssHoopAnimationController.HoopDirection.Up);
			g._rightBubbleHoopPrefab = BubblewonderAbyssHoop("Hoop Right", BubblewonderAbyssHoopAnimationController.HoopDirection.Right);
		}

		private static Sprite[] BubblewonderAbyssParts(string name) {
			// Names run from name + 0 to name + 4, e.g. eyes0 to eyes4; only the name of each
			// sprite is set.
			return Enumerable.Range(0, 5).Select(i => new Sprite { name = name + i }).ToArray();
		}

		private static GameObject BubblewonderAbyssDragBox(Component parent, string name) {
			GameObject box = Child(parent, name);
			box.AddComponent<BoxCollider2D>().size = new Vector2(1000f, 1000f);
			return box;
		}

		/// <summary>
		/// The optional set is passed on to Wire.Add to configure the component; the object is
		/// created with no parent.
		/// </summary>
		private static GameObject BubblewonderAbyssPrefab<T>(string name, Action<T> set = null) where T : Component {
			return Engine.MakePrefab(() => Wire.Add<T>(null, name, set).gameObject);
		}

		/// <summary>A launch pad: a drop target on the "DropTarget" layer with the pad's clip as a child.</summary>
		private static GameObject BubblewonderAbyssPad(string name) {
			return Engine.MakePrefab(() => {
				GameObject pad = new GameObject(name);
				// The 4 x 4 collider on the DropTarget layer with a DropTargetController lets the
				// pad take drops; the button clip is a child, while the tile button component goes
				// on the pad itself.
				pad.layer = LayerMask.NameToLayer("DropTarget");
				pad.AddComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
				pad.AddComponent<DropTargetController>();
				Wire.Add<BubblewonderAbyssButtonAnimationController>(pad, "Button");
				Wire.Component<BubblewonderAbyssTilePlatformButton>(pad);
				return pad;
			});
		}

		private static GameObject BubblewonderAbyssHoop(string name, BubblewonderAbyssHoopAnimationController.HoopDirection direction) {
			return Engine.MakePrefab(() => Wire.Add<BubblewonderAbyssHoopController>(null, name, h => {
				// The closure captures direction, so each call bakes its own direction into the
				// single hoop clip held in the controller's array.
				h._animationControllers = new[] { Wire.Add<BubblewonderAbyssHoopAnimationController>(h.gameObject, "Hoop", a => a._direction = direction) };
			}).gameObject);
		}
	}
}
