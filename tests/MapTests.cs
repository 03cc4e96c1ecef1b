/*
 * Clicks through the map screen and its options panel. It checks which locations are active,
 * flashing or inactive in practice and on the journey, the level panel that starts a puzzle, and
 * options that must survive Restart. The helpers find a location as the child of the Map object
 * named after its module, and read its state from which of its mode-named children is active. Each
 * test begins from Zoombini Isle, either in practice or as a new journey player named Tester.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest {

	[Fact]
	public void PracticeFromTheStartOpensTheMapAndStartsEachPuzzleAtTheChosenLevel() {
		StartToZoombiniIsle();
		// The practice button goes straight to the map.
		UnityEngine.Object.FindObjectOfType<NewGamePanel>().OnPracticeButton();
		Host.WaitForArea<MapController>();

		Click(Location(Module.Toads));
		// The level buttons are zero-based: Level 2 starts level 2, though its label reads LEVEL
		// 3.
		Click(Child("MapController", "levelPanel/Level 2"));
		Host.RunUntil(() => Engine.LoadedScenes.Last() == "Toads" && !MainController.Instance.ModuleIsLoading);

		Assert.Equal(PuzzleMode.PRACTICE, DataManager.Instance.CurrentPuzzleMode);
		Assert.Equal(2, DataManager.Instance.CurrentPuzzleLevel);

		// Every puzzle opens from the map with its own controller, and the HUD's map button leads back.
		foreach(Module puzzle in DataManager.Instance.mapPaths.paths.SelectMany(p => p.puzzles)) {
			HUDController.Instance.OnMap();
			Host.WaitForArea<MapController>();
			Click(Location(puzzle));
			Click(Child("MapController", "levelPanel/Level 0"));
			Host.RunUntil(() => Engine.LoadedScenes.Last() == puzzle.ToString(), 30f, puzzle.ToString());
			Assert.Equal(puzzle + "Controller", Host.WaitForArea<ModuleControllerBase>().GetType().Name);
		}
		AssertNoErrors();
	}

	// ---- location states ----

	[Fact]
	public void InPracticeOnlyPuzzlesLeadAnywhereAndTheLevelChoiceNamesThePuzzle() {
		StartToZoombiniIsle();
		UnityEngine.Object.FindObjectOfType<NewGamePanel>().OnPracticeButton();
		Host.WaitForArea<MapController>();

		// In practice only puzzles are active; camps and Zoombini Isle are inactive and open no
		// level panel.
		Assert.Equal(MapLocationDisplayMode.ACTIVE, Mode(Module.MirrorMachine));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ShelterRock));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ZoombiniIsle));

		Click(Location(Module.ShelterRock));
		Assert.False(Child("MapController", "levelPanel").activeSelf);
		Click(Location(Module.Toads));
		Assert.True(Child("MapController", "levelPanel").activeSelf);
		Assert.Equal("LILYPAD POND", Child("MapController", "levelPanel/levelTitle").GetComponent<Text>().text);
		Assert.Equal("LEVEL 3", Child("MapController", "levelPanel/Level 2").GetComponentInChildren<Text>().text);
	}

	[Fact]
	public void OnTheJourneyCampsWithZoombinisFlashAndLeadThereAndPuzzlesShowOnceVisited() {
		// Options 0 opens the options panel, whose buttons add Zoombinis to camps and mark modules
		// visited.
		OpenJourneyMap();
		Click(Child("MapController", "Options 0"));

		// Zoombini Isle flashes for a new player, while the other places checked here stay
		// inactive.
		Assert.Equal(MapLocationDisplayMode.FLASHING, Mode(Module.ZoombiniIsle));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ShelterRock));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.Zoombiniville));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.Ferryboat));

		Click(Child("Panel - Options", "Add Sixteen Shelter Rock 0"));
		Click(Child("Panel - Options", "Add Sixteen Zoombiniville 0"));
		Assert.Equal(MapLocationDisplayMode.FLASHING, Mode(Module.ShelterRock));
		// Zoombiniville with sixteen added turns active but doesn't flash, unlike a camp.
		Assert.Equal(MapLocationDisplayMode.ACTIVE, Mode(Module.Zoombiniville));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ShadeTree));

		// Visit All makes Shade Tree and Ferryboat active.
		Click(Child("Panel - Options", "Visit All 0"));
		Assert.Equal(MapLocationDisplayMode.ACTIVE, Mode(Module.ShadeTree));
		Assert.Equal(MapLocationDisplayMode.ACTIVE, Mode(Module.Ferryboat));
		Click(Child("Panel - Options", "Add Sixteen Shade Tree 0"));
		Assert.Equal(MapLocationDisplayMode.FLASHING, Mode(Module.ShadeTree));

		// a puzzle does not lead anywhere on the journey, nor a hidden level button; a camp reached does
		Click(Location(Module.Ferryboat));
		Click(Child("MapController", "levelPanel/Level 0"));
		// Nothing starts loading.
		Assert.False(MainController.Instance.ModuleIsLoading);
		Click(Location(Module.ShelterRock));
		Host.RunUntil(() => Engine.LoadedScenes.Last() == "ShelterRock", what: "Shelter Rock");
		AssertNoErrors();
	}

	// ---- options ----

	[Fact]
	public void SoundMusicCaptionsAndPathLevelsOutlastARestart() {
		OpenJourneyMap();
		Click(Child("MapController", "Options 0"));
		// Toggles are set through isOn, and the sound manager is checked as muted after the panel
		// closes.
		Toggle(Options("_sfxToggle")).isOn = false;
		Toggle(Options("_musicToggle")).isOn = false;
		Toggle(Options("_captionsToggle")).isOn = true;
		// Path Level 1 sets path 1 to level 1, which the indicator shows and pathLevels keeps.
		Click(Child("Panel - Options", "Path Level 1"));
		Assert.Equal("1", Child("Panel - Options", "Level Indicator 1").GetComponent<Text>().text);
		Click(Child("Panel - Options", "Close 0"));
		Assert.True(SoundManager.instance.sfxMuted && SoundManager.instance.musicMuted);

		// Restart as the same player: the muting holds before the map is reopened, and the toggles
		// and path level read back as set.
		Restart("Tester");
		Assert.True(SoundManager.instance.sfxMuted && SoundManager.instance.musicMuted);
		OpenMapFromTheHUD();
		Click(Child("MapController", "Options 0"));
		Assert.False(Toggle(Options("_sfxToggle")).isOn);
		Assert.False(Toggle(Options("_musicToggle")).isOn);
		Assert.True(Toggle(Options("_captionsToggle")).isOn);
		Assert.Equal("1", Child("Panel - Options", "Level Indicator 1").GetComponent<Text>().text);
		Assert.Equal(1, DataManager.Instance.CurrentUserData.pathLevels.GetLevelForPath(1));
		// The version label is a v followed by three numbers separated by dots.
		Assert.Matches(@"^v\d+\.\d+\.\d+$", Child("Panel - Options", "Version").GetComponent<Text>().text);
		AssertNoErrors();
	}

	[Fact]
	public void SpanishChangesEveryStringAndForcesCaptionsAndEnglishFreesThemAfterARestart() {
		OpenJourneyMap();
		Click(Child("MapController", "Options 0"));
		// Spanish logs one language change, turns the English toggle off, translates the panel and
		// map labels, and turns captions on and locks them.
		Click(Options("_spanishToggle"));

		Assert.Equal("SPANISH", LoggedEvents(ZMBLogEventType.CHANGE_LANGUAGE).Single().eventData["currentLanguage"]);
		Assert.False(Toggle(Options("_englishToggle")).isOn);
		Assert.Equal("OPCIONES", Child("Panel - Options", "titleText").GetComponent<Text>().text);
		Assert.Equal("Efectos de sonido", Options("_sfxToggle").GetComponentInChildren<Text>().text);
		Assert.Equal("Isla Zoombini", Location(Module.ZoombiniIsle).GetComponentInChildren<Text>().text);
		Assert.True(Toggle(Options("_captionsToggle")).isOn);
		Assert.False(Toggle(Options("_captionsToggle")).interactable);

		// After a restart the player begins at the creator with Spanish kept, so the help box
		// header and the map label are still Spanish.
		Restart("Tester");
		Host.WaitForArea<CreatorController>();
		HUDController.Instance.OnHelp();
		HelpBoxController help = Field<HelpBoxController>(HUDController.Instance, "_helpBox");
		Assert.Equal("Isla Zoombini", Field<Text>(help, "_headerText").text);
		Click(Field<List<Button>>(help, "_buttons")[0].gameObject);
		OpenMapFromTheHUD();
		Assert.Equal("Isla Zoombini", Location(Module.ZoombiniIsle).GetComponentInChildren<Text>().text);
		Click(Child("MapController", "Options 0"));
		Assert.True(Toggle(Options("_spanishToggle")).isOn);
		// Switching back to English logs its own change, and captions go off and can be changed
		// again.
		Click(Options("_englishToggle"));
		Assert.Equal("ENGLISH", LoggedEvents(ZMBLogEventType.CHANGE_LANGUAGE).Single().eventData["currentLanguage"]);
		Assert.False(Toggle(Options("_spanishToggle")).isOn);
		Assert.Equal("Zoombini Isle", Location(Module.ZoombiniIsle).GetComponentInChildren<Text>().text);
		Assert.False(Toggle(Options("_captionsToggle")).isOn);
		Assert.True(Toggle(Options("_captionsToggle")).interactable);
		AssertNoErrors();
	}

	[Fact]
	public void ResetDataAndChangePlayerOutlastARestartAndTheLogViewShowsWhatWasLogged() {
		OpenJourneyMap();
		Click(Child("MapController", "Options 0"));
		// Reset undoes Visit All, and Shade Tree stays inactive for Tester after the player switch
		// and the restart.
		Click(Child("Panel - Options", "Visit All 0"));
		Assert.Equal(MapLocationDisplayMode.ACTIVE, Mode(Module.ShadeTree));
		Click(Child("Panel - Options", "Reset 0"));
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ShadeTree));

		Click(Child("Panel - Options", "Print 0"));
		// After Print and Log, the log text includes a visitedModules key.
		Click(Child("Panel - Options", "Log 0"));
		Assert.Contains("\"visitedModules\"", Child("MapController", "logText").GetComponent<Text>().text);

		// The user button leads to making a new player, who becomes the current user at the
		// creator.
		Click(Child("Panel - Options", "_userButton 0"));
		CreatePlayer("Other");
		Host.WaitForArea<CreatorController>();
		Assert.Equal("Other", DataManager.Instance.CurrentUserName);

		Restart("Tester");
		OpenMapFromTheHUD();
		Assert.Equal(MapLocationDisplayMode.INACTIVE, Mode(Module.ShadeTree));
		AssertNoErrors();
	}

	// ---- helpers ----

	/// <summary>A new journey player, sent from Zoombini Isle to the map by the HUD's map button.</summary>
	private static void OpenJourneyMap() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		OpenMapFromTheHUD();
	}

	private static void OpenMapFromTheHUD() {
		// The HUD's map button is pressed only once the creator area is up.
		Host.WaitForArea<CreatorController>();
		HUDController.Instance.OnMap();
		Host.WaitForArea<MapController>();
	}

	private static GameObject Location(Module m) { return Child("Map", m.ToString()); }

	private static GameObject Options(string field) {
		// Reads the options controller's field by name and returns its component's GameObject.
		return ((Component)Wire.Get(UnityEngine.Object.FindObjectOfType<OptionsController>(), field)).gameObject;
	}

	/// <summary>
	/// GameObject.Find finds only active objects, and the child is then looked up by path, so a
	/// missing one throws a NullReferenceException.
	/// </summary>
	private static GameObject Child(string parent, string name) { return GameObject.Find(parent).transform.Find(name).gameObject; }

	private static MapLocationDisplayMode Mode(Module m) {
		// Exactly one child named after a display mode must be active; Single throws if none or
		// several are.
		return Enum.GetValues<MapLocationDisplayMode>().Single(mode => Location(m).transform.Find(mode.ToString()).gameObject.activeSelf);
	}

	private static Toggle Toggle(GameObject go) { return go.GetComponent<Toggle>(); }
}
