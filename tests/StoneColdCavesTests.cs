/*
 * Plays the troll-cave puzzle through the harness. Start loads a level and runs until every
 * Zoombini in the intro group is draggable and is not being moved by an iTween. Each path's drop
 * target holds two trolls. Gate reads one of them, Takes asks both gatekeepers, and Send drops a
 * Zoombini on a path and waits until it stands free again or the cave has collapsed. The tests
 * check a full pass and its log events, what each troll turns back, the collapse after sixteen
 * wrong tries, and the criteria each level sets up.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class StoneColdCavesTests : GameTest {

	/// <summary>
	/// The four drop-target field names, in the order left upper, left lower, right upper, right
	/// lower; the tests pick paths from this list.
	/// </summary>
	private static readonly string[] Paths = { "_leftUpperPathDropTarget", "_leftLowerPathDropTarget", "_rightUpperPathDropTarget", "_rightLowerPathDropTarget" };

	private static StoneColdCavesController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		StoneColdCavesController c = StartArea<StoneColdCavesController>(Module.StoneColdCaves, level, mode);
		Host.RunUntil(() => Waiting(c).All(zc => zc.Draggable && !Walking(zc)), 30f, "the Zoombinis to line up");
		return c;
	}

	private static bool Walking(ZoombiniController zc) {
		// An iTween component on the Zoombini means it is still walking; without this check a test
		// could drag it in mid-move.
		return zc.GetComponent<iTween>() != null;
	}


	private static Gatekeeper Troll(StoneColdCavesController c, string name) {
		// A name such as "left" reads the field _leftTrollController.
		return Field<CaveTrollController>(c, "_" + name + "TrollController").GateKeeper;
	}

	private static List<ZoombiniController> Waiting(StoneColdCavesController c) {
		return Field<DestinationGroup>(c, "_introGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.StoneColdCaves, type); }

	private static Gatekeeper Gate(StoneColdCavesController c, string path, bool first) {
		CavesDropTargetController target = Field<CavesDropTargetController>(c, path);
		return (first ? target._firstTroll : target._secondTroll).GetComponent<CaveTrollController>().GateKeeper;
	}

	/// <summary>Whether both trolls of the path let the Zoombini through.</summary>
	private static bool Takes(StoneColdCavesController c, string path, ZoombiniController zc) {
		// The && skips the second troll whenever the first one refuses, as the Zoombini would
		// never reach it.
		return Gate(c, path, true).CheckZoombini(zc.Data) && Gate(c, path, false).CheckZoombini(zc.Data);
	}

	/// <summary>Drops the Zoombini on the path once it takes a drop, and runs until it is through or back.</summary>
	private static void Send(StoneColdCavesController c, ZoombiniController zc, string path) {
		Host.RunUntil(() => zc.Draggable && !Walking(zc) && Field<DropTargetController>(c, path).DropEnabled, 30f, "the path to take a drop");
		Drag(zc, Field<DropTargetController>(c, path).transform.position);
		// Because && binds tighter than ||, this waits for "free and still" or for a collapse.
		// After a collapse the Zoombini may never become draggable again, so the collapse flag has
		// to end the wait on its own.
		Host.RunUntil(() => zc.Draggable && !Walking(zc) || Field<bool>(c, "_caveCollapsed"), 30f, "the Zoombini to get through or back");
	}

	/// <summary>Presses the HUD arrow and runs until the next scene (the path's interstitial) is loaded.</summary>
	private static void LeaveByArrow() {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Contains("MapInterstitial"), 30f, "the next scene");
	}

	[Fact]
	public void TheWholePartyTakesThePathsTheTrollsLetThroughAndGoesOnAlongThePath() {
		StoneColdCavesController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();
		List<ZoombiniController> zoombinis = Waiting(c);

		foreach(ZoombiniController zc in zoombinis) {
			// Each Zoombini goes down the first path in Paths whose two trolls both let it
			// through, so none is ever turned back.
			Send(c, zc, Paths.First(p => Takes(c, p, zc)));
		}
		Assert.Equal(16, Field<int>(c, "_zoombinisPassed"));
		Assert.Equal(0, Field<int>(c, "_attempts"));
		// Each Zoombini logs one accept from each troll it passes: the left or right one, then the upper or lower.
		List<ZMBLogData> accepted = Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED);
		Assert.Equal(zoombinis.SelectMany(zc => Enumerable.Repeat(zc.Data.ToDataArcadeString(), 2)), accepted.Select(d => d.eventData["objectID"].ToString()));
		// Each objectID2 is paired with the parity of its index. For example "TROLL4 0" matches
		// and "TROLL4 1" does not, so the first accept of each pair comes from troll 1 or 4 and
		// the second from troll 2 or 3.
		Assert.All(accepted.Select((d, i) => d.eventData["objectID2"] + " " + i % 2), s => Assert.Matches("^TROLL([14] 0|[23] 1)$", s));
		LeaveByArrow();

		// Leaving keeps the whole party, in its order.
		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		ZMBLogData start = Logged(ZMBLogEventType.PUZZLE_START).Single();
		Assert.Equal("16", start.eventData["numZoombinisEntering"].ToString());
		// Data1 names troll 1 or 4 with an uppercase word and a digit from 1 to 5, and Data2 names
		// troll 2 or 3 followed by _ALL.
		Assert.Matches("^TROLL[14]_[A-Z]+_[1-5]$", start.eventData["Data1"].ToString());
		Assert.Matches("^TROLL[23]_ALL$", start.eventData["Data2"].ToString());
		// Sixteen drops, one for each Zoombini, as none had to try again.
		Assert.Equal(16, Logged(ZMBLogEventType.DROP_OBJECT).Count);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal("SUCCESSFULLY_MOVED_ALL", exit.eventData["reason"].ToString());
		Assert.Equal("0", exit.eventData["leftBehindCount"].ToString());
		AssertNoErrors();
	}

	[Fact]
	public void EachTrollTurnsBackTheZoombinisOutsideItsRuleAndEachZoombiniHasOnePathThrough() {
		StoneColdCavesController c = Start(1);
		List<ZoombiniController> zoombinis = Waiting(c);
		// One pair's controller turns back those with its criterion, the other those without.
		foreach(ZoombiniController zc in zoombinis) {
			// At level 1, exactly one of the four paths takes each Zoombini.
			Assert.Single(Paths, p => Takes(c, p, zc));
			Assert.NotEqual(Troll(c, "left").CheckZoombini(zc.Data), Troll(c, "right").CheckZoombini(zc.Data));
			Assert.NotEqual(Troll(c, "upper").CheckZoombini(zc.Data), Troll(c, "lower").CheckZoombini(zc.Data));
		}

		// Turned back by the first troll: back to its place at the start.
		ZoombiniController first = zoombinis[0];
		// The first path whose first troll refuses this Zoombini; it ends back at the x of its
		// last slot in the intro group.
		Send(c, first, Paths.First(p => !Gate(c, p, true).CheckZoombini(first.Data)));
		Assert.Equal(Field<DestinationGroup>(c, "_introGroup").GetSlotPosition(first.LastSlot).x, first.transform.position.x);
		// Let through by the first, turned back by the second: to the path's reject point (within 41).
		ZoombiniController second = zoombinis[1];
		string path = Paths.First(p => Gate(c, p, true).CheckZoombini(second.Data) && !Takes(c, p, second));
		Send(c, second, path);
		Vector3 start = Field<DropTargetController>(c, path).transform.position;
		// Multiplying by the sign of the drop target's position folds the four paths onto one
		// corner. A target at negative x must leave the Zoombini near x = -700, within 41 either
		// way, and likewise near ±300 in y.
		Assert.InRange(second.transform.position.x * Mathf.Sign(start.x), 659f, 741f);
		Assert.InRange(second.transform.position.y * Mathf.Sign(start.y), 259f, 341f);

		// Both tries count as attempts, nobody got through, and both Zoombinis are back in the
		// waiting group.
		Assert.Equal(2, Field<int>(c, "_attempts"));
		Assert.Equal(0, Field<int>(c, "_zoombinisPassed"));
		Assert.Equal(16, Waiting(c).Count);
		List<ZMBLogData> rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED);
		Assert.Equal(2, rejected.Count);
		Assert.Matches("^Mismatch_[A-Z]+_ONLY$", rejected[0].eventData["reason"].ToString());
		// The second's first troll logged its accept as it went by, its second troll the rejection.
		ZMBLogData accepted = Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Single();
		// The troll that accepted depends on the path's side: troll 1 on the left (x < 0), troll 4
		// on the right. The troll that rejected depends on its height: troll 2 on the upper path
		// (y > 0), troll 3 on the lower.
		Assert.Equal(new[] { "TROLL" + (start.x < 0 ? 1 : 4), "TROLL" + (start.y > 0 ? 2 : 3) }, new[] { accepted, rejected[1] }.Select(d => d.eventData["objectID2"].ToString()));
		Assert.All(new[] { accepted, rejected[1] }, d => Assert.Equal(second.Data.ToDataArcadeString(), d.eventData["objectID"].ToString()));
		AssertNoErrors();
	}

	[Fact]
	public void SixteenMistakesBringTheCaveDownAndThoseLeftOutsideGoBackToTheCamp() {
		StoneColdCavesController c = Start(0);
		List<ZoombiniController> zoombinis = Waiting(c);
		Send(c, zoombinis[0], Paths.First(p => Takes(c, p, zoombinis[0])));
		ZoombiniController unlucky = zoombinis[1];
		string wrong = Paths.First(p => !Takes(c, p, unlucky));
		// Sixteen wrong drops by the same Zoombini: the cave stays up through the first fifteen
		// and falls only on the sixteenth.
		for(int i = 0; i < 16; i++) {
			Send(c, unlucky, wrong);
			Assert.Equal(i == 15, Field<bool>(c, "_caveCollapsed"));
		}
		Host.RunUntil(() => !Walking(unlucky), 10f);
		Assert.All(Paths, p => Assert.False(Field<DropTargetController>(c, p).DropEnabled));
		// After the collapse no path takes a drop, and no waiting Zoombini besides unlucky can be
		// dragged.
		Assert.All(Waiting(c).Where(zc => zc != unlucky), zc => Assert.False(zc.Draggable));

		// Read before leaving: these are the fifteen still outside, unlucky among them.
		List<int> lost = Waiting(c).Select(zc => zc.Data.id).ToList();
		LeaveByArrow();
		Assert.Equal(15, lost.Count);
		Assert.Equal(new[] { zoombinis[0].Data.id }, DataManager.Instance.CurrentUserData.currentParty.IDs.ToArray());
		// Those left outside go back to the creator party, and only the one that got through stays
		// in the current party.
		Assert.All(lost, id => Assert.Contains(id, DataManager.Instance.CurrentUserData.creatorParty.IDs));
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal("RAN_OUT_OF_TURNS_MOVED_SOME", exit.eventData["reason"].ToString());
		Assert.Equal("15", exit.eventData["leftBehindCount"].ToString());
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelSetsUpItsTrollsRules(int level) {
		StoneColdCavesController c = Start(level, PuzzleMode.PRACTICE);
		List<Zoombini> party = Waiting(c).Select(zc => zc.Data).ToList();
		Assert.NotEqual(Troll(c, "left").Controller, Troll(c, "right").Controller);
		Assert.NotEqual(Troll(c, "upper").Controller, Troll(c, "lower").Controller);
		// The criterion fields that are null are dropped, so the array's length is the number of
		// criteria the level set.
		ZoombiniAttribute[] criteria = new[] { "_firstCriterion", "_secondCriterion", "_thirdCriterion", "_fourthCriterion" }
			.Select(f => Field<ZoombiniAttribute>(c, f)).Where(a => a != null).ToArray();
		// Every criterion is a trait value that some Zoombini of the party has.
		Assert.All(criteria, a => Assert.Contains(party, z => z.GetTraitValue((ZoombiniAttributes)a.attributeValue) == a.traitValue));
		int[] attributes = criteria.Select(a => a.attributeValue).ToArray();
		// True when either the upper or the lower troll rejects all.
		bool upperRejectsAll = Troll(c, "upper").RejectAll || Troll(c, "lower").RejectAll;
		// Level 0 has one criterion; level 1 uses two different attributes; level 2 has two pairs,
		// each pair sharing one attribute and the pairs differing; level 3 has four different
		// attributes.
		switch(level) {
			case 0:
				Assert.Single(criteria);
				Assert.True(upperRejectsAll);
				break;
			case 1:
				Assert.Equal(2, attributes.Distinct().Count());
				break;
			case 2:
				Assert.Equal(4, criteria.Length);
				Assert.Equal(attributes[0], attributes[1]);
				Assert.Equal(attributes[2], attributes[3]);
				Assert.NotEqual(attributes[0], attributes[2]);
				break;
			case 3:
				Assert.Equal(4, attributes.Distinct().Count());
				break;
		}
		// Only level 0 has a troll that rejects all.
		Assert.Equal(level == 0, upperRejectsAll);
		Assert.Matches("^TROLL[14]_", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["Data1"].ToString());
		AssertNoErrors();
	}
}
