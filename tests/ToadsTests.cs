using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class ToadsTests : GameTest {

	private ToadsController _toads;

	private ToadsController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int party = 4) {
		Host.Areas[Module.Toads] = ToadsScene.Build;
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
		Engine.RunUntil(() => Group("Exit").CountFilledSlots() > before, 120, 0.1f);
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
			Engine.RunUntil(() => used.Last().Draggable || !used.Last().gameObject.activeSelf, 30, 0.1f);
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
}
