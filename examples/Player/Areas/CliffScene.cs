using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>The cliff scene: the party walks in to 16 places on the cliff; a click anywhere goes on.</summary>
		[Area(Module.CliffScene)]
		private static void CliffScene(GameObject root) {
			Wire.Add<CliffSceneController>(root, "CliffSceneController", c => {
				Wire.Set(c, "_destinationGroup", Slots(c.gameObject, "Cliff Group", 16, i => new Vector3(-300f + 40f * i, -200f + 5f * i, 0f)));
				Button(c.gameObject, "Click Catcher", c.OnClick);
			});
		}
	}
}
