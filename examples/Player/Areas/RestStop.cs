using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player {

	public static partial class Areas {

		/// <summary>Shelter Rock: its arrows lead to the two paths that start there.</summary>
		[Area(Module.ShelterRock)]
		private static void ShelterRock(GameObject root) {
			RestStop(root, Module.ShelterRock, 1, 2);
		}

		/// <summary>Shade Tree: one path starts there, so it has the upper arrow only.</summary>
		[Area(Module.ShadeTree)]
		private static void ShadeTree(GameObject root) {
			RestStop(root, Module.ShadeTree, 3, -1);
		}

		/// <summary>
		/// A camp: sixteen ground spots and a wall of 5 rows by 7 cubbies (each spot a drop target; the
		/// buffer columns 0 and 6 lie beyond the screen's edges, out of view and of a drag's reach), the
		/// scroll buttons and gears, the path arrows with a row of spots on each exit, and an easter egg of each kind (the
		/// animated one is the cloud that darkens the sky).
		/// </summary>
		private static void RestStop(GameObject root, Module camp, int upperPathId, int lowerPathId) {
			RestStopController rs = Wire.Add<RestStopController>(root, "RestStopController", r => {
				Wire.Set(r, "_thisRestStop", camp);
				Wire.Set(r, "_upperPathId", upperPathId);
				Wire.Set(r, "_lowerPathId", lowerPathId);
				Wire.Set(r, "_groundDestinationGroup", Group(r.gameObject, 16, (m, i) => {
					m.transform.localPosition = new Vector3(i * 60f - 450f, -400f, 0f);
					DropSpot(m).AddComponent<GroundSpotMarker>().index = i;
				}));
				Wire.Set(r, "_upperExitGroup", Group(r.gameObject, 16));
				Wire.Set(r, "_lowerExitGroup", Group(r.gameObject, 16));
				Wire.Set(r, "_cubbyController", Wire.Add<CubbyController>(r.gameObject, "Cubbies", cc => {
					Wire.Set(cc, "_rowContainers", Wire.Many<CubbyRowContainer>(cc.gameObject, "Row", 5, (row, ri) => {
						for(int c = 0; c < 7; c++) {
							GameObject spot = new GameObject("Cubby " + c);
							spot.transform.SetParent(row.transform, false);
							spot.transform.localPosition = new Vector3(c % 6 == 0 ? (c - 3) * 400f : c * 100f - 300f, 300f - ri * 80f, 0f);
							CubbySpotMarker marker = DropSpot(spot).AddComponent<CubbySpotMarker>();
							marker.col = c;
							marker.row = ri;
						}
					}));
					Wire.Set(cc, "_leftGears", Wire.Many<GearAnimationController>(cc.gameObject, "Left Gear", 2).ToArray());
					Wire.Set(cc, "_rightGears", Wire.Many<GearAnimationController>(cc.gameObject, "Right Gear", 2).ToArray());
				}));
				EasterEggAnimation cloud = Wire.Add<EasterEggAnimation>(r.gameObject, "Cloud");
				Wire.Set(r, "_cloudEasterEgg", cloud);
				Wire.Set(r, "_cloudBackground", Wire.Add<SpriteRenderer>(r.gameObject, "Sky").gameObject);
				Wire.Set(r, "_easterEggs", new EasterEggBase[] {
					cloud,
					Wire.Add<EasterEggGroup>(r.gameObject, "Lanterns", g => Wire.Set(g, "_elements", Wire.Many<SpriteRenderer>(g.gameObject, "Lantern", 2).Select(l => l.gameObject).ToList())),
					Wire.Add<MultipartEasterEggAnimation>(r.gameObject, "Critter", m => Wire.Set(m, "_startFrames", new[] { "peek", "hide" }))
				});
			});
			((Button)Wire.Get(rs, "_upperPath")).onClick.AddListener(rs.OnUpperPath);
			if(lowerPathId < 0) {
				Wire.Set(rs, "_lowerPath", null);
			} else {
				((Button)Wire.Get(rs, "_lowerPath")).onClick.AddListener(rs.OnLowerPath);
			}
			CubbyController cubbies = (CubbyController)Wire.Get(rs, "_cubbyController");
			((Button)Wire.Get(cubbies, "_pageLeft")).onClick.AddListener(cubbies.OnPageLeft);
			((Button)Wire.Get(cubbies, "_pageRight")).onClick.AddListener(cubbies.OnPageRight);
			((Button)Wire.Get(cubbies, "_columnLeft")).onClick.AddListener(cubbies.OnColumnLeft);
			((Button)Wire.Get(cubbies, "_columnRight")).onClick.AddListener(cubbies.OnColumnRight);
		}

		/// <summary>Makes the object a drop target for a dragged Zoombini.</summary>
		private static GameObject DropSpot(GameObject spot) {
			spot.layer = LayerMask.NameToLayer("DropTarget");
			spot.AddComponent<BoxCollider2D>().size = new Vector2(50f, 50f);
			Wire.Component<RestStopDropTargetController>(spot);
			return spot;
		}
	}
}
