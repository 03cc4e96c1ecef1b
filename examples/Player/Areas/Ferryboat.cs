using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Ferryboat: the dock on the left (20 spots, the last four free for Zoombinis thrown back), the
		/// boats of the four levels on the right, one over the other, each with a grid of seats (level 0:
		/// a row of 16; 1: 2 x 8, side by side and front to back adjacent; 2: 2 x 8 and diagonals; 3:
		/// 4 x 4 and diagonals), and the captain.
		/// </summary>
		[Area(Module.Ferryboat)]
		private static void Ferryboat(GameObject root) {
			Wire.Add<FerryboatController>(root, "FerryboatController", c => {
				FerryboatPoint(c, "_zoombiniSpawnPoint", -1000f, -200f);
				FerryboatPoint(c, "_shorePoint", -1000f, -400f);
				FerryboatPoint(c, "_exitPoint", -1100f, -400f);
				FerryboatPoint(c, "_fishingStartPoint", 0f, -500f);
				FerryboatPoint(c, "_fishingMidPoint", -300f, 0f);
				GameObject boats = FerryboatPoint(c, "_boatContainer", 0f, 0f);
				Wire.Set(c, "_introDestinationGroup", Slots(c.gameObject, "Dock", 20, i => new Vector3(-900f + 45f * (i % 10), -200f - 60f * (i / 10), 0f)));
				Wire.Set(c, "_otherZoombinisOnDock", Slots(c.gameObject, "Loose On Dock", 20, i => new Vector3(-900f + 45f * i, -350f, 0f)));
				Wire.Set(c, "_boatConfigurations", new List<BoatConfiguration> {
					FerryboatBoat(boats, 0, 16, 1, false), FerryboatBoat(boats, 1, 8, 2, false), FerryboatBoat(boats, 2, 8, 2, true), FerryboatBoat(boats, 3, 4, 4, true) });
				Wire.Set(c, "_captain", Wire.Add<CaptainAnimationController>(c.gameObject, "Captain", cap => Wire.Set(cap, "_performances",
					Enum.GetValues(typeof(CaptainAnimationController.AnimationType)).Cast<CaptainAnimationController.AnimationType>()
						.Select(t => new CaptainAnimationController.Performance { type = t, label = t.ToString().ToLower(), voice = "audio/captain/" + t }).ToList())));
			});
		}

		private static GameObject FerryboatPoint(FerryboatController c, string field, float x, float y) {
			GameObject point = Point(c, field.TrimStart('_'), x, y);
			Wire.Set(c, field, point);
			return point;
		}

		/// <summary>A boat whose seats, numbered along the rows, are drop targets adjacent to their neighbours.</summary>
		private static BoatConfiguration FerryboatBoat(GameObject container, int level, int cols, int rows, bool diagonals) {
			return Wire.Add<BoatConfiguration>(container, "Boat " + level, b => {
				b.destinationGroup = Slots(b.gameObject, "Seats", cols * rows, i => new Vector3(60f * (i % cols) - 400f, 100f * (i / cols), 0f), (spot, i) => {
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
	}
}
