/*
 * Drives the rest camps from end to end through the test harness. Each test starts a party at a
 * puzzle and skips it so the path leads into a camp scene. It then acts through the camp's own
 * buttons and drags, and checks private fields and the saved user data. ArriveAtCamp wraps the
 * start, skip and wait steps. Drag plays the mouse messages a player's drag would send, with
 * Input.mousePosition set to the target before the drag message. The tests cover moving Zoombinis
 * between the ground and the cubbies, how the arriving party size sets the path level and the
 * arrows, leaving by each arrow, and the easter eggs.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RestCampTests : PathTest {

	/// <summary>Starts with a party of partySize at the last puzzle of the path to the camp and sends it on there.</summary>
	private static RestStopController ArriveAtCamp(Module lastPuzzle, string camp, int partySize = 16) {
		// OnSkipButton ends the puzzle so the path goes on to the camp, and the five seconds let
		// the arrival settle before any check.
		StartArea<ModuleControllerBase>(lastPuzzle, partySize: partySize);
		MainController.Instance.OnSkipButton();
		RestStopController rs = WaitForScene<RestStopController>(camp);
		Engine.Run(5f);
		return rs;
	}


	/// <summary>Drags the Zoombini onto the spot, as a player does.</summary>
	private static void Drag(ZoombiniController zc, MonoBehaviour spot) {
		zc.SendMessage("OnMouseDown");
		// The pointer is moved after the press and before the drag, so the drag and release
		// handlers read the spot as the pointer's place.
		Input.mousePosition = spot.transform.position;
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}

	/// <summary>
	/// Reads the HUD's private popup, so the tests can tell whether an achievement was announced.
	/// </summary>
	private static bool PopupShown { get { return Field<AchievementPopup>(HUDController.Instance, "_achievementPopup").IsOnscreen; } }

	private static CubbySpotMarker Cubby(RestStopController camp, int col, int row) {
		// First throws when no marker has this column and row, so a wrong coordinate fails the
		// test at once.
		return camp.GetComponentsInChildren<CubbySpotMarker>().First(m => m.col == col && m.row == row);
	}

	private static ZoombiniController Shown(int id) {
		// Finds the scene object showing the Zoombini with this id, whether it stands on the
		// ground or in a cubby.
		return Object.FindObjectsOfType<ZoombiniController>().First(z => z.Data.id == id);
	}

	[Fact]
	public void ArrivalsJoinTheWaitingOnesAndAPartyChosenFromTheCubbiesLeavesByAPath() {
		StartArea<ModuleControllerBase>(Module.PizzaPass);
		List<int> waiting = Dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(3));
		// The creator party is replaced with an empty one before the three saved ids are handed to
		// the camp, which becomes their only place.
		User.creatorParty = new TravelParty();
		Dm.UpdateTravelPartyFromCamp(Module.ShelterRock, waiting);
		MainController.Instance.OnSkipButton();
		RestStopController camp = WaitForScene<RestStopController>("ShelterRock");
		Engine.Run(5f);

		DestinationGroup ground = Field<DestinationGroup>(camp, "_groundDestinationGroup");
		// The sixteen arrivals fill the ground, and the three waiting ones are in the cubbies in
		// the order they were saved.
		Assert.Equal(16, ground.CountFilledSlots());
		Assert.Equal(waiting, User.shelterRockCubbies.GetAllZoombiniIds());
		ZoombiniController stays = (ZoombiniController)ground.GetControllerAtIndex(0);
		Drag(stays, Cubby(camp, 5, 0));
		ZoombiniController beside = (ZoombiniController)ground.GetControllerAtIndex(1);
		Drag(beside, Cubby(camp, 0, 1));
		// The drop on cubby (0,1) is not taken: beside is still the controller at ground index 1.
		Assert.Same(beside, ground.GetControllerAtIndex(1));
		// waiting[0] is moved into the ground slot that stays gave up.
		Drag(Shown(waiting[0]), ground.SlotAtIndex(0).marker.GetComponent<GroundSpotMarker>());
		CubbyController cubbies = Field<CubbyController>(camp, "_cubbyController");
		Field<Button>(cubbies, "_columnRight").onClick.Invoke();
		Engine.Run(0.5f);
		// After the cubbies scroll one column, stays, which was dropped in column 5, lines up with
		// column 4's marker.
		Assert.Equal(Cubby(camp, 4, 0).transform.position.x, stays.transform.position.x);

		Restart("Tester");
		camp = WaitForScene<RestStopController>("ShelterRock");
		// After the restart the scroll position is back at 0, while the moves made before it are
		// kept.
		Assert.Equal(0, User.shelterRockState.scrollPosition);
		Assert.Equal(16, User.shelterRockParty.CountParty());
		// The two untouched waiting ones keep their order, and stays is added after them.
		Assert.Equal(new[] { waiting[1], waiting[2], stays.Data.id }, User.shelterRockCubbies.GetAllZoombiniIds());
		Assert.Contains(waiting[0], User.shelterRockParty.IDs);
		Button upper = Field<Button>(camp, "_upperPath");
		Assert.True(upper.interactable);
		upper.onClick.Invoke();
		WaitForScene<MapInterstitialController>("MapInterstitial");
		WaitForScene<ModuleControllerBase>("Ferryboat");
		Assert.Contains(waiting[0], User.currentParty.IDs);
		// Leaving by a path moves the whole ground party into the current party and empties the
		// camp's party.
		Assert.Equal(0, User.shelterRockParty.CountParty());
		AssertNoErrors();
	}

	[Theory]
	[InlineData(Module.PizzaPass, "ShelterRock", 0, 16, 1)]
	[InlineData(Module.StoneRise, "ShadeTree", 1, 16, 1)]
	[InlineData(Module.PizzaPass, "ShelterRock", 0, 15, 0)]
	public void OnlyAFullPartyArrivingRaisesThePathLevelWithItsAchievementAndOpensTheArrows(Module lastPuzzle, string camp, int path, int partySize, int level) {
		// One party short of sixteen leaves the level at 0, raises no achievement and keeps the
		// upper arrow shut, yet marks the path completed. A full party raises the level to 1,
		// earns PATH_<path>_LEVEL_1 (for example PATH_1_LEVEL_1), and leaves the completed flag
		// false.
		RestStopController rs = ArriveAtCamp(lastPuzzle, camp, partySize);

		Assert.Equal(level, User.pathLevels.GetLevelForPath(path));
		Assert.Equal(level > 0, User.earnedAchievements.IsAchievementEarned("PATH_" + path + "_LEVEL_1"));
		Assert.Equal(level > 0, PopupShown);
		Assert.Equal(level == 0, User.pathLevels.GetPathCompleted(path));
		Assert.Equal(partySize == 16, Field<Button>(rs, "_upperPath").interactable);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(Module.PizzaPass, "ShelterRock", "_lowerPath", "Fleens")]
	[InlineData(Module.StoneRise, "ShadeTree", "_upperPath", "LionsLair")]
	public void EachArrowSendsTheGroundPartyDownItsPath(Module lastPuzzle, string camp, string arrow, string firstPuzzle) {
		RestStopController rs = ArriveAtCamp(lastPuzzle, camp);
		List<int> party = Field<DestinationGroup>(rs, "_groundDestinationGroup").GetIdsForAll();

		Field<Button>(rs, arrow).onClick.Invoke();

		WaitForScene<ModuleControllerBase>(firstPuzzle);
		// The current party holds the ground ids in the same order as the ground group.
		Assert.Equal(party, User.currentParty.IDs);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(Module.PizzaPass, "ShelterRock", "SHELTER_ROCK_EASTER_EGGS")]
	[InlineData(Module.StoneRise, "ShadeTree", "SHADE_TREE_EASTER_EGGS")]
	public void EachKindOfEasterEggAnswersAClickAndFindingThemAllEarnsTheCampsAchievement(Module lastPuzzle, string camp, string achievement) {
		// With fifteen arrivals no path achievement is raised, so the PopupShown check at the end
		// can only come from the eggs.
		RestStopController rs = ArriveAtCamp(lastPuzzle, camp, 15);
		EasterEggBase[] eggs = Field<EasterEggBase[]>(rs, "_easterEggs");
		SpriteRenderer sky = Field<GameObject>(rs, "_cloudBackground").GetComponent<SpriteRenderer>();
		List<GameObject> lanterns = Field<List<GameObject>>(eggs[1], "_elements");

		eggs[0].SendMessage("OnMouseUpAsButton");
		Assert.Equal("Below", sky.sortingLayerName);
		Assert.False(rs.scrollingAllowed);
		eggs[1].SendMessage("OnMouseUpAsButton");
		// The second egg turns off the first lantern element and turns on the second.
		Assert.Equal(new[] { false, true }, lanterns.Select(l => l.activeSelf));
		eggs[2].SendMessage("OnMouseUpAsButton");
		// The achievement is not earned at the moment of the third click. It is earned only after
		// a second of running, when the first egg's sky has also returned to the Default layer and
		// scrolling is allowed again.
		Assert.False(User.earnedAchievements.IsAchievementEarned(achievement));
		Engine.Run(1f);

		Assert.Equal("Default", sky.sortingLayerName);
		Assert.True(rs.scrollingAllowed);
		Assert.True(User.earnedAchievements.IsAchievementEarned(achievement));
		Assert.True(PopupShown);
		AssertNoErrors();
	}
}
