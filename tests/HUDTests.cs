/*
 * Drives the HUD inside a loaded area by invoking button onClick events and reading dialogs,
 * captions and the achievement popup through private fields. The tests check how help and the map
 * dialog pause time and hold log events, and which scene and party result from the map button.
 * They also check that texts follow the player's language and that music and ambient sound follow
 * the sound settings.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HUDTests : GameTest {

	private static HUDController Hud { get { return HUDController.Instance; } }

	/// <summary>Allergic Cliffs, loaded as the start builds it.</summary>
	private static ModuleControllerBase StartPuzzle(PuzzleMode mode = PuzzleMode.JOURNEY) {
		return StartArea<AllergicCliffsController>(Module.AllergicCliffs, 0, mode);
	}

	/// <summary>Clicks the named button (help, map, skip) of the HUD's shown button group.</summary>
	private static void Press(string button) {
		// Exactly one button group is active, and the button's field is "_" + name + "Button"
		// (help gives _helpButton). Invoking onClick directly skips Button.OnPointerClick's
		// IsInteractable check.
		HUDButtonGroup group = ((List<HUDButtonGroup>)Wire.Get(Hud, "_buttonGroups")).Single(g => g.gameObject.activeSelf);
		((GameObject)Wire.Get(group, "_" + button + "Button")).GetComponent<Button>().onClick.Invoke();
	}

	private static T Box<T>(string field) where T : DialogBoxController { return (T)Wire.Get(Hud, field); }

	private static List<Button> ButtonsOf(DialogBoxController box) { return (List<Button>)Wire.Get(box, "_buttons"); }

	private static string TextOf(Component c, string field) { return ((Text)Wire.Get(c, field)).text; }

	/// <summary>
	/// The events MainController holds back while paused; null when nothing is held.
	/// </summary>
	private static List<ZMBLogData> Held { get { return (List<ZMBLogData>)Wire.Get(MainController.Instance, "_pauseEventQueue"); } }

	[Fact]
	public void InAPuzzleTheLoadingScreenGoesHelpOpensAndClosesAndTheMapAsksFirst() {
		StartPuzzle();
		Assert.False(((LoadingScreen)Wire.Get(MainController.Instance, "_loadingScreen")).gameObject.activeSelf);

		Press("help");
		HelpBoxController help = Box<HelpBoxController>("_helpBox");
		Assert.True(Hud.IsHelpVisible());
		Assert.Equal("Allergic Cliffs", TextOf(help, "_headerText"));
		Assert.StartsWith("Each bridge is allergic", TextOf(help, "_messageText"));
		Assert.Equal("LEVEL 1", TextOf(help, "_levelText"));
		// Help sets timeScale to 0, and closing it with its first button puts it back to 1.
		Assert.Equal(0f, Time.timeScale);
		ButtonsOf(help)[0].onClick.Invoke();
		Assert.False(Hud.IsHelpVisible());
		Assert.Equal(1f, Time.timeScale);

		Press("map");
		DialogBoxController dialog = Box<DialogBoxController>("_dialogBox");
		Assert.True(dialog.gameObject.activeSelf);
		Assert.Equal(new[] { "KEEP PLAYING", "GO TO MAP" }, ButtonsOf(dialog).Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));
		// The first button keeps playing: the area stays loaded and all 16 stay in the party.
		ButtonsOf(dialog)[0].onClick.Invoke();
		Engine.Step(1f);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal("AllergicCliffs", Engine.LoadedScenes.Last());
		Assert.Equal(16, DataManager.Instance.CurrentUserData.currentParty.CountParty());

		Press("map");
		// The second button ends the journey: the party goes back to the creator party and
		// currentPath becomes -1.
		ButtonsOf(dialog)[1].onClick.Invoke();
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading, what: "the map");
		Assert.Equal("Map", Engine.LoadedScenes.Last());
		Assert.Equal(0, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		Assert.Equal(16, DataManager.Instance.CurrentUserData.creatorParty.CountParty());
		Assert.Equal(-1, DataManager.Instance.CurrentUserData.currentPath);
		AssertNoErrors();
	}

	[Fact]
	public void LoggingHoldsEventsWhileHelpOrTheMapDialogIsOpenAndSendsThemOnResume() {
		StartPuzzle();
		ZMBLogData lift = new ZMBLogData(ZMBLogEventType.LIFT_OBJECT);
		// Nothing is held before a pause. While help or the map dialog is open, a logged event
		// sits in the queue; resuming sets the queue back to null and _pauseStartTime to -1.0.
		Assert.Null(Held);

		Press("help");
		MainController.Instance.DataArcadeLog(lift);
		Assert.Equal(new[] { lift }, Held);
		ButtonsOf(Box<HelpBoxController>("_helpBox"))[0].onClick.Invoke();
		Assert.Null(Held);
		Assert.Equal(-1.0, Wire.Get(MainController.Instance, "_pauseStartTime"));

		Press("map");
		MainController.Instance.DataArcadeLog(lift);
		Assert.Equal(new[] { lift }, Held);
		ButtonsOf(Box<DialogBoxController>("_dialogBox"))[0].onClick.Invoke();
		Assert.Null(Held);
		AssertNoErrors();
	}

	[Fact]
	public void TheMapIsStraightFromPracticeAndFromZoombiniIsleAndPracticeOffersNoSkip() {
		StartPuzzle(PuzzleMode.PRACTICE);
		HUDButtonGroup group = ((List<HUDButtonGroup>)Wire.Get(Hud, "_buttonGroups")).Single(g => g.gameObject.activeSelf);
		// Practice hides the skip button, and its map button loads the map without the dialog.
		Assert.False(((GameObject)Wire.Get(group, "_skipButton")).activeSelf);
		Press("map");
		Assert.False(Box<DialogBoxController>("_dialogBox").gameObject.activeSelf);
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading, what: "the map");
		Assert.Equal("Map", Engine.LoadedScenes.Last());

		// On Zoombini Isle, too, the map button goes straight to the map.
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
		Host.WaitForArea<CreatorController>();
		Press("map");
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading, what: "the map");
		Assert.Equal("Map", Engine.LoadedScenes.Last());
		AssertNoErrors();
	}

	[Fact]
	public void HelpSpeaksThePlayersLanguageAndNamesNoLevelOnZoombiniIsle() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		// The language is set after the player exists, and help follows it; no level is named on
		// Zoombini Isle.
		DataManager.Instance.CurrentUserData.language = Language.SPANISH;
		Press("help");
		HelpBoxController help = Box<HelpBoxController>("_helpBox");
		Assert.Equal("Isla Zoombini", TextOf(help, "_headerText"));
		Assert.StartsWith("Elige pelo", TextOf(help, "_messageText"));
		Assert.Equal("", TextOf(help, "_levelText"));
		Assert.Equal("Aceptar", ButtonsOf(help)[0].GetComponentInChildren<Text>().text);
		AssertNoErrors();
	}

	[Fact]
	public void NarrationIsCaptionedOnlyWithCaptionsOnAndEachCaptionIsHiddenByItsOwnClip() {
		StartPuzzle();
		ClosedCaptioningController captions = (ClosedCaptioningController)Wire.Get(Hud, "_closedCaptioning");
		// With captions off, playing a narrator clip leaves the captions hidden.
		SecondaryAudioController.PlayResource("audio/narrator/NARlost1");
		Assert.False(captions.gameObject.activeSelf);

		DataManager.Instance.SetCaptions(true);
		SecondaryAudioController.PlayResource("audio/narrator/NARlost1");
		Assert.True(captions.gameObject.activeSelf);
		// The caption is looked up by the clip's file name, NARlost1 for audio/narrator/NARlost1.
		Assert.Equal(DataManager.Instance.GetCaptionString("NARlost1"), TextOf(captions, "_textField"));
		// Asked to hide for another clip, the caption stays; it is gone after the next frame.
		MainController.Instance.HideClosedCaptioning("audio/narrator/NARlost2");
		Assert.True(captions.gameObject.activeSelf);
		Engine.Step();
		Assert.False(captions.gameObject.activeSelf);
		Assert.False(MainController.Instance.CheckForClosedCaptioning("audio/sfx/Map"));

		// While the loading screen shows, captions sit on top of it.
		MainController.Instance.LoadModule(Module.AllergicCliffs);
		Engine.Step();
		// While the next area loads, the captions sit at sorting order 100, and at 10 once it is
		// loaded.
		Assert.True(MainController.Instance.CheckForClosedCaptioning("audio/narrator/NARlost1"));
		Assert.Equal(100, captions.GetComponent<Canvas>().sortingOrder);
		Host.WaitForArea<ModuleControllerBase>();
		Assert.Equal(10, captions.GetComponent<Canvas>().sortingOrder);
		AssertNoErrors();
	}

	[Fact]
	public void AchievementsWaitWhileTheHUDIsHiddenAndShowOneAfterAnother() {
		StartPuzzle();
		AchievementPopup popup = (AchievementPopup)Wire.Get(Hud, "_achievementPopup");
		SingleAchievementController shown = popup.GetComponent<SingleAchievementController>();
		Hud.HideHUD();
		// Both achievements arrive while the HUD is hidden, so the popup stays inactive until
		// ShowHUD.
		Hud.ShowAchievementPopup(DataManager.Instance.AchievementData.GetAchievement("PATH_3_LEVEL_1"));
		Hud.ShowAchievementPopup(DataManager.Instance.AchievementData.GetAchievement("PATH_3_LEVEL_2"));
		Assert.False(popup.gameObject.activeSelf);

		Hud.ShowHUD();
		Assert.True(popup.IsOnscreen);
		Assert.Equal("Lion's Lair Path: Level 2", TextOf(shown, "_nameField"));
		// The first queued achievement's name is still shown after 5f; within 10f more it gives
		// way to the second, and then the popup closes.
		Engine.Step(5f);
		Assert.Equal("Lion's Lair Path: Level 2", TextOf(shown, "_nameField"));
		Assert.True(Engine.RunUntil(() => TextOf(shown, "_nameField") == "Lion's Lair Path: Level 3", 10f));
		Assert.True(popup.IsOnscreen);
		Assert.True(Engine.RunUntil(() => !popup.gameObject.activeSelf, 10f));
		AssertNoErrors();
	}

	[Fact]
	public void ZoombiniIslePlaysItsMusicOnlyWithMusicOn() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		AudioSource music = MusicController.Instance.GetAudioSource();
		Assert.Equal("ZoombiniIsle", music.LastPlayed.name);

		// With music off, reloading Zoombini Isle starts no new clip, so LastPlayed stays the same
		// object.
		AudioClip played = music.LastPlayed;
		DataManager.Instance.SetMusic(false);
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
		Host.WaitForArea<CreatorController>();
		Assert.Same(played, music.LastPlayed);
		AssertNoErrors();
	}

	[Fact]
	public void ZoombiniIsleLoopsItsSoundOnceAPlayerIsChosenThereOnlyWithSoundEffectsOn() {
		StartToZoombiniIsle();
		// No ambient loop is set before a player is chosen, the ZoombiniIsle loop after one is,
		// and none after a restart with sound effects off.
		Assert.Null(AmbientSoundController.Instance.GetComponent<AudioSource>().clip);
		CreatePlayer("Tester");
		Assert.Equal("ZoombiniIsle", AmbientSoundController.Instance.GetComponent<AudioSource>().clip.name);

		DataManager.Instance.SetSFX(false);
		Restart("Tester");
		Assert.NotNull(DataManager.Instance.CurrentUserData);
		Assert.Null(AmbientSoundController.Instance.GetComponent<AudioSource>().clip);
		AssertNoErrors();
	}

	[Fact]
	public void AnAreaLoopsItsSoundOnlyWithSoundEffectsOnAndLeavingStopsIt() {
		StartArea<RestStopController>(Module.ShelterRock, 0, PuzzleMode.PRACTICE);
		AudioSource ambient = AmbientSoundController.Instance.GetComponent<AudioSource>();
		// Entering Shelter Rock sets and plays its loop; going to the map clears the clip, and
		// re-entering with sound effects off sets none.
		AudioClip loop = ambient.clip;
		Assert.Equal("ShelterRock", loop.name);
		Assert.Same(loop, ambient.LastPlayed);

		MainController.Instance.LoadModule(Module.Map);
		Host.WaitForArea<MapController>();
		Assert.Null(ambient.clip);

		DataManager.Instance.SetSFX(false);
		MainController.Instance.LoadModule(Module.ShelterRock);
		Host.WaitForArea<RestStopController>();
		Assert.Null(ambient.clip);
		AssertNoErrors();
	}
}
