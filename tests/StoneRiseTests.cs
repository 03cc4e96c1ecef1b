/*
 * Plays the stone-stair puzzle. Start loads a level, records the level string the log uses, and
 * waits until every Zoombini can be dragged. Stones reads the node laid on each tile. Solve finds,
 * by backtracking, a Zoombini for every connection stone such that each trait stone's neighbours
 * agree on its trait. The tests drop Zoombinis where a plan says, then check powering, rejections,
 * where the lost go, each level's layout and the logged events. Logged keeps only the events
 * tagged with the recorded level string.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class StoneRiseTests : GameTest {

	/// <summary>
	/// Set by Start and read by Logged, so Start has to run before any log check.
	/// </summary>
	private string _level;

	private StoneRiseController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, List<Zoombini> party = null) {
		StoneRiseController c = StartArea<StoneRiseController>(Module.StoneRise, level, mode, party: party);
		// Built from the level DataManager holds once the area has started.
		_level = ZMBLogData.GenerateLevelString(Module.StoneRise, DataManager.Instance.CurrentPuzzleLevel);
		Host.RunUntil(() => Zoombinis(c).All(zc => zc.Draggable), 30f, "the Zoombinis to line up");
		return c;
	}

	private static List<ZoombiniController> Zoombinis(StoneRiseController c) {
		// The controller's list is copied into a new list, so a test keeps a fixed snapshot of the
		// party.
		return new List<ZoombiniController>((List<ZoombiniController>)Wire.Get(c, "_zoombinis"));
	}

	/// <summary>Where the scene's tiles are (column, row), row by row.</summary>
	private static List<Vector2> Tiles() {
		return StoneRiseGrid.Instance.GetComponentsInChildren<StoneRiseTile>().Select(t => t.GetTilePosition()).ToList();
	}

	/// <summary>Every stone laid on a tile of the grid.</summary>
	private static List<StoneRiseNode> Stones() {
		// GetNodeAt gives null for a tile with no stone, and those tiles are dropped.
		return Tiles().Select(StoneRiseGrid.GetNodeAt).Where(n => n != null).ToList();
	}

	private static int Trait(ZoombiniController zc, StoneRiseTraitNode t) {
		// Maps the stone's symbol to an attribute and reads that trait's value from the Zoombini.
		return zc.Data.GetTraitValue(StoneRiseController.GetZoombiniAttributeFromSymbol(t.Symbol));
	}

	/// <summary>A Zoombini for each Zoombini stone such that every trait stone links Zoombinis alike in its trait.</summary>
	private static Dictionary<StoneRiseNode, ZoombiniController> Solve(List<ZoombiniController> zoombinis) {
		// Only connection stones hold Zoombinis, so only they are spots to fill.
		List<StoneRiseNode> spots = Stones().Where(n => n is StoneRiseConnectionNode).ToList();
		Dictionary<StoneRiseNode, ZoombiniController> plan = new Dictionary<StoneRiseNode, ZoombiniController>();
		// For each trait stone next to the spot, the Zoombinis already placed among that stone's
		// parents and children may show at most one value of its trait; unplaced neighbours are
		// ignored. Hair values 2 and 2 give one distinct value and fit, while 2 and 3 give two and
		// fail.
		bool Fits(StoneRiseNode spot) {
			return spot.Parents.Concat(spot.Children).OfType<StoneRiseTraitNode>().All(t => t.Parents.Concat(t.Children)
				.Where(plan.ContainsKey).Select(n => Trait(plan[n], t)).Distinct().Count() <= 1);
		}
		// Tries each unused Zoombini on spot i and recurses. On failure it removes the entry and
		// tries the next one, and it returns true once every spot is filled.
		bool Place(int i) {
			if(i == spots.Count) return true;
			// ToList takes the list of free Zoombinis before the loop changes plan; the lazy Where
			// would otherwise re-read plan on every step.
			foreach(ZoombiniController zc in zoombinis.Where(z => !plan.ContainsValue(z)).ToList()) {
				plan[spots[i]] = zc;
				if(Fits(spots[i]) && Place(i + 1)) return true;
				plan.Remove(spots[i]);
			}
			return false;
		}
		// Fails the test when no assignment exists, including when there are more spots than
		// Zoombinis.
		Assert.True(Place(0), "the layout has a solution");
		return plan;
	}

	private static void Drop(ZoombiniController zc, Vector2 at) {
		Host.RunUntil(() => zc.Draggable, 10f, "the Zoombini to be free");
		Drag(zc, StoneRiseGrid.Instance.GetTile(at).transform.position);
	}

	private static void Leave() {
		HUDController.Instance.OnArrow();
		// Done once the last loaded scene is no longer StoneRise and no module is loading.
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "StoneRise" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
	}

	/// <summary>The events of the type that the area logged (the start's own are left out).</summary>
	private List<ZMBLogData> Logged(ZMBLogEventType type) {
		// Runs the engine for half a second before reading, so events from the last action have
		// time to be logged.
		Engine.Run(0.5f);
		return LoggedEvents(type).Where(d => d.level == _level).ToList();
	}

	[Fact]
	public void TheWholePartyStandsOnMatchingStonesRisesAndGoesOnAlongThePath() {
		StoneRiseController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();
		Dictionary<StoneRiseNode, ZoombiniController> plan = Solve(Zoombinis(c));
		Assert.Equal(16, plan.Count);

		foreach(KeyValuePair<StoneRiseNode, ZoombiniController> spot in plan) {
			Drop(spot.Value, spot.Key.Position);
		}
		// The plan's Zoombinis are dropped in the dictionary's order, and the stair then has five
		// seconds to report itself finished.
		Host.RunUntil(() => (bool)Wire.Get(c, "_finished"), 5f, "the stair to be complete");
		Assert.All(plan.Keys, n => Assert.True(n.Powered));
		Assert.All(Zoombinis(c), zc => Assert.False(zc.Draggable));
		Leave();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Assert.Equal("16", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["numZoombinisEntering"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), exit.eventData["reason"]);
		Assert.Equal("16", exit.eventData["numZoombinisDeparting"]);
		AssertNoErrors();
	}

	[Fact]
	public void AMismatchPowersNothingBeyondItStonesWithoutRoomSendTheZoombiniBackAndTheUnpoweredAreLost() {
		StoneRiseController c = Start(0);
		List<ZoombiniController> zoombinis = Zoombinis(c);
		StoneRiseTraitNode trait = Stones().OfType<StoneRiseTraitNode>().First();
		StoneRiseNode before = trait.Parents.Single(), after = trait.Children.Single();
		ZoombiniController first = zoombinis[0];
		// A Zoombini whose value in this stone's trait differs from first's, so the stone between
		// them cannot match.
		ZoombiniController odd = zoombinis.First(zc => Trait(zc, trait) != Trait(first, trait));
		ZoombiniController bounced = zoombinis.First(zc => zc != first && zc != odd);

		Drop(first, before.Position);
		Drop(odd, after.Position);
		// Powering stops at the mismatch: the stone before it is powered, and neither the trait
		// stone nor anything after it is.
		Assert.True(before.Powered);
		Assert.False(trait.Powered);
		Assert.False(after.Powered);
		Assert.Equal(1, (int)Wire.Get(c, "_poweredGridTiles"));
		ZMBLogData mismatch = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED).Single();
		Assert.Equal("Mismatch_" + trait.Symbol, mismatch.eventData["reason"]);
		// The rejection names the trait's symbol and the tile of the stone beyond the mismatch.
		Assert.Equal(after.Tile.DataArcadeIDString, mismatch.eventData["location"]);

		// A trait stone holds no Zoombini; neither does a tile outside the layout.
		Vector2 bare = new Vector2(1, 0);
		Assert.Null(StoneRiseGrid.GetNodeAt(bare));
		foreach(Vector2 at in new[] { trait.Position, bare }) {
			// Each drop sends bounced flying back: it cannot be dragged at first and becomes
			// draggable again when it lands.
			Drop(bounced, at);
			Assert.False(bounced.Draggable);
			Host.RunUntil(() => bounced.Draggable, 10f, "the Zoombini to fly back");
		}
		// The drop on the trait stone is logged as Placed_Stone_Connection and the drop on the
		// bare tile as Inactive_Stone, after the first Mismatch.
		Assert.Equal(new[] { "Mismatch_" + trait.Symbol, "Placed_Stone_Connection", "Inactive_Stone" },
			Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED).Select(d => (string)d.eventData["reason"]));
		Assert.Equal(first.Data.id, StoneRiseGrid.GetPoweredZoombinis().Single().Data.id);
		Leave();

		// odd stands on a stone but is unpowered, so it counts among the lost.
		List<int> lost = zoombinis.Where(zc => zc != first).Select(zc => zc.Data.id).OrderBy(i => i).ToList();
		Assert.Equal(new[] { first.Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs);
		// The path starts at Zoombini Isle: the lost go back to its party.
		Assert.Equal(lost, DataManager.Instance.CurrentUserData.creatorParty.IDs.OrderBy(i => i));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("15", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	/// <summary>
	/// Two Zoombinis alike in no trait to anyone make level two pair the party again: each Zoombini
	/// still gets one stone.
	/// </summary>
	[Fact]
	public void OnLevelTwoAPartyPairedAgainGetsOneStoneAZoombini() {
		// Six Zoombinis vary hair (i % 3), eyes (i / 3) and feet (i % 2), with nose 0; for example
		// i = 4 gives hair 1, eyes 1, feet 0. The two added ones, all 3s and all 4s, match no one
		// in any trait.
		List<Zoombini> party = Enumerable.Range(0, 6).Select(i => new Zoombini { hair = i % 3, eyes = i / 3, nose = 0, feet = i % 2 }).ToList();
		party.Add(new Zoombini { hair = 3, eyes = 3, nose = 3, feet = 3 });
		party.Add(new Zoombini { hair = 4, eyes = 4, nose = 4, feet = 4 });
		StoneRiseController c = Start(1, PuzzleMode.JOURNEY, party);

		// Eight Zoombinis get eight connection stones, one each, and a plan exists.
		Assert.Equal(8, Stones().Count(n => n is StoneRiseConnectionNode));
		Assert.Equal(8, Solve(Zoombinis(c)).Count);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelLaysOutItsStonesFromRootsAtTheRightEdgeAndLogsItsTraitStones(int level) {
		StoneRiseController c = Start(level, PuzzleMode.PRACTICE);
		List<StoneRiseNode> stones = Stones();
		List<StoneRiseNode> roots = stones.Where(n => n.Parents.Count == 0).ToList();
		// Each root, a stone with no parents, sits on the rightmost tile of its row.
		Assert.All(roots, r => Assert.Equal(Tiles().Where(t => t.y == r.Position.y).Max(t => t.x), r.Position.x));
		if(level < 2) {
			// Straight rows: each column of pairs (and at level 1 of trios) along its root's row.
			Assert.All(stones, n => Assert.Contains(roots, r => r.Position.y == n.Position.y));
			Assert.Equal(16, stones.Count(n => n is StoneRiseConnectionNode));
			Assert.Equal(16, Solve(Zoombinis(c)).Count);
		} else if(level == 2) {
			// At level 2 the roots start in rows 2, 6 or 10, some stone branches to two children,
			// and some connection stone joins two parents.
			Assert.All(roots, r => Assert.Contains((int)r.Position.y, new[] { 2, 6, 10 }));
			Assert.Contains(stones, n => n.Children.Count == 2);
			Assert.Contains(stones, n => n is StoneRiseConnectionNode && n.Parents.Count == 2);
		} else {
			// Level 3 has a single root at (8,6), with connection stones at (5,6) and (3,6).
			Assert.Equal(new Vector2(8, 6), roots.Single().Position);
			Assert.IsType<StoneRiseConnectionNode>(StoneRiseGrid.GetNodeAt(new Vector2(5, 6)));
			Assert.IsType<StoneRiseConnectionNode>(StoneRiseGrid.GetNodeAt(new Vector2(3, 6)));
		}
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		foreach(string data in new[] { "Data1", "Data2", "Data3", "Data4" }) {
			// Each Data field is an attribute name followed by the sorted tile ids of that
			// symbol's trait stones, joined by underscores. When the layout has no such stone, the
			// single part NONE follows the name instead.
			string[] parts = ((string)start.eventData[data]).Split('_');
			StoneRiseSymbols symbol = StoneRiseController.GetZoombiniSymbolFromAttribute((ZoombiniAttributes)System.Enum.Parse(typeof(ZoombiniAttributes), parts[0]));
			List<string> ids = stones.OfType<StoneRiseTraitNode>().Where(t => t.Symbol == symbol).Select(t => t.Tile.DataArcadeIDString).OrderBy(s => s).ToList();
			Assert.Equal(ids.Count == 0 ? new List<string> { "NONE" } : ids, parts.Skip(1).ToList());
		}
		AssertNoErrors();
	}
}
