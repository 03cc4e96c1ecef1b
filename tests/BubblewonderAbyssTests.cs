using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;
using Dir = BubblewonderAbyssDirection;
using Tile = BubblewonderAbyssTileData;

public class BubblewonderAbyssTests : GameTest {

	// The launch pads of the level grids (src/Resources/BubbleWonderAbyss/Levels): A launches up
	// column 2 from the bottom, B launches right along row 4.
	private static readonly (int x, int y) PadA = (2, 12);
	private static readonly (int x, int y) PadB = (0, 4);

	private readonly List<string> _errorLogs = new List<string>();

	public BubblewonderAbyssTests() {
		Application.logMessageReceived += OnLog;
	}

	private void OnLog(string text, string trace, LogType type) {
		if(type == LogType.Error) {
			_errorLogs.Add(text);
		}
	}

	/// <summary>No exceptions and no errors logged by the game.</summary>
	private void AssertClean() {
		Application.logMessageReceived -= OnLog;
		AssertNoErrors();
		Assert.Empty(_errorLogs);
	}

	private static BubblewonderAbyssController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		BubblewonderAbyssController c = StartArea<BubblewonderAbyssController>(Module.BubblewonderAbyss, level, mode, partySize);
		Host.RunUntil(() => c.Zoombinis.All(zc => zc.Draggable), 30f, "the party to walk in");
		return c;
	}

	private static bool Has(ZoombiniController zc, AttributeInfo trait) {
		return zc.Data.GetTraitValue((ZoombiniAttributes)trait.attributeValue) == trait.traitValue;
	}

	private static List<MultipartBodyController> Succeeded(BubblewonderAbyssController c) {
		return Field<List<MultipartBodyController>>(c, "_successfulZoombinis");
	}

	private static T TileAt<T>(BubblewonderAbyssController c, int x, int y) where T : Component {
		return c._grid.GetTile(x, y).GetComponentInChildren<T>();
	}

	/// <summary>Drops the Zoombini on the pad once it takes a drop.</summary>
	private static void Drop(BubblewonderAbyssController c, ZoombiniController zc, (int x, int y) pad) {
		DropTargetController target = TileAt<DropTargetController>(c, pad.x, pad.y);
		Host.RunUntil(() => target.DropEnabled && zc.Draggable, 30f, "the pad to take a drop");
		Drag(zc, target.transform.position);
	}

	/// <summary>Launches the Zoombini and runs until it has fallen, reached the exit line or waits again.</summary>
	private static void Launch(BubblewonderAbyssController c, ZoombiniController zc, (int x, int y) pad) {
		Drop(c, zc, pad);
		Host.RunUntil(() => zc == null || Succeeded(c).Contains(zc) || c._upperLeftGroup.Contains(zc) && zc.Draggable, 30f, "the bubble to land");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		return AreaEvents(Module.BubblewonderAbyss, type);
	}

	[Fact]
	public void TheWholePartyFloatsToTheExitAndTheRoadToZoombinivilleFollows() {
		BubblewonderAbyssController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();
		AttributeInfo key = Field<AttributeInfo>(c, "_key");

		// Key holders turn right at the key arrow to the exit; the others go by pad B, where a
		// changing arrow sends every second one back to the upper left to try again.
		for(int launches = 0; launches < 40 && Succeeded(c).Count < 16; launches++) {
			ZoombiniController zc = c.Zoombinis.First(z => c._introGroup.Contains(z) || c._upperLeftGroup.Contains(z));
			Launch(c, zc, Has(zc, key) ? PadA : PadB);
		}
		Assert.Equal(16, c._exitGroup.Occupants.Count);
		LeaveByArrow("BubblewonderAbyss");

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("RoadToZoombiniville", Engine.LoadedScenes.Last());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.Equal("WORMHOLES_94", start.eventData["Data1"]);
		Assert.StartsWith("KEY=", (string)start.eventData["Data10"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count(d => (string)d.eventData["location"] == "171"));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertClean();
	}

	[Fact]
	public void TheKeyArrowTurnsOnlyKeyHoldersAndTheOthersFallIntoTheVoidAndAreLost() {
		BubblewonderAbyssController c = Start(0);
		AttributeInfo key = Field<AttributeInfo>(c, "_key");
		ZoombiniController faller = c.Zoombinis.First(z => !Has(z, key));
		ZoombiniController keyHolder = c.Zoombinis.First(z => Has(z, key));

		Launch(c, faller, PadA);
		Launch(c, keyHolder, PadA);
		Assert.True(faller == null);
		Assert.Equal(new MultipartBodyController[] { keyHolder }, Succeeded(c));
		Assert.Equal(15, Field<int>(c, "_zoombiniCount"));
		int survivor = keyHolder.Data.id;
		LeaveByArrow("BubblewonderAbyss");

		Assert.Equal(new[] { survivor }, DataManager.Instance.CurrentUserData.currentParty.IDs.ToArray());
		Assert.Equal("Fall_94", Logged(ZMBLogEventType.ZOOMBINI_EJECTED).Single().eventData["reason"]);
		Assert.Single(Logged(ZMBLogEventType.TURN_RIGHT));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("1", exit.eventData["ejectedCount"]);
		Assert.Equal("14", exit.eventData["leftBehindCount"]);
		AssertClean();
	}

	[Fact]
	public void AStasisFieldHoldsABubbleUntilTheSwitcherHitsItsSwitchAndThenAllGetThrough() {
		BubblewonderAbyssController c = Start(1);
		AttributeInfo key = Field<AttributeInfo>(c, "_key");
		AttributeInfo switcher = Field<AttributeInfo>(c, "_switcher");
		Zoombini switcherData = Field<Zoombini>(c, "_switcherZoombini");
		ZoombiniController held = c.Zoombinis.First(z => Has(z, key) && !Has(z, switcher));
		ZoombiniController freer = c.Zoombinis.Single(z => z.Data == switcherData);

		Drop(c, held, PadA);
		Host.RunUntil(() => Logged(ZMBLogEventType.OBJECT_STUCK).Count == 1, 30f, "the bubble to be held");
		Engine.Run(1f);
		Assert.Empty(Succeeded(c));
		Launch(c, freer, PadA);
		Host.RunUntil(() => Succeeded(c).Count == 2, 30f, "both to reach the exit");

		Assert.Equal("98", Logged(ZMBLogEventType.HIT_TARGET_GRID).Single().eventData["location"]);
		Assert.Equal("140", Logged(ZMBLogEventType.RELEASE_BUBBLE_FROM_SPARKLE_GRID).Single().eventData["location"]);
		// The switch has also turned the vulnerable arrow from the abyss to the exit: pad B takes all the others.
		foreach(ZoombiniController zc in c.Zoombinis.Where(z => c._introGroup.Contains(z)).ToList()) {
			Launch(c, zc, PadB);
		}
		Assert.Equal(16, Succeeded(c).Count);
		AssertClean();
	}

	private static readonly string[] Roles = { "key", "alt1", "alt2", "switcher", "helpful", "vulnerable", "hero", "trigger", "releaser", "pivot", "nl", "na1", "na2", "distractor1", "distractor2" };

	private static string Role(Tile t) {
		return Roles.FirstOrDefault(r => (bool)typeof(Tile).GetField("_" + r).GetValue(t));
	}

	/// <summary>
	/// Whether a bubble going on from (x, y) in direction d comes to the exit, for a Zoombini with the
	/// roles' traits that has: an arrow of a trait it has (or of none) turns it, a changing arrow either
	/// way the player lets it point, one the switch changes as the switch was hit or not; a stasis
	/// field holds it unless the switch was hit.
	/// </summary>
	private static bool ReachesExit(BubblewonderAbyssGridData grid, int x, int y, Dir d, System.Func<string, bool> has, bool hit, int steps = 0) {
		Vector2 v = BubblewonderAbyssGrid.GetDirection(d);
		Tile t = null;
		while(t == null) {
			x += (int)v.x;
			y += (int)v.y;
			if(x < 0 || y < 0 || x > 12 || y > 12 || steps++ > 99) return false;
			t = grid._tiles.FirstOrDefault(u => u._x == x && u._y == y && u._tileType != Tile.TileTypes.Start);
		}
		if(t._tileType == Tile.TileTypes.Exit) return t._puzzleExitType == Tile.PuzzleExitTypes.Exit;
		if(t._tileType == Tile.TileTypes.Abyss || t._tileType == Tile.TileTypes.Stasis && !hit) return false;
		if(t._tileType == Tile.TileTypes.Directional && (Role(t) == null || has(Role(t)))) {
			List<Dir> dirs = new[] { (t._up, Dir.Up), (t._right, Dir.Right), (t._down, Dir.Down), (t._left, Dir.Left) }.Where(p => p.Item1).Select(p => p.Item2).ToList();
			if(grid._tiles.Any(s => s._tileType == Tile.TileTypes.Switch && new[] { (s._switchX1, s._switchY1), (s._switchX2, s._switchY2), (s._switchX3, s._switchY3) }.Contains((x, y)))) {
				dirs = new List<Dir> { dirs[(dirs.IndexOf(t._activeDirection) + (hit ? 1 : 0)) % dirs.Count] };
			}
			return dirs.Any(n => ReachesExit(grid, x, y, n, has, hit, steps));
		}
		return ReachesExit(grid, x, y, d, has, hit, steps);
	}

	[Fact]
	public void InEachGridEveryZoombiniReachesTheExitBySomeChoiceOfPadAndSwitch() {
		foreach(string set in System.IO.Directory.GetDirectories(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources/BubbleWonderAbyss/Levels")).Select(System.IO.Path.GetFileName)) {
			foreach(BubblewonderAbyssGridData grid in Resources.LoadAll<BubblewonderAbyssGridData>("BubbleWonderAbyss/Levels/" + set)) {
				List<string> roles = grid._tiles.Select(Role).Where(r => r != null).Distinct().ToList();
				// Every mix of the roles' traits, launched from each pad with the switch hit or not.
				for(int held = 0; held < 1 << roles.Count; held++) {
					string zoombini = string.Join(",", roles.Where((r, i) => (held >> i & 1) == 1));
					Assert.True(grid._tiles.Where(p => p._tileType == Tile.TileTypes.Start).Any(p => new[] { false, true }.Any(hit =>
						ReachesExit(grid, p._x + (p._right ? 1 : 0), p._y - (p._right ? 0 : 1), p._right ? Dir.Right : Dir.Up, zoombini.Split(',').Contains, hit))), set + ": " + zoombini);
				}
			}
		}
	}

	[Theory]
	[InlineData(0, 16, "KEY,ALT1,ALT2", 0)]
	[InlineData(1, 16, "KEY,ALT1,ALT2,SWITCHER,HELPER,VULNERABLE", 9)]
	[InlineData(2, 16, "KEY,ALT1,ALT2,SWITCHER,HELPER,VULNERABLE", 9)]
	[InlineData(3, 16, "HERO,TRIGGER,RELEASER,PIVOT,NL,NA1,NA2,DISTRACTOR1,DISTRACTOR2", 5)]
	[InlineData(3, 3, "HERO,TRIGGER,RELEASER,PIVOT,NL,NA1,NA2,DISTRACTOR1,DISTRACTOR2", 4)]
	public void EachLevelPicksItsRolesFromThePartyAndPutsThemOnItsGrid(int level, int partySize, string roles, int stasisX) {
		BubblewonderAbyssController c = Start(level, PuzzleMode.JOURNEY, partySize);
		List<string> extra = Field<List<string>>(c, "_extraSolutionAttributes");
		Assert.Equal(roles, string.Join(",", extra.Select(r => r.Split('=')[0])));
		// The column of the stasis field on row 10 tells the grids apart (0: none); a party under four
		// takes the basic grid.
		Assert.Equal(stasisX, Enumerable.Range(0, 13).FirstOrDefault(x => TileAt<BubblewonderAbyssTileStasis>(c, x, 10) != null));
		AttributeInfo first = Field<AttributeInfo>(c, level < 3 ? "_key" : "_hero");
		BubblewonderAbyssTileDirectional firstArrow = TileAt<BubblewonderAbyssTileDirectional>(c, 2, 10);
		Assert.Equal((ZoombiniAttributes)first.attributeValue, firstArrow.ControllingZoombiniAttribute);
		Assert.Equal(first.traitValue, firstArrow.ZoombiniTraitValue);
		if(level == 0) {
			// The alternates share a category and are picked among those without the key.
			AttributeInfo alt1 = Field<AttributeInfo>(c, "_alt1");
			AttributeInfo alt2 = Field<AttributeInfo>(c, "_alt2");
			Assert.Equal(alt1.attributeValue, alt2.attributeValue);
			Assert.NotEqual(alt1.traitValue, alt2.traitValue);
		} else if(level < 3) {
			// The switcher trait singles out one key holder (2a) or one of those without the key (2b).
			AttributeInfo key = Field<AttributeInfo>(c, "_key");
			AttributeInfo switcher = Field<AttributeInfo>(c, "_switcher");
			Assert.Single(c.Zoombinis, z => Has(z, key) == (level == 1) && Has(z, switcher));
		} else if(partySize > 3) {
			// The releaser is the rarest trait; the hero is never one its holder has.
			Assert.NotEqual(Field<AttributeInfo>(c, "_hero"), Field<AttributeInfo>(c, "_releaser"));
		}
		Engine.Run(0.5f);
		Assert.Equal(roles.Split(',').Length, ((string)Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["Data10"]).Split(',').Length);
		AssertClean();
	}

	[Fact]
	public void ThePoolCountsHoldersOfPresentTraitsAndSplitsTheSetByATrait() {
		Zoombini a = new Zoombini { hair = 0, eyes = 0, nose = 0, feet = 0 };
		Zoombini b = new Zoombini { hair = 0, eyes = 1, nose = 1, feet = 1 };
		Zoombini d = new Zoombini { hair = 1, eyes = 1, nose = 2, feet = 1 };
		ZoombiniAttributePool pool = new ZoombiniAttributePool(new List<Zoombini> { a, b, d });
		AttributeInfo hair0 = new AttributeInfo((int)ZoombiniAttributes.HAIR, 0);

		Assert.Equal(3, pool.SetTotal);
		Assert.Equal(9, pool.TraitTotal);
		Assert.Equal(20 - 9, pool.AbsentTotal);
		Assert.Equal(2, pool.GetSetCount(hair0));
		Assert.Equal(-1, pool.GetSetCount(new AttributeInfo((int)ZoombiniAttributes.HAIR, 4)));
		Assert.Equal(new[] { a, b }, pool.Isolate(hair0).GetZoombinis());
		Assert.Equal(new[] { d }, pool.Filter(hair0).GetZoombinis());
		Assert.Equal(new[] { a, d }, pool.RemoveZoombini(b).GetZoombinis());
		// The trait nearest the pivot count, and a Zoombini's own trait that the fewest others share.
		Assert.Equal(2, pool.GetSetCount(pool.GetPivotInfo(2.2f)));
		Assert.Equal(new AttributeInfo((int)ZoombiniAttributes.NOSE, 1), pool.GetLeastCommonTrait(b));
		pool.RemoveAttributeInfo(hair0);
		Assert.Equal(-1, pool.GetSetCount(hair0));
		Assert.Equal(2, pool.GetTraitOccurances(hair0.attributeValue, hair0.traitValue));
		Assert.Equal(new AttributeInfo(-1, -1), new ZoombiniAttributePool(new List<Zoombini>()).GetRandomTrait());
	}
}
