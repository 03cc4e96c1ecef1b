using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DataArcade;

namespace Player {

	/// <summary>
	/// The engine's part: registers the builders of the scenes and prefabs, loads the splash scene
	/// and runs frames. Tests start the program through the same calls.
	/// </summary>
	public static class Host {

		/// <summary>The test account that Start logs in with.</summary>
		public const string User = "tester", Password = "secret";

		/// <summary>The stand-in Data Arcade server that Start runs on a free port.</summary>
		public static DataArcadeServer Server { get; private set; }

		/// <summary>Every event that the Data Arcade server received since Start, in order.</summary>
		public static List<ZMBLogData> Logged {
			get { return Server == null ? new List<ZMBLogData>() : Server.Events.Select(ToLogData).ToList(); }
		}

		private static ZMBLogData ToLogData(Dictionary<string, string> fields) {
			var data = new ZMBLogData((ZMBLogEventType)int.Parse(fields["EventType"]));
			data.level = fields["Level"];
			data.puzzleTime = double.Parse(fields["PuzzleTime"], System.Globalization.CultureInfo.InvariantCulture);
			foreach(var pair in fields.Where(p => !new[] { "EventType", "Level", "PuzzleTime", "GameKey", "Platform" }.Contains(p.Key))) data.eventData[pair.Key] = pair.Value;
			return data;
		}

		/// <summary>
		/// Starts a fresh Data Arcade server with the test account, points the main scene at it,
		/// launches the program and logs in through the login form.
		/// </summary>
		public static void Start() {
			if(Server != null) Server.Stop();
			Server = new DataArcadeServer(DataArcadeServer.DefaultGameId, DataArcadeServer.DefaultKey, new Dictionary<string, string> { { User, Password } });
			Server.Start();
			Environment.SetEnvironmentVariable("DATA_ARCADE_URL", Server.Url);
			Launch();
			WaitForLogin();
			LogIn(User, Password);
			RunUntil(() => DASession.Instance.IsLoggedIn, 10f, "the login");
		}

		/// <summary>Forgets every object, registers the builders, and loads the splash scene.</summary>
		public static void Launch() {
			Engine.Reset();
			Scenes.Register();
			SceneManager.LoadScene(Scenes.Splash);
		}

		/// <summary>Whether the session has shown its login form.</summary>
		public static bool LoginShown {
			get { DAUILogin form = UnityEngine.Object.FindObjectOfType<DAUILogin>(); return form != null && Wire.Get(form, "s") != null; }
		}

		/// <summary>Runs frames until the session has shown its login form.</summary>
		public static void WaitForLogin(float seconds = 10f) {
			RunUntil(() => LoginShown, seconds, "the login form");
		}

		/// <summary>Types the name and password into the login form and presses its button.</summary>
		public static void LogIn(string user, string password) {
			DAUILogin login = UnityEngine.Object.FindObjectOfType<DAUILogin>();
			((InputField)Wire.Get(login, "_usernameField")).text = user;
			((InputField)Wire.Get(login, "_passwordField")).text = password;
			((Button)Wire.Get(login, "_loginButton")).onClick.Invoke();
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
	}
}
