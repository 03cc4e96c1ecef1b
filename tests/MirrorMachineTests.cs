/*
 * Drives the Mirror Machine puzzle the way a player would. It drags Zoombinis and shards onto drop
 * targets, pulls the lever, and then checks counters and logged events. Small helpers read a
 * level's named fields to find the waiting line, the wall of shards and the drop target positions.
 * Reflect and Submit build on those helpers: they place pieces, pull the lever and wait until
 * CartsSent grows. On levels two and three, Solutions tries every ordered row of up to three wall
 * shards for each side. It keeps the pairs whose merged reflections compare equal under the
 * level's own FilterZoombiniList, so no answer is written into the tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using Xunit;

public class MirrorMachineTests : GameTest {

	/// <summary>
	/// Each test picks its level and party size; the default is a Journey party of sixteen.
	/// </summary>
	private static MirrorMachineController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		return StartArea<MirrorMachineController>(Module.MirrorMachine, level, mode, partySize);
	}

	/// <summary>
	/// Reads the level's DestinationGroup named by group and keeps the occupants of type T. The
	/// same group can therefore yield Zoombinis or shards. The list is a snapshot taken at the call
	/// and does not follow later moves.
	/// </summary>
	private static List<T> In<T>(MirrorLevel level, string group) where T : MultipartBodyController {
		return Field<DestinationGroup>(level, group).Occupants.OfType<T>().ToList();
	}

	/// <summary>Drags the shard onto the point: a shard hangs 100 below the pointer, so the pointer goes 100 higher.</summary>
	private static void DragShard(MirrorShard shard, Vector3 to) {
		// For a target at (10, 50, 0) the pointer goes to (10, 150, 0).
		Drag(shard, to + new Vector3(0f, 100f, 0f));
	}

	/// <summary>The side's next drop target once the given number of shards are placed there: that target of the layout for those placed (the first lies over the platform).</summary>
	private static Vector3 Target(MirrorLevel level, string side, int placed) {
		// The same index picks both the layout and the target inside it. With two shards already
		// placed, the third target of the third layout is used. Each layout therefore needs at
		// least placed + 1 targets, or the list indexing throws.
		MirrorDropTargetController targets = Field<MirrorDropTargetController>(level, side);
		return Field<List<MirrorDropTarget>>(Field<List<MirrorDropTargetCollection>>(targets, "_dropTargetCollections")[placed], "_dropTargetControllers")[placed].transform.position;
	}

	private static void Lever(MirrorMachineController c) {
		// Waits up to 30 seconds for the switch to become enabled, then sends OnMouseDown, the
		// message Unity sends for a click on the object. The lever stays disabled until both
		// platforms are filled, as the ejection test shows.
		MirrorSwitchController lever = MirrorMachineController.Switch;
		Host.RunUntil(() => lever.IsEnabled, 30f, "the lever to be enabled");
		lever.SendMessage("OnMouseDown");
	}

	/// <summary>Puts the Zoombini on the left platform and the shard on the right, pulls the lever, waits for the cart and pushes the lever back.</summary>
	private static void Reflect(MirrorMachineController c, MirrorLevel level, ZoombiniController zc, MirrorShard shard) {
		// Waits until the Zoombini can be dragged and the cart generator reports a ready cart, and
		// only then drags anything.
		Host.RunUntil(() => zc.Draggable && MirrorMachineController.CartGenerator.GetReadyCart() != null, 30f, "the Zoombini and a cart to be ready");
		Drag(zc, Target(level, "_leftDropTargets", 0));
		DragShard(shard, Target(level, "_rightDropTargets", 0));
		// The count taken before the pull lets the wait below tell a newly sent cart from earlier
		// ones.
		int sent = MirrorMachineController.CartsSent.Count;
		Lever(c);
		Host.RunUntil(() => MirrorMachineController.CartsSent.Count > sent && !MirrorMachineController.IsPuzzleBusy, 30f, "the cart to leave");
		// The reset pull and the half second that follows run only while the puzzle goes on. After
		// the last Zoombini the lever is left as it is.
		if(!MirrorMachineController.IsPuzzleFinished) {
			Lever(c);
			Engine.Run(0.5f);
		}
	}

	/// <summary>Whether the two reflections come out alike: each the body with the shards' traits laid over it in turn (the level's own merge).</summary>
	private static bool Alike(MirrorLevel level, MultipartBodyController a, IEnumerable<MirrorShard> overA, MultipartBodyController b, IEnumerable<MirrorShard> overB) {
		// FilterZoombiniList is non-public, so it is found by reflection. Each list holds the body
		// first and then the shards in row order. The two lists are merged separately, and the
		// resulting Zoombinis are compared by appearance.
		MethodInfo merge = typeof(MirrorLevel).GetMethod("FilterZoombiniList", BindingFlags.Instance | BindingFlags.NonPublic);
		return Zoombini.CheckAppearanceEquality(
			(Zoombini)merge.Invoke(level, new object[] { new List<MultipartBodyController> { a }.Concat(overA).ToList() }),
			(Zoombini)merge.Invoke(level, new object[] { new List<MultipartBodyController> { b }.Concat(overB).ToList() }));
	}

	/// <summary>Rows of wall shards for the left and right targets (one shard at least, none on both) that make the reflections alike.</summary>
	private static IEnumerable<(List<MirrorShard> l, List<MirrorShard> r)> Solutions(MirrorLevel level, MultipartBodyController left, MultipartBodyController right) {
		// The wall is read at the call, and the pairs are produced lazily. With six shards, each
		// side has 1 + 6 + 30 + 120 = 157 rows, so up to 157 × 157 pairs are tried. A caller
		// taking First stops at the first pair that passes.
		List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
		return from l in Rows(wall) from r in Rows(wall)
			where l.Count + r.Count > 0 && !l.Intersect(r).Any() && Alike(level, left, l, right, r)
			select (l, r);
	}

	/// <summary>Every order of up to three of the shards.</summary>
	private static IEnumerable<List<MirrorShard>> Rows(List<MirrorShard> shards, int length = 3) {
		// The empty row comes first at every depth, so shorter rows appear before their
		// extensions. With shards A and B the order is [], [A], [A,B], [B], [B,A].
		yield return new List<MirrorShard>();
		// At length zero only the empty row is given, which caps a row at three shards.
		if(length == 0) yield break;
		foreach(MirrorShard first in shards) {
			// Every yielded list is newly built, so inserting at its front never changes a row
			// yielded earlier.
			foreach(List<MirrorShard> rest in Rows(shards.Where(x => x != first).ToList(), length - 1)) {
				rest.Insert(0, first);
				yield return rest;
			}
		}
	}

	/// <summary>Lays each row on its side's targets in order (each shard on the next target of the layout for those placed), pulls the lever and waits for the carts.</summary>
	private static void Submit(MirrorMachineController c, MirrorLevel level, (List<MirrorShard> l, List<MirrorShard> r) rows, int carts) {
		// The left row is laid in full before the right row.
		foreach((string side, List<MirrorShard> row) in new[] { ("_leftDropTargets", rows.l), ("_rightDropTargets", rows.r) }) {
			MirrorDropTargetController targets = Field<MirrorDropTargetController>(level, side);
			foreach(MirrorShard shard in row) {
				// The next target index is the number of shards already on that side, read afresh
				// for each shard. The assertion fails at once if a drop was refused, rather than
				// letting the later wait time out.
				int placed = targets.Shards.Count;
				DragShard(shard, Target(level, side, placed));
				Assert.Equal(placed + 1, targets.Shards.Count);
			}
		}
		Lever(c);
		// carts is the total CartsSent count expected after this pull, not the number this pull
		// sends. The level-three test passes 2 and later 3.
		Host.RunUntil(() => MirrorMachineController.CartsSent.Count == carts && !MirrorMachineController.IsPuzzleBusy, 30f, "the carts to leave");
	}

	private static MirrorLevel RideIn(MirrorMachineController c, int level) {
		// The wait ends when the left reflection's data has HAIR set, which these tests treat as
		// the first Zoombini having ridden in. The level is then read from the field named by its
		// number, for example _mirrorLevel2.
		Host.RunUntil(() => MirrorLevel.LeftReflectionShard.Data.IsAttributeSet(ZoombiniAttributes.HAIR), 30f, "the first Zoombini to ride in");
		return Field<MirrorLevel>(c, "_mirrorLevel" + level);
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		return AreaEvents(Module.MirrorMachine, type);
	}

	/// <summary>The ends of the carts' runs, each naming the Zoombinis that rode in it.</summary>
	private static List<ZMBLogData> Runs() {
		// Only ANIMATION_END events that carry an objectID are kept, so other animation ends in
		// the area are not counted.
		return Logged(ZMBLogEventType.ANIMATION_END).Where(d => d.eventData.ContainsKey("objectID")).ToList();
	}

	[Fact]
	public void EveryZoombiniMatchedByItsReflectionRidesThroughAndThePartyGoesOn() {
		// A party of four on level zero. Each round picks a waiting Zoombini that some wall shard
		// matches by appearance and reflects it with that shard, until the puzzle reports
		// finished.
		MirrorMachineController c = Start(0, PuzzleMode.JOURNEY, 4);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel0");
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		while(!MirrorMachineController.IsPuzzleFinished) {
			List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
			// First throws if no one in line has a matching shard on the wall.
			ZoombiniController zc = In<ZoombiniController>(level, "_zmbIntroDestinationGroup").First(z => wall.Any(s => Zoombini.CheckAppearanceEquality(s.Data, z.Data)));
			Reflect(c, level, zc, wall.First(s => Zoombini.CheckAppearanceEquality(s.Data, zc.Data)));
		}
		// With all four accepted, the party IDs are unchanged and the map interstitial is the last
		// scene loaded.
		Assert.Equal(4, MirrorMachineController.SuccessfulZoombinis);
		LeaveByArrow("MirrorMachine");

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		// The exit event is awaited for up to five seconds before the logs are read.
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		Assert.Equal("4", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["numZoombinisEntering"]);
		Assert.Equal(4, Logged(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED).Count);
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void AWrongReflectionEjectsItsZoombiniAndThoseLeftBehindAreLostToo() {
		// A party of three. One Zoombini gets a matching shard, one gets a shard unlike itself,
		// and the third is never reflected.
		MirrorMachineController c = Start(0, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel0");
		List<ZoombiniController> line = In<ZoombiniController>(level, "_zmbIntroDestinationGroup");
		List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
		ZoombiniController matched = line.First(z => wall.Any(s => Zoombini.CheckAppearanceEquality(s.Data, z.Data)));
		ZoombiniController wrong = line.First(z => z != matched);

		// Dropped off the platforms a Zoombini goes back to its place; until both platforms hold one, the lever stays off.
		Host.RunUntil(() => wrong.Draggable, 30f, "the Zoombini to be ready");
		// A drop at (0, 600, 0) lies away from both platforms.
		Drag(wrong, new Vector3(0f, 600f, 0f));
		Assert.Contains(wrong, In<ZoombiniController>(level, "_zmbIntroDestinationGroup"));
		Drag(wrong, Target(level, "_leftDropTargets", 0));
		// One step passes with only the left platform filled before the lever is read.
		Engine.Step();
		Assert.False(MirrorMachineController.Switch.IsEnabled);

		// The mismatched shard gets this Zoombini ejected, so no one has passed yet and the exit
		// stays closed.
		Reflect(c, level, wrong, wall.First(s => !Zoombini.CheckAppearanceEquality(s.Data, wrong.Data)));
		Assert.Equal(0, MirrorMachineController.SuccessfulZoombinis);
		Assert.False(MirrorMachineController.CanExitPuzzle);
		Reflect(c, level, matched, In<MirrorShard>(level, "_shardIntroDestinationGroup").First(s => Zoombini.CheckAppearanceEquality(s.Data, matched.Data)));
		LeaveByArrow("MirrorMachine");

		// Only the matched Zoombini remains in the party. The ejected one and the one never
		// reflected are both gone, which agrees with the counts of one ejected and one left
		// behind.
		Assert.Equal(new[] { matched.Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs.ToArray());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		ZMBLogData rejected = Logged(ZMBLogEventType.MIRROR_IMAGE_REJECTED).Single();
		Assert.Equal(wrong.Data.ToDataArcadeString(), rejected.eventData["objectID"]);
		// The ejection event carries the same reason as the rejection.
		Assert.Equal(rejected.eventData["reason"], Logged(ZMBLogEventType.ZOOMBINI_EJECTED).Single().eventData["reason"]);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("1", exit.eventData["ejectedCount"]);
		Assert.Equal("1", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Fact]
	public void ShardsTakenBackOffThePlatformReturnEachToItsOwnWallSlot() {
		MirrorMachineController c = Start(0, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel0");
		DestinationGroup wall = Field<DestinationGroup>(level, "_shardIntroDestinationGroup");
		ZoombiniController zc = In<ZoombiniController>(level, "_zmbIntroDestinationGroup").First(z => In<MirrorShard>(level, "_shardIntroDestinationGroup").Any(s => Zoombini.CheckAppearanceEquality(s.Data, z.Data)));
		Host.RunUntil(() => zc.Draggable, 30f, "the Zoombini to be ready");
		Drag(zc, Target(level, "_leftDropTargets", 0));
		// The filled-slot count before any shard moves, compared after each return.
		int shards = wall.CountFilledSlots();

		// Shards in slot 0 are left out, so a shard sent back to the first slot instead of its own
		// would fail the check. Up to two non-matching shards are tried.
		foreach(MirrorShard wrong in In<MirrorShard>(level, "_shardIntroDestinationGroup").Where(s => wall.GetIndexOfController(s) > 0 && !Zoombini.CheckAppearanceEquality(s.Data, zc.Data)).Take(2).ToList()) {
			int slot = wall.GetIndexOfController(wrong);
			DragShard(wrong, Target(level, "_rightDropTargets", 0));
			Assert.Contains(wrong, In<MirrorShard>(level, "_rightDroppedGroup"));
			// A drop at (0, 600, 0) is off the platform.
			DragShard(wrong, new Vector3(0f, 600f, 0f));
			Assert.Equal(slot, wall.GetIndexOfController(wrong));
			Assert.Equal(shards, wall.CountFilledSlots());
			// Every shard on the wall must still be draggable after a return.
			Assert.True(wall.Occupants.All(s => s.Draggable));
		}
		Reflect(c, level, zc, In<MirrorShard>(level, "_shardIntroDestinationGroup").First(s => Zoombini.CheckAppearanceEquality(s.Data, zc.Data)));
		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelSetsUpItsOwnMirrors(int levelNumber) {
		// Practice mode with sixteen. Levels 0 and 1 show the type A machine and levels 2 and 3
		// type B, and exactly one level object is active.
		MirrorMachineController c = Start(levelNumber, PuzzleMode.PRACTICE);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel" + levelNumber);
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_START).Count > 0, 5f, "the start log");

		Assert.True(level.gameObject.activeInHierarchy);
		Assert.Equal(levelNumber < 2, Field<GameObject>(c, "_mirrorLevelTypeA").activeSelf);
		Assert.Equal(levelNumber >= 2, Field<GameObject>(c, "_mirrorLevelTypeB").activeSelf);
		Assert.Single(new[] { 0, 1, 2, 3 }, i => Field<MirrorLevel>(c, "_mirrorLevel" + i).gameObject.activeSelf);
		// Every puzzle Zoombini waits in the intro line at the start, the wall has shards, and the
		// lever starts disabled.
		Assert.Equal(MirrorMachineController.PuzzleZoombinis.Count, In<ZoombiniController>(level, "_zmbIntroDestinationGroup").Count);
		Assert.NotEmpty(MirrorMachineController.MirrorShards);
		Assert.False(MirrorMachineController.Switch.IsEnabled);
		AssertNoErrors();
	}

	[Fact]
	public void OnLevelOneTheFiltersOnEachSideChangeTheReflections() {
		MirrorMachineController c = Start(1, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel1");
		// Level one has fixed filter shards on each side.
		List<MirrorShard> left = Field<List<MirrorShard>>(level, "_leftFilters"), right = Field<List<MirrorShard>>(level, "_rightFilters");
		// A Zoombini is merged with the left filters in order, and a wall shard with the right
		// filters in reverse. First throws if no such pair comes out alike.
		var match = (from zc in In<ZoombiniController>(level, "_zmbIntroDestinationGroup")
			from shard in In<MirrorShard>(level, "_shardIntroDestinationGroup")
			where Alike(level, zc, left, shard, right.AsEnumerable().Reverse())
			select new { zc, shard }).First();

		Reflect(c, level, match.zc, match.shard);

		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		Host.RunUntil(() => Logged(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED).Count > 0, 5f, "the accept log");
		Assert.Equal(match.zc.Data.ToDataArcadeString(), Logged(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED).Single().eventData["objectID"]);
		AssertNoErrors();
	}

	[Fact]
	public void OnLevelTwoEachZoombiniRidesInAndPassesWhenTheShardRowsMakeBothReflectionsAlike() {
		// On level two the Zoombini's two reflections sit in LeftReflectionShard and
		// RightReflectionShard, and a row of wall shards per side must make them alike.
		MirrorMachineController c = Start(2, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = RideIn(c, 2);
		List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");

		Submit(c, level, Solutions(level, MirrorLevel.LeftReflectionShard, MirrorLevel.RightReflectionShard).First(), 1);

		Assert.Equal(1, MirrorMachineController.SuccessfulZoombinis);
		// After the first of three passes, PuzzleZoombinis counts two.
		Assert.Equal(2, MirrorMachineController.PuzzleZoombinis.Count);
		Lever(c);
		// The wall snapshot was taken before the submit. The next lever pull must bring six
		// shards, none of them from that snapshot.
		Host.RunUntil(() => In<MirrorShard>(level, "_shardIntroDestinationGroup").Count == 6 && !wall.Intersect(MirrorMachineController.MirrorShards).Any(), 30f, "a new wall of shards");
		AssertNoErrors();
	}

	[Fact]
	public void OnLevelThreeOneRowOfShardsServesTwoZoombinisAsThePlatformTurns() {
		MirrorMachineController c = Start(3, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = RideIn(c, 3);
		// The second Zoombini is read at index _usedZoombinis of _zoombiniControllers. Its image
		// is element 4 of _rightSecondReflectionShards.
		MultipartBodyController second = Field<List<ZoombiniController>>(level, "_zoombiniControllers")[Field<int>(level, "_usedZoombinis")];
		MultipartBodyController secondImage = Field<MirrorShard[]>(level, "_rightSecondReflectionShards")[4];
		// The row must make the first Zoombini's reflections alike; the second passes too if the same row works for it.
		var solution = (from rows in Solutions(level, MirrorLevel.LeftReflectionShard, MirrorLevel.RightReflectionShard)
			let both = Alike(level, second, rows.l, secondImage, rows.r)
			orderby both descending
			select new { rows, both }).First();

		// Two carts in total are expected after this pull.
		Submit(c, level, solution.rows, 2);

		// A row that fails the second Zoombini gives one accepted and one rejected event. A row
		// that works for both gives two accepted and none rejected.
		Assert.Equal(solution.both ? 2 : 1, MirrorMachineController.SuccessfulZoombinis);
		Assert.Equal(solution.both ? 2 : 1, Logged(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED).Count);
		Assert.Equal(solution.both ? 0 : 1, Logged(ZMBLogEventType.MIRROR_IMAGE_REJECTED).Count);

		// The third Zoombini rides alone: the run it ends with names it alone.
		List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
		// The pull brings a new wall and the third Zoombini. The wait requires a non-empty wall
		// with no shard from the old one and HAIR set on the left reflection, as in RideIn.
		Lever(c);
		Host.RunUntil(() => In<MirrorShard>(level, "_shardIntroDestinationGroup").Count > 0 && !wall.Intersect(MirrorMachineController.MirrorShards).Any()
			&& MirrorLevel.LeftReflectionShard.Data.IsAttributeSet(ZoombiniAttributes.HAIR), 30f, "the third Zoombini to ride in");
		MultipartBodyController third = Field<List<ZoombiniController>>(level, "_zoombiniControllers")[2];
		// Three carts in total are now expected, and this run is the second to end.
		Submit(c, level, Solutions(level, MirrorLevel.LeftReflectionShard, MirrorLevel.RightReflectionShard).First(), 3);
		Host.RunUntil(() => Runs().Count == 2, 10f, "the run's end");
		ZMBLogData run = Runs().Last();
		Assert.Equal(third.Data.ToDataArcadeString(), run.eventData["objectID"]);
		// With no objectID2, the run carried a single rider.
		Assert.False(run.eventData.ContainsKey("objectID2"));
		AssertNoErrors();
	}

	[Fact]
	public void ALoneZoombiniAlwaysGetsTheFirstFilterLevel() {
		MirrorMachineController c = Start(3, PuzzleMode.JOURNEY, 1);

		// Level one's object is active in the hierarchy, while level three's stays inactive.
		Assert.True(Field<MirrorLevel>(c, "_mirrorLevel1").gameObject.activeInHierarchy);
		Assert.False(Field<MirrorLevel>(c, "_mirrorLevel3").gameObject.activeSelf);
		AssertNoErrors();
	}
}
