using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class LionsLairTests : GameTest {

	private static LionsLairController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		Host.Areas[Module.LionsLair] = LionsLairScene.Build;
		LionsLairController c = StartArea<LionsLairController>(Module.LionsLair, level, mode);
		Host.RunUntil(() => OnRope(c).All(zc => zc.Draggable), 30f, "the intro walk to end");
		return c;
	}

	private static T Field<T>(LionsLairController c, string name) {
		return (T)Wire.Get(c, name);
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
		AllergicCliffsScene.Drag(zc, LionsLairScene.TilePosition(tile));
	}

	/// <summary>A free tile that fits the Zoombini.</summary>
	private static int FreeTile(LionsLairController c, ZoombiniController zc) {
		return TilesOf(zc).First(t => !Field<DestinationGroup>(c, "_tileDestinationGroup").SlotIsOccupied(t));
	}

	/// <summary>Presses the arrow: the lion lets the placed ones out and the journey goes on.</summary>
	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "LionsLair" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 10f, "the exit to be logged");
	}

	/// <summary>The events of the type that the area logged (the start's own are left out).</summary>
	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		string level = ZMBLogData.GenerateLevelString(Module.LionsLair, DataManager.Instance.CurrentPuzzleLevel);
		return LoggedEvents(type).Where(d => d.level == level).ToList();
	}

	private static string Shown(EntityAnimationController glyph) {
		string[] names = Zoombini.TRAIT_NAMES.Cast<string>().Append("none").ToArray();
		return names.FirstOrDefault(n => glyph.Clip.getFrameLabel(n) == glyph.Clip.currentFrame);
	}

	[Fact]
	public void TheWholePartyStepsOntoTheTilesTheirHieroglyphsAllowAndGoesOnAlongThePath() {
		LionsLairController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		foreach(ZoombiniController zc in OnRope(c)) {
			StepOnto(c, zc, FreeTile(c, zc));
		}
		Assert.Equal(16, Field<DestinationGroup>(c, "_tileDestinationGroup").CountFilledSlots());
		Assert.Equal(0, Field<int>(c, "_mistakeCount"));
		LeaveByArrow();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.StartsWith("NOSE_", (string)start.eventData["Data1"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void WrongStepsPopUpOnAFittingTileUntilTheGateCrashesAndThoseLeftOnTheRopeAreLost() {
		LionsLairController c = Start(0);
		List<ZoombiniController> rope = OnRope(c);
		StepOnto(c, rope[0], FreeTile(c, rope[0]));
		for(int i = 1; i <= 4; i++) {
			ZoombiniController zc = rope[i];
			int wrong = Enumerable.Range(0, 16).First(t => !TilesOf(zc).Contains(t) && !Field<DestinationGroup>(c, "_tileDestinationGroup").SlotIsOccupied(t));
			StepOnto(c, zc, wrong);
			Host.RunUntil(() => Field<int>(c, "_mistakeCount") == i, 30f, "the gate to lose a peg");
			DestinationGroup tiles = Field<DestinationGroup>(c, "_tileDestinationGroup");
			Assert.Contains(tiles.GetIndexOfController(zc), TilesOf(zc));
		}
		Engine.Run(0.5f);
		Assert.All(OnRope(c), zc => Assert.False(zc.Draggable));
		LeaveByArrow();

		List<int> lost = rope.Skip(5).Select(zc => zc.Data.id).OrderBy(i => i).ToList();
		Assert.Equal(rope.Take(5).Select(zc => zc.Data.id).OrderBy(i => i), DataManager.Instance.CurrentUserData.currentParty.IDs.OrderBy(i => i));
		// The path starts at Shade Tree: the lost go back to its party.
		Assert.Equal(lost, DataManager.Instance.CurrentUserData.shadeTreeParty.IDs.OrderBy(i => i));
		List<ZMBLogData> rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED);
		Assert.Equal(4, rejected.Count);
		Assert.All(rejected, r => Assert.StartsWith("Mismatch", (string)r.eventData["reason"]));
		Assert.Equal(4, Logged(ZMBLogEventType.OBJECT_PLACED_IN_CORRECT_LOCATION).Count);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("11", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}
}
