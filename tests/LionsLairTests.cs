/*
 * Plays the Lion's Lair puzzle, where Zoombinis on a rope are dragged onto numbered tiles and each
 * one's PossibleTiles list says which tiles fit it. Start waits out the intro walk, StepOnto and
 * FreeTile place Zoombinis, and LeaveByArrow ends the area. The hieroglyph order comes from the
 * keys logged with PUZZLE_START, and the tests check tiles and glyphs against it. Mistakes are
 * counted in _mistakeCount, and once level 0's limit is reached, those still on the rope are lost.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class LionsLairTests : GameTest {

	private static LionsLairController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		LionsLairController c = StartArea<LionsLairController>(Module.LionsLair, level, mode);
		// The intro walk counts as over when every Zoombini on the rope is draggable.
		Host.RunUntil(() => OnRope(c).All(zc => zc.Draggable), 30f, "the intro walk to end");
		return c;
	}


	private static List<ZoombiniController> OnRope(LionsLairController c) {
		return Field<DestinationGroup>(c, "_introDestinationGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	private static List<int> TilesOf(ZoombiniController zc) {
		return zc.GetComponent<PossibleTiles>().tiles;
	}

	/// <summary>Drops the Zoombini on the tile once the rope can be dragged again.</summary>
	private static void StepOnto(LionsLairController c, ZoombiniController zc, int tile) {
		Host.RunUntil(() => zc.Draggable, 30f, "the rope to be draggable");
		// Drops the Zoombini at the slot position of the tile's index in the tile destination
		// group.
		Drag(zc, Field<DestinationGroup>(c, "_tileDestinationGroup").GetSlotPosition(tile));
	}

	/// <summary>A free tile that fits the Zoombini.</summary>
	private static int FreeTile(LionsLairController c, ZoombiniController zc) {
		// Throws if every fitting tile is taken.
		return TilesOf(zc).First(t => !Field<DestinationGroup>(c, "_tileDestinationGroup").SlotIsOccupied(t));
	}

	/// <summary>Presses the arrow: the lion lets the placed ones out and the journey goes on.</summary>
	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		// Waits for LionsLair to unload, checks that the journey went to the map interstitial,
		// then waits for the exit event.
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "LionsLair" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 10f, "the exit to be logged");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.LionsLair, type); }

	/// <summary>The trait name (or "none") whose label the glyph stands on.</summary>
	private static string Shown(EntityAnimationController glyph) {
		// The labels tried are every trait name plus "none"; FirstOrDefault gives null if the
		// current frame is on none of them.
		string[] names = Zoombini.TRAIT_NAMES.Cast<string>().Append("none").ToArray();
		return names.FirstOrDefault(n => glyph.Clip.getFrameLabel(n) == glyph.Clip.currentFrame);
	}

	[Fact]
	public void TheWholePartyStepsOntoTheTilesTheirHieroglyphsAllowAndGoesOnAlongThePath() {
		LionsLairController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		// Each Zoombini takes its first fitting tile still free, so those sharing a tile range
		// fill it in turn.
		foreach(ZoombiniController zc in OnRope(c)) {
			StepOnto(c, zc, FreeTile(c, zc));
		}
		Assert.Equal(16, Field<DestinationGroup>(c, "_tileDestinationGroup").CountFilledSlots());
		// All sixteen tiles are filled with no mistake.
		Assert.Equal(0, Field<int>(c, "_mistakeCount"));
		LeaveByArrow();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		// Level 0 asks about noses, so the first row's key starts with NOSE_.
		Assert.StartsWith("NOSE_", (string)start.eventData["Data1"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void WrongStepsPopUpOnAFittingTileUntilTheGateCrashesAndThoseLeftOnTheRopeAreLost() {
		LionsLairController c = Start(0);
		List<ZoombiniController> rope = OnRope(c);
		// rope[0] is placed right, and the next four each go to a free tile outside their list.
		StepOnto(c, rope[0], FreeTile(c, rope[0]));
		for(int i = 1; i <= 4; i++) {
			ZoombiniController zc = rope[i];
			// Tiles run from 0 to 15, one per Zoombini.
			int wrong = Enumerable.Range(0, 16).First(t => !TilesOf(zc).Contains(t) && !Field<DestinationGroup>(c, "_tileDestinationGroup").SlotIsOccupied(t));
			StepOnto(c, zc, wrong);
			// Each wrong step adds one mistake, and the Zoombini ends up on one of its own tiles
			// instead.
			Host.RunUntil(() => Field<int>(c, "_mistakeCount") == i, 30f, "the gate to lose a peg");
			DestinationGroup tiles = Field<DestinationGroup>(c, "_tileDestinationGroup");
			Assert.Contains(tiles.GetIndexOfController(zc), TilesOf(zc));
		}
		// Four mistakes is level 0's limit, since _maxMistakes is level + 4; half a second later
		// nobody left on the rope can be dragged.
		Engine.Run(0.5f);
		Assert.All(OnRope(c), zc => Assert.False(zc.Draggable));
		LeaveByArrow();

		List<int> lost = rope.Skip(5).Select(zc => zc.Data.id).OrderBy(i => i).ToList();
		// The one placed right and the four moved after their mistakes go on, and the other 11 are
		// lost to the Shade Tree camp.
		Assert.Equal(rope.Take(5).Select(zc => zc.Data.id).OrderBy(i => i), DataManager.Instance.CurrentUserData.currentParty.IDs.OrderBy(i => i));
		// The path starts at Shade Tree: the lost go back to its party.
		Assert.Equal(lost, DataManager.Instance.CurrentUserData.shadeTreeParty.IDs.OrderBy(i => i));
		List<ZMBLogData> rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED);
		Assert.Equal(4, rejected.Count);
		Assert.All(rejected, r => Assert.StartsWith("Mismatch", (string)r.eventData["reason"]));
		// As many placed-in-correct-location events are logged as there were wrong steps.
		Assert.Equal(4, Logged(ZMBLogEventType.OBJECT_PLACED_IN_CORRECT_LOCATION).Count);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("11", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	/// <summary>The hieroglyph order of a row from its logged key ("NOSE_42513": reversed, one-based).</summary>
	private static List<int> Order(string key) {
		// Takes the digits after the underscore, reverses them and makes them zero-based.
		// "NOSE_42513" gives "31524", then [2, 0, 4, 1, 3]. Entry k is the trait value of the k-th
		// hieroglyph.
		return key.Split('_')[1].Reverse().Select(ch => ch - '1').ToList();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelShowsItsHieroglyphsAndEveryZoombiniFitsTheTilesOfItsTraitsInHieroglyphOrder(int level) {
		LionsLairController c = Start(level, PuzzleMode.PRACTICE);
		// Levels 0 and 1 show one hieroglyph row and levels 2 and 3 show two, each about a
		// different body part; the mistake limit grows from 4 to 7.
		int rows = level < 2 ? 1 : 2;
		Assert.Equal(level + 4, Field<int>(c, "_maxMistakes"));
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_START).Count > 0, 5f, "the start to be logged");
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal(rows == 2, start.eventData.ContainsKey("Data2"));
		List<ZoombiniAttributes> parts = Field<List<ZoombiniAttributes>>(c, "_bodyParts");
		Assert.Equal(rows, parts.Distinct().Count());
		if(level == 0) {
			// A first visit asks about noses.
			Assert.Equal(ZoombiniAttributes.NOSE, parts[0]);
		}

		HieroglyphRowController[] shownRows = { Field<HieroglyphRowController>(c, "_hieroglyphRowTop"), Field<HieroglyphRowController>(c, "_hieroglyphRowBottom") };
		Assert.Equal(rows == 2, shownRows[1].gameObject.activeSelf);
		for(int r = 0; r < rows; r++) {
			// Reads each glyph's current label. The blanks per level are 0, 3, 3 and 5, so on
			// level 3 no glyph shows a trait.
			List<string> glyphs = ((EntityAnimationController[])Wire.Get(shownRows[r], "_glyphs")).Select(Shown).ToList();
			List<int> order = Order((string)start.eventData["Data" + (r + 1)]);
			int blanks = new[] { 0, 3, 3, 5 }[level];
			Assert.Equal(blanks, glyphs.Count(g => g == "none"));
			// Every shown glyph names the trait value that the logged order puts at its place.
			for(int k = 0; k < 5; k++) {
				Assert.Contains(glyphs[k], new[] { "none", Zoombini.GetTraitName(parts[r], order[k]) });
			}
		}

		// A Zoombini's tiles follow those of every Zoombini whose traits come earlier in the
		// hieroglyph order, and it shares them with those of its own traits.
		List<ZoombiniController> rope = OnRope(c);
		List<List<int>> orders = Enumerable.Range(1, rows).Select(r => Order((string)start.eventData["Data" + r])).ToList();
		// Ranks in base 5 by hieroglyph position, top row first. With two rows, positions 2 and 3
		// give 2 × 5 + 3 = 13; with one row, the rank is the position itself.
		System.Func<ZoombiniController, int> rank = zc => Enumerable.Range(0, rows).Aggregate(0, (acc, r) => acc * 5 + orders[r].IndexOf(zc.Data.GetTraitValue(parts[r])));
		foreach(ZoombiniController zc in rope) {
			// If 4 Zoombinis rank lower and 2 share this rank, the expected tiles are 4 and 5.
			int first = rope.Count(o => rank(o) < rank(zc));
			Assert.Equal(Enumerable.Range(first, rope.Count(o => rank(o) == rank(zc))), TilesOf(zc));
		}
		AssertNoErrors();
	}

	[Fact]
	public void AZoombiniDroppedInTheAbyssComesBackToTheRopeWithoutAMistakeAndAQuitLeavesEveryoneBehind() {
		LionsLairController c = Start(1, PuzzleMode.PRACTICE);
		ZoombiniController faller = OnRope(c)[0];
		// Dropped on TheAbyss; while it falls, the next Zoombini on the rope can't be dragged.
		Drag(faller, GameObject.Find("TheAbyss").transform.position);
		Assert.False(OnRope(c)[1].Draggable);
		Host.RunUntil(() => faller.Draggable, 10f, "the faller to land back");
		// It lands back at the x of its last rope slot with no mistake counted, and the drop is
		// logged at the abyss location.
		Assert.Equal(Field<DestinationGroup>(c, "_introDestinationGroup").GetSlotPosition(faller.LastSlot).x, faller.transform.position.x);
		Assert.Equal(0, Field<int>(c, "_mistakeCount"));
		Host.RunUntil(() => Logged(ZMBLogEventType.OBJECT_RECOVERED).Count > 0, 5f, "the recovery to be logged");
		Assert.Equal(((int)LocationID.ABYSS).ToString(), Logged(ZMBLogEventType.DROP_OBJECT).Single().eventData["location"]);

		StepOnto(c, faller, FreeTile(c, faller));
		// Quitting by the map button leaves everyone in _zoombinis behind, even one already on a
		// tile.
		int all = Field<List<Zoombini>>(c, "_zoombinis").Count;
		HUDController.Instance.OnMap();
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 10f, "the quit to be logged");
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.QUIT_TO_MAP.ToString(), exit.eventData["reason"]);
		Assert.Equal(all.ToString(), exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}
}
