/*
 * Sends a party along the paths through puzzles, map interstitials and camps. It checks where the
 * party and the lost Zoombinis end up, and that the place on the path survives a restart. PathTest
 * holds the shorthands and the scene wait shared with the camps' tests.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Tests of a party travelling along the paths: helpers shared with the camps' tests.</summary>
public abstract class PathTest : GameTest {

	protected static DataManager Dm { get { return DataManager.Instance; } }
	protected static UserData User { get { return DataManager.Instance.CurrentUserData; } }
	/// <summary>
	/// The scene loaded last, taken as the current one.
	/// </summary>
	protected static string CurrentScene { get { return Engine.LoadedScenes.Last(); } }

	/// <summary>Runs frames until the area's scene is the one loaded and ready.</summary>
	protected static T WaitForScene<T>(string scene) where T : ModuleControllerBase {
		// The area controller is only looked up once the named scene is the last one loaded.
		Host.RunUntil(() => CurrentScene == scene, 60f, scene);
		return Host.WaitForArea<T>();
	}
}

public class JourneyTests : PathTest {

	private static string[] ShownLocations(MapInterstitialController map) {
		// Names of the modules whose locations are active in the interstitial's set.
		return map.GetComponentInChildren<InterstitialSet>().locations.Where(l => l.gameObject.activeSelf).Select(l => l.CorrespondingModule.ToString()).ToArray();
	}

	[Fact]
	public void APartyCrossesThePathPuzzleByPuzzleOverTheMapIntoTheCampAndKeepsItsPlaceOverARestart() {
		StartArea<AllergicCliffsController>(Module.AllergicCliffs);
		Dm.SetSFX(false);

		MainController.Instance.OnSkipButton();
		MapInterstitialController map = WaitForScene<MapInterstitialController>("MapInterstitial");
		Assert.Equal(new[] { "AllergicCliffs", "StoneColdCaves" }, ShownLocations(map));
		// Runs 0.2 seconds before clicking the click catcher, which leads on to Stone Cold Caves.
		Engine.Run(0.2f);
		Click(map.transform.Find("Click Catcher").gameObject);
		WaitForScene<StoneColdCavesController>("StoneColdCaves");

		// Three of the sixteen are reported lost at Stone Cold Caves. The journey then passes over
		// the map to Pizza Pass with 13 left, and the lost three join creatorParty.
		List<int> lost = User.currentParty.IDs.Take(3).ToList();
		Dm.PuzzleDone(lost);
		WaitForScene<MapInterstitialController>("MapInterstitial");
		WaitForScene<PizzaPassController>("PizzaPass");
		Assert.Equal(13, User.currentParty.CountParty());
		Assert.Equal(lost, User.creatorParty.IDs);

		// After a restart the player resumes at Pizza Pass. Skipping it leads over the map to the
		// Shelter Rock camp, where all 13 move from currentParty into shelterRockParty.
		Restart("Tester");
		WaitForScene<PizzaPassController>("PizzaPass");
		MainController.Instance.OnSkipButton();
		WaitForScene<MapInterstitialController>("MapInterstitial");
		WaitForScene<RestStopController>("ShelterRock");
		Assert.Equal(13, User.shelterRockParty.CountParty());
		Assert.Equal(0, User.currentParty.CountParty());
		AssertNoErrors();
	}

	[Theory]
	[InlineData(Module.AllergicCliffs, Module.ZoombiniIsle)]
	[InlineData(Module.Ferryboat, Module.ShelterRock)]
	[InlineData(Module.LionsLair, Module.ShadeTree)]
	public void LostZoombinisGoBackToTheCampTheirPathSetOffFrom(Module puzzle, Module camp) {
		StartArea<ModuleControllerBase>(puzzle);
		// The Zoombinis at places 5 to 8 are lost, leaving 12, and the camp then hands back
		// exactly those ids in the same order.
		List<int> lost = User.currentParty.IDs.Skip(5).Take(4).ToList();

		Dm.PuzzleDone(lost);

		Assert.Equal(12, User.currentParty.CountParty());
		Assert.Equal(lost, Dm.GetZoombinisForNonPuzzle(camp, false, out int arrivals, out var events).Select(z => z.id));
		WaitForScene<MapInterstitialController>("MapInterstitial");
		AssertNoErrors();
	}

	[Fact]
	public void AfterThePathsLastPuzzleTheRoadLeadsToItsEndWhenTheNarrationEnds() {
		StartArea<ModuleControllerBase>(Module.BubblewonderAbyss);

		MainController.Instance.OnSkipButton();

		// Skipping the path's last puzzle shows the road interstitial, which goes on to
		// Zoombiniville by itself within five seconds. Index 3 on the path then makes
		// Zoombiniville the start module.
		MapInterstitialController road = WaitForScene<MapInterstitialController>("RoadToZoombiniville");
		Assert.Equal(new[] { "BubblewonderAbyss", "Zoombiniville" }, ShownLocations(road));
		Host.RunUntil(() => CurrentScene == "Zoombiniville", 5f, "Zoombiniville");
		Assert.Equal(3, User.currentIndexInPath);
		Assert.Equal(Module.Zoombiniville, Dm.GetStartupModuleForCurrentUser());
		AssertNoErrors();
	}

	[Fact]
	public void InPracticeAFinishedPuzzleReturnsToTheMap() {
		StartArea<ModuleControllerBase>(Module.Toads, 1, PuzzleMode.PRACTICE);

		// PuzzleDone is called with no lost list; in practice it leads to the Map scene instead of
		// an interstitial.
		Dm.PuzzleDone();

		Host.RunUntil(() => CurrentScene == "Map", 5f, "Map");
		AssertNoErrors();
	}
}
