using System;
using UnityEngine;
using UnityEngine.UI;

namespace Player {

	/// <summary>Builders of the prefabs that the scripts load with Resources.Load.</summary>
	public static class Prefabs {

		public static void Register() {
			Engine.RegisterPrefab("HUD/Panel - Choose Game", ChooseGamePanel);
			Engine.RegisterPrefab("HUD/Panel - Choose Game LARGE", ChooseGamePanel);
			Engine.RegisterPrefab("HUD/Toggle - Username", () => {
				Toggle toggle = Wire.Add<Toggle>(null, "Toggle - Username");
				NameToggle name = Wire.Component<NameToggle>(toggle.gameObject);
				toggle.onValueChanged.AddListener(name.OnValueChanged);
				return toggle.gameObject;
			});
			Engine.RegisterPrefab("Main/ZoombiniController", () => {
				ZoombiniController zc = Wire.Add<ZoombiniController>(null, "ZoombiniController");
				zc.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(80f, 100f);
				return zc.gameObject;
			});
			Engine.RegisterPrefab("HUD/Wait Screen", () => {
				GameObject window = new GameObject("Wait Screen");
				Wire.Add<Text>(window, "Text");
				Wire.Add<Image>(window, "Spinning Icon");
				return window;
			});
			foreach(Zoombiniville_Direction d in Enum.GetValues(typeof(Zoombiniville_Direction))) {
				string name = "Zoombiniville_" + d + "_BG";
				Engine.RegisterPrefab("Zoombiniville/" + name, () => new GameObject(name));
			}
			Engine.RegisterPrefab("Zoombiniville/EndGameBanner", () => Wire.Add<EndGameBanner>(null, "EndGameBanner").gameObject);
		}

		private static GameObject ChooseGamePanel() {
			ChooseGamePanel panel = Wire.Add<ChooseGamePanel>(null, "Panel - Choose Game");
			((GameObject)Wire.Get(panel, "_listOfNames")).AddComponent<ToggleGroup>();
			return panel.gameObject;
		}
	}
}
