/*
 * Exercises the player selection on Zoombini Isle through its Unity UI. It types into the new-game
 * field, clicks toggles and buttons with synthetic pointer events, and answers the dialog box.
 * Tests return to the isle with StartToZoombiniIsle, often several times, and set up saves through
 * CreatePlayer and DataManager. Panels are looked up afresh with FindObjectOfType, so a null
 * result means the panel is gone.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The player selection on Zoombini Isle: new, chosen, deleted games, practice and the intro.</summary>
public class PlayersTests : GameTest {

	private static NewGamePanel NewGame { get { return Object.FindObjectOfType<NewGamePanel>(); } }
	private static ChooseGamePanel ChooseGame { get { return Object.FindObjectOfType<ChooseGamePanel>(); } }

	/// <summary>Clicks the button that a panel holds in the field (or whose label it holds), as a player does.</summary>
	private static void Click(Component panel, string field) {
		((Component)Wire.Get(panel, field)).GetComponentInParent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
		// GetComponentInParent also checks the object itself, so the field may hold the Button or
		// a label beneath it. One step follows so the click has taken effect before the caller
		// reads anything.
		Engine.Step();
	}

	/// <summary>Types the name into the new-game field and presses Enter.</summary>
	private static void TypeAndPressEnter(string name) {
		((InputField)Wire.Get(NewGame, "_inputField")).text = name;
		// Return submits the typed text.
		Input.PressKey(KeyCode.Return);
		Engine.Step();
	}

	private static List<string> ListedNames() {
		// The new-game toggle is skipped, so only saved names are listed.
		return ChooseGame.GetComponentsInChildren<NameToggle>().Where(t => !t.IsNewUserToggle).Select(t => t.GetName()).ToList();
	}

	/// <summary>Turns on the name's toggle in the choose-game panel and clicks the button.</summary>
	private static void Choose(string name, string button = "_startButton") {
		NameToggle toggle = ChooseGame.GetComponentsInChildren<NameToggle>().First(t => t.GetName() == name);
		// The toggle is clicked first so that the name is selected when the button fires.
		toggle.GetComponent<Toggle>().OnPointerClick(new PointerEventData(EventSystem.current));
		Click(ChooseGame, button);
	}

	/// <summary>Clicks a button of the HUD's dialog box.</summary>
	internal static void ClickDialogButton(int index) {
		DialogBoxController dialog = Object.FindObjectOfType<DialogBoxController>();
		((List<Button>)Wire.Get(dialog, "_buttons"))[index].OnPointerClick(new PointerEventData(EventSystem.current));
		Engine.Step();
	}

	private static void WaitForScene(string scene) {
		// Waits up to 30 seconds for the scene to be the last loaded and for no module to be
		// loading.
		Host.RunUntil(() => Engine.LoadedScenes.Last() == scene && !MainController.Instance.ModuleIsLoading, 30f, scene);
	}

	[Fact]
	public void ANewGameStartsZoombiniIsleEmptyAndIsChosenAgainAfterARestart() {
		CreatorController isle = StartToZoombiniIsle();
		InputField field = (InputField)Wire.Get(NewGame, "_inputField");
		Engine.Step();
		// After one step, the name field holds the selection and focus.
		Assert.Same(field.gameObject, EventSystem.current.currentSelectedGameObject);
		Assert.True(field.isFocused);

		// Surrounding spaces are trimmed, so " Ann " is saved as "Ann".
		TypeAndPressEnter(" Ann ");

		DataManager dm = DataManager.Instance;
		Assert.Equal("Ann", dm.CurrentUserName);
		Assert.Equal(0, dm.CurrentUserData.createdZoombinis.CountZoombinis());
		Assert.Null(NewGame);
		Assert.Same(isle, MainController.Instance.ActiveModule);
		Engine.Run(1f);
		Assert.Single(LoggedEvents(ZMBLogEventType.PUZZLE_START));
		// Three Zoombinis are saved while no path is set.
		dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(3));

		StartToZoombiniIsle();
		Assert.Equal(new[] { "Ann" }, ListedNames());
		Choose("Ann");

		// With Zoombinis made and no path chosen, the save says: the map.
		WaitForScene("Map");
		Assert.Equal(3, DataManager.Instance.CurrentUserData.createdZoombinis.CountZoombinis());
		AssertNoErrors();
	}

	[Fact]
	public void ANameOfSpacesKeepsStartDisabledAndATakenNameIsRefused() {
		StartToZoombiniIsle();
		Button start = (Button)Wire.Get(NewGame, "_startButton");

		// A name of spaces keeps Start disabled and creates no user.
		TypeAndPressEnter("   ");
		Assert.False(start.interactable);
		Assert.Null(DataManager.Instance.CurrentUserData);

		TypeAndPressEnter("Ann");
		StartToZoombiniIsle();
		Choose(DataManager.Instance.GetGameString("New_Game"));
		// The taken name is typed again through the New Game entry.
		TypeAndPressEnter("Ann");

		Assert.Null(DataManager.Instance.CurrentUserData);
		Assert.NotNull(NewGame);
		// The refusal message begins with the name and a blank line, and button 0 closes the
		// dialog.
		Assert.StartsWith("Ann\n\n", ((Text)Wire.Get(Object.FindObjectOfType<DialogBoxController>(), "_messageText")).text);
		ClickDialogButton(0);
		Assert.Null(Object.FindObjectOfType<DialogBoxController>());
		Assert.Equal(new[] { "Ann" }, DataManager.Instance.GetUserNames());
		AssertNoErrors();
	}

	[Fact]
	public void ChoosingAGameGoesWhereItsSaveSays() {
		StartToZoombiniIsle();
		CreatePlayer("Ann");
		StartToZoombiniIsle();
		CreatePlayer("Bob");
		DataManager dm = DataManager.Instance;
		dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(16));
		// Bob is set on path 0 at index 1, which choosing Bob loads as StoneColdCaves.
		dm.CurrentUserData.currentPath = 0;
		dm.CurrentUserData.currentIndexInPath = 1;
		dm.SaveCurrentUserData();

		// No Zoombinis made yet: Zoombini Isle, ready to make them.
		CreatorController isle = StartToZoombiniIsle();
		Choose("Ann");
		Assert.Equal("Ann", DataManager.Instance.CurrentUserName);
		Assert.Same(isle, MainController.Instance.ActiveModule);
		Assert.Null(ChooseGame);

		// On a path: the puzzle it was at.
		StartToZoombiniIsle();
		Choose("Bob");
		WaitForScene("StoneColdCaves");
		Assert.Equal(16, DataManager.Instance.CurrentUserData.createdZoombinis.CountZoombinis());
		AssertNoErrors();
	}

	[Fact]
	public void DeletingAGameRemovesItsNameAndItsData() {
		StartToZoombiniIsle();
		CreatePlayer("Ann");
		// Saving writes Ann's data, which the delete must later remove under user_Ann.
		DataManager.Instance.SaveCurrentUserData();
		StartToZoombiniIsle();
		CreatePlayer("Bob");
		StartToZoombiniIsle();

		Choose("Ann", "_deleteButton");
		// Button 1 keeps Ann. On the second try, button 0 deletes her name and data.
		ClickDialogButton(1);
		Assert.Equal(new[] { "Ann", "Bob" }, ListedNames());

		Choose("Ann", "_deleteButton");
		ClickDialogButton(0);
		Assert.Equal(new[] { "Bob" }, ListedNames());
		Assert.False(PlayerPrefs.HasKey("user_Ann"));

		StartToZoombiniIsle();
		Assert.Equal(new[] { "Bob" }, ListedNames());
		AssertNoErrors();
	}

	[Fact]
	public void ViewIntroPlaysItAgainOnZoombiniIsleAndPracticeLoadsTheMapInPracticeMode() {
		StartToZoombiniIsle();
		CreatePlayer("Ann");
		CreatorController isle = StartToZoombiniIsle();

		Click(ChooseGame, "_watchIntroText");
		// The intro movie plays once, and the isle with its choose-game panel remains afterwards.
		Host.RunUntil(() => Handheld.PlayedMovies.Count == 1, 5f, "the intro");
		Engine.Run(1f);
		Assert.Same(isle, MainController.Instance.ActiveModule);
		Assert.NotNull(ChooseGame);

		Click(ChooseGame, "_practiceText");
		WaitForScene("Map");
		// Practice makes a practice-only user and leaves the saved names unchanged.
		Assert.True(DataManager.Instance.IsPracticeOnlyUser);
		Assert.Equal(PuzzleMode.PRACTICE, DataManager.Instance.CurrentPuzzleMode);
		Assert.Equal(new[] { "Ann" }, DataManager.Instance.GetUserNames());
		AssertNoErrors();
	}
}
