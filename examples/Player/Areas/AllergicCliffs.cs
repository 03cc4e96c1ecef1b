/*
 * Builds the Allergic Cliffs scene under the root: a celebration object and the controller, whose
 * private fields are filled by name through Wire.Set. CliffsLine, CliffsDropTarget and
 * CliffsBridge each add a child under the controller and return its component so the builder can
 * store it. The upper and lower positions are shared by each bridge and its drop target.
 */
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Allergic Cliffs: the line of Zoombinis on the left, the two bridges with their drop targets
		/// in the middle, the holding areas of the rejected and the exit lines on the right.
		/// </summary>
		[Area(Module.AllergicCliffs)]
		private static void AllergicCliffs(GameObject root) {
			// Each vector feeds both a drop target and its bridge, so moving one here moves the
			// pair together.
			Vector3 upper = new Vector3(0f, 200f, 0f);
			Vector3 lower = new Vector3(0f, -200f, 0f);
			Wire.Add<CelebrationController>(root, "Celebration");
			Wire.Add<AllergicCliffsController>(root, "AllergicCliffsController", c => {
				Wire.Set(c, "_introDestinationGroup", CliffsLine(c, "Intro", 16, -900f, 0f));
				Wire.Set(c, "_upperBridgeFailureDestinationGroup", CliffsLine(c, "Upper Failure", 6, -300f, 300f));
				Wire.Set(c, "_lowerBridgeFailureDestinationGroup", CliffsLine(c, "Lower Failure", 6, -300f, -300f));
				Wire.Set(c, "_upperExitDestinationGroup", CliffsLine(c, "Upper Exit", 16, 600f, 200f));
				Wire.Set(c, "_lowerExitDestinationGroup", CliffsLine(c, "Lower Exit", 16, 600f, -200f));
				Wire.Set(c, "_offscreenExitDestinationGroup", CliffsLine(c, "Offscreen Exit", 16, 1500f, 0f));
				Wire.Set(c, "_upperBridgeDropTarget", CliffsDropTarget(c, "Upper Drop Target", upper));
				Wire.Set(c, "_lowerBridgeDropTarget", CliffsDropTarget(c, "Lower Drop Target", lower));
				Wire.Set(c, "_upperBridgeAnimationController", CliffsBridge(c, "Upper Bridge", upper));
				Wire.Set(c, "_lowerBridgeAnimationController", CliffsBridge(c, "Lower Bridge", lower));
				GameObject bounds = Child(c, "Restrict Bounds");
				// The box collider's 3000 by 1000 size is the area given to the controller as the
				// Zoombinis' bounds.
				bounds.AddComponent<BoxCollider2D>().size = new Vector2(3000f, 1000f);
				Wire.Set(c, "_zoombiniRestrictBounds", bounds);
			});
		}

		/// <summary>A group of slots leftwards from (x, y), eight to a row, the rows downwards.</summary>
		private static DestinationGroup CliffsLine(Component parent, string name, int slots, float x, float y) {
			// Slot 9 of the intro line at (-900, 0): column 9 % 8 = 1 and row 9 / 8 = 1 give
			// (-940, -40), so 16 slots fill two rows.
			return Slots(parent.gameObject, name, slots, i => new Vector3(x - 40f * (i % 8), y - 40f * (i / 8), 0f));
		}

		private static AllergicCliffsDropTargetController CliffsDropTarget(Component parent, string name, Vector3 at) {
			return Wire.Add<AllergicCliffsDropTargetController>(parent.gameObject, name, t => {
				t.transform.position = at;
				t.gameObject.layer = LayerMask.NameToLayer("DropTarget");
				t.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
				t._sortingLayer = "Midground";
			});
		}

		private static BridgeAnimationController CliffsBridge(Component parent, string name, Vector3 at) {
			return Wire.Add<BridgeAnimationController>(parent.gameObject, name, b => {
				// The cross end's x is 300 right of the bridge's x, e.g. 300 for the upper bridge
				// at y 200.
				Wire.Set(b, "_crossEnd", Point(b, "Cross End", at.x + 300f, at.y).transform);
			});
		}
	}
}
