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
			Engine.Run(0.5f);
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

	[Fact]
	public void AWrongReflectionEjectsItsZoombiniAndThoseLeftBehindAreLostToo() {
		MirrorMachineController c = Start(0, PuzzleMode.JOURNEY, 3);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel0");
		List<ZoombiniController> line = In<ZoombiniController>(level, "_zmbIntroDestinationGroup");
		List<MirrorShard> wall = In<MirrorShard>(level, "_shardIntroDestinationGroup");
		ZoombiniController matched = line.First(z => wall.Any(s => Zoombini.CheckAppearanceEquality(s.Data, z.Data)));
		ZoombiniController wrong = line.First(z => z != matched);

		// Until both platforms hold one, the lever stays off.
		Host.RunUntil(() => wrong.Draggable, 30f, "the Zoombini to be ready");
		MirrorMachineScene.Drag(wrong, MirrorMachineScene.LeftPlatform);
		Engine.Step();
		Assert.False(MirrorMachineController.Switch.IsEnabled);
		MirrorMachineScene.Drag(wrong, new Vector3(0f, 600f, 0f));
		Assert.Contains(wrong, In<ZoombiniController>(level, "_zmbIntroDestinationGroup"));

		Reflect(c, level, wrong, wall.First(s => !Zoombini.CheckAppearanceEquality(s.Data, wrong.Data)));
		Assert.Equal(0, MirrorMachineController.SuccessfulZoombinis);
		Assert.False(MirrorMachineController.CanExitPuzzle);
		Reflect(c, level, matched, In<MirrorShard>(level, "_shardIntroDestinationGroup").First(s => Zoombini.CheckAppearanceEquality(s.Data, matched.Data)));
		LeaveByArrow();

		Assert.Equal(new[] { matched.Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs.ToArray());
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f, "the exit log");
		ZMBLogData rejected = Logged(ZMBLogEventType.MIRROR_IMAGE_REJECTED).Single();
		Assert.Equal(wrong.Data.ToDataArcadeString(), rejected.eventData["objectID"]);
		Assert.Equal(rejected.eventData["reason"], Logged(ZMBLogEventType.ZOOMBINI_EJECTED).Single().eventData["reason"]);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("1", exit.eventData["ejectedCount"]);
		Assert.Equal("1", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0, "Mirrors A")]
	[InlineData(1, "Mirrors A")]
	[InlineData(2, "Mirrors B")]
	[InlineData(3, "Mirrors B")]
	public void EachLevelSetsUpItsOwnMirrors(int levelNumber, string mirrors) {
		MirrorMachineController c = Start(levelNumber, PuzzleMode.PRACTICE);
		MirrorLevel level = Field<MirrorLevel>(c, "_mirrorLevel" + levelNumber);
		Engine.Run(1f);
		AssertNoErrors();
		Host.RunUntil(() => Logged(ZMBLogEventType.PUZZLE_START).Count > 0, 5f, "the start log");

		Assert.True(level.gameObject.activeInHierarchy);
		Assert.Equal(new[] { mirrors }, new[] { "Mirrors A", "Mirrors B" }.Where(n => Field<GameObject>(c, n == "Mirrors A" ? "_mirrorLevelTypeA" : "_mirrorLevelTypeB").activeSelf));
		Assert.Single(new[] { 0, 1, 2, 3 }, i => Field<MirrorLevel>(c, "_mirrorLevel" + i).gameObject.activeSelf);
		Assert.Equal(MirrorMachineController.PuzzleZoombinis.Count, In<ZoombiniController>(level, "_zmbIntroDestinationGroup").Count);
		Assert.NotEmpty(MirrorMachineController.MirrorShards);
		Assert.False(MirrorMachineController.Switch.IsEnabled);
		AssertNoErrors();
	}
}
