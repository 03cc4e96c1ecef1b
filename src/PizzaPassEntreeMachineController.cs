/*
 * Turns the topping toggles into bit changes on one lazily created entree, refreshing the preview,
 * starting the submit flash and logging each change. Init must run first: it subscribes to
 * PizzaPassController's input toggle, hides and rewires the toggles, and binds submit. Submitting
 * disables submit, spawns a launched view through PizzaPassEntreeViewFactory, hands it to
 * PizzaPassController, logs the delivery, appends its string to the history that numbers instance
 * IDs, and turns the toggles off again. Update animates the submit highlight from the shouldFlash
 * and flashPingPong state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PizzaPassEntreeMachineController : MonoBehaviour {

  [SerializeField]
  ToggleExtended[] pizzaButtons;

  [SerializeField]
  ToggleExtended[] sundaeButtons;

  [SerializeField]
  Button submitButton;

  [SerializeField]
  Image submitButtonHighlight;

  Color submitButtonHighlightOn = new Color(1f, 1f, 1f, 1f);

  Color submitButtonHighlightOff = new Color(1f, 1f, 1f, 0f);

  [SerializeField]
  GameObject entreeViewSwfPrefab;

  [SerializeField]
  PizzaPassEntreeView entreeDisplay;

  [SerializeField]
  PizzaPassEntreeMachineAnimationController entreeMachineAnimation;

  [SerializeField]
  GameObject entreeLaunchPosition;

  int _generatedPizzaCount;

  [SerializeField]
  string[] _buttonSoundPaths;

  /// <summary>
  /// History of delivered and preexisting entree strings; counting the equal entries in it gives
  /// instance IDs.
  /// </summary>
  List<string> _previousEntrees = new List<string>();

  bool shouldFlash = false;

  float flashPingPong = 0.0f;

  /// <summary>
  /// True only inside ResetToggles, so the removal handlers it triggers change the entree without
  /// logging.
  /// </summary>
  bool _togglesAreResetting;

  PizzaPassEntree currentlyConfiguredEntree;

  public string PreviousEntrees {
    get {
      return string.Join(",", _previousEntrees.ToArray());
    }
  }

  public PizzaPassEntree CurrentlyConfiguredEntree {
    get
    {
      if (currentlyConfiguredEntree == null) {
        currentlyConfiguredEntree = new PizzaPassEntree();
      }
      return currentlyConfiguredEntree;
    }
  }

  public void Init() {
    PizzaPassController.Instance.OnInputToggle += HandleOnInputToggle;

    InitButtonHandlers();
    submitButtonHighlight.color = submitButtonHighlightOff;
  }

  void StartSubmitFlash() {
    shouldFlash = true;
  }

  void StopSubmitFlash() {
    shouldFlash = false;
  }

  void Update() {
    if ((shouldFlash || flashPingPong > 0) && submitButton.interactable) {
      // PingPong moves 0 to 1 and back over two seconds, so t runs from -0.1 to 0.9, and Lerp
      // clamps negative values to the off color; time 0.35 gives alpha 0.25. After flashing stops,
      // this branch keeps running while t is positive, so the pulse fades out.
      flashPingPong = Mathf.PingPong(Time.time, 1.0f) - 0.1f;
      submitButtonHighlight.color = Color.Lerp(submitButtonHighlightOff, submitButtonHighlightOn, flashPingPong);
    } else if (!shouldFlash && flashPingPong < 0) {
      // Once a fade ends below zero, resetting to 0 sends later frames to the off branch.
      flashPingPong = 0;
    } else {
      submitButtonHighlight.color = submitButtonHighlightOff;
    }
  }

  void HandleOnInputToggle(bool enabled) {
    submitButton.interactable = enabled;

    if (!enabled) {
      shouldFlash = false;
    }
  }

  void InitButtonHandlers() {
    for (int i = 0; i < pizzaButtons.Length; i++) {
      pizzaButtons[i].isOn = false;
      pizzaButtons[i].gameObject.transform.parent.gameObject.SetActive(false);
      // Declared inside the loop so each listener captures its own mask; capturing i would give
      // every listener the final loop value. Toggle 0 gets 1 and toggle 3 gets 8, matching the
      // entree's bit layout.
      int bitMask = (int)Mathf.Pow(2, i);
      // Listeners are cleared first so that calling Init again does not stack duplicate handlers;
      // the submit binding does the same by removing before adding.
      pizzaButtons[i].onValueChanged.RemoveAllListeners();
      pizzaButtons[i].onClicked.RemoveAllListeners();
      pizzaButtons[i].onValueChanged.AddListener((arg0) => OnEntreeMachinePizzaButtonClick(bitMask, arg0));
      pizzaButtons[i].onClicked.AddListener((a) => PlayRandomButtonSound());
    }

    for (int i = 0; i < sundaeButtons.Length; i++) {
      sundaeButtons[i].isOn = false;
      sundaeButtons[i].gameObject.transform.parent.gameObject.SetActive(false);
      int bitMask = (int)Mathf.Pow(2, i);
      sundaeButtons[i].onValueChanged.RemoveAllListeners();
      sundaeButtons[i].onClicked.RemoveAllListeners();
      sundaeButtons[i].onValueChanged.AddListener((arg0) => OnEntreeMachineSundaeButtonClick(bitMask, arg0));
      sundaeButtons[i].onClicked.AddListener((a) => PlayRandomButtonSound());
    }

    submitButton.onClick.RemoveListener(OnSubmitButtonClicked);
    submitButton.onClick.AddListener(OnSubmitButtonClicked);
    UpdateDisplay();
  }

  public void AddPizzaToppingButtons(int totalToppings) {
    // Shows the first totalToppings toggles by activating their parents; a count above the array
    // length throws.
    for (int i = 0; i < totalToppings; i++) {
      pizzaButtons[i].gameObject.transform.parent.gameObject.SetActive(true);
    }
  }

  public void AddSundaeToppingButtons(int totalToppings) {
    // A value of -1, like any value of zero or below, leaves every sundae toggle hidden.
    if (totalToppings == -1) {
      return;
    }
    for (int i = 0; i < totalToppings; i++) {
      sundaeButtons[i].gameObject.transform.parent.gameObject.SetActive(true);
    }
  }

  public void OnEntreeMachinePizzaButtonClick(int topping, bool add) {
    ZMBLogData data = new ZMBLogData(ZMBLogEventType.SELECT_PIZZA_TOPPING);
    // Read before the change, so previousObjectID describes the entree as it was.
    string previousObjectID = CurrentlyConfiguredEntree.ToDataArcadeString();
    data.eventData["previousObjectID"] = previousObjectID;
    // An instance ID is the number of earlier matching entrees plus one, so a string delivered
    // twice before gets "3".
    data.eventData["previousInstanceID"] = (GetInstanceIDOfEntree(previousObjectID) + 1).ToString();
    if (add) {
      CurrentlyConfiguredEntree.AddPizzaTopping((PizzaPass_PizzaToppings)topping);
    } else {
      // The same event object is retyped for removals, keeping the previous-state fields already
      // filled in.
      data.eventType = ZMBLogEventType.REMOVE_PIZZA_TOPPING;
      CurrentlyConfiguredEntree.RemovePizzaTopping((PizzaPass_PizzaToppings)topping);
    }
    UpdateDisplay();
    StartSubmitFlash();

    if (!_togglesAreResetting) {
      string objectID = CurrentlyConfiguredEntree.ToDataArcadeString();
      data.eventData["objectID"] = objectID;
      data.eventData["instanceID"] = (GetInstanceIDOfEntree(objectID) + 1).ToString();
      data.eventData["previousLocation"] = ((int)ZMBLogLocation.PIZZA_MACHINE).ToString();
      data.eventData["location"] = ((int)ZMBLogLocation.PIZZA_MACHINE).ToString();
      data.eventData["topping"] = ((PizzaPass_PizzaToppings)topping).ToString();
      MainController.Instance.DataArcadeLog(data);
    }
  }

  public void OnEntreeMachineSundaeButtonClick(int topping, bool add) {
    ZMBLogData data = new ZMBLogData(ZMBLogEventType.SELECT_ICE_CREAM_TOPPING);
    string previousObjectID = CurrentlyConfiguredEntree.ToDataArcadeString();
    data.eventData["previousObjectID"] = previousObjectID;
    data.eventData["previousInstanceID"] = (GetInstanceIDOfEntree(previousObjectID) + 1).ToString();
    if (add) {
      CurrentlyConfiguredEntree.AddSundaeTopping((PizzaPass_SundaeToppings)topping);
    } else {
      data.eventType = ZMBLogEventType.REMOVE_ICE_CREAM_TOPPING;
      CurrentlyConfiguredEntree.RemoveSundaeTopping((PizzaPass_SundaeToppings)topping);
    }
    UpdateDisplay();
    StartSubmitFlash();

    if (!_togglesAreResetting) {
      string objectID = CurrentlyConfiguredEntree.ToDataArcadeString();
      data.eventData["objectID"] = objectID;
      data.eventData["instanceID"] = (GetInstanceIDOfEntree(objectID) + 1).ToString();
      data.eventData["previousLocation"] = ((int)ZMBLogLocation.PIZZA_MACHINE).ToString();
      data.eventData["location"] = ((int)ZMBLogLocation.PIZZA_MACHINE).ToString();
      data.eventData["topping"] = ((PizzaPass_SundaeToppings)topping).ToString();
      MainController.Instance.DataArcadeLog(data);
    }
  }

  void OnSubmitButtonClicked() {
    // Submit is disabled first and the flash flag is cleared; only a later input-toggle event
    // enables submit again.
    HandleOnInputToggle(false);
    entreeMachineAnimation.LaunchPizza();
    PizzaPassEntreeViewSWF entree = PizzaPassEntreeViewFactory.GenerateEntreeView(CurrentlyConfiguredEntree, true);
    entree._sortingLayerName = "Foreground";
    // Each launch draws one step above the last: the first gets order 1 and the next gets 2.
    entree._orderInLayer = ++_generatedPizzaCount;
    entree.UpdateLayerSorting();
    entree.transform.position = entreeLaunchPosition.transform.position;
    PizzaPassController.Instance.TriggerEntreeDelivery(entree);

    StopSubmitFlash();

    // Read before ResetToggles, so the logged and recorded string is the delivered configuration.
    // The spawned view already holds its own copy of the flags, so clearing the toggles afterwards
    // leaves it unchanged.
    string previousObjectID = CurrentlyConfiguredEntree.ToDataArcadeString();
    ZMBLogData data = new ZMBLogData(ZMBLogEventType.DELIVER_PIZZA_ICE_CREAM);
    data.eventData["objectID"] = previousObjectID;
    data.eventData["instanceID"] = (GetInstanceIDOfEntree(previousObjectID) + 1).ToString();
    data.eventData["location"] = ((int)ZMBLogLocation.MEAL_DELIVERY).ToString();
    MainController.Instance.DataArcadeLog(data);
    // Added after logging, so this delivery's instance ID counts only earlier deliveries.
    _previousEntrees.Add(previousObjectID);

    ResetToggles();
  }

  public int GetInstanceIDOfEntree(string entreeString) {
    // Counts exact string matches; an unseen entree gives 0, which callers turn into 1.
    List<string> list = _previousEntrees.FindAll(s => s.Equals(entreeString));
    return list.Count;
  }

  public void AddPreexistingPitEntree(string entreeString) {
    // Seeds the history so that entrees already present count toward later instance IDs.
    _previousEntrees.Add(entreeString);
  }

  /// <summary>
  /// Turning the toggles off can run the removal handlers through onValueChanged, clearing bits on
  /// the same entree object rather than creating a new one; the flag keeps those calls from being
  /// logged.
  /// </summary>
  void ResetToggles() {
    _togglesAreResetting = true;
    for (int i = 0; i < pizzaButtons.Length; i++) {
      pizzaButtons[i].isOn = false;
    }

    for (int i = 0; i < sundaeButtons.Length; i++) {
      sundaeButtons[i].isOn = false;
    }
    UpdateDisplay();
    _togglesAreResetting = false;
  }

  void UpdateDisplay() {
    entreeDisplay.UpdateEntree(CurrentlyConfiguredEntree);
  }

  void PlayRandomButtonSound() {
    // The integer upper bound is exclusive, so any index in the array can be picked.
    int index = UnityEngine.Random.Range(0, _buttonSoundPaths.Length);
    SecondaryAudioController.PlayResource(_buttonSoundPaths[index]);
  }
}
