using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class MirrorMachineTests : GameTest {

	private static MirrorMachineController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		Host.Areas[Module.MirrorMachine] = MirrorMachineScene.Build;
		return StartArea<MirrorMachineController>(Module.MirrorMachine, level, mode, partySize);
	}

	private static T Field<T>(object o, string name) {
		return (T)Wire.Get(o, name);
	}

	private static List<T> In<T>(MirrorLevel level, string group) where T : MultipartBodyController {
		return Field<DestinationGroup>(level, group).Occupants.OfType<T>().ToList();
	}

	private static void Lever(MirrorMachineController c) {
		MirrorSwitchController lever = MirrorMachineController.Switch;
		Host.RunUntil(() => lever.IsEnabled, 30f, "the lever to be enabled");
		lever.SendMessage("OnMouseDown");
	}

	/// <summary>Puts the Zoombini on the left platform and the shard on the right, pulls the lever, waits for the cart and pushes the lever back.</summary>
	private static void Reflect(MirrorMachineController c, MirrorLevel level, ZoombiniController zc, MirrorShard shard) {
		Host.RunUntil(() => zc.Draggable && MirrorMachineController.CartGenerator.GetReadyCart() != null, 30f, "the Zoombini and a cart to be ready");
		MirrorMachineScene.Drag(zc, MirrorMachineScene.LeftPlatform);
		MirrorMachineScene.Drag(shard, MirrorMachineScene.RightPlatform);
		int sent = MirrorMachineController.CartsSent.Count;
		Lever(c);
		Host.RunUntil(() => MirrorMachineController.CartsSent.Count > sent && !MirrorMachineController.IsPuzzleBusy, 30f, "the cart to leave");
		if(!MirrorMachineController.IsPuzzleFinished) {
			Lever(c);
		}
	}

	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "MirrorMachine" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) {
		string level = ZMBLogData.GenerateLevelString(Module.MirrorMachine, DataManager.Instance.CurrentPuzzleLevel);
		return LoggedEvents(type).Where(d => d.level == level).ToList();
	}

	[Fact]
	public void EveryZoombiniMatchedByItsReflectionRidesThroughAndThePartyGoesOn() {
		MirrorMachineController c = Start(0, PuzzleMode.JOURNEY, 4);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel0");
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		while(!MirrorMachineController.IsPuzzleFinished) {
			List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
			ZoombiniController zc = In<ZoombiniController>(level, "_zmbIntroDestinationGroup").First(z => wall.Any(s => Zoombini.CheckAppearanceEquality(s.Data, z.Data)));
			Reflect(c, level, zc, wall.First(s => Zoombini.CheckAppearanceEquality(s.Data, zc.Data)));
		}
		Assert.Equal(4, MirrorMachineController.SuccessfulZoombinis);
		LeaveByArrow();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		Assert.Equal("4", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["numZoombinisEntering"]);
		Assert.Equal(4, Logged(ZMBLogEventType.MIRROR_IMAGE_ACCEPTED).Count);
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}
}
