using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>The name of a path's interstitial set, the prefab "MapInterstitial/&lt;name&gt;".</summary>
		public static string InterstitialSetName(int pathId) { return "Path" + pathId; }

		/// <summary>
		/// The map between puzzles: one prefab set per path (by path id) and sixteen spots the
		/// party walks to; a click anywhere skips it.
		/// </summary>
		[Area(Module.MapInterstitial)]
		private static void MapInterstitial(GameObject root) {
			Wire.Add<MapInterstitialController>(root, "MapInterstitialController", mi => {
				MapPaths paths = Resources.Load<MapPaths>("Main/MapPaths");
				Wire.Set(mi, "_prefabSetNames", paths.paths.Select(p => InterstitialSetName(p.id)).ToList());
				Wire.Set(mi, "_destinationGroup", Group(mi.gameObject, 16));
				Button(mi.gameObject, "Click Catcher", mi.OnClick);
			});
		}

		/// <summary>
		/// The road after the last puzzle of the path to Zoombiniville. No controller of its own in
		/// src: the interstitial's controller moves the party on to the path's end.
		/// </summary>
		[Area(Module.RoadToZoombiniville)]
		private static void RoadToZoombiniville(GameObject root) {
			MapInterstitial(root);
		}
	}
}
