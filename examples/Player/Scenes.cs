using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DataArcade;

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
			if(Areas.Builders.TryGetValue(module, out build)) {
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
			Wire.Add<AmbientSoundController>(root, "Ambient Sound", a => {
				// The areas with a scene of their own, Zoombini Isle to Zoombiniville, each with its loop.
				List<Module> areas = Enum.GetValues(typeof(Module)).Cast<Module>().Where(m => m >= Module.ZoombiniIsle && m <= Module.Zoombiniville).ToList();
				Wire.Set(a, "_modules", areas);
				Wire.Set(a, "_resources", areas.Select(m => "audio/ambient/" + m).ToList());
			});
			GameObject dataArcade = new GameObject("Panel - Data Arcade");
			dataArcade.transform.SetParent(canvas.transform, false);
			BuildDataArcade(root, dataArcade);
			Wire.Add<LogOutput>(canvas, "DebugLogCanvas");
		}

		/// <summary>The address of the Data Arcade API: the DATA_ARCADE_URL setting, else the stand-in server's port here (DATA_ARCADE_PORT, or its default).
		/// The game id and key are the DATA_ARCADE_GAME_ID and DATA_ARCADE_KEY settings, which the server reads too.</summary>
		public static string DataArcadeUrl {
			get { return Environment.GetEnvironmentVariable("DATA_ARCADE_URL") ?? "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("DATA_ARCADE_PORT") ?? DataArcadeServer.DefaultPort.ToString()) + "/"; }
		}

		/// <summary>The session, its widget (logout, error panel) and login form, and the monitor that starts them.</summary>
		private static void BuildDataArcade(GameObject root, GameObject panel) {
			DAUIWidget widget = Wire.Add<DAUIWidget>(panel, "Widget");
			DAUILogin login = Wire.Add<DAUILogin>(panel, "Login", l => Wire.Set(l, "_loginPanel", l.gameObject));
			Button loginButton = (Button)Wire.Get(login, "_loginButton"), retry = (Button)Wire.Get(widget, "_retryButton"), abort = (Button)Wire.Get(widget, "_abortButton");
			loginButton.onClick.AddListener(login.OnLoginClick);
			retry.onClick.AddListener(widget.ErrorRetry);
			abort.onClick.AddListener(widget.ErrorAbort);
			Wire.Add<Text>(retry.gameObject, "Text");
			Wire.Add<Text>(abort.gameObject, "Text");
			Wire.Add<Button>((GameObject)Wire.Get(widget, "_logoutWidget"), "Logout").onClick.AddListener(widget.OnButtonClick);
			DASession session = Wire.Add<DASession>(root, "Data Arcade", s => {
				Wire.Set(s, "_game_id", int.Parse(Environment.GetEnvironmentVariable("DATA_ARCADE_GAME_ID") ?? DataArcadeServer.DefaultGameId.ToString()));
				Wire.Set(s, "_private_key", Environment.GetEnvironmentVariable("DATA_ARCADE_KEY") ?? DataArcadeServer.DefaultKey);
				Wire.Set(s, "_API_path", DataArcadeUrl);
				Wire.Set(s, "_dataArcadeWidget", widget);
			});
			Wire.Component<DataArcadeMonitor>(session.gameObject, m => {
				Wire.Set(m, "_session", session);
				Wire.Set(m, "_login", login);
				Wire.Set(m, "_widget", widget);
				Wire.Set(m, "_loginButton", loginButton);
				Wire.Set(m, "_retryButton", retry);
			});
		}

		private static void BuildHUD() {
			GameObject root = new GameObject("HUD");
			// The panels wake before the HUD, which hides them in its Awake.
			UserManagementController users = Wire.Add<UserManagementController>(root, "User Management", u => Wire.Set(u, "_newGamePanel", NewGamePanel(u.gameObject)));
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
		/// The new-game panel: field and buttons wired to its handlers, top to bottom; its focus
		/// handler focuses the field and Enter presses Start.
		/// </summary>
		private static NewGamePanel NewGamePanel(GameObject parent) {
			return Wire.Add<NewGamePanel>(parent, "Panel - New Game", p => {
				InputField field = Wire.Add<InputField>(p.gameObject, "InputField");
				field.transform.localPosition = new Vector3(0f, 100f, 0f);
				field.onValueChanged.AddListener(p.OnValueChange);
				field.onEndEdit.AddListener(p.OnEndEdit);
				Wire.Set(p, "_inputField", field);
				Button start = PanelButton(p, "_startButton", "_startButtonText", p.OnStart, 0f);
				PanelButton(p, "_cancelButton", "_cancelButtonText", p.OnCancel, -40f);
				PanelButton(p, "_deleteButton", "_deleteButtonText", null, -80f);
				PanelButton(p, null, "_watchIntroText", p.OnViewIntroButton, -120f);
				GameObject expanded = new GameObject("Expanded User UI");
				expanded.transform.SetParent(p.transform, false);
				Wire.Set(p, "_expandedUserUI", expanded);
				PanelButton(p, "_practiceButton", "_practiceButtonText", p.OnPracticeButton, -160f).transform.SetParent(expanded.transform, true);
				UIFocusHandler focus = p.gameObject.AddComponent<UIFocusHandler>();
				focus.m_defaultInputField = field;
				focus.m_defaultButton = start;
			});
		}

		/// <summary>
		/// A button of a panel at height y, clicking the handler (if any), set in the panel's
		/// buttonField (if any) with its Text label in labelField.
		/// </summary>
		public static Button PanelButton(Component panel, string buttonField, string labelField, UnityEngine.Events.UnityAction onClick, float y) {
			Button button = Wire.Add<Button>(panel.gameObject, (buttonField ?? labelField).TrimStart('_'));
			button.transform.localPosition = new Vector3(0f, y, 0f);
			if(onClick != null) button.onClick.AddListener(onClick);
			if(buttonField != null) Wire.Set(panel, buttonField, button);
			Wire.Set(panel, labelField, Wire.Add<Text>(button.gameObject, "Text"));
			return button;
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
		private static List<Button> Buttons(GameObject parent, int n) {
			return Wire.Many<Button>(parent, "Button", n, (b, i) => Wire.Add<Text>(b.gameObject, "Text"));
		}
	}
}
