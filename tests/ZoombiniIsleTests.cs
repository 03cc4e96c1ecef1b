using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Zoombini Isle: making Zoombinis, the group by the boat, and sending the party off.</summary>
public class ZoombiniIsleTests : GameTest {

	private static readonly string[] Groups = { "_hairGroup", "_eyesGroup", "_noseGroup", "_feetGroup" };

	/// <summary>Starts the program and creates a player: Zoombini Isle, ready to make Zoombinis.</summary>
	private static CreatorController StartWithPlayer() {
		CreatorController isle = StartToZoombiniIsle();
		CreatePlayer("Ann");
		return isle;
	}

	private static void Click(Component control) {
		control.GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
	}

	private static Button IsleButton(CreatorController isle, string field) {
		return (Button)Wire.Get(isle, field);
	}

	/// <summary>Clicks the value's choice in the group of the trait (0 hair, 1 eyes, 2 nose, 3 feet).</summary>
	private static void ClickChoice(CreatorController isle, int trait, int value) {
		Click(((Image[])Wire.Get(Wire.Get(isle, Groups[trait]), "_choices"))[value]);
	}

	/// <summary>Clicks a choice of each trait's group, in order hair, eyes, nose, feet.</summary>
	private static void ChooseTraits(CreatorController isle, params int[] values) {
		for(int i = 0; i < values.Length; i++) ClickChoice(isle, i, values[i]);
	}

	private static DestinationGroup Waiting(CreatorController isle) {
		return (DestinationGroup)Wire.Get(isle, "_destinationGroup");
	}

	/// <summary>Runs until the group holds n Zoombinis, all standing at their places.</summary>
	private static void WaitForGroup(CreatorController isle, int n) {
		Assert.True(Engine.RunUntil(() => Waiting(isle).CountFilledSlots() == n && Waiting(isle).Occupants.All(z => z.Draggable), 60f, 0.1f), n + " Zoombinis waiting");
	}

	private static bool HudArrowEnabled {
		get { return (bool)Wire.Get(HUDController.Instance, "_arrowEnabled"); }
	}

