using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RestCampTests : PathTest {

	/// <summary>Starts with a party of partySize at the last puzzle of the path to the camp and sends it on there.</summary>
	private static RestStopController ArriveAtCamp(Module lastPuzzle, string camp, int partySize = 16) {
		StandInPuzzles();
		StartArea<StandInPuzzle>(lastPuzzle, partySize: partySize);
		MainController.Instance.OnSkipButton();
		RestStopController rs = WaitForScene<RestStopController>(camp);
		Engine.Run(5f);
		return rs;
	}

	private static T Field<T>(object o, string name) { return (T)Wire.Get(o, name); }

	/// <summary>Drags the Zoombini onto the spot, as a player does.</summary>
	private static void Drag(ZoombiniController zc, MonoBehaviour spot) {
		zc.SendMessage("OnMouseDown");
		Input.mousePosition = spot.transform.position;
		zc.SendMessage("OnMouseDrag");
		zc.SendMessage("OnMouseUp");
	}

	private static CubbySpotMarker Cubby(RestStopController camp, int col, int row) {
		return camp.GetComponentsInChildren<CubbySpotMarker>().First(m => m.col == col && m.row == row);
	}

	private static ZoombiniController Shown(int id) {
		return Object.FindObjectsOfType<ZoombiniController>().First(z => z.Data.id == id);
	}

	[Fact]
	public void ArrivalsJoinTheWaitingOnesAndAPartyChosenFromTheCubbiesLeavesByAPath() {
		StandInPuzzles();
		StartArea<StandInPuzzle>(Module.PizzaPass);
		List<int> waiting = Dm.SaveZoombinisFromCreator(Zoombini.GenerateRandomSet(3));
		User.creatorParty = new TravelParty();
		Dm.UpdateTravelPartyFromCamp(Module.ShelterRock, waiting);
		MainController.Instance.OnSkipButton();
		RestStopController camp = WaitForScene<RestStopController>("ShelterRock");
		Engine.Run(5f);

		DestinationGroup ground = Field<DestinationGroup>(camp, "_groundDestinationGroup");
		Assert.Equal(16, ground.CountFilledSlots());
		Assert.Equal(waiting, User.shelterRockCubbies.GetAllZoombiniIds());
		ZoombiniController stays = (ZoombiniController)ground.GetControllerAtIndex(0);
		Drag(stays, Cubby(camp, 5, 0));
		Drag(Shown(waiting[0]), ground.SlotAtIndex(0).marker.GetComponent<GroundSpotMarker>());
		CubbyController cubbies = Field<CubbyController>(camp, "_cubbyController");
		Field<Button>(cubbies, "_columnRight").onClick.Invoke();
		Engine.Run(0.5f);

		ContinueGame("Tester");
		camp = WaitForScene<RestStopController>("ShelterRock");
		Assert.Equal(0, User.shelterRockState.scrollPosition);
		Assert.Equal(new[] { waiting[1], waiting[2], stays.Data.id }, User.shelterRockCubbies.GetAllZoombiniIds());
		Assert.Contains(waiting[0], User.shelterRockParty.IDs);
		Button upper = Field<Button>(camp, "_upperPath");
		Assert.True(upper.interactable);
		upper.onClick.Invoke();
		WaitForScene<MapInterstitialController>("MapInterstitial");
		WaitForScene<StandInPuzzle>("Ferryboat");
		Assert.Contains(waiting[0], User.currentParty.IDs);
		Assert.Equal(0, User.shelterRockParty.CountParty());
		AssertNoErrors();
	}
}
