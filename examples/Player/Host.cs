using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Player {

	/// <summary>
	/// The engine's part: registers the builders of the scenes and prefabs, loads the splash scene
	/// and runs frames. Tests start the program through the same calls.
	/// </summary>
	public static class Host {

		/// <summary>Builders of the areas' scenes, by module; a test adds the one it plays.</summary>
		public static readonly Dictionary<Module, Action<GameObject>> Areas = new Dictionary<Module, Action<GameObject>>();

		/// <summary>Every event that MainController sent to the Data Arcade, in order.</summary>
		public static readonly List<ZMBLogData> Logged = new List<ZMBLogData>();

		/// <summary>Forgets every object, registers the builders, and loads the splash scene.</summary>
		public static void Start() {
			Engine.Reset();
			Logged.Clear();
			Scenes.Register();
			SceneManager.LoadScene(Scenes.Splash);
		}

		/// <summary>Runs frames until the condition holds; fails if it doesn't within the time.</summary>
		public static void RunUntil(Func<bool> condition, float seconds = 60f, string what = "condition") {
			if(!Engine.RunUntil(condition, seconds)) throw new TimeoutException("Timed out waiting for " + what);
		}

		/// <summary>Runs frames until the area is loaded and its loading screen is hidden.</summary>
		public static T WaitForArea<T>(float seconds = 60f) where T : ModuleControllerBase {
			RunUntil(() => MainController.Instance != null && MainController.Instance.ActiveModule is T && !MainController.Instance.ModuleIsLoading, seconds, typeof(T).Name);
			return (T)MainController.Instance.ActiveModule;
		}

		/// <summary>The scene names loaded so far, in order.</summary>
		public static IList<string> ScenesLoaded { get { return Engine.LoadedScenes; } }
	}
}
