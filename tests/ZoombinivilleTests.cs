/*
 * Plays arrivals at the village. ArriveFromLastPath puts a fresh party of the given size on the
 * last puzzle of the last map path and finishes it. It then checks that the road scene loads, ends
 * the interstitial, and waits for the village controller. Views, Shown and Parts read the
 * controller's private direction views and their pieces through Wire.Get. The tests cover award
 * buildings and their plaques, houses, the rise in path level, the end-game banner when the
 * village is full, and that the village survives a restart.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ZoombinivilleTests : GameTest {

	private static DataManager Dm { get { return DataManager.Instance; } }
	/// <summary>
	/// Looked up on every use, so after a restart it reads the newly loaded user's village.
	/// </summary>
	private static ZoombinivilleState Village { get { return Dm.CurrentUserData.zoombinivilleState; } }

	/// <summary>
	/// A party of partySize finishes the last puzzle of the last path at the path's current level:
	/// the road to the village plays, and the village loads.
	/// </summary>
	private static ZoombinivilleController ArriveFromLastPath(int partySize) {
		UserData user = Dm.CurrentUserData;
		Dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(partySize));
		// The new Zoombinis are saved into the creator party. The current party becomes a clone of
		// it, and the creator party is then emptied, so the arrivals belong only to the travelling
		// party.
		user.currentParty = user.creatorParty.Clone();
		user.creatorParty = new TravelParty();
		MapPaths.MapPath path = Dm.mapPaths.paths.Last();
		user.currentPath = path.id;
		// The last index in the path, so PuzzleDone treats the final puzzle as finished.
		user.currentIndexInPath = path.puzzles.Count - 1;
		Dm.PuzzleDone();
		Host.RunUntil(() => !MainController.Instance.ModuleIsLoading, what: "the road");
		Assert.Equal("RoadToZoombiniville", Engine.LoadedScenes.Last());
		// The road, as the interstitial between puzzles does, steps on along the path and goes on.
		Assert.Equal(Module.Zoombiniville, Dm.GetNextPuzzleOnPath());
		Dm.MapInterstitialDone();
		return Host.WaitForArea<ZoombinivilleController>();
	}

	private static ZoombinivilleDirectionalView[] Views(ZoombinivilleController zc) {
		return (ZoombinivilleDirectionalView[])Wire.Get(zc, "_views");
	}

	private static ZoombinivilleDirectionalView Shown(ZoombinivilleController zc) {
		// Single throws unless exactly one view is active.
		return Views(zc).Single(v => v.gameObject.activeSelf);
	}

	private static T[] Parts<T>(ZoombinivilleDirectionalView view, string field) {
		return (T[])Wire.Get(view, field);
	}

	/// <summary>Restarts the program and picks the player from the list, as a player does.</summary>
	private static void RestartAs(string name) {
		StartToZoombiniIsle();
		ChooseSavedGame(name);
	}

	[Fact]
	public void APerfectPartyArrivesTheViewsTurnItsBuildingShowsItsPlaqueAndTheVillageOutlastsARestart() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		ZoombinivilleController zc = ArriveFromLastPath(16);

		Assert.Equal(16, Village.CountOccupants());
		Assert.Equal(1, Village.BuildingAwardCount);
		// The perfect run opens the path's next level, and the HUD says so.
		AchievementPopup popup = (AchievementPopup)Wire.Get(HUDController.Instance, "_achievementPopup");
		Assert.True(popup.IsOnscreen);
		// The perfect run raises the Lion's Lair path to level 2, and the popup's name field says
		// so.
		Assert.Equal("Lion's Lair Path: Level 2", ((Text)Wire.Get(popup.GetComponent<SingleAchievementController>(), "_nameField")).text);
		// The sixteen arrivals are spread across all the views' destination groups.
		Assert.Equal(16, Views(zc).Sum(v => ((DestinationGroup)Wire.Get(v, "_destinationGroup")).Occupants.Count));
		// The view with the new building is shown first.
		Assert.Equal(Zoombiniville_Direction.NORTH, Shown(zc).Direction);
		ZoombinivilleBuildingController building = Parts<ZoombinivilleBuildingController>(Shown(zc), "_buildings")[0];
		Assert.True(building.gameObject.activeSelf);

		((Button)Wire.Get(zc, "_rightButton")).onClick.Invoke();
		// Right turns the view from NORTH to EAST; left twice goes on to WEST; the last right turn
		// brings back NORTH, where the building to be clicked is shown.
		Assert.Equal(Zoombiniville_Direction.EAST, Shown(zc).Direction);
		((Button)Wire.Get(zc, "_leftButton")).onClick.Invoke();
		((Button)Wire.Get(zc, "_leftButton")).onClick.Invoke();
		Assert.Equal(Zoombiniville_Direction.WEST, Shown(zc).Direction);
		((Button)Wire.Get(zc, "_rightButton")).onClick.Invoke();

		building.SendMessage("OnMouseUpAsButton");
		PlaqueController plaque = (PlaqueController)Wire.Get(zc, "_plaque");
		Assert.True(plaque.gameObject.activeSelf);
		Assert.Equal("This clock tower was built in honor of", ((Text)Wire.Get(plaque, "_inspectionText")).text);
		Assert.Equal("the brave sixteen who crossed the Lion's Lair Path", ((Text)Wire.Get(plaque, "_levelText")).text);
		Assert.Equal("Earned at Level 1", ((Text)Wire.Get(plaque, "_dateText")).text);
		// An open plaque makes every Zoombini undraggable, and closing it makes them all draggable
		// again.
		Assert.True(ZoombinivilleController.ZoombiniControllers.All(z => !z.Draggable));
		Click(plaque.transform.Find("Close").gameObject);
		Assert.False(plaque.gameObject.activeSelf);
		Assert.True(ZoombinivilleController.ZoombiniControllers.All(z => z.Draggable));
		Engine.Step(1f);

		RestartAs("Tester");
		MainController.Instance.LoadModule(Module.Zoombiniville);
		zc = Host.WaitForArea<ZoombinivilleController>();
		Assert.Equal(16, Village.CountOccupants());
		Assert.Equal(1, Village.BuildingAwardCount);
		// After a restart the village is loaded directly and still has its occupants, its award
		// and the first view's building.
		Assert.True(Parts<ZoombinivilleBuildingController>(Views(zc)[0], "_buildings")[0].gameObject.activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void OnlyAFullPartyEarnsABuildingOncePerPathAndLevelAndTheSecondPartyBringsAHouse() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		int path = Dm.mapPaths.paths.Last().id;
		ArriveFromLastPath(15);
		// Fifteen arrivals earn no building and leave the path level at 0.
		Assert.Equal(0, Village.BuildingAwardCount);
		Assert.Equal(0, Dm.CurrentUserData.pathLevels.GetLevelForPath(path));

		ZoombinivilleController zc = ArriveFromLastPath(16);
		Assert.Equal(1, Village.BuildingAwardCount);
		Assert.Equal(1, Dm.CurrentUserData.pathLevels.GetLevelForPath(path));
		// 31 of 625 live there: one house in 23, in the view the first arrival's name picks.
		int[] order = (int[])Wire.Get(zc, "_houseAwardOrder");
		Zoombini first = Dm.GetZoombiniByID(Village.GetFirstZoombiniArrived());
		BuildingBase[] houses = Views(zc).SelectMany(v => Parts<BuildingBase>(v, "_houses")).ToArray();
		// Exactly one house is active: the first house of view order[first.name_id %
		// order.Length]. With four entries in order and a name_id of 6, that would be view
		// order[2].
		Assert.Equal(new[] { Parts<BuildingBase>(Views(zc)[order[first.name_id % order.Length]], "_houses")[0] }, houses.Where(h => h.gameObject.activeSelf));
		// Only the newest party stands in the views.
		Assert.Equal(16, ZoombinivilleController.ZoombiniControllers.Count);

		while(Dm.CurrentUserData.pathLevels.GetLevelForPath(path) < 3) Dm.CurrentUserData.pathLevels.CheatIncrementPathLevel(path);
		ArriveFromLastPath(16);
		ArriveFromLastPath(16);
		Assert.Equal(2, Village.BuildingAwardCount);
		Assert.Equal(3, Village.GetAwardForBuilding(2).for_level);
		AssertNoErrors();
	}

	[Fact]
	public void AFullVillageShowsTheBannerOnceWithBigFireworksAndPlaquesWaitUntilItCloses() {
		StartToZoombiniIsle();
		CreatePlayer("Tester");
		// With the limit at sixteen, a single arrival of sixteen fills the village.
		Dm.MAX_ZOOMBINIS = 16;
		ZoombinivilleController zc = ArriveFromLastPath(16);

		EndGameBanner banner = Object.FindObjectOfType<EndGameBanner>();
		Assert.Equal("Congratulations!", ((Text)Wire.Get(banner, "_line1")).text);
		Assert.Equal(FireworksSize.BIG, Wire.Get(zc, "_fireworksSize"));
		Assert.True(((FireworksAnimationController)Wire.Get(zc, "_fireworks")).gameObject.activeSelf);
		PlaqueController plaque = (PlaqueController)Wire.Get(zc, "_plaque");
		ZoombinivilleBuildingController building = Parts<ZoombinivilleBuildingController>(Views(zc)[0], "_buildings")[0];
		building.SendMessage("OnMouseUpAsButton");
		// While the banner is open, clicking a building opens no plaque and no Zoombini can be
		// dragged.
		Assert.False(plaque.gameObject.activeSelf);
		Assert.True(ZoombinivilleController.ZoombiniControllers.All(z => !z.Draggable));

		Click(banner.transform.Find("Close").gameObject);
		Assert.Null(Object.FindObjectOfType<EndGameBanner>());
		Assert.True(ZoombinivilleController.ZoombiniControllers.All(z => z.Draggable));
		building.SendMessage("OnMouseUpAsButton");
		Assert.True(plaque.gameObject.activeSelf);

		RestartAs("Tester");
		// Set again after the restart before the village loads, so the village counts as full by
		// the same limit when it is checked that the banner does not return.
		Dm.MAX_ZOOMBINIS = 16;
		MainController.Instance.LoadModule(Module.Zoombiniville);
		Host.WaitForArea<ZoombinivilleController>();
		Assert.Null(Object.FindObjectOfType<EndGameBanner>());
		AssertNoErrors();
	}
}
