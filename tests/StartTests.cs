/*
 * Checks start-up: the first run loads the splash, main and HUD scenes, plays one intro movie and
 * shows the new-game panel with no user loaded, and the second run plays no movie.
 */
using Player;
using UnityEngine;
using Xunit;

public class StartTests : GameTest {

	[Fact]
	public void FirstRunPlaysTheIntroBeforeThePlayerSelectionAndTheNextRunSkipsIt() {
		StartToZoombiniIsle();

		Assert.Equal(new[] { Scenes.Splash, Scenes.Main, Scenes.HUD, "ZoombiniIsle" }, Engine.LoadedScenes);
		Assert.Single(Handheld.PlayedMovies);
		Assert.Null(DataManager.Instance.CurrentUserData);
		Assert.True(Object.FindObjectOfType<NewGamePanel>().gameObject.activeInHierarchy);

		StartToZoombiniIsle();

		Assert.Empty(Handheld.PlayedMovies);
		Assert.Equal("ZoombiniIsle", Engine.LoadedScenes[Engine.LoadedScenes.Count - 1]);
		AssertNoErrors();
	}
}
