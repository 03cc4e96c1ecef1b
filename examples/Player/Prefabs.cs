/*
 * Builds the prefabs the game loads with Resources.Load and registers each builder with Engine
 * under its Resources path. Scenes.Register calls Register last, after the scene builders are in.
 * Each builder lays out the objects through Wire, which sets the fields given here and then gives
 * every other unset serialized reference a child object, list or empty value. Map-path builders
 * are made from the MapPaths asset as it is when Register runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Player {

	/// <summary>Builders of the prefabs that the scripts load with Resources.Load.</summary>
	public static class Prefabs {

		public static void Register() {
			Engine.RegisterPrefab("HUD/Panel - Choose Game", ChooseGamePanel);
			// Both paths share one builder, so the large panel is built exactly like the standard
			// one.
			Engine.RegisterPrefab("HUD/Panel - Choose Game LARGE", ChooseGamePanel);
			Engine.RegisterPrefab("HUD/Toggle - Username", () => {
				Toggle toggle = Wire.Add<Toggle>(null, "Toggle - Username");
				// NameToggle goes on the toggle's own object, and the toggle forwards every value
				// change to it.
				NameToggle name = Wire.Component<NameToggle>(toggle.gameObject);
				toggle.onValueChanged.AddListener(name.OnValueChanged);
				return toggle.gameObject;
			});
			Engine.RegisterPrefab("Main/ZoombiniController", () => {
				// The body's clip (its animations by label, a look part per trait value) on a
				// child of its own, drawn by a renderer that the sorting calls set.
				ZoombiniController zc = Wire.Add<ZoombiniController>(null, "ZoombiniController", z => {
					EntityAnimationController clip = Wire.Add<EntityAnimationController>(z.gameObject, "Animation");
					clip.gameObject.AddComponent<Renderer>();
					Wire.Set(z, "_animation", clip);
				});
				zc.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 100f);
				return zc.gameObject;
			});
			Engine.RegisterPrefab("HUD/Wait Screen", () => {
				GameObject window = new GameObject("Wait Screen");
				Wire.Add<Text>(window, "Text");
				Wire.Add<Image>(window, "Spinning Icon");
				return window;
			});
			// One empty background object per direction value, named after its registration key.
			foreach(Zoombiniville_Direction d in Enum.GetValues(typeof(Zoombiniville_Direction))) {
				string name = "Zoombiniville_" + d + "_BG";
				Engine.RegisterPrefab("Zoombiniville/" + name, () => new GameObject(name));
			}
			Engine.RegisterPrefab("Zoombiniville/EndGameBanner", () => Wire.Add<EndGameBanner>(null, "EndGameBanner",
				b => Wire.Add<Button>(b.gameObject, "Close").onClick.AddListener(b.OnClose)).gameObject);
			// MapPaths is read once here: a path not in the asset at this point gets no
			// interstitial prefab.
			foreach(MapPaths.MapPath path in Resources.Load<MapPaths>("Main/MapPaths").paths) {
				// The local copy gives each builder the path of its own iteration.
				MapPaths.MapPath p = path;
				Engine.RegisterPrefab("MapInterstitial/" + Areas.InterstitialSetName(p.id), () => InterstitialSet(p));
			}
		}

		/// <summary>A path's map: a location per puzzle and, last, the oracle at its end camp; one image per path level each.</summary>
		private static GameObject InterstitialSet(MapPaths.MapPath path) {
			InterstitialSet set = Wire.Add<InterstitialSet>(null, "Set " + path.displayName);
			// The end camp is appended after the puzzles, so the oracle's location is always last
			// in set.locations.
			foreach(Module module in path.puzzles.Concat(new[] { path.end })) {
				set.locations.Add(Wire.Add<InterstitialLocationController>(set.gameObject, module.ToString(), l => {
					Wire.Set(l, "_correspondingModule", module);
					// Four images, "Level 0" to "Level 3", each a SpriteRenderer with a
					// SpriteFader; set before Wire fills the rest, so Wire leaves this list as
					// built.
					Wire.Set(l, "_pathImages", Enumerable.Range(0, 4).Select(i => Wire.Add<SpriteRenderer>(l.gameObject, "Level " + i).gameObject.AddComponent<SpriteFader>().gameObject).ToList());
				}));
			}
			return set.gameObject;
		}

		private static GameObject ChooseGamePanel() {
			ChooseGamePanel panel = Wire.Add<ChooseGamePanel>(null, "Panel - Choose Game", p => {
				GameObject list = new GameObject("List Of Names");
				list.transform.SetParent(p.transform, false);
				// The name list sits at y 100, above the buttons stacked down from 0 in steps of
				// 40.
				list.transform.localPosition = new Vector3(0f, 100f, 0f);
				list.AddComponent<ToggleGroup>();
				Wire.Set(p, "_listOfNames", list);
				Button start = Scenes.PanelButton(p, "_startButton", "_startButtonText", p.OnStartButton, 0f);
				Scenes.PanelButton(p, "_deleteButton", "_deleteButtonText", p.OnDeleteButton, -40f);
				Scenes.PanelButton(p, "_cancelButton", "_cancelButtonText", p.OnCancelButton, -80f);
				Scenes.PanelButton(p, "_newGameButton", "_newGameButtonText", p.OnNewGameButton, -120f);
				Scenes.PanelButton(p, "_practiceButton", "_practiceText", p.OnPracticeButton, -160f);
				// A null button field keeps the intro button off the panel; only its label field
				// is set.
				Scenes.PanelButton(p, null, "_watchIntroText", p.OnViewIntroButton, -200f);
				// Start is the default focused button.
				p.gameObject.AddComponent<UIFocusHandler>().m_defaultButton = start;
			});
			return panel.gameObject;
		}
	}
}
