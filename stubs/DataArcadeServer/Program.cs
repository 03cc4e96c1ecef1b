// Stand-in for the Data Arcade research server, run alone beside the program (see ../DataArcadeServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataArcade {

	/// <summary>
	/// Runs the stand-in server on 127.0.0.1 until Enter is pressed (or, in the background, until stopped), printing each event it receives.
	/// Arguments: user:password pairs (default tester:secret). Settings: DATA_ARCADE_PORT,
	/// DATA_ARCADE_GAME_ID, DATA_ARCADE_KEY (defaults: those the main scene uses).
	/// </summary>
	public static class Program {

		public static void Main(string[] args) {
			var accounts = (args.Length > 0 ? args : new[] { "tester:secret" }).Select(a => a.Split(':', 2)).ToDictionary(a => a[0], a => a[1]);
			string port = Environment.GetEnvironmentVariable("DATA_ARCADE_PORT"), id = Environment.GetEnvironmentVariable("DATA_ARCADE_GAME_ID");
			DataArcadeServer server = new DataArcadeServer(id != null ? int.Parse(id) : DataArcadeServer.DefaultGameId, Environment.GetEnvironmentVariable("DATA_ARCADE_KEY") ?? DataArcadeServer.DefaultKey, accounts);
			server.EventReceived += fields => Console.WriteLine("[event] " + string.Join(" ", fields.Where(f => f.Key != "GameKey").Select(f => f.Key + "=" + f.Value)));
			server.Start(port != null ? int.Parse(port) : DataArcadeServer.DefaultPort);
			Console.WriteLine("Data Arcade stand-in at " + server.Url + " for " + string.Join(", ", accounts.Keys) + "; Enter stops it.");
			// Without a console to read (run in the background), it runs until stopped.
			if(Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			server.Stop();
		}
	}
}
