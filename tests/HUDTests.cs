using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HUDTests : GameTest {

	private static HUDController Hud { get { return HUDController.Instance; } }

	/// <summary>A puzzle scene holding only the area's base controller, which reports itself active as a puzzle's Start does.</summary>
	private static ModuleControllerBase StartPuzzle(PuzzleMode mode = PuzzleMode.JOURNEY) {
		Host.Areas[Module.AllergicCliffs] = root => MainController.Instance.ActiveModule = Wire.Add<ModuleControllerBase>(root, "Puzzle");
		return StartArea<ModuleControllerBase>(Module.AllergicCliffs, 0, mode);
	}

	/// <summary>Clicks the named button (help, map, skip) of the HUD's shown button group.</summary>
	private static void Press(string button) {
		HUDButtonGroup group = ((List<HUDButtonGroup>)Wire.Get(Hud, "_buttonGroups")).Single(g => g.gameObject.activeSelf);
		((GameObject)Wire.Get(group, "_" + button + "Button")).GetComponent<Button>().onClick.Invoke();
	}

	private static T Box<T>(string field) where T : DialogBoxController { return (T)Wire.Get(Hud, field); }

	private static List<Button> ButtonsOf(DialogBoxController box) { return (List<Button>)Wire.Get(box, "_buttons"); }

	private static string TextOf(Component c, string field) { return ((Text)Wire.Get(c, field)).text; }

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
		Assert.Equal(0f, Time.timeScale);
		ButtonsOf(help)[0].onClick.Invoke();
		Assert.False(Hud.IsHelpVisible());
		Assert.Equal(1f, Time.timeScale);

		Press("map");
		DialogBoxController dialog = Box<DialogBoxController>("_dialogBox");
		Assert.True(dialog.gameObject.activeSelf);
		Assert.Equal(new[] { "KEEP PLAYING", "GO TO MAP" }, ButtonsOf(dialog).Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));
		ButtonsOf(dialog)[0].onClick.Invoke();
		Engine.Step(1f);
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal("AllergicCliffs", Engine.LoadedScenes.Last());
		Assert.Equal(16, DataManager.Instance.CurrentUserData.currentParty.CountParty());

		Press("map");
		ButtonsOf(dialog)[1].onClick.Invoke();
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading, what: "the map");
		Assert.Equal("Map", Engine.LoadedScenes.Last());
		Assert.Equal(0, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		Assert.Equal(16, DataManager.Instance.CurrentUserData.creatorParty.CountParty());
		Assert.Equal(-1, DataManager.Instance.CurrentUserData.currentPath);
		AssertNoErrors();
	}
}
