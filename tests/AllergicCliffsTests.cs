/*
 * Plays the Allergic Cliffs puzzle through its controller: a test starts the area, reads private
 * fields by name, and drags waiting Zoombinis onto the upper or lower bridge target. It then runs
 * the host until the puzzle reacts and checks the parties, the last scene and the logged events.
 * The last test builds two Gatekeepers by hand to pin down the rule that splits Zoombinis between
 * the bridges.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class AllergicCliffsTests : GameTest {

	private static AllergicCliffsController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		return StartArea<AllergicCliffsController>(Module.AllergicCliffs, level, mode);
	}


	/// <summary>
	/// A snapshot of the Zoombinis still in the starting group, taken at the call, so later drops
	/// leave a list already returned unchanged.
	/// </summary>
	private static List<ZoombiniController> Waiting(AllergicCliffsController c) {
		return Field<DestinationGroup>(c, "_introDestinationGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	/// <summary>Drops the Zoombini on the upper or lower bridge once that bridge takes a drop.</summary>
	private static void SendOver(AllergicCliffsController c, ZoombiniController zc, bool upper) {
		DropTargetController target = Field<DropTargetController>(c, upper ? "_upperBridgeDropTarget" : "_lowerBridgeDropTarget");
		// The drag waits, up to 30f, until the target takes drops and the Zoombini is draggable,
		// so each drop lands only when both are ready.
		Host.RunUntil(() => target.DropEnabled && zc.Draggable, 30f, "the bridge to take a drop");
		Drag(zc, target.transform.position);
	}

	/// <summary>
	/// True when the upper face accepts the Zoombini's data; pass it to SendOver for the bridge
	/// that takes him, and its negation for the one that refuses him.
	/// </summary>
	private static bool UpperTakes(AllergicCliffsController c, ZoombiniController zc) {
		return Field<Gatekeeper>(c, "_upperFace").CheckZoombini(zc.Data);
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.AllergicCliffs, type); }

	[Fact]
	public void TheWholePartyCrossesByTheBridgesThatTakeThemAndGoesOnAlongThePath() {
		AllergicCliffsController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		foreach(ZoombiniController zc in Waiting(c)) {
			SendOver(c, zc, UpperTakes(c, zc));
		}
		// 16 is the whole party, as numZoombinisEntering also shows; both the crossed count and
		// the two exit groups' filled slots must reach it.
		Host.RunUntil(() => Field<int>(c, "_zoombinisCrossed") == 16, 60f, "all to cross");
		Assert.Equal(16, Field<DestinationGroup>(c, "_upperExitDestinationGroup").CountFilledSlots()
			+ Field<DestinationGroup>(c, "_lowerExitDestinationGroup").CountFilledSlots());
		Assert.Equal(0, Field<int>(c, "_attempts"));
		LeaveByArrow("AllergicCliffs");

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.Equal(".", start.eventData["Data2"]);
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), Logged(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	[Fact]
	public void SixRejectionsCollapseTheBridgesAndThoseLeftBehindAreLost() {
		AllergicCliffsController c = Start(0);
		List<ZoombiniController> line = Waiting(c);
		foreach(ZoombiniController zc in line.Take(2)) {
			SendOver(c, zc, UpperTakes(c, zc));
		}
		ZoombiniController stubborn = line[2];
		// The third Zoombini goes six times to the refusing bridge. Each loop waits until
		// _attempts is i + 1, so i = 0 waits for 1 and i = 5 for 6.
		for(int i = 0; i < 6; i++) {
			SendOver(c, stubborn, !UpperTakes(c, stubborn));
			Host.RunUntil(() => Field<int>(c, "_attempts") == i + 1, 30f, "the rejection");
		}
		// The sixth rejection collapses the bridges: drops are off and no one still waiting can be
		// dragged.
		Host.RunUntil(() => Field<bool>(c, "_bridgeCollapsed"), 30f, "the collapse");
		Assert.False(Field<DropTargetController>(c, "_upperBridgeDropTarget").DropEnabled);
		Assert.All(Waiting(c), zc => Assert.False(zc.Draggable));
		LeaveByArrow("AllergicCliffs");

		// Everyone from index 2 on, the stubborn one included: 16 − 2 = 14, the logged
		// leftBehindCount.
		List<int> lost = line.Skip(2).Select(zc => zc.Data.id).ToList();
		Assert.Equal(line.Take(2).Select(zc => zc.Data.id).OrderBy(i => i), DataManager.Instance.CurrentUserData.currentParty.IDs.OrderBy(i => i));
		// The path starts at Zoombini Isle: the lost go back to its party.
		Assert.Equal(lost.OrderBy(i => i), DataManager.Instance.CurrentUserData.creatorParty.IDs.OrderBy(i => i));
		List<ZMBLogData> rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED);
		Assert.Equal(6, rejected.Count);
		Assert.StartsWith("Mismatch_", (string)rejected[0].eventData["reason"]);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.RAN_OUT_OF_TURNS_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("14", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Fact]
	public void ASecondArrowPressDuringTheExitSoundLeavesAtOnceAndTheExitIsLoggedOnce() {
		AllergicCliffsController c = Start(0);
		ZoombiniController first = Waiting(c)[0];
		SendOver(c, first, UpperTakes(c, first));
		Host.RunUntil(() => Field<bool>(HUDController.Instance, "_arrowEnabled"), 30f, "the arrow");

		// OnArrow is called once here before LeaveByArrow. Engine.Run(5f) then lets time pass, so
		// a second exit would be logged before Single() checks.
		HUDController.Instance.OnArrow();
		LeaveByArrow("AllergicCliffs");
		Engine.Run(5f);

		Assert.Equal(new[] { first.Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal("15", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelSetsUpItsCriteriaAndEveryZoombiniFitsExactlyOneBridge(int level) {
		{
			AllergicCliffsController c = Start(level, PuzzleMode.PRACTICE);
			ZoombiniAttribute[] criteria = { Field<ZoombiniAttribute>(c, "_firstCriterion"),
				Field<ZoombiniAttribute>(c, "_secondCriterion"), Field<ZoombiniAttribute>(c, "_thirdCriterion") };
			// Level 0 uses one criterion, levels 1 and 2 two, and level 3 three; unused criterion
			// fields stay null.
			Assert.Equal(level == 0 ? 1 : level == 3 ? 3 : 2, criteria.Count(a => a != null));
			if(level == 1) {
				// At level 1 both criteria name one attribute with different values; at other
				// levels each names a different attribute.
				Assert.Equal(criteria[0].attributeValue, criteria[1].attributeValue);
				Assert.NotEqual(criteria[0].traitValue, criteria[1].traitValue);
			} else {
				Assert.Equal(criteria.Count(a => a != null), criteria.Where(a => a != null).Select(a => a.attributeValue).Distinct().Count());
			}
			Gatekeeper upper = Field<Gatekeeper>(c, "_upperFace");
			Gatekeeper lower = Field<Gatekeeper>(c, "_lowerFace");
			Assert.NotEqual(upper.Controller, lower.Controller);
			// Every waiting Zoombini is accepted by exactly one face, so each can cross by some
			// bridge.
			Assert.All(Waiting(c), zc => Assert.NotEqual(upper.CheckZoombini(zc.Data), lower.CheckZoombini(zc.Data)));
			AssertNoErrors();
		}
	}

	[Fact]
	public void TheControllingGateRejectsAnyZoombiniWithOneOfItsCriteriaAndTheOtherTakesOnlyThose() {
		// The controlling gate refuses anyone with a listed value (nose 2 or feet 1), and the
		// other accepts only those: redNose is refused by one and taken by the other, and neither
		// the reverse.
		Gatekeeper allergic = new Gatekeeper { Controller = true };
		Gatekeeper other = new Gatekeeper();
		foreach(ZoombiniAttribute a in new[] { new ZoombiniAttribute((int)ZoombiniAttributes.NOSE, 2), new ZoombiniAttribute((int)ZoombiniAttributes.FEET, 1) }) {
			allergic.AddAttribute(a);
			other.AddAttribute(a);
		}
		Zoombini redNose = new Zoombini { hair = 0, eyes = 0, nose = 2, feet = 0 };
		Zoombini both = new Zoombini { hair = 0, eyes = 0, nose = 2, feet = 1 };
		Zoombini neither = new Zoombini { hair = 0, eyes = 0, nose = 3, feet = 4 };

		Assert.False(allergic.CheckZoombini(redNose));
		Assert.False(allergic.CheckZoombini(both));
		Assert.True(allergic.CheckZoombini(neither));
		Assert.True(other.CheckZoombini(redNose));
		Assert.False(other.CheckZoombini(neither));
		// NOSE_ONLY where only the nose matched and NOSE_AND_FEET where both did; from the other
		// gate, NOSE_AND_FEET also where neither did.
		Assert.Equal("Mismatch_NOSE_ONLY", allergic.GetMismatchString(redNose));
		Assert.Equal("Mismatch_NOSE_AND_FEET", allergic.GetMismatchString(both));
		Assert.Equal("Mismatch_NOSE_AND_FEET", other.GetMismatchString(neither));
	}
}
