using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player {

	/// <summary>
	/// Builders of the scenes and prefabs, as the scene files would lay them out: the objects that
	/// the scripts reach, with their serialized fields set.
	/// </summary>
	public static class Scenes {

		public const string Splash = "Splash";
		public const string Main = "MainScene";
		public const string HUD = "HUD";

		public static void Register() {
			Engine.RegisterScene(Splash, BuildSplash);
			Engine.RegisterScene(Main, BuildMain);
			Engine.RegisterScene(HUD, BuildHUD);
			ModuleLookup lookup = Resources.Load<ModuleLookup>("Main/ModuleLookup");
			foreach(Module m in Enum.GetValues(typeof(Module))) {
				string scene = lookup.GetSceneNameForModule(m);
				if(string.IsNullOrEmpty(scene)) continue;
				Module module = m;
				Engine.RegisterScene(scene, () => BuildArea(module, scene));
			}
			Prefabs.Register();
		}

		private static void BuildArea(Module module, string scene) {
			Action<GameObject> build;
			if(Host.Areas.TryGetValue(module, out build) || Areas.Builders.TryGetValue(module, out build)) {
				build(new GameObject(scene));
			} else {
				Debug.Log("Scene '" + scene + "' has no builder in this host; nothing is loaded.");
			}
		}

		private static void BuildSplash() {
			Wire.Add<SplashController>(null, "Splash");
		}

		private static void BuildMain() {
			GameObject root = new GameObject("Main");
			Wire.Add<EventSystem>(root, "EventSystem");
			Wire.Add<SoundManager>(root, "SoundManager");
			Wire.Add<DataManager>(root, "DataManager", dm => {
				Wire.Set(dm, "_moduleLookup", Resources.Load<ModuleLookup>("Main/ModuleLookup"));
				dm.mapPaths = Resources.Load<MapPaths>("Main/MapPaths");
				dm.MAX_ZOOMBINIS = 625;
			});
			GameObject canvas = new GameObject("Canvas");
			canvas.transform.SetParent(root.transform, false);
			LoadingScreen loading = Wire.Add<LoadingScreen>(canvas, "Loading Screen", l => Wire.Set(l, "_images", Wire.Many<Image>(l.gameObject, "Image", 4)));
			Wire.Add<Text>(canvas, "Debug Text").gameObject.AddComponent<DebugText>();
			Wire.Add<MainController>(root, "MainController", mc => Wire.Set(mc, "_loadingScreen", loading));
			Wire.Add<MusicController>(root, "Music");
			Wire.Add<AmbientSoundController>(root, "Ambient Sound");
			new GameObject("Panel - Data Arcade").transform.SetParent(canvas.transform, false);
			Wire.Add<LogOutput>(canvas, "DebugLogCanvas");
		}

		private static void BuildHUD() {
			GameObject root = new GameObject("HUD");
			// The panels wake before the HUD, which hides them in its Awake.
			UserManagementController users = Wire.Add<UserManagementController>(root, "User Management");
			NewGamePanel newGame = (NewGamePanel)Wire.Get(users, "_newGamePanel");
			((InputField)Wire.Get(newGame, "_inputField")).onValueChanged.AddListener(newGame.OnValueChange);
			Wire.Add<HUDController>(root, "HUDController", hud => {
				Wire.Set(hud, "_userManagement", users);
				var groups = new List<HUDButtonGroup>();
				foreach(HUD_TYPE type in Enum.GetValues(typeof(HUD_TYPE))) {
					groups.Add(Wire.Add<HUDButtonGroup>(hud.gameObject, "Buttons " + type, g => {
						g.type = type;
						var clicks = new Dictionary<string, UnityEngine.Events.UnityAction> {
							{ "_helpButton", hud.OnHelp }, { "_mapButton", hud.OnMap }, { "_arrowButton", hud.OnArrow }, { "_skipButton", hud.OnSkip } };
						foreach(var b in clicks)
							Wire.Set(g, b.Key, Wire.Add<Button>(g.gameObject, b.Key.TrimStart('_'), button => button.onClick.AddListener(b.Value)).gameObject);
					}));
				}
				Wire.Set(hud, "_buttonGroups", groups);
				Wire.Set(hud, "_dialogBox", Wire.Add<DialogBoxController>(hud.gameObject, "Dialog", d => Wire.Set(d, "_buttons", DialogButtons(d))));
				Wire.Set(hud, "_helpBox", Wire.Add<HelpBoxController>(hud.gameObject, "Help", d => Wire.Set(d, "_buttons", DialogButtons(d))));
				Wire.Set(hud, "_activeZoombiniName", Wire.Add<Image>(hud.gameObject, "Zoombini Name", i => Wire.Add<Text>(i.gameObject, "Text")));
				Wire.Set(hud, "_closedCaptioning", Wire.Add<ClosedCaptioningController>(hud.gameObject, "Closed Captioning", c => c.gameObject.AddComponent<Canvas>().sortingOrder = 10));
				Wire.Set(hud, "_achievementPopup", Wire.Add<AchievementPopup>(hud.gameObject, "Achievement Popup", a => {
					Wire.Component<SingleAchievementController>(a.gameObject);
					a.gameObject.SetActive(false);
				}));
			});
		}

		/// <summary>
		/// A box's three buttons: a click selects the button, and the box's OnButtonClicked gets the
		/// event with the selected object, as the buttons' event triggers pass it.
		/// </summary>
		private static List<Button> DialogButtons(DialogBoxController box) {
			List<Button> buttons = Buttons(box.gameObject, 3);
			foreach(Button b in buttons) {
				b.onClick.AddListener(() => {
					EventSystem.current.SetSelectedGameObject(b.gameObject);
					box.OnButtonClicked(new BaseEventData(EventSystem.current) { selectedObject = EventSystem.current.currentSelectedGameObject });
				});
			}
			return buttons;
		}

		/// <summary>n buttons under parent, each with a Text label.</summary>
		public static List<Button> Buttons(GameObject parent, int n) {
			return Wire.Many<Button>(parent, "Button", n, (b, i) => Wire.Add<Text>(b.gameObject, "Text"));
		}
	}
}
