using System;
using System.Linq;
using Player;
using UnityEngine;

/// <summary>
/// The Bubblewonder Abyss scene as the test host builds it: the 13x13 grid (cells 6 units apart, y
/// of the grid growing downwards), the waiting areas and their drag boxes, the exit lines, and the
/// prefabs the grid and the controller make (launch pads, hoops, bubbles, vortices, stasis fields,
/// switches).
/// </summary>
public static class BubblewonderAbyssScene {

	public const float Cell = 6f;

	public static void Build(GameObject root) {
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<BubblewonderAbyssController>(root, "BubblewonderAbyssController", c => {
			c._introGroup = Areas.Slots(c.gameObject, "Intro", 16, i => new Vector3(-200f + 8f * (i % 8), -40f - 8f * (i / 8), 0f));
			c._upperLeftGroup = Areas.Slots(c.gameObject, "Upper Left", 16, i => new Vector3(-100f + 8f * i, 40f, 0f));
			c._lowerRightGroup = Areas.Slots(c.gameObject, "Lower Right", 16, i => new Vector3(100f + 8f * i, -120f, 0f));
			c._exitGroup = Areas.Slots(c.gameObject, "Exit", 16, i => new Vector3(150f + 8f * i, 0f, 0f));
			c._offscreenExitGroup = Areas.Slots(c.gameObject, "Offscreen Exit", 16, i => new Vector3(400f + 8f * i, 0f, 0f));
			c._introDragBox = DragBox(c, "Intro Drag Box");
			c._upperLeftDragBox = DragBox(c, "Upper Left Drag Box");
			c._lowerRightDragBox = DragBox(c, "Lower Right Drag Box");
			c._zoombiniSpawnPoint = new GameObject("Spawn Point");
			c._zoombiniSpawnPoint.transform.SetParent(c.transform, false);
			c._zoombiniSpawnPoint.transform.position = new Vector3(-300f, -40f, 0f);
			c._bubblePrefab = Prefab<BubblewonderAbyssBubbleAnimationController>("Bubble");
			c._grid = Wire.Add<BubblewonderAbyssGrid>(c.gameObject, "Grid", Grid);
		});
	}

	private static void Grid(BubblewonderAbyssGrid g) {
		g.gameObject.AddComponent<SortedEntityAnimationController>();
		Wire.Set(g, "_width", 13);
		Wire.Set(g, "_height", 13);
		Wire.Set(g, "_columnStep", new Vector2(Cell, 0f));
		Wire.Set(g, "_rowStep", new Vector2(0f, -Cell));
		g._zoombiniEyes = Parts("eyes");
		g._zoombiniHair = Parts("hair");
		g._zoombiniNose = Parts("nose");
		g._zoombiniFeet = Parts("feet");
		g._glowPrefab = Prefab<SortedEntityAnimationController>("Glow");
		g._vortexPrefab = Prefab<SortedEntityAnimationController>("Vortex");
		g._stasisPrefab = Prefab<SortedEntityAnimationController>("Stasis");
		g._switchPrefab = Prefab<SortedEntityAnimationController>("Switch");
		g._platformButtonPrefabUp = Pad("Pad Up");
		g._platformButtonPrefabRight = Pad("Pad Right");
		g._upBubbleHoopPrefab = Hoop("Hoop Up", BubblewonderAbyssHoopAnimationController.HoopDirection.Up);
		g._rightBubbleHoopPrefab = Hoop("Hoop Right", BubblewonderAbyssHoopAnimationController.HoopDirection.Right);
	}

	private static Sprite[] Parts(string name) {
		return Enumerable.Range(0, 5).Select(i => new Sprite { name = name + i }).ToArray();
	}

	private static GameObject DragBox(Component parent, string name) {
		GameObject box = new GameObject(name);
		box.transform.SetParent(parent.transform, false);
		box.AddComponent<BoxCollider2D>().size = new Vector2(1000f, 1000f);
		return box;
	}

	private static GameObject Prefab<T>(string name, Action<T> set = null) where T : Component {
		return Engine.MakePrefab(() => Wire.Add<T>(null, name, set).gameObject);
	}

	/// <summary>A launch pad: a drop target on the "DropTarget" layer with the pad's clip as a child.</summary>
	private static GameObject Pad(string name) {
		return Engine.MakePrefab(() => {
			GameObject pad = new GameObject(name);
			pad.layer = LayerMask.NameToLayer("DropTarget");
			pad.AddComponent<BoxCollider2D>().size = new Vector2(4f, 4f);
			pad.AddComponent<DropTargetController>();
			Wire.Add<BubblewonderAbyssButtonAnimationController>(pad, "Button");
			Wire.Component<BubblewonderAbyssTilePlatformButton>(pad);
			return pad;
		});
	}

	private static GameObject Hoop(string name, BubblewonderAbyssHoopAnimationController.HoopDirection direction) {
		return Engine.MakePrefab(() => Wire.Add<BubblewonderAbyssHoopController>(null, name, h => {
			h._animationControllers = new[] { Wire.Add<BubblewonderAbyssHoopAnimationController>(h.gameObject, "Hoop", a => a._direction = direction) };
		}).gameObject);
	}

	/// <summary>The world point of grid cell (x, y).</summary>
	public static Vector3 At(int x, int y) {
		return new Vector3(x * Cell, -y * Cell, 0f);
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
