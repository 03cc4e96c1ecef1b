using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// Zoombini Isle: the creator with a choice group per trait (each choice's click wired to its
		/// value), the part images, the 16 places by the boat, the boat, the cave (spawn point and the
		/// door a Zoombini is dropped on to send it back) and the buttons.
		/// </summary>
		[Area(Module.ZoombiniIsle)]
		private static void ZoombiniIsle(GameObject root) {
			Wire.Add<PartMap>(root, "PartMap", map => {
				foreach(string trait in new[] { "_hair", "_eyes", "_nose", "_feet" }) {
					Wire.Set(map, trait, Enumerable.Range(1, 5).Select(v => new Sprite { name = trait.TrimStart('_') + v }).ToArray());
				}
			});
			Wire.Add<CreatorController>(root, "CreatorController", cc => {
				string[] groups = { "_hairGroup", "_eyesGroup", "_noseGroup", "_feetGroup" };
				for(int i = 0; i < groups.Length; i++) Wire.Set(cc, groups[i], AttributeGroup(cc.gameObject, groups[i].TrimStart('_'), 300f - 80f * i));
				Wire.Set(cc, "_arrowButton", Button(cc.gameObject, "Arrow Button", cc.OnArrowClick));
				Wire.Set(cc, "_cannotCreateButton", Button(cc.gameObject, "Cannot Create Button", cc.OnCannotCreateArrowClick));
				Wire.Set(cc, "_nameButton", Button(cc.gameObject, "Name Button", cc.OnNameClick));
				Wire.Set(cc, "_randomAllButton", Button(cc.gameObject, "Random All Button", cc.OnRandomAllClick));
				Button(cc.gameObject, "Random Button", cc.OnRandomClick);
				Wire.Set(cc, "_destinationGroup", Slots(cc.gameObject, "Waiting Group", 16, i => new Vector3(-200f + 50f * (i % 8), -150f - 70f * (i / 8), 0f)));
				Wire.Set(cc, "_boatDestination", Slots(cc.gameObject, "Boat", 1, i => new Vector3(350f, -250f, 0f)));
				GameObject cave = new GameObject("Cave");
				cave.transform.SetParent(cc.transform, false);
				cave.transform.localPosition = new Vector3(-450f, -100f, 0f);
				Wire.Set(cc, "_spawnPoint", cave);
				DropTargetController door = Wire.Add<DropTargetController>(cave, "Cave Door");
				door.gameObject.layer = LayerMask.NameToLayer("DropTarget");
				door.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(120f, 160f);
				Wire.Set(cc, "_caveDoor", door.gameObject);
			});
		}

		/// <summary>Five choices in a row at height y, each with its highlight, clicking OnChoiceClick with its value.</summary>
		private static AttributeGroup AttributeGroup(GameObject parent, string name, float y) {
			return Wire.Add<AttributeGroup>(parent, name, g => {
				Image[] choices = Wire.Many<Image>(g.gameObject, "Choice", 5, (image, value) => {
					image.transform.localPosition = new Vector3(200f + 60f * value, y, 0f);
					image.gameObject.AddComponent<Button>().onClick.AddListener(() => g.OnChoiceClick(value));
				}).ToArray();
				Wire.Set(g, "_choices", choices);
				Wire.Set(g, "_highlights", choices.Select(c => {
					GameObject highlight = new GameObject("Highlight");
					highlight.transform.SetParent(c.transform, false);
					return highlight;
				}).ToArray());
			});
		}

		private static Button Button(GameObject parent, string name, UnityAction onClick) {
			Button button = Wire.Add<Button>(parent, name);
			button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>A new empty object under parent, at its origin.</summary>
		public static GameObject Child(Component parent, string name) {
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>A new empty object under parent, at the world point (x, y).</summary>
		public static GameObject Point(Component parent, string name, float x, float y) {
			GameObject go = Child(parent, name);
			go.transform.position = new Vector3(x, y, 0f);
			return go;
		}

		/// <summary>A group of n slots, each at a marker of its own placed at position(i), sorted by slot; ready readies each marker (e.g. as a drop target).</summary>
		public static DestinationGroup Slots(GameObject parent, string name, int n, Func<int, Vector3> position, Action<GameObject, int> ready = null) {
			return Wire.Add<DestinationGroup>(parent, name, g => Wire.Set(g, "_slots", Enumerable.Range(0, n).Select(i => {
				GameObject marker = new GameObject("Slot " + i);
				marker.transform.SetParent(g.transform, false);
				marker.transform.localPosition = position(i);
				ready?.Invoke(marker, i);
				return new DestinationGroup.Slot { marker = marker, customSortOrder = i };
			}).ToList()));
		}
	}
}
