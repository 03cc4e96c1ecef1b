using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class FleensTests : GameTest {

	private static FleensController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY, int partySize = 16) {
		return StartArea<FleensController>(Module.Fleens, level, mode, partySize);
	}


	/// <summary>The slots of each end row as the scene lays them out, a marker each (level 1 takes two off).</summary>
	private static int EndRowMarkers(FleensController c) {
		return Field<DestinationGroup>(c, "_zmbChaseEndDestination").transform.childCount;
	}

	private static List<ZoombiniController> Line(FleensController c) {
		return Field<DestinationGroup>(c, "_zmbIntroDestinationGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	private static FleenController FleenOf(FleensController c, ZoombiniController zc) {
		return Field<Dictionary<Zoombini, FleenController>>(c, "_zmbFleenMatch")[zc.Data];
	}

	private static bool OnBranch(FleensController c, ZoombiniController zc) {
		return Field<DestinationGroup>(c, "_fleensBeeBranchPositions").Contains(FleenOf(c, zc));
	}

	private static bool Idle(FleensController c) {
		return Field<ZoombiniController>(c, "_currentZoombini") == null && !Field<bool>(c, "isPlayingFleenSound");
	}

	/// <summary>Drops the Zoombini on the path, as the player does, and runs its chase to the end.</summary>
	private static void Send(FleensController c, ZoombiniController zc) {
		Host.RunUntil(() => zc.Draggable && Idle(c), 30f, "the line to take a drop");
		Drag(zc, Field<DropTargetController>(c, "_zmbPathDropTarget").transform.position);
		Host.RunUntil(() => Idle(c) && Field<DestinationGroup>(c, "_zmbChaseEndDestination").Contains(zc) || Field<bool>(c, "canProceed"), 30f, "the chase");
	}

	private static void LeaveByArrow() {
		Host.RunUntil(() => Field<bool>(UnityEngine.Object.FindObjectOfType<FleensController>(), "canProceed"), 30f, "the bees");
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() != "Fleens" && !MainController.Instance.ModuleIsLoading, 30f, "the area to end");
	}

	/// <summary>The events of the type that the area logged (the start's own are left out).</summary>
	private static List<ZMBLogData> Logged(int level, ZMBLogEventType type) {
		string at = ZMBLogData.GenerateLevelString(Module.Fleens, level);
		return LoggedEvents(type).Where(d => d.level == at).ToList();
	}

	[Fact]
	public void TheZoombinisOfTheThreeBranchFleensReleaseTheBeesAndTheWholePartyGoesOn() {
		FleensController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();
		List<ZoombiniController> right = Line(c).Where(zc => OnBranch(c, zc)).ToList();
		Assert.Equal(3, right.Count);

		// Dropped off the path, a Zoombini goes back to its place in the line.
		Host.RunUntil(() => right[0].Draggable, 30f, "the intro");
		Vector3 home = right[0].transform.position;
		Drag(right[0], new Vector3(0f, 500f, 0f));
		Assert.Equal(home, right[0].transform.position);

		foreach(ZoombiniController zc in right) {
			Send(c, zc);
		}
		Assert.Equal(3, Wire.Get(Field<FleensBeehiveController>(c, "_beeHiveBranch"), "_state"));
		Assert.Empty(Field<List<int>>(c, "_lostZoombinis"));
		LeaveByArrow();

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Host.RunUntil(() => Logged(0, ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f);
		ZMBLogData start = Logged(0, ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.StartsWith("FLEEN_MATCH3_", (string)start.eventData["Data7"]);
		Assert.All(Logged(0, ZMBLogEventType.FLEEN_CHASES_ZOOMBINI), d => Assert.Equal(((int)ZMBLogLocation.BRANCH).ToString(), d.eventData["location"]));
		Assert.Equal(2, Logged(0, ZMBLogEventType.BEEHIVE_STIRS).Count);
		Assert.Single(Logged(0, ZMBLogEventType.BEES_RELEASED));
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(0, ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void EveryChaseFillsTheShortEndRowOfLevelOneAndOnceFullTheFirstInItArePushedOffAndLost() {
		FleensController c = Start(1);
		Assert.Equal(EndRowMarkers(c) - 2, Field<DestinationGroup>(c, "_zmbChaseEndDestination").CountAllSlots());
		Assert.Equal(EndRowMarkers(c) - 2, Field<DestinationGroup>(c, "_fleensChaseEndPosition").CountAllSlots());
		List<ZoombiniController> wrong = Line(c).Where(zc => !OnBranch(c, zc)).Take(4).ToList();
		List<ZoombiniController> right = Line(c).Where(zc => OnBranch(c, zc)).ToList();

		// Six slots keep five: the sixth and seventh chases push out the first two sent.
		foreach(ZoombiniController zc in wrong.Concat(right)) {
			Send(c, zc);
		}
		List<int> lost = wrong.Take(2).Select(zc => zc.Data.id).ToList();
		Assert.Equal(lost, Field<List<int>>(c, "_lostZoombinis"));
		LeaveByArrow();

		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(14, user.currentParty.IDs.Count);
		Assert.DoesNotContain(lost[0], user.currentParty.IDs);
		// The path starts at Shelter Rock: the lost go back to its party.
		Assert.Equal(lost.OrderBy(i => i), user.shelterRockParty.IDs.OrderBy(i => i));
		Host.RunUntil(() => Logged(1, ZMBLogEventType.PUZZLE_EXIT).Count > 0, 5f);
		Assert.Equal(2, Logged(1, ZMBLogEventType.ZOOMBINI_EJECTED).Count);
		Assert.Equal(4, Logged(1, ZMBLogEventType.FLEEN_CHASES_ZOOMBINI).Count(d => (string)d.eventData["location"] == ((int)ZMBLogLocation.GROUND_IN_FLEENS).ToString()));
		ZMBLogData exit = Logged(1, ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("2", exit.eventData["ejectedCount"]);
		AssertNoErrors();
	}

	[Fact]
	public void ASmallPartyHasAFleenOnTheBranchForEachZoombiniAndTheLastOfThemReleasesTheBees() {
		FleensController c = Start(0, PuzzleMode.JOURNEY, 2);
		Assert.Equal(1, Wire.Get(Field<FleensBeehiveController>(c, "_beeHiveBranch"), "_state"));
		Assert.All(Line(c), zc => Assert.True(OnBranch(c, zc)));
		foreach(ZoombiniController zc in Line(c)) {
			Send(c, zc);
		}
		Assert.True(Field<bool>(c, "canProceed"));
		LeaveByArrow();
		Assert.Equal(2, DataManager.Instance.CurrentUserData.currentParty.IDs.Count);
		AssertNoErrors();
	}

	/// <summary>
	/// Each Fleen shows its Zoombini through the level's maps: Zoombini trait j shows as Fleen trait
	/// traitOutput[j], its value v as attribOutput[j][v], and no value maps to itself. Levels 0 and
	/// 1 keep the traits in place; 2 and 3 move every one; 3 also fills one Fleen trait at random.
	/// </summary>
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelMapsTheZoombinisOntoTheirFleensAsItSays(int level) {
		FleensController c = Start(level, PuzzleMode.PRACTICE);
		int[] traits = Field<int[]>(c, "traitOutput");
		int[][] values = Field<int[][]>(c, "attribOutput");
		Assert.Equal(new[] { 0, 1, 2, 3 }, traits.OrderBy(t => t));
		Assert.Equal(level >= 2 ? 0 : 4, Enumerable.Range(0, 4).Count(j => traits[j] == j));
		Assert.All(Enumerable.Range(0, 5), v => Assert.NotEqual(v, values[0][v]));
		string[] logged = Enumerable.Range(0, 4).Select(t => Field<List<string>>(c, "_mappingStrings")[t]).ToArray();
		Assert.Equal(level == 3 ? 1 : 0, logged.Count(s => s.EndsWith("00000")));

		foreach(ZoombiniController zc in Line(c)) {
			Fleen f = FleenOf(c, zc).Data;
			for(int j = 0; j < 4; j++) {
				bool random = logged[traits[j]].EndsWith("00000");
				if(!random) Assert.Equal(values[j][zc.Data.GetTraitValue((ZoombiniAttributes)j)], f.GetTraitValue((ZoombiniAttributes)traits[j]));
			}
		}
		Assert.Equal(3, Field<DestinationGroup>(c, "_fleensBeeBranchPositions").CountFilledSlots());
		Assert.Equal(5, Field<DestinationGroup>(c, "_fleensPlatformPositions").CountFilledSlots());
		// Practice asks the data for (int)Module.Fleens Zoombinis: the rest after eight go on the cliff.
		Assert.Equal((int)Module.Fleens - 8, Field<DestinationGroup>(c, "_fleensCliffPositions").CountFilledSlots());
		Assert.Equal(level == 1 ? EndRowMarkers(c) - 2 : EndRowMarkers(c), Field<DestinationGroup>(c, "_zmbChaseEndDestination").CountAllSlots());
		AssertNoErrors();
	}
}
