using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;

/// <summary>
/// The Ferryboat scene as the test host builds it: the dock on the left (20 spots, the last four
/// free for Zoombinis thrown back), the boats of the four levels on the right, one over the other,
/// each with a grid of seats (level 0: a row of 16; 1: 2 x 8, side by side and front to back
/// adjacent; 2: 2 x 8 and diagonals; 3: 4 x 4 and diagonals), and the captain.
/// </summary>
public static class FerryboatScene {

	public static void Build(GameObject root) {
		Wire.Add<FerryboatController>(root, "FerryboatController", c => {
			Point(c, "_zoombiniSpawnPoint", -1000f, -200f);
			Point(c, "_shorePoint", -1000f, -400f);
			Point(c, "_exitPoint", -1100f, -400f);
			Point(c, "_fishingStartPoint", 0f, -500f);
			Point(c, "_fishingMidPoint", -300f, 0f);
			GameObject boats = Point(c, "_boatContainer", 0f, 0f);
			Wire.Set(c, "_introDestinationGroup", Group(c.gameObject, "Dock", 20, i => new Vector3(-900f + 45f * (i % 10), -200f - 60f * (i / 10), 0f)));
			Wire.Set(c, "_otherZoombinisOnDock", Group(c.gameObject, "Loose On Dock", 20, i => new Vector3(-900f + 45f * i, -350f, 0f)));
			Wire.Set(c, "_boatConfigurations", new List<BoatConfiguration> {
				Boat(boats, 0, 16, 1, false), Boat(boats, 1, 8, 2, false), Boat(boats, 2, 8, 2, true), Boat(boats, 3, 4, 4, true) });
			Wire.Set(c, "_captain", Wire.Add<CaptainAnimationController>(c.gameObject, "Captain", cap => Wire.Set(cap, "_performances",
				Enum.GetValues(typeof(CaptainAnimationController.AnimationType)).Cast<CaptainAnimationController.AnimationType>()
					.Select(t => new CaptainAnimationController.Performance { type = t, label = t.ToString().ToLower(), voice = "audio/captain/" + t }).ToList())));
		});
	}

	private static GameObject Point(FerryboatController c, string field, float x, float y) {
		GameObject point = new GameObject(field.TrimStart('_'));
		point.transform.SetParent(c.transform, false);
		point.transform.position = new Vector3(x, y, 0f);
		Wire.Set(c, field, point);
		return point;
	}

	private static DestinationGroup Group(GameObject parent, string name, int slots, Func<int, Vector3> at, Action<GameObject, int> marker = null) {
		return Wire.Add<DestinationGroup>(parent, name, g => Wire.Set(g, "_slots", Enumerable.Range(0, slots).Select(i => {
			GameObject spot = new GameObject("Spot " + i);
			spot.transform.SetParent(g.transform, false);
			spot.transform.position = at(i);
			marker?.Invoke(spot, i);
			return new DestinationGroup.Slot { marker = spot };
		}).ToList()));
	}

	/// <summary>A boat whose seats, numbered along the rows, are drop targets adjacent to their neighbours.</summary>
	private static BoatConfiguration Boat(GameObject container, int level, int cols, int rows, bool diagonals) {
		return Wire.Add<BoatConfiguration>(container, "Boat " + level, b => {
			b.destinationGroup = Group(b.gameObject, "Seats", cols * rows, i => Seat(i, cols), (spot, i) => {
				spot.layer = LayerMask.NameToLayer("DropTarget");
				spot.AddComponent<BoxCollider2D>().size = new Vector2(50f, 70f);
				Wire.Component<DropTargetController>(spot);
				BoatSpotMarker seat = spot.AddComponent<BoatSpotMarker>();
				seat.index = i;
				seat.dataArcadeLocationID = i + 1;
				seat.adjacentIndices = Enumerable.Range(0, cols * rows).Where(j => j != i
					&& Math.Abs(j % cols - i % cols) <= 1 && Math.Abs(j / cols - i / cols) <= 1
					&& (diagonals || j % cols == i % cols || j / cols == i / cols)).ToArray();
			});
		});
	}

	public static Vector3 Seat(int index, int cols) {
		return new Vector3(60f * (index % cols) - 400f, 100f * (index / cols), 0f);
	}

	/// <summary>Drags the Zoombini onto the point and lets go, as the player does.</summary>
	public static void Drag(ZoombiniController zc, Vector3 to) {
		Input.mousePosition = to;
		zc.SendMessage("OnMouseDown");
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}
}
