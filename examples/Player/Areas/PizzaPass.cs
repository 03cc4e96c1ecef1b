using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Pizza Pass: the controller with its Zoombini groups, the three trolls and the one that only
		/// holds spare toppings, the entree machine with five pizza and three sundae toggles, the reject
		/// pile, the entree view factory, and the paths the entrees and Zoombinis follow.
		/// </summary>
		[Area(Module.PizzaPass)]
		private static void PizzaPass(GameObject root) {
			PizzaPassController pc = Wire.Add<PizzaPassController>(root, "PizzaPassController", c => {
				Wire.Set(c, "_introDestinationGroup", Group(root, 16));
				Wire.Set(c, "_deliveryStartDestintionGroup", Group(root, 2));
				Wire.Set(c, "_deliveryEndDestinationGroup", Group(root, 2));
				Wire.Set(c, "_deliveryReturnDestintionGroup", Group(root, 2));
				Wire.Set(c, "_exitDestinationGroup", Group(root, 16));
				Wire.Set(c, "_exitDestinationGroupForDelivery", Group(root, 4));
				Wire.Set(c, "rejectGroup", Wire.Add<SlotController>(root, "Pit", s =>
					Wire.Set(s, "_slotMarkers", Enumerable.Range(0, 4).Select(i => new GameObject("Pit " + i)).ToList())));
				Wire.Set(c, "_trolls", new List<PizzaPassTroll> { PizzaTroll<PizzaPassTroll>(root, "Arno"), PizzaTroll<PizzaPassTrollWilla>(root, "Willa"), PizzaTroll<PizzaPassTrollShyler>(root, "Shyler") });
				Wire.Set(c, "_otherTroll", PizzaTroll<PizzaPassTroll>(root, "Spare toppings"));
				Wire.Set(c, "_entreeMachineController", Wire.Add<PizzaPassEntreeMachineController>(root, "Entree Machine", m => {
					Wire.Set(m, "pizzaButtons", PizzaToggles(m.gameObject, "Pizza", 5));
					Wire.Set(m, "sundaeButtons", PizzaToggles(m.gameObject, "Sundae", 3));
					Wire.Set(m, "_buttonSoundPaths", new[] { "audio/PizzaPass/button1", "audio/PizzaPass/button2" });
				}));
			});
			// The scene starts with no Zoombini at the machine.
			Object.Destroy(((ZoombiniController)Wire.Get(pc, "_currentZoombini")).gameObject);
			Wire.Set(pc, "_currentZoombini", null);

			Wire.Add<PizzaPassEntreeViewFactory>(root, "Entree Factory", f => Wire.Set(f, "entreeViewPrefab", Engine.MakePrefab(() => {
				PizzaPassEntreeViewSWF view = Wire.Add<PizzaPassEntreeViewSWF>(null, "Entree");
				view.gameObject.AddComponent<TweenPathFollower>();
				return view.gameObject;
			})));
			foreach(string name in new[] { "pathToStand2", "ArnoToRock", "ArnoToPit", "WillaToRock", "WillaToPit", "ShylerToRock", "ShylerToPit" }) {
				Wire.Add<iTweenPath>(root, name, p => {
					p.pathName = name;
					p.nodes = new List<Vector3> { new Vector3(100f, 50f, 0f), new Vector3(200f, -100f, 0f) };
				});
			}
		}

		private static T PizzaTroll<T>(GameObject root, string name) where T : PizzaPassTroll {
			return Wire.Add<T>(root, name, t => {
				Wire.Set(t, "_acceptClips", new List<string> { "yum1", "yum2" });
				Wire.Set(t, "_rejectClips", new List<string> { "yuck1", "yuck2" });
				Wire.Set(t, "_moreToppingClips", new List<string> { "more1", "more2" });
				Wire.Set(t, "_repeatClips", new List<string> { "again1" });
				Wire.Set(t, "_tossToRockPath", name + "ToRock");
				Wire.Set(t, "_tossToPitPath", name + "ToPit");
			});
		}

		/// <summary>n toggles, each under a holder object that the machine shows for the toppings in play.</summary>
		private static ToggleExtended[] PizzaToggles(GameObject machine, string name, int n) {
			return Enumerable.Range(0, n).Select(i => {
				GameObject holder = new GameObject(name + " " + i);
				holder.transform.SetParent(machine.transform, false);
				return Wire.Add<ToggleExtended>(holder, "Toggle");
			}).ToArray();
		}
	}
}
