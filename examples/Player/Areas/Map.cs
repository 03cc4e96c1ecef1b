using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player {

	public static partial class Areas {

		/// <summary>
		/// The map: a location for every camp and puzzle on the paths (one view per display mode, the
		/// flashing one with a fader), the level choice (a panel with its title and buttons), the log
		/// view and the options panel.
		/// </summary>
		[Area(Module.Map)]
		private static void Map(GameObject root) {
			MapPaths paths = Resources.Load<MapPaths>("Main/MapPaths");
			List<Module> modules = paths.paths.SelectMany(p => p.puzzles.Prepend(p.start).Append(p.end)).Distinct().ToList();
			OptionsController options = Options(root);
			Wire.Add<MapController>(root, "MapController", m => {
				Wire.Set(m, "_options", options);
				Wire.Set(m, "_locations", modules.Select(module => Wire.Add<MapLocationController>(root, module.ToString(), loc => {
					Wire.Set(loc, "_correspondingModule", module);
					Wire.Set(loc, "_displayModeViews", Enum.GetNames(typeof(MapLocationDisplayMode)).Select(n => Wire.Add<SpriteRenderer>(loc.gameObject, n).gameObject).ToList());
					loc.transform.Find("FLASHING").gameObject.AddComponent<SpriteFader>();
					Wire.Component<Button>(loc.gameObject).onClick.AddListener(() => m.OnLocationSelected(loc));
				})).ToList());
				GameObject levelPanel = Wire.Add<Image>(m.gameObject, "levelPanel").gameObject;
				Wire.Set(m, "_levelPanel", levelPanel);
				Wire.Set(m, "_levelTitle", Wire.Add<Text>(levelPanel, "levelTitle"));
				Wire.Set(m, "_levelButtons", Labelled<Button>(levelPanel, "Level", 4, (b, i) => b.onClick.AddListener(() => m.OnLevelSelected(i))));
				Labelled<Button>(m.gameObject, "Options", 1, (b, i) => b.onClick.AddListener(m.OnOptionsButton));
			});
		}

		/// <summary>
		/// The options panel. The language toggles share a ToggleGroup, and a click on one (not a
		/// change the code makes) selects it and calls OnLanguageToggle with the selected object, as
		/// their event triggers do.
		/// </summary>
		private static OptionsController Options(GameObject root) {
			return Wire.Add<OptionsController>(root, "Panel - Options", o => {
				ToggleGroup language = o.gameObject.AddComponent<ToggleGroup>();
				var toggles = new Dictionary<string, Action<bool>> {
					{ "_sfxToggle", o.OnSFXToggle }, { "_musicToggle", o.OnMusicToggle }, { "_englishToggle", null },
					{ "_spanishToggle", null }, { "_captionsToggle", o.OnCaptionsToggle }, { "_debugToggle", o.OnDebugToggle } };
				foreach(var t in toggles) {
					Toggle toggle = t.Value != null ? Labelled<Toggle>(o.gameObject, t.Key, 1)[0] : Labelled<ToggleExtended>(o.gameObject, t.Key, 1, (l, i) => {
						l.group = language;
						l.onClicked.AddListener(_ => {
							EventSystem.current.SetSelectedGameObject(l.gameObject);
							o.OnLanguageToggle(new BaseEventData(EventSystem.current) { selectedObject = EventSystem.current.currentSelectedGameObject });
						});
					})[0];
					if(t.Value != null) toggle.onValueChanged.AddListener(t.Value.Invoke);
					Wire.Set(o, t.Key, toggle);
				}
				var buttons = new Dictionary<string, Action> {
					{ "_userButton", o.OnChangeUser }, { "_quitButton", o.OnQuitButton }, { "_creditsButtons", null },
					{ "Reset", o.OnResetUserDataTapped }, { "Visit All", o.VisitAll }, { "Print", o.OnPrintUserDataTapped }, { "Log", o.ShowLog }, { "Close", o.OnDismiss },
					{ "Add Sixteen Shelter Rock", o.AddSixeenShelterRock }, { "Add Sixteen Shade Tree", o.AddSixteenShadeTree }, { "Add Sixteen Zoombiniville", o.AddSixteenZoombiniville } };
				foreach(var b in buttons) {
					Button button = Labelled<Button>(o.gameObject, b.Key, 1)[0];
					if(b.Value != null) button.onClick.AddListener(b.Value.Invoke);
					if(b.Key.StartsWith("_")) Wire.Set(o, b.Key, button);
				}
				Labelled<Button>(o.gameObject, "Path Level", 4, (b, i) => b.onClick.AddListener(() => o.ChangePathLevel(i)));
				Wire.Set(o, "_levelIndicators", Wire.Many<Text>(o.gameObject, "Level Indicator", 4).ToArray());
				Wire.Add<Text>(o.gameObject, "Version").gameObject.AddComponent<VersionNumber>();
			});
		}

		/// <summary>n new controls under parent, each with a Text label.</summary>
		private static List<T> Labelled<T>(GameObject parent, string name, int n, Action<T, int> set = null) where T : Component {
			return Wire.Many<T>(parent, name, n, (c, i) => { Wire.Add<Text>(c.gameObject, "Label"); set?.Invoke(c, i); });
		}
	}
}
