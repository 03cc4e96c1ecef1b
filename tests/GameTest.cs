using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test that runs the program as the start does, with its saves in a fresh folder of its own.
/// </summary>
public abstract class GameTest : IDisposable {

	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "zmb-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest() {
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
		Debug.Output = TextWriter.Null;
		// The same random choices every run, so a failure can be repeated.
		UnityEngine.Random.InitState(7);
	}

	/// <summary>Starts (or restarts) the program and runs it to Zoombini Isle.</summary>
	protected static CreatorController StartToZoombiniIsle() {
		Host.Start();
		return Host.WaitForArea<CreatorController>();
	}

	/// <summary>Types the name in the new-game panel and presses Start, as a player does.</summary>
	protected static void CreatePlayer(string name) {
		ChooseGamePanel choose = UnityEngine.Object.FindObjectOfType<ChooseGamePanel>();
		if(choose != null) {
			choose.OnNewGameButton();
		}
		NewGamePanel panel = UnityEngine.Object.FindObjectOfType<NewGamePanel>();
		((InputField)Wire.Get(panel, "_inputField")).text = name;
		panel.OnStart();
		Engine.Step();
	}

	/// <summary>Selects the saved game in the choose-game panel and presses Start, as a player does.</summary>
	protected static void ChooseSavedGame(string name) {
		UnityEngine.Object.FindObjectsOfType<NameToggle>().Single(t => t.GetName() == name).GetComponent<Toggle>().isOn = true;
		UnityEngine.Object.FindObjectOfType<ChooseGamePanel>().OnStartButton();
		Engine.Step();
	}

	/// <summary>Quits the program, starts it again and picks the saved game.</summary>
	protected static void Restart(string name) {
		Application.Quit();
		StartToZoombiniIsle();
		ChooseSavedGame(name);
	}

	/// <summary>
	/// Starts the program, creates a player and loads the area: in journey mode with a party of
	/// partySize (or the party given) on the path that holds the area, at the path level given; in
	/// practice mode at the practice level given.
	/// </summary>
	protected static T StartArea<T>(Module area, int level = 0, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16, List<Zoombini> party = null) where T : ModuleControllerBase {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		DataManager dm = DataManager.Instance;
		UserData user = dm.CurrentUserData;
		if(mode == PuzzleMode.PRACTICE) {
			dm.CurrentPuzzleMode = PuzzleMode.PRACTICE;
			dm.CurrentPuzzleLevel = level;
		} else {
			dm.SaveZoombinisFromCreator(party ?? Zoombini.GenerateRandomSet(partySize));
			MapPaths.MapPath path = dm.mapPaths.paths.First(p => p.puzzles.Contains(area));
			user.currentParty = user.creatorParty.Clone();
			user.creatorParty = new TravelParty();
			user.currentPath = path.id;
			user.currentIndexInPath = path.puzzles.IndexOf(area);
			while(user.pathLevels.GetLevelForPath(path.id) != level) user.pathLevels.CheatIncrementPathLevel(path.id);
			dm.SaveCurrentUserData();
		}
		MainController.Instance.LoadModule(area);
		return Host.WaitForArea<T>();
	}

	/// <summary>The events that the game logged since the start, of the given type.</summary>
	protected static List<ZMBLogData> LoggedEvents(ZMBLogEventType type) {
		return Host.Logged.Where(d => d.eventType == type).ToList();
	}

	/// <summary>A field of a game object, private or serialized, as the scene or the game set it.</summary>
	protected static T Field<T>(object o, string name) {
		return (T)Wire.Get(o, name);
	}

	/// <summary>The events of the type that the area logged at the current level (the start's own are left out).</summary>
	protected static List<ZMBLogData> AreaEvents(Module area, ZMBLogEventType type) {
		string level = ZMBLogData.GenerateLevelString(area, DataManager.Instance.CurrentPuzzleLevel);
		return LoggedEvents(type).Where(d => d.level == level).ToList();
	}

	/// <summary>Drags the Zoombini (or other body) onto the point and lets go, as the player does.</summary>
	protected static void Drag(MultipartBodyController body, Vector3 to) {
		Input.mousePosition = to;
		body.SendMessage("OnMouseDown");
		body.SendMessage("OnMouseDrag");
		body.SendMessage("OnMouseUp");
	}

	/// <summary>Clicks the control, as the player does, and runs a frame.</summary>
	protected static void Click(GameObject control) { control.GetComponent<IPointerClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current)); Engine.Step(); }

	/// <summary>Presses the HUD's arrow and runs until the area's scene has given way to the next.</summary>
	protected static void LeaveByArrow(string scene) {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() != scene && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
	}

	/// <summary>Fails on any exception the game's code threw during the frames run so far.</summary>
	protected static void AssertNoErrors() {
		Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => e.ToString())));
	}

	public void Dispose() {
		Engine.Reset();
		if(Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
