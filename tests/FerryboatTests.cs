/*
 * Plays the Ferryboat puzzle: Zoombinis on the dock are dragged onto boat seats, and a seat counts
 * only if the controller does not send its Zoombini back. The tests then check the parties, the
 * scene reached and the logged events. Seat waits out any running rejection before and after a
 * drop, and Chain finds a seating order in which neighbours share a trait.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class FerryboatTests : GameTest {

	private static FerryboatController Start(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		return StartArea<FerryboatController>(Module.Ferryboat, level, mode);
	}


	private static DestinationGroup Seats(FerryboatController c) {
		return Field<DestinationGroup>(c, "_seatsDestinationGroup");
	}

	private static List<ZoombiniController> OnDock(FerryboatController c) {
		return Field<DestinationGroup>(c, "_introDestinationGroup").Occupants.Cast<ZoombiniController>().ToList();
	}

	/// <summary>
	/// True when the two share at least one of the four traits.
	/// </summary>
	private static bool Share(Zoombini a, Zoombini b) {
		return a.hair == b.hair || a.eyes == b.eyes || a.nose == b.nose || a.feet == b.feet;
	}

	/// <summary>Drops the Zoombini on the seat once it can be dragged; true if it stays seated there.</summary>
	private static bool Seat(FerryboatController c, ZoombiniController zc, int seat) {
		Host.RunUntil(() => zc.Draggable && !Field<bool>(c, "_rejectionInProgress"), 30f, "dragging to open");
		Drag(zc, Seats(c).GetSlotPosition(seat));
		Host.RunUntil(() => !Field<bool>(c, "_rejectionInProgress"), 30f, "the rejection to end");
		// True only if the seat still holds this Zoombini once any rejection is over; a refused
		// one is back on the dock.
		return Seats(c).GetControllerAtIndex(seat) == zc;
	}

	/// <summary>An order of the Zoombinis in which each shares a trait with the one before.</summary>
	private static List<ZoombiniController> Chain(List<ZoombiniController> rest, List<ZoombiniController> chain) {
		if(rest.Count == 0) {
			return chain;
		}
		foreach(ZoombiniController next in rest.Where(z => chain.Count == 0 || Share(chain.Last().Data, z.Data))) {
			List<ZoombiniController> found = Chain(rest.Where(z => z != next).ToList(), chain.Append(next).ToList());
			if(found != null) {
				return found;
			}
		}
		return null;
	}

	private static void Leave(string next) {
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => Engine.LoadedScenes.Last() == next && !MainController.Instance.ModuleIsLoading, 30f, next);
		// the events reach the stand-in server one after another, the area's exit last
		Host.RunUntil(() => LoggedEvents(ZMBLogEventType.PUZZLE_EXIT).Count > 0, 30f, "the exit logged");
	}

	private static List<ZMBLogData> Logged(ZMBLogEventType type) { return AreaEvents(Module.Ferryboat, type); }

	[Fact]
	public void TheWholePartyIsSeatedSailsAcrossAndGoesOnAlongThePath() {
		FerryboatController c = Start(0);
		List<int> party = DataManager.Instance.CurrentUserData.currentParty.IDs.ToList();

		List<ZoombiniController> order = Chain(OnDock(c), new List<ZoombiniController>());
		// Consecutive chain members take consecutive seats, so every pair of seated neighbours
		// shares a trait.
		for(int i = 0; i < order.Count; i++) {
			Assert.True(Seat(c, order[i], i));
		}
		Assert.Empty(OnDock(c));
		Leave("MapInterstitial");

		Assert.Equal(party, DataManager.Instance.CurrentUserData.currentParty.IDs.ToList());
		Assert.Equal("16", Logged(ZMBLogEventType.PUZZLE_START).Single().eventData["numZoombinisEntering"]);
		Assert.Single(Logged(ZMBLogEventType.ANIMATION_END));
		Assert.Equal(16, Logged(ZMBLogEventType.LIFT_OBJECT).Count);
		// One drop per seat in order, logged as locations 1 to 16, the seat index plus one.
		Assert.Equal(Enumerable.Range(1, 16).Select(i => i.ToString()), Logged(ZMBLogEventType.DROP_OBJECT).Select(d => d.eventData["location"].ToString()));
		Assert.Equal(16, Logged(ZMBLogEventType.OBJECT_MOVE_ACCEPTED).Count);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_ALL.ToString(), exit.eventData["reason"]);
		Assert.Equal("16", exit.eventData["numZoombinisDeparting"]);
		AssertNoErrors();
	}

	[Fact]
	public void ASeatIsRefusedNextToOneWhoSharesNoTraitAndThoseNotSeatedAreLost() {
		FerryboatController c = Start(0);
		List<ZoombiniController> dock = OnDock(c);
		// a is the first Zoombini with someone who shares nothing with him; stranger shares
		// nothing with a, and friend shares at least one trait.
		ZoombiniController a = dock.First(z => dock.Any(o => !Share(z.Data, o.Data)));
		ZoombiniController stranger = dock.First(z => !Share(a.Data, z.Data));
		ZoombiniController friend = dock.First(z => z != a && Share(a.Data, z.Data));
		Assert.False((bool)Wire.Get(HUDController.Instance, "_arrowEnabled"));

		Assert.True(Seat(c, a, 0));
		// The arrow stays off until the first Zoombini is seated.
		Assert.True((bool)Wire.Get(HUDController.Instance, "_arrowEnabled"));
		Assert.False(Seat(c, stranger, 1));
		Assert.Contains(stranger, OnDock(c));
		// no limit: the one thrown back sits where no seated neighbour refuses him
		Assert.True(Seat(c, stranger, 5));
		Assert.True(Seat(c, friend, 1));
		Leave("MapInterstitial");

		UserData user = DataManager.Instance.CurrentUserData;
		// Only the three seated go on; the other 16 − 3 = 13 go to the Shelter Rock party and
		// count as left behind.
		Assert.Equal(new[] { a, friend, stranger }.Select(z => z.Data.id).OrderBy(id => id), user.currentParty.IDs.OrderBy(id => id));
		Assert.Equal(13, user.shelterRockParty.IDs.Count);
		ZMBLogData rejected = Logged(ZMBLogEventType.OBJECT_MOVE_REJECTED).Single();
		Assert.Equal("Mismatch_Grid1", rejected.eventData["reason"]);
		Assert.Equal(((int)ZMBLogLocation.PUZZLE_REJECTION_AREA).ToString(), rejected.eventData["location"]);
		ZMBLogData exit = Logged(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal(ZMBLogExitReason.SUCCESSFULLY_MOVED_SOME.ToString(), exit.eventData["reason"]);
		Assert.Equal("13", exit.eventData["leftBehindCount"]);
		AssertNoErrors();
	}

	[Fact]
	public void ASecondArrowPressDuringARejectionLeavesAtOnceAndTheRejectedOneIsLost() {
		FerryboatController c = Start(0);
		List<ZoombiniController> dock = OnDock(c);
		ZoombiniController a = dock.First(z => dock.Any(o => !Share(z.Data, o.Data)));
		ZoombiniController stranger = dock.First(z => !Share(a.Data, z.Data));
		Assert.True(Seat(c, a, 0));

		// The drag skips Seat's waits, so the arrow is pressed while the stranger's refusal next
		// to a is still running; one Step confirms that.
		Drag(stranger, Seats(c).GetSlotPosition(1));
		HUDController.Instance.OnArrow();
		Engine.Step();
		Assert.True(Field<bool>(c, "_rejectionInProgress"));
		Leave("MapInterstitial");

		UserData user = DataManager.Instance.CurrentUserData;
		Assert.Equal(new[] { a.Data.id }, user.currentParty.IDs);
		Assert.Contains(stranger.Data.id, user.shelterRockParty.IDs);
		// Everyone but a, the stranger among them: 16 − 1 = 15.
		Assert.Equal(15, user.shelterRockParty.IDs.Count);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	public void EachLevelShowsItsOwnBoatAndSeatsOnIt(int level) {
		FerryboatController c = Start(level, PuzzleMode.PRACTICE);
		List<BoatConfiguration> boats = Field<List<BoatConfiguration>>(c, "_boatConfigurations");
		// Four boat configurations, indices 0 to 3: only the one at the level's index is active,
		// and its destination group is the seats.
		Assert.Equal(Enumerable.Range(0, 4).Select(i => i == level), boats.Select(b => b.gameObject.activeSelf));
		Assert.Same(boats[level].destinationGroup, Seats(c));

		Assert.True(Seat(c, OnDock(c)[0], 0));
		// From practice the arrow leads to the Map scene, not MapInterstitial.
		Leave("Map");
		AssertNoErrors();
	}
}
