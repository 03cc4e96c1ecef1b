using UnityEngine;

namespace Player {

	public static partial class Areas {

		[Area(Module.ZoombiniIsle)]
		private static void ZoombiniIsle(GameObject root) {
			Wire.Add<CreatorController>(root, "CreatorController");
		}
	}
}