	/// <summary>Presses the HUD's arrow and runs until the first puzzle of the path is loaded; the scenes loaded meanwhile.</summary>
	private static List<string> SendOff() {
		List<string> scenes = new List<string>();
		Engine.SceneLoaded += scenes.Add;
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => scenes.Contains("AllergicCliffs"), 30f, "the first puzzle");
		return scenes;
	}

	private static string DialogText() {
		return ((Text)Wire.Get(Object.FindObjectOfType<DialogBoxController>(), "_messageText")).text;
	}

	[Fact]
	public void APartyMadeOnZoombiniIsleSetsOffToTheFirstPuzzle() {
		CreatorController isle = StartWithPlayer();

		ChooseTraits(isle, 0, 1, 2, 3);
		Click(IsleButton(isle, "_arrowButton"));
		WaitForGroup(isle, 1);
		Click(IsleButton(isle, "_randomAllButton"));
		WaitForGroup(isle, 16);
		Assert.True(HudArrowEnabled);
		Assert.Equal(16, Waiting(isle).GetDataForAll().Select(Zoombini.EncodeAppearance).Distinct().Count());

		Assert.Equal(new[] { "CliffScene", "AllergicCliffs" }, SendOff());
		AllergicCliffsController cliffs = Host.WaitForArea<AllergicCliffsController>();
		Host.RunUntil(() => Field<DestinationGroup>(cliffs, "_introDestinationGroup").CountFilledSlots() == 16, 30f, "the party at the cliffs");
		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(16, user.currentParty.CountParty());
		Assert.Equal(0, user.currentPath);
		Assert.Equal(0, user.currentIndexInPath);
		Assert.Equal("1234", user.createdZoombinis.GetZoombiniByID(user.currentParty.IDs[0]).ToDataArcadeString());
		Assert.Equal(4, LoggedEvents(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE).Count);
		Assert.Equal(16, LoggedEvents(ZMBLogEventType.SPAWN_ZOOMBINI).Count);
		Assert.Single(LoggedEvents(ZMBLogEventType.ROLL_DICE_ALL_ZOOMBINIS));
		Assert.Equal("16", LoggedEvents(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["numZoombinisDeparting"]);
		AssertNoErrors();
	}

	[Fact]
	public void OnlyACompleteZoombiniNotYetInTheGroupIsMadeAndAtMostTwoOfALook() {
		CreatorController isle = StartWithPlayer();
		DataManager dm = DataManager.Instance;
		Image hair = (Image)Wire.Get(isle, "_hair");
		Button cannotCreate = IsleButton(isle, "_cannotCreateButton");

		// Incomplete: no arrow, and the cannot-create arrow says nothing.
		ChooseTraits(isle, 0, 1, 2);
		Assert.False(IsleButton(isle, "_arrowButton").interactable);
		Click(cannotCreate);
		Assert.Null(Object.FindObjectOfType<DialogBoxController>());

		// Each trait drawn with its part; clicking a chosen value again clears it.
		ClickChoice(isle, 3, 3);
		Assert.True(IsleButton(isle, "_arrowButton").interactable);
		Assert.Equal("hair1", hair.sprite.name);
		ClickChoice(isle, 0, 0);
		Assert.False(hair.gameObject.activeSelf);
		Assert.False(IsleButton(isle, "_arrowButton").interactable);
		ClickChoice(isle, 0, 0);

		// The same look again, with the first one in the group: refused.
		Click(IsleButton(isle, "_arrowButton"));
		WaitForGroup(isle, 1);
		Assert.True(cannotCreate.gameObject.activeSelf);
		Click(cannotCreate);
		Assert.Equal(dm.GetGameString("Creator_Unique_Party"), DialogText());
		PlayersTests.ClickDialogButton(0);

		// A look already made twice: refused.
		dm.CurrentUserData.createdZoombinis.AddNewZoombinis(new List<Zoombini> { Look(4), Look(4) });
		ChooseTraits(isle, 4, 4, 4, 4);
		Click(cannotCreate);
		Assert.Equal(dm.GetGameString("Creator_No_More_Than_Two"), DialogText());
		PlayersTests.ClickDialogButton(0);

		// The dice: a complete look unlike the group's, shown on the choices.
		Click(isle.transform.Find("Random Button"));
		Zoombini rolled = (Zoombini)Wire.Get(isle, "_currentZoombiniData");
		Assert.True(rolled.IsComplete() && Waiting(isle).IsZoombiniUnique(rolled));
		Assert.Equal(rolled.hair, ((AttributeGroup)Wire.Get(isle, "_hairGroup")).CurrentSelection);
		Engine.Run(1f);
		Assert.Single(LoggedEvents(ZMBLogEventType.REJECTED_NOT_UNIQUE));
		Assert.Single(LoggedEvents(ZMBLogEventType.REJECTED_TOO_MANY));
		AssertNoErrors();
	}

	private static Zoombini Look(int value) {
		return new Zoombini { hair = value, eyes = value, nose = value, feet = value };
	}

	[Fact]
	public void TheWaitingZoombinisComeBackAfterARestartAndFewerThan16LeftGoAsAParty() {
		StartWithPlayer();
		DataManager dm = DataManager.Instance;
		dm.CurrentUserData.createdZoombinis.AddNewZoombinis(Zoombini.GenerateRandomSet(dm.MAX_ZOOMBINIS - 10));
		dm.SaveCurrentUserData();
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
		CreatorController isle = Host.WaitForArea<CreatorController>();

		// Only 10 are left to make: the dice fill the group with 10, and the party may go.
		Click(IsleButton(isle, "_randomAllButton"));
		WaitForGroup(isle, 10);
		Assert.True(HudArrowEnabled);
		Assert.False(IsleButton(isle, "_randomAllButton").interactable);
		List<Zoombini> waiting = Waiting(isle).GetDataForAll();

		// Leaving for the map saves them; after a restart they wait on the island again.
		HUDController.Instance.OnMap();
		StartToZoombiniIsle();
		Object.FindObjectOfType<ChooseGamePanel>().gameObject.GetComponentsInChildren<Toggle>()[0].isOn = true;
		Object.FindObjectOfType<ChooseGamePanel>().OnStartButton();
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading && Engine.LoadedScenes.Last() == "Map", 10f, "the map");
		MainController.Instance.LoadModule(Module.ZoombiniIsle);
		isle = Host.WaitForArea<CreatorController>();
		Assert.Equal(waiting.Select(Zoombini.EncodeAppearance), Waiting(isle).GetDataForAll().Select(Zoombini.EncodeAppearance));
		Assert.Equal(dm.MAX_ZOOMBINIS, DataManager.Instance.CurrentUserData.createdZoombinis.CountZoombinis());

		Assert.True(HudArrowEnabled);
		SendOff();
		Assert.Equal(10, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		Assert.Equal("10", LoggedEvents(ZMBLogEventType.PUZZLE_EXIT).Last().eventData["numZoombinisDeparting"]);
		AssertNoErrors();
	}
}
