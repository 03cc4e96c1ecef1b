using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player {

	public static partial class Areas {

		/// <summary>Houses per view, NORTH to WEST, as the controller's house order spreads its 23 houses.</summary>
		private static readonly int[] VillageHouses = { 5, 6, 6, 6 };
		private const int VillageBuildingsPerView = 4;

		/// <summary>
		/// The village: four views, each with a row of spots for Zoombinis, four of the sixteen award
		/// buildings and its houses; the arrows, the plaque with its close button, the banner container and the fireworks.
		/// </summary>
		[Area(Module.Zoombiniville)]
		private static void Zoombiniville(GameObject root) {
			Wire.Add<ZoombinivilleController>(root, "ZoombinivilleController", zc => {
				int house = 1;
				ZoombinivilleDirectionalView[] views = new ZoombinivilleDirectionalView[4];
				for(int v = 0; v < 4; v++) {
					Zoombiniville_Direction direction = (Zoombiniville_Direction)v;
					views[v] = Wire.Add<ZoombinivilleDirectionalView>(zc.gameObject, "View " + direction, view => {
						Wire.Set(view, "_direction", direction);
						Wire.Set(view, "_destinationGroup", Group(view.gameObject, 16));
						Wire.Set(view, "_buildings", Enumerable.Range(0, VillageBuildingsPerView)
							.Select(i => Building<ZoombinivilleBuildingController>(view.gameObject, v * VillageBuildingsPerView + i + 1)).ToArray());
						Wire.Set(view, "_houses", Enumerable.Range(0, VillageHouses[v])
							.Select(i => Building<BuildingBase>(view.gameObject, house++)).ToArray());
					});
				}
				Wire.Set(zc, "_views", views);
				Wire.Set(zc, "_plaque", Wire.Add<PlaqueController>(zc.gameObject, "Plaque", p => Button(p.gameObject, "Close", p.Hide)));
				Wire.Set(zc, "_plaqueIntros", Enumerable.Range(1, 16).Select(i => "Plaque_Building_" + i).ToArray());
				Wire.Set(zc, "_zoombiniScale", 1f);
				Wire.Set(zc, "_incompleteNarrations", new[] { "audio/narrator/NARvilleOP1", "audio/narrator/NARvilleOP2", "audio/narrator/NARvilleOP3" });
				Wire.Set(zc, "_incompleteTimeouts", new[] { "audio/narrator/NARvilleTO1", "audio/narrator/NARvilleTO2" });
				Wire.Set(zc, "_completeNarration", "audio/narrator/NARvilleEnd");
				Wire.Set(zc, "_completeTimeout", "audio/narrator/NARvilleEndTO");
				Wire.Set(zc, "_leftButton", Wire.Add<Button>(zc.gameObject, "Left Arrow", b => b.onClick.AddListener(zc.OnLeftArrow)));
				Wire.Set(zc, "_rightButton", Wire.Add<Button>(zc.gameObject, "Right Arrow", b => b.onClick.AddListener(zc.OnRightArrow)));
			});
		}

		private static T Building<T>(GameObject view, int id) where T : BuildingBase {
			return Wire.Add<T>(view, typeof(T).Name + " " + id, b => Wire.Set(b, "_id", id));
		}

		/// <summary>A destination group with n slots in a row, each at a marker of its own; ready readies each marker (e.g. as a drop target).</summary>
		public static DestinationGroup Group(GameObject parent, int n, Action<GameObject, int> ready = null) {
			return Slots(parent, "Destination Group", n, i => new Vector3(i * 60f, 0f, 0f), ready);
		}
	}
}
