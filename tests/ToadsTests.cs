using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class ToadsTests : GameTest {

	private ToadsController _toads;

	private ToadsController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int party = 4) {
		_toads = StartArea<ToadsController>(Module.Toads, level, mode, party);
		Host.RunUntil(() => ToadsController.IsLevelStarted && Logged(ZMBLogEventType.PUZZLE_START).Count == 1, 10, "level start");
		return _toads;
	}

	/// <summary>The events logged in the Toads area.</summary>
	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		return LoggedEvents(type).Where(d => d.level.StartsWith(ZMBLogData.GenerateLevelString(Module.Toads, -1) + ".")).ToList();
	}

	private List<ToadController> Toads { get { return (List<ToadController>)Wire.Get(_toads, "_toadControllers"); } }
	private DestinationGroup Group(string name) { return (DestinationGroup)Wire.Get(_toads, "_zmb" + name + "DestinationGroup"); }

	/// <summary>What the player sees on the board: the first row from which a toad's pads lead to the far side, or -1.</summary>
	private static int CrossingRow(ToadsTileType type) {
		for(int row = 0; row < 12; row++) {
			var seen = new List<MathfEx.IntVector2> { new MathfEx.IntVector2(0, row) };
			if(!ToadsTileMovementController.CanOccupyTileIgnoreOthers(type, 0, row)) continue;
			for(int i = 0; i < seen.Count; i++) {
				if(seen[i].x == 11) return row;
				seen.AddRange(ToadsTileMovementController.GetValidAdjacentSpots(type, seen[i]).Where(s => !seen.Contains(s)).Distinct());
			}
		}
		return -1;
	}

	/// <summary>Drags the toad from the shore onto the drop target of the row and lets go.</summary>
	private static void Drop(ToadController toad, int row) {
		ToadsDropTarget target = ((List<ToadsDropTarget>)Wire.Get(Object.FindObjectOfType<ToadsDropTargetController>(), "_dropTargetCollection"))[row];
		toad.SendMessage("OnMouseDown");
		Input.mousePosition = target.transform.position - new Vector3(0, (float)Wire.Get(toad, "_dragHeightOffset"), 0);
		toad.SendMessage("OnMouseDrag");
		toad.SendMessage("OnMouseUp");
	}

	/// <summary>Rides one Zoombini across on a toad that can cross, and waits until it is off the toad.</summary>
	private ToadController Ride() {
		int before = Group("Exit").CountFilledSlots();
		ToadController toad = Toads.First(t => t.Draggable && t.gameObject.activeSelf && CrossingRow(t.TileType) >= 0);
		Drop(toad, CrossingRow(toad.TileType));
		Engine.RunUntil(() => Group("Exit").CountFilledSlots() > before, 120, 0.25f);
		Assert.Equal(before + 1, Group("Exit").CountFilledSlots());
		return toad;
	}

	private void PressArrow() {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 10, "puzzle exit");
	}

	[Fact]
	public void TheWholePartyRidesTheToadsAcrossAndGoesOnToTheNextStop() {
		Start(0);
		Assert.Equal("4", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["numZoombinisEntering"]);
		List<ToadController> used = new List<ToadController>();
		for(int i = 0; i < 4; i++) {
			used.Add(Ride());
			Engine.RunUntil(() => used.Last().Draggable || !used.Last().gameObject.activeSelf, 30, 0.25f);
		}
		// Each crossing route carries two riders: the toad swims back once, then away.
		Assert.All(used.Distinct(), t => Assert.False(t.gameObject.activeSelf));
		PressArrow();

		Host.WaitForArea<MapInterstitialController>();
		Assert.Equal(4, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		Assert.Equal("SUCCESSFULLY_MOVED_ALL", Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		Assert.Equal(4, Logged(ZMBLogEventType.ZOOMBINI_HOP_ON_TOAD).Count);
		AssertNoErrors();
	}

	[Fact]
	public void AToadTakesARiderOnlyOnItsOwnPadsAndARiderStuckOnTheGridIsLost() {
		Start(0);
		ToadController wrong = Toads.First(t => !ToadsTileMovementController.CanOccupyTile(t.TileType, 0, 0));
		Vector3 home = wrong.transform.position;
		Drop(wrong, 0);
		Assert.Equal(home, wrong.transform.position);
		Engine.RunUntil(() => false, 2, 0.25f);
		Assert.Empty(Logged(ZMBLogEventType.ZOOMBINI_HOP_ON_TOAD));
		Assert.Equal(4, Group("Intro").CountFilledSlots());

		Ride();
		// A toad whose pads don't reach the far side carries its rider until it is stuck.
		ToadController stuck = Toads.First(t => CrossingRow(t.TileType) < 0 && Enumerable.Range(0, 12).Any(y => ToadsTileMovementController.CanOccupyTile(t.TileType, 0, y)));
		Drop(stuck, Enumerable.Range(0, 12).First(y => ToadsTileMovementController.CanOccupyTile(stuck.TileType, 0, y)));
		Engine.RunUntil(() => Logged(ZMBLogEventType.OBJECT_STUCK).Count > 0, 5, 0.25f);
		Assert.True(stuck.AmIStuck());
		PressArrow();

		Host.WaitForArea<MapInterstitialController>();
		Assert.Equal(1, DataManager.Instance.CurrentUserData.currentParty.CountParty());
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal("SUCCESSFULLY_MOVED_SOME", exit.eventData["reason"]);
		Assert.Equal("3", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0, 34, 4, 0)]
	[InlineData(1, 30, 4, 0)]
	[InlineData(2, 30, 4, 2)]
	[InlineData(3, 20, 16, 3)]
	public void EachLevelSetsUpItsPathsWandAndCrabs(int level, int wandTurns, int party, int crabStarts) {
		Start(level, PuzzleMode.JOURNEY, party);
		// One route for each pair of Zoombinis is kept; past level 0, swapped pads may cut some.
		if(level == 0) Assert.True(Toads.Count(t => CrossingRow(t.TileType) >= 0) >= party / 2);
		Assert.Equal(wandTurns, (int)Wire.Get(_toads, "_remainingWandTurns"));
		// Past level 0 the fairy's intro shows the wand: two swaps and their undoing, wand on and off.
		Assert.Equal(level == 0 ? 0 : 2, Logged(ZMBLogEventType.WAND_SELECT_SECOND_LILYPAD).Count);
		Assert.Equal(level == 0 ? 0 : 1, Logged(ZMBLogEventType.WAND_OFF).Count);
		var starts = (List<MathfEx.IntVector2>)Wire.Get(_toads, "_crabStartLocations");
		Assert.Equal(crabStarts, starts == null ? 0 : starts.Count);
		if(crabStarts > 0) {
			// Crabs come up on the first row of the crab grid, one each 8 to 12 (level 3) or 18 to 22 seconds.
			Engine.RunUntil(() => Logged(ZMBLogEventType.CRAB_START).Count > 0, 30, 0.25f);
			Assert.Equal("1", Logged(ZMBLogEventType.CRAB_START).Single().eventData["instanceID"]);
			Assert.Contains(starts, s => Logged(ZMBLogEventType.CRAB_START)[0].eventData["location"].Equals(ToadsController.ConvertTwoToLocationString(s.x, s.y)));
		}
		AssertNoErrors();
	}

	[Fact]
	public void TheWandSwapsTwoPadsOfEveryGridForOneTurn() {
		Start(1);
		Assert.True(Object.FindObjectOfType<ToadsFairyWandController>() != null);
		Object.FindObjectOfType<ToadsFairyWandController>().SendMessage("OnMouseUpAsButton");
		Assert.True(ToadsController.IsWandActive);
		int lily = ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(5, 11)];
		int color = ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(5, 11)];
		ToadsController.GetTileView(5, 11).SendMessage("OnMouseUpAsButton");
		Assert.True(ToadsFairyModeController.CanMove == false);
		ToadsController.GetTileView(6, 0).SendMessage("OnMouseUpAsButton");

		Assert.Equal(lily, ToadsController.LilyGrid._tiles[ToadsController.ConvertTwoToOneDimension(6, 0)]);
		Assert.Equal(color, ToadsController.ColorGrid._tiles[ToadsController.ConvertTwoToOneDimension(6, 0)]);
		Assert.Equal(29, (int)Wire.Get(_toads, "_remainingWandTurns"));
		Host.RunUntil(() => Logged(ZMBLogEventType.WAND_SELECT_SECOND_LILYPAD).Count == 3, 2, "the swap's log");
		Assert.Equal("0", Logged(ZMBLogEventType.WAND_SELECT_SECOND_LILYPAD).Last().eventData["fairy"]);
		// With no turns left the wand can't be turned off by the player.
		Wire.Set(_toads, "_remainingWandTurns", 0);
		Object.FindObjectOfType<ToadsFairyWandController>().SendMessage("OnMouseUpAsButton");
		Assert.True(ToadsController.IsWandActive);
		AssertNoErrors();
	}
}
