/*
 * Plays the Mudball Wall puzzle by reading the grid's tiles and pressing the mudball machine's
 * colour, shape, fill and arrow buttons to shoot balls at chosen tiles. Start waits for
 * _isInitialized before any test reads the grid. Fire waits for the arrow to accept a press before
 * choosing a ball, and for the in-flight tile to clear afterwards, so shots never overlap. The
 * tests then check filled wall slots, the party in the save data and the logged events.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MudballWallTests : GameTest {

	private static MudballWallController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		MudballWallController c = StartArea<MudballWallController>(Module.MudballWall, level, mode, partySize);
		Host.RunUntil(() => Field<bool>(c, "_isInitialized"), 30f, "the wall to be set up");
		return c;
	}


	private static MudballWallTile[] Tiles(MudballWallController c) {
		// Collects every MudballWallTile beneath the object held in the grid's _grid field.
		return Field<MudballWallGrid>(c._gridController, "_grid").GetComponentsInChildren<MudballWallTile>();
	}

	/// <summary>Makes the ball of the tile's look with the machine's buttons, fires it once the arrow takes a press and waits for the hit.</summary>
	private static void Fire(MudballWallController c, MudballWallTile tile) {
		MudballMachineController m = c._mudballMachineController;
		Host.RunUntil(() => Field<Button>(m, "_arrowButton").interactable, 30f, "the arrow");
		// Buttons are picked by the numeric values of the tile's colour and shape enums, so each
		// button list follows its enum's order. The fill button is pressed only when the tile's
		// fill is not None.
		Field<List<Button>>(m, "_colorButtons")[(int)tile._color].onClick.Invoke();
		Field<List<Button>>(m, "_shapeButtons")[(int)tile._shape].onClick.Invoke();
		if(tile._fillColor != MudballWallColors.None) Field<List<Button>>(m, "_fillColorButtons")[(int)tile._fillColor].onClick.Invoke();
		Field<Button>(m, "_arrowButton").onClick.Invoke();
		// The wait for _mudballTile to clear lasts up to ten seconds.
		Host.RunUntil(() => Field<MudballWallTile>(c, "_mudballTile") == null, 10f, "the hit");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.MudballWall, type); }

	[Fact]
	public void MudballsOnEveryDottedTileFlingTheWholePartyOverAndItGoesOnAlongThePath() {
		// A party of sixteen on level zero. The loop hits each dotted tile once: seven shots whose
		// dots add up to sixteen.
		MudballWallController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		foreach(MudballWallTile tile in Tiles(c).Where(t => t._value > 0)) {
			Fire(c, tile);
		}
		// Zoombinis cross after the hits, so the sixteen filled slots are awaited before leaving.
		Host.RunUntil(() => c._wallGroup.CountFilledSlots() == 16, 60f, "all on the wall");
		LeaveByArrow("MudballWall");

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		// Data1 names a row rule by colour or shape, followed by five digits from 1 to 5.
		Assert.Matches("^ROW_(COLOR|SHAPE)_[1-5]{5}$", (string)start.eventData["Data1"]);
		Assert.Equal(7, Logged(ZMBLogEventType.LAUNCH_MUDBALL).Count);
		Assert.Equal(16, Logged(ZMBLogEventType.HIT_DOTS_TILE).Sum(d => int.Parse((string)d.eventData["dots"])));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void OnlyAFirstHitOnADottedTileLetsZoombinisOverAndThoseLeftWhenTheMudRunsOutAreLost() {
		// A party of three: a one-dot and a two-dot tile, eight mudballs.
		MudballWallController c = Start(0, PuzzleMode.JOURNEY, 3);
		// Single throws unless there is exactly one one-dot tile.
		MudballWallTile one = Tiles(c).Single(t => t._value == 1);
		List<MudballWallTile> blanks = Tiles(c).Where(t => t._value == 0).ToList();

		Fire(c, one);
		Host.RunUntil(() => c._wallGroup.CountFilledSlots() == 1, 30f, "one on the wall");
		// A second hit on the same tile lets no one over and logs one repeat hit.
		Fire(c, one);
		// Blank tiles are shot in turn until _mudEmpty is set. With eight balls and two already
		// used, six blanks are hit, each logged as an empty tile with a mismatch reason.
		for(int i = 0; !Field<bool>(c, "_mudEmpty"); i++) {
			Fire(c, blanks[i]);
			// After each shot, either the mud is gone or the arrow is ready again.
			Host.RunUntil(() => Field<bool>(c, "_mudEmpty") || Field<Button>(c._mudballMachineController, "_arrowButton").interactable, 10f, "the next ball");
		}
		// A further second shows that no one else crosses once the mud runs out.
		Engine.Run(1f);
		Assert.Equal(1, c._wallGroup.CountFilledSlots());
		Assert.Equal(8, Logged(ZMBLogEventType.LAUNCH_MUDBALL).Count);
		Assert.False(Field<Button>(c._mudballMachineController, "_arrowButton").interactable);
		// The lost are the party members not on the wall, taken before leaving. With three in the
		// party and one over, that makes two.
		List<int> lost = DataManager.Instance.CurrentUserData.currentParty.IDs.Where(id => !c._wallGroup.GetIdsForAll().Contains(id)).ToList();
		LeaveByArrow("MudballWall");

		Assert.Single(DataManager.Instance.CurrentUserData.currentParty.IDs);
		// The path starts at Shelter Rock: the lost go back to its party.
		Assert.Equal(lost.OrderBy(i => i), DataManager.Instance.CurrentUserData.shelterRockParty.IDs.OrderBy(i => i));
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		ZMBLogData repeat = Logged(ZMBLogEventType.HIT_REPEAT_TILE).Single();
		Assert.Equal("2", repeat.eventData["instanceID"]);
		List<ZMBLogData> empty = Logged(ZMBLogEventType.HIT_EMPTY_TILE);
		Assert.Equal(6, empty.Count);
		Assert.All(empty, d => Assert.StartsWith("Mismatch_", (string)d.eventData["reason"]));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("2", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelBuildsAWallWhereEveryBallHitsItsOwnTile(int level) {
		MudballWallController c = Start(level, PuzzleMode.PRACTICE);
		MudballWallGridController g = c._gridController;
		// Levels 2 and 3 build only the small grid and use fills; levels 0 and 1 build only the
		// large grid.
		bool hard = level >= 2;
		Assert.True(hard ? g._largeGrid == null && g._smallGrid != null : g._smallGrid == null && g._largeGrid != null);

		MudballWallColors[] fills = hard ? new[] { MudballWallColors.Blue, MudballWallColors.Red, MudballWallColors.Yellow, MudballWallColors.Pink, MudballWallColors.Green } : new[] { MudballWallColors.None };
		List<MudballWallTile> hits = new List<MudballWallTile>();
		// Every colour and shape, times five fills on hard levels: 5 × 5 × 5 = 125 balls, or 25
		// without fills. Each ball must find a tile, and no two balls may share one.
		for(int color = 0; color < 5; color++)
			for(int shape = 0; shape < 5; shape++)
				foreach(MudballWallColors fill in fills)
					hits.Add(g.GetTileToShootAt((MudballWallColors)color, (MudballWallShapes)shape, fill));
		Assert.DoesNotContain(null, hits);
		Assert.Equal(hits.Count, hits.Distinct().Count());
		Assert.Equal(hard ? 125 : 25, hits.Count);
		// The dots over all tiles add up to the number of Zoombinis.
		Assert.Equal(Field<List<ZoombiniController>>(c, "_zoombinis").Count, Tiles(c).Sum(t => t._value));

		string shift = g.GetDataArcadeShiftString();
		// Levels 0 and 2 log "." as their shift. Level 1 names a row or column shift of 1 to 4,
		// and level 3 may also name a panel shift.
		if(level == 0 || level == 2) Assert.Equal(".", shift);
		else Assert.Matches(level == 1 ? "^(ROW_UP|COLUMN_LEFT)[1-4]$" : "^(ROW_UP|COLUMN_LEFT|PANEL_LEFT)[1-4]$", shift);
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_START).Count > 0, 5f, "the start log");
		string data3 = (string)Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["Data3"];
		Assert.Matches(hard ? "^PANEL_(COLOR|SHAPE|FILLCOLOR)_[1-5]{5}$" : "^\\.$", data3);
		Assert.All(Field<List<Button>>(c._mudballMachineController, "_fillColorButtons"), b => Assert.Equal(hard, b.gameObject.activeSelf));
		// The ball's ID ends in 0 exactly on levels without fills.
		Assert.Equal(hard, !c._mudballMachineController.BallToDataArcadeID().EndsWith("0"));
		AssertNoErrors();
	}
}
