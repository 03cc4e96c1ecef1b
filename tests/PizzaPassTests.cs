using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PizzaPassTests : GameTest {

	[Fact]
	public void APartyServesArnoHisPizzaAndAllGoOnToTheNextStop() {
		PizzaPassController pc = Open(0);
		List<int> party = Dm.CurrentUserData.currentParty.IDs.ToList();

		Serve(pc, Trolls(pc)[0].PreferedEntree);
		LeaveByArrow();

		Assert.Equal("MapInterstitial", Engine.LoadedScenes.Last());
		Assert.Equal(party, Dm.CurrentUserData.currentParty.IDs.ToList());
		ZMBLogData start = LoggedEvents(ZMBLogEventType.PUZZLE_START).Last();
		Assert.Equal("16", start.eventData["numZoombinisEntering"]);
		Assert.Equal("ARNO_" + Trolls(pc)[0].PreferedEntree.ToDataArcadeString(), start.eventData["Data1"]);
		Assert.Equal(".", start.eventData["Data2"]);
		Assert.Single(LoggedEvents(ZMBLogEventType.DELIVER_PIZZA_ICE_CREAM));
		Assert.Equal("Arno", LoggedEvents(ZMBLogEventType.TROLL_ACCEPTS).Single().eventData["troll"]);
		Assert.Equal("SUCCESSFULLY_MOVED_ALL", LoggedEvents(ZMBLogEventType.PUZZLE_EXIT).Single().eventData["reason"]);
		AssertNoErrors();
	}

	// ---- rules ----

	/// <summary>
	/// Past the tries allowed (6 at level 0) each order no troll accepts costs the Zoombini at the
	/// machine; the lost ones go back to the camp's party when the rest pass.
	/// </summary>
	[Fact]
	public void OrdersPastTheLimitLoseAZoombiniEachAndTheLostGoBackToCamp() {
		PizzaPassController pc = Open(0);
		List<int> party = Dm.CurrentUserData.currentParty.IDs.ToList();
		PizzaPassEntree plain = new PizzaPassEntree();

		for(int i = 0; i < 6; i++) Serve(pc, plain);
		Assert.Empty(Lost(pc));
		Serve(pc, plain);
		Serve(pc, plain);
		Assert.Equal(2, Lost(pc).Count);

		Serve(pc, Trolls(pc)[0].PreferedEntree);
		LeaveByArrow();

		Assert.Equal(party.Except(Lost(pc)), Dm.CurrentUserData.currentParty.IDs);
		Assert.Equal(Lost(pc), Dm.CurrentUserData.creatorParty.IDs);
		Assert.Equal(new[] { "Incorrect_7", "Incorrect_8" }, LoggedEvents(ZMBLogEventType.ZOOMBINI_EJECTED).Select(e => e.eventData["reason"]));
		ZMBLogData exit = LoggedEvents(ZMBLogEventType.PUZZLE_EXIT).Single();
		Assert.Equal("SUCCESSFULLY_MOVED_SOME", exit.eventData["reason"]);
		Assert.Equal("2", exit.eventData["ejectedCount"]);
		AssertNoErrors();
	}

	/// <summary>
	/// A troll takes only exactly what it wants; the first troll short of toppings throws the entree
	/// back to the rock, and one that no troll is close to goes into the pit (thrown by the last troll
	/// still waiting). Each order that no
	/// troll takes is a try; once every troll is served, practice ends on the map.
	/// </summary>
	[Fact]
	public void ATrollTakesOnlyItsExactOrderAndTheOthersGoBackOrIntoThePit() {
		PizzaPassController pc = Open(2, PuzzleMode.PRACTICE);
		PizzaPassTroll arno = Trolls(pc)[0], willa = Trolls(pc)[1], shyler = Trolls(pc)[2];

		Serve(pc, willa.PreferedEntree);
		Assert.True(willa.hasCorrectPizza);
		Assert.False(arno.hasCorrectPizza);
		Assert.Equal(0, Tries(pc));

		Serve(pc, new PizzaPassEntree());
		Serve(pc, new PizzaPassEntree());
		Assert.Empty(LooseEntrees());
		Serve(pc, willa.PreferedEntree);
		Assert.Single(LooseEntrees(), e => e.transform.position == new Vector3(200f, -100f, 0f));
		Assert.Equal(3, Tries(pc));
		Assert.True(arno.IsThisEntreeRepeat(new PizzaPassEntree()));
		Engine.Run(0.3f);
		Assert.Equal(new[] { "Willa" }, LoggedEvents(ZMBLogEventType.TROLL_ACCEPTS).Select(e => e.eventData["troll"]));
		Assert.Equal(new[] { "Arno", "Shyler" }, LoggedEvents(ZMBLogEventType.TROLL_WANTS_MORE).Select(e => e.eventData["troll"]).Distinct());
		Assert.Equal(new[] { "188", "188", "191" }, LoggedEvents(ZMBLogEventType.TROLL_REJECTS_DELIVERY).Select(e => e.eventData["location"]));
		Assert.Equal("Shyler", LoggedEvents(ZMBLogEventType.TROLL_REJECTS_DELIVERY).Last().eventData["troll"]);
		Assert.Equal(new[] { "Arno", "Arno", "Shyler" }, LoggedEvents(ZMBLogEventType.TROLL_DISLIKES_SOMETHING).Select(e => e.eventData["troll"]));

		Serve(pc, arno.PreferedEntree);
		Assert.True(arno.hasCorrectPizza);
		Assert.False(ArrowEnabled());
		Serve(pc, shyler.PreferedEntree);
		LeaveByArrow();
		Assert.Equal("Map", Engine.LoadedScenes.Last());
		AssertNoErrors();
	}

	[Theory]
	[InlineData(0, 1, 5, 0, 6, 0)]
	[InlineData(1, 2, 4, 2, 7, 0)]
	[InlineData(2, 3, 5, 2, 7, 0)]
	[InlineData(3, 3, 5, 3, 7, 4)]
	public void EachLevelSetsItsTrollsToppingsTriesAndPit(int level, int trolls, int pizzas, int sundaes, int tries, int pitEntrees) {
		PizzaPassController pc = Open(level, PuzzleMode.PRACTICE);
		object machine = Wire.Get(pc, "_entreeMachineController");
		List<PizzaPassTroll> active = Trolls(pc).Where(t => t.Active).ToList();

		Assert.Equal(trolls, active.Count);
		Assert.Equal(pizzas, Shown(machine, "pizzaButtons"));
		Assert.Equal(sundaes, Shown(machine, "sundaeButtons"));
		Assert.Equal(tries, (int)Wire.Get(pc, "_triesBeforePenalty"));
		Assert.All(active, t => Assert.True(t.GetTotalToppingCount >= (level == 0 ? 2 : 1)));
		// No topping is wanted by two trolls.
		Assert.Equal(active.Sum(t => t.GetTotalToppingCount), active.Aggregate(0, (all, t) => all | t.PreferedEntree.pizzaToppingsFlags | t.PreferedEntree.sundaeToppingsFlags << 5).ToString("b").Count(c => c == '1'));
		// Level 3 starts with four entrees in the pit, each with a topping that no troll wants.
		string[] pit = ((PizzaPassEntreeMachineController)machine).PreviousEntrees.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(pitEntrees, pit.Length);
		Assert.All(pit, p => Assert.All(active, t => Assert.True(PizzaPassEntree.IsWrong(t.PreferedEntree, Entree(p)))));
		Engine.Run(0.3f);
		Assert.Equal(level == 3 ? string.Join(",", pit) : ".", LoggedEvents(ZMBLogEventType.PUZZLE_START).Last().eventData["Data4"]);
		AssertNoErrors();
	}

	// ---- helpers ----

	private static DataManager Dm { get { return DataManager.Instance; } }

	private static PizzaPassController Open(int level, PuzzleMode mode = PuzzleMode.JOURNEY) {
		return StartArea<PizzaPassController>(Module.PizzaPass, level, mode);
	}

	private static List<PizzaPassTroll> Trolls(PizzaPassController pc) { return (List<PizzaPassTroll>)Wire.Get(pc, "_trolls"); }

	private static List<int> Lost(PizzaPassController pc) { return (List<int>)Wire.Get(pc, "_lostZoombinis"); }

	private static int Tries(PizzaPassController pc) { return (int)Wire.Get(pc, "_currentTries"); }

	private static Button Submit(PizzaPassController pc) { return (Button)Wire.Get(Wire.Get(pc, "_entreeMachineController"), "submitButton"); }

	private static bool ArrowEnabled() { return (bool)Wire.Get(HUDController.Instance, "_arrowEnabled"); }

	private static int Shown(object machine, string toggles) {
		return ((ToggleExtended[])Wire.Get(machine, toggles)).Count(t => t.transform.parent.gameObject.activeSelf);
	}

	/// <summary>Entrees served and still out, other than those the trolls hold.</summary>
	private static List<PizzaPassEntreeViewSWF> LooseEntrees() {
		return Object.FindObjectsOfType<PizzaPassEntreeViewSWF>().Where(e => e.GetComponentInParent<PizzaPassTroll>() == null).ToList();
	}

	/// <summary>The entree of a data string (five pizza then three sundae flags).</summary>
	private static PizzaPassEntree Entree(string data) {
		PizzaPassEntree e = new PizzaPassEntree();
		for(int i = 0; i < 8; i++) {
			if(data[i] == '1' && i < 5) e.AddPizzaTopping((PizzaPass_PizzaToppings)(1 << i));
			if(data[i] == '1' && i >= 5) e.AddSundaeTopping((PizzaPass_SundaeToppings)(1 << (i - 5)));
		}
		return e;
	}

	/// <summary>Once the machine takes orders, clicks the entree's toppings and serves it, then waits for the next order or the end.</summary>
	private static void Serve(PizzaPassController pc, PizzaPassEntree entree) {
		Host.RunUntil(() => Submit(pc).interactable, 30f, "the machine");
		object machine = Wire.Get(pc, "_entreeMachineController");
		ToggleExtended[] pizza = (ToggleExtended[])Wire.Get(machine, "pizzaButtons");
		ToggleExtended[] sundae = (ToggleExtended[])Wire.Get(machine, "sundaeButtons");
		for(int i = 0; i < pizza.Length; i++) {
			if((entree.pizzaToppingsFlags & (1 << i)) != 0) pizza[i].OnPointerClick(null);
		}
		for(int i = 0; i < sundae.Length; i++) {
			if((entree.sundaeToppingsFlags & (1 << i)) != 0) sundae[i].OnPointerClick(null);
		}
		Submit(pc).onClick.Invoke();
		Host.RunUntil(() => Submit(pc).interactable || ArrowEnabled(), 30f, "the trolls' reactions");
	}

	private static void LeaveByArrow() {
		Host.RunUntil(ArrowEnabled, 30f, "the arrow");
		HUDController.Instance.OnArrow();
		Host.RunUntil(() => !Engine.LoadedScenes.Contains("PizzaPass") && !MainController.Instance.ModuleIsLoading, 30f, "the next scene");
	}
}
