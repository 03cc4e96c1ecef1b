using System;
using UnityEngine;

namespace Player {

	/// <summary>
	/// Starts the game: splash, main scene, HUD, then the intro (first run) or Zoombini Isle. Prints
	/// the scenes loaded and the movies played. Saves go to the folder that PERSISTENT_DATA_PATH
	/// names. Optional argument: the seconds of play to run (default 20). When the Data Arcade
	/// server answers, the login form shows; DATA_ARCADE_USER and DATA_ARCADE_PASSWORD log in there.
	/// The run ends as a player closing the game does: the engine sends the quit, which saves and logs.
	/// </summary>
	public static class Program {

		public static int Main(string[] args) {
			float seconds = args.Length > 0 ? float.Parse(args[0]) : 20f;
			Console.WriteLine("Saves in " + Application.persistentDataPath);
			Console.WriteLine("Data Arcade at " + Scenes.DataArcadeUrl);
			Host.Launch();
			Engine.SceneLoaded += name => Console.WriteLine("[scene] " + name);
			int movies = 0;
			string user = Environment.GetEnvironmentVariable("DATA_ARCADE_USER");
			for(float t = 0; t < seconds; t += 1f / 30f) {
				Engine.Step();
				if(user != null && Host.LoginShown) {
					Console.WriteLine("[login] " + user);
					Host.LogIn(user, Environment.GetEnvironmentVariable("DATA_ARCADE_PASSWORD") ?? "");
					user = null;
				}
				for(; movies < Handheld.PlayedMovies.Count; movies++) Console.WriteLine("[movie] " + Handheld.PlayedMovies[movies]);
			}
			if(MainController.Instance != null && MainController.Instance.ActiveModule is CreatorController) {
				Console.WriteLine("Zoombini Isle is showing" + (DataManager.Instance.CurrentUserData == null ? " the player selection; saved games:" : "."));
				foreach(string name in DataManager.Instance.GetUserNames()) Console.WriteLine("  " + name);
			}
			// A few frames after the quit let the session send what it logged.
			Application.Quit();
			Engine.Run(1f);
			return Engine.Errors.Count == 0 ? 0 : 1;
		}
	}
}
