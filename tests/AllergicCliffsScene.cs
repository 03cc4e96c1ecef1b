using System.Collections.Generic;
using Player;
using UnityEngine;

/// <summary>
/// The Allergic Cliffs scene as the test host builds it: the line of Zoombinis on the left, the two
/// bridges with their drop targets in the middle, the holding areas of the rejected and the exit
/// lines on the right.
/// </summary>
public static class AllergicCliffsScene {

	public static readonly Vector3 UpperBridge = new Vector3(0f, 200f, 0f);
	public static readonly Vector3 LowerBridge = new Vector3(0f, -200f, 0f);

	public static void Build(GameObject root) {
		Wire.Add<CelebrationController>(root, "Celebration");
		Wire.Add<AllergicCliffsController>(root, "AllergicCliffsController", c => {
			Wire.Set(c, "_introDestinationGroup", Group(c, "Intro", 16, -900f, 0f));
			Wire.Set(c, "_upperBridgeFailureDestinationGroup", Group(c, "Upper Failure", 6, -300f, 300f));
			Wire.Set(c, "_lowerBridgeFailureDestinationGroup", Group(c, "Lower Failure", 6, -300f, -300f));
			Wire.Set(c, "_upperExitDestinationGroup", Group(c, "Upper Exit", 16, 600f, 200f));
			Wire.Set(c, "_lowerExitDestinationGroup", Group(c, "Lower Exit", 16, 600f, -200f));
			Wire.Set(c, "_offscreenExitDestinationGroup", Group(c, "Offscreen Exit", 16, 1500f, 0f));
			Wire.Set(c, "_upperBridgeDropTarget", DropTarget(c, "Upper Drop Target", UpperBridge));
			Wire.Set(c, "_lowerBridgeDropTarget", DropTarget(c, "Lower Drop Target", LowerBridge));
			Wire.Set(c, "_upperBridgeAnimationController", Bridge(c, "Upper Bridge", UpperBridge));
			Wire.Set(c, "_lowerBridgeAnimationController", Bridge(c, "Lower Bridge", LowerBridge));
			GameObject bounds = new GameObject("Restrict Bounds");
			bounds.transform.SetParent(c.transform, false);
			bounds.AddComponent<BoxCollider2D>().size = new Vector2(3000f, 1000f);
			Wire.Set(c, "_zoombiniRestrictBounds", bounds);
		});
	}

	private static DestinationGroup Group(Component parent, string name, int slots, float x, float y) {
		return Wire.Add<DestinationGroup>(parent.gameObject, name, g => {
			List<DestinationGroup.Slot> list = new List<DestinationGroup.Slot>();
			for(int i = 0; i < slots; i++) {
				GameObject marker = new GameObject("Slot " + i);
				marker.transform.SetParent(g.transform, false);
				marker.transform.position = new Vector3(x - 40f * (i % 8), y - 40f * (i / 8), 0f);
				list.Add(new DestinationGroup.Slot { marker = marker });
			}
			Wire.Set(g, "_slots", list);
		});
	}

	private static AllergicCliffsDropTargetController DropTarget(Component parent, string name, Vector3 at) {
		return Wire.Add<AllergicCliffsDropTargetController>(parent.gameObject, name, t => {
			t.transform.position = at;
			t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
			t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
			t._sortingLayer = "Midground";
		});
	}

	private static BridgeAnimationController Bridge(Component parent, string name, Vector3 at) {
		return Wire.Add<BridgeAnimationController>(parent.gameObject, name, b => {
			GameObject end = new GameObject("Cross End");
			end.transform.SetParent(b.transform, false);
			end.transform.position = at + new Vector3(300f, 0f, 0f);
			Wire.Set(b, "_crossEnd", end.transform);
		});
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
