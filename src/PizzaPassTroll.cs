using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A troll of Pizza Pass (Arno; Willa and Shyler are kinds of it): the toppings it wants (its
/// PreferedEntree, dealt out by the controller), the entrees it was given, and the sequences of
/// its clip: its introduction, its reactions, taking an accepted entree back to its rock,
/// tossing a rejected one back to the Zoombinis' rock or into the pit, punching a Zoombini, and
/// eating. While it handles an entree it shows its own copy of it (_heldEntree) in its hands.
/// </summary>
public class PizzaPassTroll : EntityAnimationController {

	/// <summary>Set when the troll is given exactly the entree it wants, as the reactions are worked out.</summary>
	public bool hasCorrectPizza;
	/// <summary>Set once the troll's acceptance has played, so the Zoombinis go to the next troll's stand.</summary>
	public bool willHaveCorrectPizza;

	/// <summary>Clip labels of the reactions; each plays from the label to "&lt;label&gt;_end".</summary>
	[SerializeField]
	private List<string> _acceptClips;
	[SerializeField]
	private List<string> _rejectClips;
	[SerializeField]
	private List<string> _moreToppingClips;
	[SerializeField]
	private List<string> _repeatClips;
	/// <summary>The paths (iTweenPath names) a tossed entree flies along.</summary>
	[SerializeField]
	private string _tossToRockPath;
	[SerializeField]
	private string _tossToPitPath;
	[SerializeField]
	private PizzaPassEntreeViewSWF _heldEntree;

	private PizzaPassEntree _preferedEntree = new PizzaPassEntree();
	private List<PizzaPassEntree> _givenEntrees = new List<PizzaPassEntree>();

	public PizzaPassEntree PreferedEntree { get { return _preferedEntree; } }

	public int GetTotalToppingCount { get { return _preferedEntree.TotalToppingCount; } }

	/// <summary>An inactive troll is out of the puzzle: hidden, and not waited for.</summary>
	public bool Active {
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	protected override void Start() {
		base.Start();
		_heldEntree.gameObject.SetActive(false);
	}

	#region Toppings

	public void AddPizzaTopping(PizzaPass_PizzaToppings topping) {
		_preferedEntree.AddPizzaTopping(topping);
	}

	public void RemovePizzaTopping(PizzaPass_PizzaToppings topping) {
		_preferedEntree.RemovePizzaTopping(topping);
	}

	public void AddSundaeTopping(PizzaPass_SundaeToppings topping) {
		_preferedEntree.AddSundaeTopping(topping);
	}

	public void RemoveSundaeTopping(PizzaPass_SundaeToppings topping) {
		_preferedEntree.RemoveSundaeTopping(topping);
	}

	public bool HasPizzaTopping(PizzaPass_PizzaToppings topping) {
		return _preferedEntree.HasPizzaToppings(topping);
	}

	public bool HasSundaeTopping(PizzaPass_SundaeToppings topping) {
		return _preferedEntree.HasSundaeToppings(topping);
	}

	/// <summary>One of the toppings the troll wants, at random: a pizza flag, or a sundae flag negated.</summary>
	public int GetRandomLikedTopping() {
		List<int> liked = new List<int>();
		for(int flag = 1; flag <= (int)PizzaPass_PizzaToppings.CHEESE; flag *= 2) {
			if(HasPizzaTopping((PizzaPass_PizzaToppings)flag)) {
				liked.Add(flag);
			}
		}
		for(int flag = 1; flag <= (int)PizzaPass_SundaeToppings.FUDGE; flag *= 2) {
			if(HasSundaeTopping((PizzaPass_SundaeToppings)flag)) {
				liked.Add(-flag);
			}
		}
		return liked.GetRandomElement();
	}

	#endregion

	#region Entrees given

	public void GiveEntree(PizzaPassEntree entree) {
		_givenEntrees.Add(entree);
	}

	/// <summary>True when the troll was given an entree with the same toppings before.</summary>
	public bool IsThisEntreeRepeat(PizzaPassEntree entree) {
		return _givenEntrees.Exists(given => PizzaPassEntree.IsExactlyCorrect(given, entree));
	}

	/// <summary>The troll's copy shows the delivered entree, unless it already holds the one it accepted.</summary>
	public void SetCustomEntree(PizzaPassEntree entree) {
		if(!hasCorrectPizza) {
			_heldEntree.UpdateEntree(entree, true);
		}
	}

	#endregion

	#region Reactions

	public string GetRandomAccept() {
		return _acceptClips.GetRandomElement();
	}

	public string GetRandomReject() {
		return _rejectClips.GetRandomElement();
	}

	public string GetRandomMoreTopping() {
		return _moreToppingClips.GetRandomElement();
	}

	public string GetRandomRepeat() {
		return _repeatClips.GetRandomElement();
	}

	#endregion

	#region Sequences

	/// <summary>
	/// The troll introduces itself. The intros of the trolls before the last go on without holding
	/// the sequence, so all of them play together and the sequence goes on once the last has ended.
	/// </summary>
	public EventSequencer GetIntroSequence(bool isLast) {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		if(isLast) {
			seq.AddDataToQueue(ClipStep("intro"));
		} else {
			seq.AddDataToQueue(Step("Intro for " + name, () => GoToAndPlay("intro", "intro_end")));
		}
		return seq;
	}

	/// <summary>The troll takes the entree it accepted back to its rock, holding its own copy.</summary>
	public EventSequencer GetReturnToRockSequence(PizzaPassEntreeViewSWF entree) {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		seq.AddDataToQueue(Step("Take entree", () => Hold(entree, true)));
		seq.AddDataToQueue(ClipStep("returnToRock"));
		return seq;
	}

	/// <summary>The troll throws the entree back to the Zoombinis' rock, where it is cleared away; then onComplete.</summary>
	public EventSequencer GetTossEntreeToRockSequence(PizzaPassEntreeViewSWF entree, Action onComplete) {
		return GetTossSequence(entree, "tossToRock", _tossToRockPath, () => {
			Destroy(entree.gameObject);
			onComplete();
		});
	}

	/// <summary>The troll throws the entree into the pit, where it stays; then onComplete.</summary>
	public EventSequencer GetTossEntreeToPitSequence(PizzaPassEntreeViewSWF entree, Action onComplete) {
		return GetTossSequence(entree, "tossToPit", _tossToPitPath, onComplete);
	}

	private EventSequencer GetTossSequence(PizzaPassEntreeViewSWF entree, string clip, string path, Action onLanded) {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		seq.AddDataToQueue(Step("Take entree", () => Hold(entree, true)));
		seq.AddDataToQueue(ClipStep(clip));
		seq.AddDataToQueue(Step("Throw entree", () => {
			Hold(entree, false);
			entree.FollowPath(path, onLanded);
		}));
		return seq;
	}

	/// <summary>The troll punches; onHit runs as the punch lands (the clip's end).</summary>
	public EventSequencer GetPunchSequence(Action onHit) {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		EventSequence_PlayMovieClipRange punch = ClipStep("punch");
		punch.actionFrameName = punch.endFrameName;
		punch.actionToExecute = onHit;
		seq.AddDataToQueue(punch);
		return seq;
	}

	/// <summary>The troll eats the entree it holds.</summary>
	public EventSequencer GetEatSequence() {
		EventSequencer seq = EventSequencer.GetNewSequencer();
		seq.AddDataToQueue(ClipStep("eat"));
		seq.AddDataToQueue(Step("Entree eaten", () => _heldEntree.gameObject.SetActive(false)));
		return seq;
	}

	/// <summary>Shows the troll's own copy in place of the delivered entree (held), or the other way round.</summary>
	private void Hold(PizzaPassEntreeViewSWF entree, bool held) {
		entree.gameObject.SetActive(!held);
		_heldEntree.gameObject.SetActive(held);
	}

	private EventSequence_PlayMovieClipRange ClipStep(string label) {
		EventSequence_PlayMovieClipRange play = EventSequence_PlayMovieClipRange.GetNewPlayMovieClipRange();
		play.name = label + " for " + name;
		play.animationController = this;
		play.startFrameName = label;
		play.endFrameName = label + "_end";
		return play;
	}

	private static EventSequence_Action Step(string name, Action action) {
		EventSequence_Action step = EventSequence_Action.GetNewAction();
		step.name = name;
		step.actionToExecute = action;
		return step;
	}

	#endregion
}
