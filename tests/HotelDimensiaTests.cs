/*
 * Plays the Hotel Dimensia puzzle through the game engine and checks its door rules, its day
 * clock, its grid setup on each level and what it logs. Start opens the area and waits out the
 * intro. The helpers then read the controller's grid of platforms and doors and work out, from the
 * rules already set on them, which door a Zoombini fits. SendTo drags the Zoombini there once it
 * can be dragged. A door's rules are filled in by the first Zoombini to enter it, so RightDoor is
 * asked again for each Zoombini, after the ones before it have gone in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class HotelDimensiaTests : GameTest {

	/// <summary>
	/// Level and mode go to StartArea, and the wait for _introState to read DONE means every test
	/// begins after the intro.
	/// </summary>
	private static HotelDimensiaController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		HotelDimensiaController c = StartArea<HotelDimensiaController>(Module.HotelDimensia, level, mode);
		Until(() => Field<HotelDimensiaController.INTRO_STATE>(c, "_introState") == HotelDimensiaController.INTRO_STATE.DONE, "the intro");
		return c;
	}

	/// <summary>
	/// Polls the condition for up to 60 seconds, every 0.1 second; on a timeout the message names
	/// what was awaited and adds every engine error so far.
	/// </summary>
	private static void Until(Func<bool> condition, string what) {
		Assert.True(Engine.RunUntil(condition, 60f, 0.1f), "Timed out waiting for " + what + "\n" + string.Join("\n", Engine.Errors));
	}


	private static DoorGridController Grid(HotelDimensiaController c) {
		return Field<DoorGridController>(c, "_doors");
	}

	/// <summary>The platforms by [row][column], row 0 at the bottom.</summary>
	private static List<List<TreeSpotController>> Spots(HotelDimensiaController c) {
		return Field<List<List<TreeSpotController>>>(Grid(c), "_treeSpotControllers");
	}

	private static IEnumerable<DoorController> Doors(HotelDimensiaController c) {
		// Flattens every platform's doors; each platform holds five doors on level 3 and one
		// elsewhere, as the level test checks.
		return Spots(c).SelectMany(row => row).SelectMany(s => s.doors);
	}

	private static List<ZoombiniController> Waiting(HotelDimensiaController c) {
		// The Zoombinis still in the main destination group, that is, in no door yet, collected
		// into a new list.
		return Field<DestinationGroup>(c, "_mainDestinationGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	/// <summary>The line whose rule is already the Zoombini's value, else the first line without a rule yet.</summary>
	private static int Line(int count, Func<int, int> criterion, int value) {
		IEnumerable<int> lines = Enumerable.Range(0, count);
		return lines.Where(i => criterion(i) == value).Concat(lines.Where(i => criterion(i) == -1)).First();
	}

	/// <summary>The door whose column, row (and hallway) rules the Zoombini meets, as a player who has seen the rules picks it.</summary>
	private static DoorController RightDoor(HotelDimensiaController c, Zoombini z) {
		DoorGridController grid = Grid(c);
		List<List<TreeSpotController>> spots = Spots(c);
		// Column rules are read along row 0 and row rules down column 0, because a rule set on one
		// door spreads to its whole line, as the rules test shows.
		int col = Line(spots[0].Count, i => spots[0][i].doors[0].GetCriterion(grid.horizontalAttribute), z.GetTraitValue(grid.horizontalAttribute));
		// With no vertical rule, as on level 0, the grid has a single row.
		int row = grid.verticalAttribute == ZoombiniAttributes.NONE ? 0
			: Line(spots.Count, i => spots[i][0].doors[0].GetCriterion(grid.verticalAttribute), z.GetTraitValue(grid.verticalAttribute));
		List<DoorController> doors = spots[row][col].doors;
		// Only level 3 sets a hallway rule; then the Zoombini's hallway value picks one of the
		// platform's doors in the same way.
		return grid.hallwayAttribute == ZoombiniAttributes.NONE ? doors[0]
			: doors[Line(doors.Count, i => doors[i].GetCriterion(grid.hallwayAttribute), z.GetTraitValue(grid.hallwayAttribute))];
	}

	private static void SendTo(ZoombiniController zc, DoorController door) {
		// A drop is only tried once the Zoombini reports Draggable.
		Until(() => zc.Draggable, "the Zoombini to be draggable");
		Drag(zc, door.transform.position);
	}

	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		// Done when HotelDimensia is no longer the last loaded scene and no module is still
		// loading.
		Until(() => Engine.LoadedScenes.Last() != "HotelDimensia" && !MainController.Instance.ModuleIsLoading, "the area to end");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.HotelDimensia, type); }

	[Fact]
	public void TheWholePartyFindsRoomsThatFitThemAndGoesOnAlongThePath() {
		HotelDimensiaController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		// Each Zoombini gets the door that fits the rules as they stand, so the first ones set the
		// rules and the rest follow them.
		foreach(ZoombiniController zc in Waiting(c)) {
			SendTo(zc, RightDoor(c, zc.Data));
		}
		// Sixteen is the whole party, so the waiting list must then be empty.
		Until(() => Doors(c).Sum(d => d.CountOccupants()) == 16, "all to go in");
		Assert.Empty(Waiting(c));
		// With no wrong move, the clock still shows level 0's whole day length.
		Assert.Equal(Field<List<int>>(c, "_dayLengthPerLevel")[0], Field<int>(c, "_timeOfDay"));
		LeaveByArrow();

		// Nobody was lost, so the party keeps the same ids in the same order.
		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		// One accepted move is logged per Zoombini, and there are no rejections.
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		Assert.Empty(Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void EachMistakeCostsAnHourAndWhenTheDayEndsThoseLeftOutsideAreLost() {
		HotelDimensiaController c = Start(0);
		List<ZoombiniController> line = Waiting(c);
		ZoombiniAttributes rule = Grid(c).horizontalAttribute;
		ZoombiniController first = line[0];
		DoorController firstDoor = RightDoor(c, first.Data);
		SendTo(first, firstDoor);
		// stubborn differs from first in the column rule, so first's door, whose column now owns
		// first's value, must turn it away.
		ZoombiniController stubborn = line.First(zc => zc.Data.GetTraitValue(rule) != first.Data.GetTraitValue(rule));
		int day = Field<List<int>>(c, "_dayLengthPerLevel")[0];
		// Each rejection costs one hour: after the i-th try _timeOfDay is day - i, and the loop
		// waits for that before trying again. With a day of 3 hours, the tries leave 2, 1 and 0,
		// and the last one ends the day.
		for(int i = 1; i <= day; i++) {
			SendTo(stubborn, firstDoor);
			Until(() => Field<int>(c, "_timeOfDay") == day - i, "the rejection");
		}
		// When the day ends, the doors can be inspected and nobody still waiting can be dragged.
		Until(() => firstDoor.InspectionEnabled, "the day to end");
		Assert.All(Waiting(c), zc => Assert.False(zc.Draggable));
		LeaveByArrow();

		// Everyone but first stayed outside; both sides are sorted, so only membership is
		// compared.
		List<int> lost = line.Where(zc => zc != first).Select(zc => zc.Data.id).OrderBy(i => i).ToList();
		Assert.Equal(new[] { first.Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs);
		// The path starts at Zoombini Isle: the lost go back to its party.
		Assert.Equal(lost, DataManager.Instance.CurrentUserData.creatorParty.IDs.OrderBy(i => i));
		List<ZMBLogData> rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED);
		// Exactly one rejection is logged per try, each with the column mismatch reason and the
		// off-the-ledge location.
		Assert.Equal(day, rejected.Count);
		Assert.All(rejected, r => Assert.Equal("Mismatch_" + rule + "_ONLY", r.eventData["reason"]));
		Assert.All(rejected, r => Assert.Equal(((int)ZMBLogLocation.OFF_THE_LEDGE).ToString(), r.eventData["location"]));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString(), exit.eventData["reason"]);
		// 15 is the party of sixteen less the one who got in.
		Assert.Equal("15", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Fact]
	public void ADoorTakesWhoMeetsItsRulesAndAFreeLineTakesNoValueThatAnotherLineOwns() {
		// Level 1 in practice gives a 5 by 5 grid with a column rule, a row rule and one door per
		// platform; these checks call CanZoombiniEnterDoor directly, without dragging.
		HotelDimensiaController c = Start(1, PuzzleMode.PRACTICE);
		DoorGridController grid = Grid(c);
		List<List<TreeSpotController>> spots = Spots(c);
		// Builds a Zoombini from the prefab with only the two grid traits set: h for the column
		// rule and v for the row rule.
		Func<int, int, ZoombiniController> zoombini = (h, v) => {
			Zoombini z = new Zoombini();
			z.SetAttributeValue(grid.horizontalAttribute, h);
			z.SetAttributeValue(grid.verticalAttribute, v);
			ZoombiniController zc = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Main/ZoombiniController"))).GetComponent<ZoombiniController>();
			zc.InitWithData(z);
			return zc;
		};
		Func<int, int, DoorController> door = (row, col) => spots[row][col].doors[0];

		// The first to enter an empty door gives its column and its row their rules.
		Assert.True(grid.CanZoombiniEnterDoor(zoombini(1, 1), door(0, 0)));
		// The new rules show on every door of the line: column 0's on all five rows, and row 0's
		// on all five columns.
		Assert.Equal(new[] { 1, 1, 1, 1, 1 }, spots.Select(row => row[0].doors[0].GetCriterion(grid.horizontalAttribute)));
		Assert.Equal(new[] { 1, 1, 1, 1, 1 }, spots[0].Select(s => s.doors[0].GetCriterion(grid.verticalAttribute)));
		// A mismatch with the door's rules.
		Assert.False(grid.CanZoombiniEnterDoor(zoombini(2, 1), door(0, 0)));
		Assert.Equal("Mismatch_" + grid.horizontalAttribute + "_ONLY", grid.GetDataArcadeMismatchString());
		// The same column in a row without a rule: the row takes the newcomer's value.
		Assert.True(grid.CanZoombiniEnterDoor(zoombini(1, 2), door(1, 0)));
		// Door (1, 3) shares row 1, so it now demands 2 as well.
		Assert.Equal(2, door(1, 3).GetCriterion(grid.verticalAttribute));
		// A free column can't take a value that column 0 owns, nor a free row one that row 0 owns.
		Assert.False(grid.CanZoombiniEnterDoor(zoombini(1, 3), door(2, 1)));
		Assert.Equal("Mismatch_" + grid.horizontalAttribute + "_ONLY", grid.GetDataArcadeMismatchString());
		// A Zoombini of (3, 1) fits the free column 1, but row 2 is free and value 1 belongs to
		// row 0, so the row check fails.
		Assert.False(grid.CanZoombiniEnterDoor(zoombini(3, 1), door(2, 1)));
		Assert.Equal("Mismatch_" + grid.verticalAttribute + "_ONLY", grid.GetDataArcadeMismatchString());
		// A refused entry sets no rule: column 1 stays free even though its value 3 would have
		// fitted.
		Assert.Equal(-1, door(2, 1).GetCriterion(grid.horizontalAttribute));
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelSetsUpItsGridRulesBarredDoorsAndDay(int level) {
		HotelDimensiaController c = Start(level, PuzzleMode.PRACTICE);
		DoorGridController grid = Grid(c);
		List<List<TreeSpotController>> spots = Spots(c);
		// Level 0 has one row. Every level has five columns, and only level 3 has five doors, one
		// per hallway, on each platform.
		Assert.Equal(level == 0 ? 1 : 5, spots.Count);
		Assert.All(spots, row => Assert.Equal(5, row.Count));
		Assert.All(spots.SelectMany(row => row), s => Assert.Equal(level == 3 ? 5 : 1, s.doors.Count));
		ZoombiniAttributes[] rules = { grid.horizontalAttribute, grid.verticalAttribute, grid.hallwayAttribute };
		// Rules in use are one on level 0, three on level 3 and two otherwise. They fill the
		// horizontal, vertical and hallway slots in that order and are distinct, and the unused
		// slots are NONE.
		int ruleCount = level == 0 ? 1 : level == 3 ? 3 : 2;
		Assert.Equal(ruleCount, rules.TakeWhile(a => a != ZoombiniAttributes.NONE).Distinct().Count());
		Assert.All(rules.Skip(ruleCount), a => Assert.Equal(ZoombiniAttributes.NONE, a));
		ClockController clock = Field<ClockController>(c, "_clock");
		// The clock counts down the level's day length, and its clip is hidden on level 3.
		Assert.Equal(Field<List<int>>(c, "_dayLengthPerLevel")[level], clock.max_time);
		Assert.Equal(level != 3, clock.Clip.visible);

		Until(() => Logged(ZMBLogEventType.PUZZLE_START).Count == 1, "the start to be logged");
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		// Data1 to Data3 name one rule each, or "." where the level has no such rule; Data4 lists
		// the barred doors.
		Assert.Equal("COL_" + rules[0] + "_00000", start.eventData["Data1"]);
		Assert.Equal(level == 0 ? "." : "ROW_" + rules[1] + "_00000", start.eventData["Data2"]);
		Assert.Equal(level == 3 ? "CELL_" + rules[2] + "_00000" : ".", start.eventData["Data3"]);
		List<DoorController> barred = Doors(c).Where(d => d.DoorIsBarred).ToList();
		// Only level 2 bars doors; the other levels log BARRED_DOORS_NONE and stop here.
		if(level != 2) {
			Assert.Empty(barred);
			Assert.Equal("BARRED_DOORS_NONE", start.eventData["Data4"]);
			return;
		}
		// Between one and eight doors are barred, each without its BoxCollider2D, and the log
		// lists their locations sorted.
		Assert.InRange(barred.Count, 1, 8);
		Assert.All(barred, d => Assert.Null(d.GetComponent<BoxCollider2D>()));
		Assert.Equal("BARRED_DOORS_" + string.Join("_", barred.Select(d => grid.GetDataArcadeLocationForDoor(d)).OrderBy(n => n)), start.eventData["Data4"]);
		// Only rooms that no Zoombini needs are barred: some order of the columns and rows fits everyone.
		List<Zoombini> party = Waiting(c).Select(zc => zc.Data).ToList();
		// Tries every pairing of a column order with a row order, at most 120 × 120 pairs. cols[v]
		// is the column for horizontal value v, and rows[v] is the row for vertical value v.
		Assert.Contains(Orders(), cols => Orders().Any(rows => party.All(z =>
			!spots[rows[z.GetTraitValue(rules[1])]][cols[z.GetTraitValue(rules[0])]].doors[0].DoorIsBarred)));
		AssertNoErrors();
	}

	/// <summary>Every order of the five trait values (the line each value goes to).</summary>
	private static IEnumerable<int[]> Orders(int[] head = null) {
		head = head ?? new int[0];
		if(head.Length == 5) {
			return new[] { head };
		}
		return Enumerable.Range(0, 5).Except(head).SelectMany(i => Orders(head.Concat(new[] { i }).ToArray()));
	}
}
