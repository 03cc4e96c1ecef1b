/*
 * Runs the island screen where the player builds creatures one part at a time (hair, eyes, nose,
 * feet), sends them into a waiting group, and finally ships the group off. Start either loads the
 * current user's waiting group straight away or first shows user management and resumes through
 * DelayedStart once a user is chosen. Part pickers, the name button, the arrow buttons and the
 * dice buttons edit the shared _currentZoombiniData. Each spawn passes through CreateZoombini,
 * then AddCreationToGrid, then UpdateUIElements, which enables or disables buttons from the group
 * count. Drag, drop and walk events from each spawned controller feed back into the grid, the
 * walking counter and the save path. Most user actions also send a log record through
 * MainController.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controller for the island scene. The part being edited lives in _currentZoombiniData, the
/// spawned creatures live in _destinationGroup, and the group cap is MAX_GROUP_SIZE.
/// </summary>
public class CreatorController : ModuleControllerBase
{
	[SerializeField] private AttributeGroup _hairGroup;
	[SerializeField] private AttributeGroup _eyesGroup;
	[SerializeField] private AttributeGroup _noseGroup;
	[SerializeField] private AttributeGroup _feetGroup;

	[SerializeField] private Image _hair;
	[SerializeField] private Image _eyes;
	[SerializeField] private Image _nose;
	[SerializeField] private Image _feet;
	[SerializeField] private Text _name;
	
	/// <summary>
	/// The creature in the editor. Each part is -1 while unset; otherwise it is an index into
	/// PartMap's parts of that type.
	/// </summary>
	private Zoombini _currentZoombiniData;
	
	[SerializeField] private Button _arrowButton;
	[SerializeField] private Button _cannotCreateButton;
	[SerializeField] private Button _nameButton;
	
	[SerializeField] private Button _randomAllButton;
	[SerializeField] private Image _randomAllActiveIcon;
	[SerializeField] private Image _randomAllInactiveIcon;

	// at most 16, fewer if fewer are left at this site
	private int MAX_GROUP_SIZE = 16;
	
	// we need to keep track of these in case they exit while deciding
	private List<Zoombini> _pendingRandomZoombinis;
	/// <summary>
	/// The group the user had already left waiting on the island, read from DataManager once a user
	/// is known and put on the grid at startup.
	/// </summary>
	private List<Zoombini> _previousWaitingZoombinis;
	
	[SerializeField] private ZoombiniPool _zoombiniPool;
	
	[SerializeField] private GameObject _spawnPoint;
	[SerializeField] private GameObject _caveDoor;
	
	[SerializeField] private DestinationGroup _destinationGroup;
	
	/// <summary>
	/// Number of spawned creatures currently walking. Dragging is off while it is above zero.
	/// </summary>
	private int _walkingCount;
	/// <summary>
	/// Set by the first HUD arrow press. While it is set, the end of all walking no longer turns
	/// dragging back on.
	/// </summary>
	private bool _arrowPressed;

	[SerializeField] private DestinationGroup _boatDestination;
	
	private DataManager _dm;

	private DialogBoxController _creatorDialog;

	private UserManagementController _umc;
	/// <summary>
	/// Tells PostStart whether to log arrival; when no user is loaded yet, DelayedStart logs it
	/// instead.
	/// </summary>
	private bool _isLoggedIn;

	private void Start()
	{
		// Everything below, including event subscriptions, only happens when CheckForMainScene
		// passes.
		if (CheckForMainScene()) {
			// info
			_dm = DataManager.Instance;
			
			// show HUD arrow
			HUDController.Instance.EnableArrow(false);
			HUDController.Instance.onArrowButton += OnHUDArrow;
			HUDController.Instance.onMapButton += OnMapButton;
			
			// init all attribute groups
			_hairGroup.InitWithImages(SingletonBehavior<PartMap>.Instance.GetAllPartsOfType(ZoombiniAttributes.HAIR), -7f);
			// Each picker is filled with every part of its type and reports the chosen index back
			// through its handler. The float is passed as it stands.
			_hairGroup.attributeChanged += OnHairChanged;
			
			_eyesGroup.InitWithImages(SingletonBehavior<PartMap>.Instance.GetAllPartsOfType(ZoombiniAttributes.EYES), 0f);
			_eyesGroup.attributeChanged += OnEyesChanged;

			_noseGroup.InitWithImages(SingletonBehavior<PartMap>.Instance.GetAllPartsOfType(ZoombiniAttributes.NOSE), 0f);
			_noseGroup.attributeChanged += OnNoseChanged;

			_feetGroup.InitWithImages(SingletonBehavior<PartMap>.Instance.GetAllPartsOfType(ZoombiniAttributes.FEET), 9f);
			_feetGroup.attributeChanged += OnFeetChanged;

			// initial Zoombini
			ResetCreation();

			// With a user already loaded this branch does the same work as DelayedStart, except
			// that the arrival log and the intro animation are left to PostStart.
			if (_dm.CurrentUserData != null)
			{
				_isLoggedIn = true;

				int dummy = 0;
				List<ZMBLogData> dummy2 = new List<ZMBLogData>();
				// Only the returned list is used; both out values are discarded.
				_previousWaitingZoombinis = _dm.GetZoombinisForNonPuzzle(Module.ZoombiniIsle, false, out dummy, out dummy2);
				// The group cap is the smaller of 16 and the creatures the user still has at this
				// site, e.g. 10 left gives a cap of 10.
				MAX_GROUP_SIZE = Mathf.Min(16, _dm.CurrentUserData.CountZoombinisAtSite(Module.ZoombiniIsle));

				AddPreviousZoombinisToGrid();

				PlayMusic();
			}
			else
			{
				ShowUserManagement();
			}
		}
	}

	private void ShowUserManagement()
	{
		// If any user names are saved the panel asks to load one; otherwise it asks to create one.
		UserManagementMode mode = _dm.GetUserNames().Count > 0 ? UserManagementMode.LOAD_REQUIRED : UserManagementMode.SAVE_REQUIRED;
		_umc = HUDController.Instance.ShowUserManagement(mode);
		_umc.newUserCreated += OnNewUserCreated;
		_umc.userSelected += OnUserSelected;
		_umc.userDeleted += OnUserDeleted;
		_umc.viewIntro += OnViewIntro;
		_umc.practiceUserSelected += OnPracticeUserSelected;
	}

	/// <summary>
	/// Plays the front-facing animation for anyone already on the grid before the base start
	/// sequence runs. Arrival is logged afterwards only when a user was loaded at Start.
	/// </summary>
	protected override IEnumerator PostStart()
	{
		// animate in only this case
		foreach (ZoombiniController zc in _destinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		yield return StartCoroutine(base.PostStart());

		if (_isLoggedIn)
		{
			LogArrival();
		}
	}

	/// <summary>
	/// Resumes startup after the user-management panel produces a user. It repeats the logged-in
	/// branch of Start, then does what PostStart would have done: animates occupants, starts sound
	/// and logs arrival.
	/// </summary>
	private void DelayedStart()
	{
		_isLoggedIn = true;

		int dummy = 0;
		List<ZMBLogData> dummy2 = new List<ZMBLogData>();
		_previousWaitingZoombinis = _dm.GetZoombinisForNonPuzzle(Module.ZoombiniIsle, false, out dummy, out dummy2);
		MAX_GROUP_SIZE = Mathf.Min(16, _dm.CurrentUserData.CountZoombinisAtSite(Module.ZoombiniIsle));

		AddPreviousZoombinisToGrid();

		foreach (ZoombiniController zc in _destinationGroup.Occupants)
		{
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
		
		PlayMusic();
		// The isle loaded before a user was chosen, so its loop starts now, as its music does.
		AmbientSoundController.Instance.BeginForModule(Module.ZoombiniIsle);

		LogArrival();
	}

	private void LogArrival()
	{
		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.PUZZLE_START, null);
		// Logs how many cohorts have already left this site.
		zld.eventData["numCohortsDeparted"] = _dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	private void OnDestroy()
	{
		_hairGroup.attributeChanged -= OnHairChanged;
		_eyesGroup.attributeChanged -= OnEyesChanged;
		_noseGroup.attributeChanged -= OnNoseChanged;
		_feetGroup.attributeChanged -= OnFeetChanged;
		
		if (HUDController.Instance != null)
		{
			HUDController.Instance.onArrowButton -= OnHUDArrow;
			HUDController.Instance.onMapButton -= OnMapButton;
		}

		// cleanup
		StopCoroutine("SpawnZoombini");
		StopCoroutine("SpawnRandomZoombinisOverTime");
		
		// copy
		List<MultipartBodyController> occupantCopy = _destinationGroup.Occupants;
		List<ZoombiniController> pendingRemovals = new List<ZoombiniController>();
		for (int i = 0; i < occupantCopy.Count; i++)
		{
			pendingRemovals.Add(occupantCopy[i] as ZoombiniController);
		}

		foreach (ZoombiniController zc in pendingRemovals)
		{
			if (zc != null)
			{
				zc.zoombiniPickedUp -= OnZoombiniPickedUp;
				zc.zoombiniDropped -= OnZoombiniDropped;
				zc.zoombiniWalking -= OnZoombiniWalking;
			}
		}
		
		if (_umc != null)
		{
			_umc.newUserCreated -= OnNewUserCreated;
			_umc.userSelected -= OnUserSelected;
			_umc.userDeleted -= OnUserDeleted;
			_umc.viewIntro -= OnViewIntro;
			_umc.practiceUserSelected -= OnPracticeUserSelected;
		}
	}

	/// <summary>
	/// A new user has no saved waiting group, so the island continues right here.
	/// </summary>
	private void OnNewUserCreated()
	{
		HUDController.Instance.HideUserManagement();
		LogSessionStart();
		DelayedStart();
	}

	private void OnPracticeUserSelected()
	{
		HUDController.Instance.HideUserManagement();
		_dm.CurrentPuzzleMode = PuzzleMode.PRACTICE;
		LogSessionStart();
		MainController.Instance.LoadModule(Module.Map);
	}

	/// <summary>
	/// A returning user resumes at whatever module DataManager reports: the island continues in
	/// place, and any other module is loaded.
	/// </summary>
	private void OnUserSelected()
	{
		HUDController.Instance.HideUserManagement();
		LogSessionStart();
		Module module = _dm.GetStartupModuleForCurrentUser();
		
		if (module == Module.ZoombiniIsle)
			DelayedStart();
		else
			MainController.Instance.LoadModule(module);
	}

	private void OnUserDeleted(string deletedName)
	{
	}

	private void OnViewIntro() // also gets called if newly created user
	{
		_dm.moduleAfterIntro = Module.ZoombiniIsle;
		MainController.Instance.PlayIntro();
	}
	
	// don't log here because we don't know the target module (don't care about fetch anyway)
	private void OnDataArcadeLogin()
	{
	}

	private void OnFetchSuccess(string userdata)
	{
	}

	private void OnFetchFailure(string reason = "")
	{
	}

	private void LogSessionStart()
	{
		// start session
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		// Practice mode is logged as the string "1", any other mode as "0".
		eventData["practiceMode"] = (_dm.CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE) ? "1" : "0";
		MainController.Instance.DataArcadeLog(ZMBLogEventType.GAME_SESSION_START, eventData);
	}

	private void PlayMusic()
	{
		MusicController.Instance.PlayMusic("audio/music/ZoombiniIsle");
	}

	/// <summary>
	/// Captures the creature's state before a change. Each attribute handler calls this first and
	/// only then writes the new value, so "previous" fields describe the old appearance.
	/// </summary>
	private ZMBLogData StartAttributeChangeData(ZMBLogEventType type)
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["previousObjectID"] = _currentZoombiniData.ToDataArcadeString();
		// instanceID is 1 for a creature not yet on the grid and 2 when a matching one already is
		// (see CountDuplicates).
		eventData["previousInstanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();
		eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		
		ZMBLogData newZLD = new ZMBLogData(type, eventData);
		return newZLD;
	}

	/// <summary>
	/// Called by the hair picker. The pattern is the same for eyes, nose and feet: log the old
	/// state, store the index, redraw, play a sound, then log the new state.
	/// </summary>
	public void OnHairChanged(int newValue)
	{
		ZMBLogData zld = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);

		_currentZoombiniData.hair = newValue;
		RedrawCreation(false);

		// -1 means the part was cleared, and it gets a different sound from a selection.
		if (newValue == -1)
		{
			MainController.Instance.PlayUI_SFX("SNRUNS");
		}
		else
		{
			MainController.Instance.PlayUI_SFX("ROCbutton1");
		}
		
		// finish data log
		zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["instanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();
		zld.eventData["attributeType"] = "Hair";
		// Logged values are shifted by one, so a cleared part logs "0" and the first part logs
		// "1".
		zld.eventData["attributeValue"] = (newValue + 1).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	public void OnEyesChanged(int newValue)
	{
		ZMBLogData zld = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);

		_currentZoombiniData.eyes = newValue;
		RedrawCreation(false);

		if (newValue == -1)
		{
			MainController.Instance.PlayUI_SFX("SNRUNS");
		}
		else
		{
			MainController.Instance.PlayUI_SFX("ROCbutton1");
		}
		
		// finish data log
		zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["instanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();
		zld.eventData["attributeType"] = "Eyes";
		zld.eventData["attributeValue"] = (newValue + 1).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	public void OnNoseChanged(int newValue)
	{
		ZMBLogData zld = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);

		_currentZoombiniData.nose = newValue;
		RedrawCreation(false);

		if (newValue == -1)
		{
			MainController.Instance.PlayUI_SFX("SNRUNS");
		}
		else
		{
			MainController.Instance.PlayUI_SFX("ROCbutton1");
		}
		
		// finish data log
		zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["instanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();
		zld.eventData["attributeType"] = "Nose";
		zld.eventData["attributeValue"] = (newValue + 1).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	public void OnFeetChanged(int newValue)
	{
		ZMBLogData zld = StartAttributeChangeData(ZMBLogEventType.SELECT_ZOOMBINI_ATTRIBUTE);
		
		_currentZoombiniData.feet = newValue;
		RedrawCreation(false);

		if (newValue == -1)
		{
			MainController.Instance.PlayUI_SFX("SNRUNS");
		}
		else
		{
			MainController.Instance.PlayUI_SFX("ROCbutton1");
		}
		
		// finish data log
		zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["instanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();
		zld.eventData["attributeType"] = "Feet";
		zld.eventData["attributeValue"] = (newValue + 1).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	/// <summary>
	/// Hides each part image whose index is -1 and otherwise loads its sprite from PartMap. Unless
	/// skipUpdateUI is set, it then recomputes button states.
	/// </summary>
	private void RedrawCreation(bool skipUpdateUI = false)
	{
		if (_currentZoombiniData.hair > -1)
		{
			_hair.gameObject.SetActive(true);
			_hair.sprite = SingletonBehavior<PartMap>.Instance.GetPart(ZoombiniAttributes.HAIR, _currentZoombiniData.hair);
		}
		else
		{
			_hair.gameObject.SetActive(false);
		}

		if (_currentZoombiniData.eyes > -1)
		{
			_eyes.gameObject.SetActive(true);
			_eyes.sprite = SingletonBehavior<PartMap>.Instance.GetPart(ZoombiniAttributes.EYES, _currentZoombiniData.eyes);
		}
		else
		{
			_eyes.gameObject.SetActive(false);
		}

		if (_currentZoombiniData.nose > -1)
		{
			_nose.gameObject.SetActive(true);
			_nose.sprite = SingletonBehavior<PartMap>.Instance.GetPart(ZoombiniAttributes.NOSE, _currentZoombiniData.nose);
		}
		else
		{
			_nose.gameObject.SetActive(false);
		}

		if (_currentZoombiniData.feet > -1)
		{
			_feet.gameObject.SetActive(true);
			_feet.sprite = SingletonBehavior<PartMap>.Instance.GetPart(ZoombiniAttributes.FEET, _currentZoombiniData.feet);
		}
		else
		{
			_feet.gameObject.SetActive(false);
		}

		if (!skipUpdateUI)
		{
			UpdateUIElements();
		}
	}

	public void OnNameClick()
	{
		// Rerolls the name, avoiding names already used on the grid.
		_currentZoombiniData.name_id = GetRandomUntakenName();
		UpdateNameDisplay(true);
		MainController.Instance.PlayUI_SFX("ROCbutton1");
	}

	/// <summary>
	/// Collects the name_id of every grid occupant and hands that list to the name table as
	/// exclusions. Creatures not yet added to the grid are not in it.
	/// </summary>
	private int GetRandomUntakenName()
	{
		List<MultipartBodyController> occupants = _destinationGroup.Occupants;
		List<int> takenNameIndexes = new List<int>();
		
		foreach (MultipartBodyController zc in occupants)
		{
			takenNameIndexes.Add(zc.Data.name_id);
		}

		int random = _dm.names.GetRandomIndex(takenNameIndexes);
		return random;
	}

	/// <summary>
	/// The name and name button are shown only while the creature can be sent. UpdateUIElements
	/// decides which way is called.
	/// </summary>
	private void UpdateNameDisplay(bool show)
	{
		if (show)
		{
			// name index
			_name.text = _dm.names.GetNameByIndex(_currentZoombiniData.name_id);
			_nameButton.interactable = true;
		}
		else
		{
			_name.text = string.Empty;
			_nameButton.interactable = false;
		}
	}

	/// <summary>
	/// Sends the edited creature to the group. The button is disabled at once because the creature
	/// reaches the grid only after SpawnZoombini's 0.1 second wait, and UpdateUIElements re-enables
	/// it after that.
	/// </summary>
	public void OnArrowClick()
	{
		// disable current clicking
		_arrowButton.interactable = false;
		_cannotCreateButton.gameObject.SetActive(false);

		// create from current settings
		Zoombini newZoombini = new Zoombini();
		newZoombini.hair = _currentZoombiniData.hair;
		newZoombini.eyes = _currentZoombiniData.eyes;
		newZoombini.nose = _currentZoombiniData.nose;
		newZoombini.feet = _currentZoombiniData.feet;
		newZoombini.name_id = _currentZoombiniData.name_id;
		newZoombini.Cohort_Module = Module.ZoombiniIsle;
		// New creatures join the next cohort: with 3 cohorts departed, the number is 4.
		newZoombini.Cohort_Number = _dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false) + 1;

		// create outside of grid
		StartCoroutine(SpawnZoombini(newZoombini));

		_currentZoombiniData.name_id = GetRandomUntakenName();
		
		// UI refresh is skipped here; AddCreationToGrid refreshes it after the spawn delay, and
		// the name stays hidden until then.
		RedrawCreation(true);
		UpdateNameDisplay(false);
		MainController.Instance.PlayUI_SFX("ROCoutEcho");

		// log
		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.SPAWN_ZOOMBINI, null);
		zld.eventData["objectID"] = newZoombini.ToDataArcadeString();
		zld.eventData["instanceID"] = "1";
		zld.eventData["cohortID"] = newZoombini.GetCohortID();
		zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE_CAVE_DOOR).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	/// <summary>
	/// Explains why sending is blocked, but only for a complete creature. Party duplication is
	/// checked first and takes precedence over the per-user creation limit.
	/// </summary>
	public void OnCannotCreateArrowClick()
	{
		if (_currentZoombiniData.IsComplete())
		{
			string message = string.Empty;
			// The event type starts as the not-unique rejection and is switched only when the
			// limit check fails.
			ZMBLogData zld = new ZMBLogData(ZMBLogEventType.REJECTED_NOT_UNIQUE, null);
			zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();

			if (!_destinationGroup.IsZoombiniUnique(_currentZoombiniData))
			{
				message = _dm.GetGameString("Creator_Unique_Party");
			}
			else if (!_dm.CurrentUserData.createdZoombinis.CanMakeZoombini(Zoombini.EncodeAppearance(_currentZoombiniData)))
			{
				message = _dm.GetGameString("Creator_No_More_Than_Two");
				zld.eventType = ZMBLogEventType.REJECTED_TOO_MANY;
			}

			// When neither check fails, for example because the group is full, no dialog is shown
			// and nothing is logged.
			if (message != string.Empty)
			{
				// show dialog if local reasons
				List<string> buttons = new List<string>();
				buttons.Add(_dm.GetGameString("Creator_Dialog_Confirm"));

				_creatorDialog = HUDController.Instance.ShowDialog(message, buttons);
				_creatorDialog.dialogBoxButtonEvent += OnDialogDismiss;
				MainController.Instance.DataArcadeLog(zld);
			}
		}
	}

	/// <summary>
	/// Unsubscribes before hiding so the dialog's event does not keep calling this handler.
	/// </summary>
	private void OnDialogDismiss(int buttonIndex)
	{
		_creatorDialog.dialogBoxButtonEvent -= OnDialogDismiss;
		HUDController.Instance.HideDialog();
	}

	public void OnRandomClick()
	{
		// log
		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.ROLL_DICE_ONE_ZOOMBINI, null);
		zld.eventData["previousObjectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["previousInstanceID"] = (CountDuplicates(_currentZoombiniData) + 1).ToString();

		// create random and sync
		_currentZoombiniData = Zoombini.GenerateRandomSet(1, _destinationGroup.GetDataForAll())[0];
		
		// sync
		_hairGroup.CurrentSelection = _currentZoombiniData.hair;
		_noseGroup.CurrentSelection = _currentZoombiniData.nose;
		_eyesGroup.CurrentSelection = _currentZoombiniData.eyes;
		_feetGroup.CurrentSelection = _currentZoombiniData.feet;
		_currentZoombiniData.name_id = GetRandomUntakenName();

		RedrawCreation(false);

		MainController.Instance.PlayUI_SFX("SNRDICE");

		zld.eventData["objectID"] = _currentZoombiniData.ToDataArcadeString();
		zld.eventData["instanceID"] = "1";
		zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		MainController.Instance.DataArcadeLog(zld);
	}

	/// <summary>
	/// Fills every open slot with random creatures. With a cap of 16 and 5 on the grid, 11 are
	/// generated and spawned one at a time by SpawnRandomZoombinisOverTime.
	/// </summary>
	public void OnRandomAllClick()
	{
		List<Zoombini> occupants = _destinationGroup.GetDataForAll();
		int availableSlots = MAX_GROUP_SIZE - occupants.Count;
		
		if (availableSlots > 0)
		{
			// The pending list is counted by UpdateUIElements and SaveCurrentSet before these
			// creatures reach the grid.
			_pendingRandomZoombinis = Zoombini.GenerateRandomSet(availableSlots, occupants);
			MainController.Instance.PlayUI_SFX("SNRDICE");
			StartCoroutine(SpawnRandomZoombinisOverTime());
		}
		
		// log
		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.ROLL_DICE_ALL_ZOOMBINIS, null);
		MainController.Instance.DataArcadeLog(zld);
	}

	/// <summary>
	/// Creates the controller, waits 0.1 seconds, then moves it onto the grid with the animated
	/// placement.
	/// </summary>
	private IEnumerator SpawnZoombini(Zoombini z)
	{
		ZoombiniController zc = CreateZoombini(z);

		// blink
		yield return new WaitForSeconds(0.1f); 
		
		// puts on grid
		AddCreationToGrid(zc, false, false);
	}

	/// <summary>
	/// Spawns pending creatures from the end of the list, about 1.55 seconds apart. Each one leaves
	/// the pending list in the same frame it joins the grid, so it is never counted twice or missed
	/// by SaveCurrentSet.
	/// </summary>
	private IEnumerator SpawnRandomZoombinisOverTime()
	{
		while (_pendingRandomZoombinis.Count > 0)
		{
			Zoombini newZoombini = _pendingRandomZoombinis[_pendingRandomZoombinis.Count - 1];
			// Name and cohort are assigned at spawn time, so each name avoids the ones already
			// placed by earlier iterations.
			newZoombini.name_id = GetRandomUntakenName();
			newZoombini.Cohort_Module = Module.ZoombiniIsle;
			newZoombini.Cohort_Number = _dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false) + 1;
			
			ZoombiniController zc = CreateZoombini(newZoombini);

			// blink
			yield return new WaitForSeconds(0.1f); 
			
			_pendingRandomZoombinis.RemoveAt(_pendingRandomZoombinis.Count - 1);
			
			// puts on grid
			AddCreationToGrid(zc, true, false);
			
			// log
			ZMBLogData zld = new ZMBLogData(ZMBLogEventType.SPAWN_ZOOMBINI, null);
			zld.eventData["objectID"] = newZoombini.ToDataArcadeString();
			zld.eventData["instanceID"] = "1";
			zld.eventData["cohortID"] = newZoombini.GetCohortID();
			zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE_CAVE_DOOR).ToString();
			MainController.Instance.DataArcadeLog(zld);
			
			yield return new WaitForSeconds(1.45f);
		}
	}

	/// <summary>
	/// A creature can be sent only when every part is chosen, no matching creature is on the grid,
	/// and the user's created-creature record allows this encoded appearance.
	/// </summary>
	private bool IsZoombiniCompleteAndUnique()
	{
		bool isComplete = _currentZoombiniData.IsComplete();
		bool isUnique = false;

		if (isComplete)
		{
			// unique?
			isUnique = _destinationGroup.IsZoombiniUnique(_currentZoombiniData) && _dm.CurrentUserData.createdZoombinis.CanMakeZoombini(Zoombini.EncodeAppearance(_currentZoombiniData));
		}
		
		return isComplete && isUnique;
	}

	/// <summary>
	/// Clears all four parts to -1 and picks any random name; the pickers are set to match before
	/// the redraw.
	/// </summary>
	private void ResetCreation()
	{
		// empty creation
		_currentZoombiniData = new Zoombini();
		_currentZoombiniData.name_id = _dm.names.GetRandomIndex();
		_hairGroup.CurrentSelection = -1;
		_noseGroup.CurrentSelection = -1;
		_eyesGroup.CurrentSelection = -1;
		_feetGroup.CurrentSelection = -1;
		RedrawCreation(false);
	}

	// does not add to grid yet
	private ZoombiniController CreateZoombini(Zoombini z)
	{
		int occupants = _destinationGroup.CountFilledSlots();

		if (occupants < MAX_GROUP_SIZE)
		{
			ZoombiniController newZoombiniController = _zoombiniPool.GetZoombini();
			newZoombiniController.InitWithData(z, true);
			newZoombiniController.zoombiniPickedUp += OnZoombiniPickedUp;
			newZoombiniController.zoombiniDropped += OnZoombiniDropped;
			newZoombiniController.zoombiniWalking += OnZoombiniWalking;
			return newZoombiniController;
		}

		return null;
	}

	// from creation stage -> final stage
	private void AddCreationToGrid(ZoombiniController zc, bool isFullRandomSet, bool snapToPosition)
	{
		// set to 0 position for animation
		zc.gameObject.transform.position = _spawnPoint.transform.position;
		zc.ReturnToDefaultSortLayer();

		// Only the snapped, loaded creatures stay draggable here. The others get dragging back
		// from OnZoombiniWalking once all walking stops.
		if (!snapToPosition)
		{
			zc.Draggable = false;
		}
		
		if (isFullRandomSet)
		{
			// incremental for stagger
			_destinationGroup.AddToNextAvailable(zc);
			_destinationGroup.OneZoombiniMoveIntoPosition(zc, -1f);
		}
		else if (snapToPosition)
		{
			_destinationGroup.AddToNextAvailable(zc);
			_destinationGroup.SnapIntoPosition(zc);
		}
		else
		{
			// quick animate into place
			_destinationGroup.AddToNextAvailable(zc);
			_destinationGroup.AllZoombinisMoveIntoPosition();
		}
		
		UpdateUIElements();
	}

	/// <summary>
	/// Puts the saved waiting group on the grid at startup. A null controller means the group is
	/// larger than MAX_GROUP_SIZE; that case prints a message and pauses the editor.
	/// </summary>
	private void AddPreviousZoombinisToGrid()
	{
		foreach (Zoombini z in _previousWaitingZoombinis)
		{
			ZoombiniController zc = CreateZoombini(z);

			if (zc != null)
			{
				AddCreationToGrid(zc, false, true);
			}
			else
			{
				// well this is a disaster...the user has too many Zoombinis in the creator.
				// should never happen
				print("null case");
				Debug.Break();
			}
		}
	}

	/// <summary>
	/// Counts walks starting and stopping. The first walk to start disables dragging for everyone,
	/// and the last walk to stop re-enables it, unless the HUD arrow was pressed.
	/// </summary>
	private void OnZoombiniWalking(ZoombiniController zc, bool isWalking)
	{
		if (isWalking)
		{
			// no dragging while something can still move
			if (_walkingCount == 0)
			{
				_destinationGroup.SetAllDraggable(false);
			}
			_walkingCount++;
		}
		else
		{
			_walkingCount--;

			// for now, they all look to the right, anyway when resting...
			zc.SetOrientation(Orient.RIGHT);
			
			if (_walkingCount == 0)
			{
				if (_arrowPressed)
				{
					// take zoombinis out of grid state
					if (!_dm.CurrentUserData.sfx)
					{
						ContinueWithCurrentSet();
					}
				}
				else
				{
					_destinationGroup.SetAllDraggable(true);
				}
			}
		}
	}

	/// <summary>
	/// Lifts the creature onto the drag layer and plays the dangle animation, then logs the lift.
	/// </summary>
	private void OnZoombiniPickedUp(ZoombiniController zc)
	{
		zc.MoveToDragLayer(true);
		zc.PlayAnimation(ZoombiniAnimations.DANGLE, true);
		
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["objectID"] = zc.Data.ToDataArcadeString();
		eventData["instanceID"] = "1";
		eventData["previousLocation"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		eventData["cohortID"] = zc.Data.GetCohortID();
		MainController.Instance.DataArcadeLog(ZMBLogEventType.LIFT_OBJECT, eventData);
	}

	/// <summary>
	/// A drop on a target returns the creature to the editor; a drop anywhere else sends it back to
	/// its slot.
	/// </summary>
	private void OnZoombiniDropped(ZoombiniController zc, DropTargetController dt)
	{
		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.DROP_OBJECT, null);
		zld.eventData["objectID"] = zc.Data.ToDataArcadeString();
		zld.eventData["instanceID"] = "1";
		zld.eventData["previousLocation"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		// A null target is logged as the island itself; any target is logged as the cave door.
		if (dt == null)
		{
			zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		}
		else
		{
			zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE_CAVE_DOOR).ToString();
		}
		zld.eventData["cohortID"] = zc.Data.GetCohortID();
		Vector2 position = zc.GetPreciseLocation();
		zld.eventData["Zoombini_X"] = position.x.ToString();
		zld.eventData["Zoombini_Y"] = position.y.ToString();
		MainController.Instance.DataArcadeLog(zld);

		if (dt != null)
		{
			RemoveZoombini(zc);
			MainController.Instance.PlayUI_SFX("ROCinEcho");
		}
		else
		{
			// move home
			zc.SendBackHome();
			zc.MoveToDragLayer(false);
			zc.PlayAnimation(ZoombiniAnimations.FRONT34, false);
		}
	}

	/// <summary>
	/// Takes a creature off the grid and closes the gap. Its parts and name are loaded back into
	/// the editor and the pickers.
	/// </summary>
	private void RemoveZoombini(ZoombiniController zc)
	{
		_destinationGroup.RemoveAndCloseGap(zc);
		_destinationGroup.AllZoombinisMoveIntoPosition();
		
		// for sync on completion
		Zoombini oldData = zc.Data;

		// reset current appearance
		_currentZoombiniData = new Zoombini();
		_currentZoombiniData.name_id = oldData.name_id;
		_currentZoombiniData.hair = oldData.hair;
		_currentZoombiniData.nose = oldData.nose;
		_currentZoombiniData.eyes = oldData.eyes;
		_currentZoombiniData.feet = oldData.feet;
		
		// sync
		_hairGroup.CurrentSelection = oldData.hair;
		_noseGroup.CurrentSelection = oldData.nose;
		_eyesGroup.CurrentSelection = oldData.eyes;
		_feetGroup.CurrentSelection = oldData.feet;

		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.RETURN_ZOOMBINI_CAVE, null);
		zld.eventData["objectID"] = oldData.ToDataArcadeString();
		zld.eventData["instanceID"] = "1";
		zld.eventData["location"] = ((int)ZMBLogLocation.ZOOMBINI_ISLE).ToString();
		zld.eventData["cohortID"] = oldData.GetCohortID();
		MainController.Instance.DataArcadeLog(zld);

		// remove from created zoombinis and saved party
		if (oldData.id > -1)
		{
			_dm.CurrentUserData.createdZoombinis.RemoveZoombini(oldData.id);
			_dm.CurrentUserData.creatorParty.RemoveFromParty(oldData.id);
		}

		RedrawCreation(false);

		zc.zoombiniPickedUp -= OnZoombiniPickedUp;
		zc.zoombiniDropped -= OnZoombiniDropped;
		zc.zoombiniWalking -= OnZoombiniWalking;
		// The controller is unsubscribed first, so its later events from the pool do not reach
		// this scene.
		_zoombiniPool.ReleaseZoombini(zc, true);
	}

	/// <summary>
	/// Counts grid occupants plus pending random spawns. Example: with a cap of 16, 12 on the grid
	/// and 4 pending, both the dice-all button and the send arrow are disabled.
	/// </summary>
	private void UpdateUIElements()
	{
		int occupants = _destinationGroup.CountFilledSlots();
		
		// pending random ones don't add to rail yet
		if (_pendingRandomZoombinis != null)
		{
			occupants += _pendingRandomZoombinis.Count;
		}
		
		// random all
		_randomAllButton.interactable = (occupants < MAX_GROUP_SIZE);
		_randomAllActiveIcon.gameObject.SetActive(_randomAllButton.interactable);
		_randomAllInactiveIcon.gameObject.SetActive(!_randomAllButton.interactable);

		// arrow
		if (IsZoombiniCompleteAndUnique() && occupants < MAX_GROUP_SIZE)
		{
			_arrowButton.interactable = true;
			_cannotCreateButton.gameObject.SetActive(false);
			
			UpdateNameDisplay(true);
		}
		else
		{
			_arrowButton.interactable = false;
			_cannotCreateButton.gameObject.SetActive(true);
			
			UpdateNameDisplay(false);
		}
		
		// The HUD arrow appears only when the group is exactly full; a cap of 0 never shows it.
		HUDController.Instance.EnableArrow(occupants == MAX_GROUP_SIZE && MAX_GROUP_SIZE > 0);
	}

	/// <summary>
	/// The first press sends the front creature toward the boat, stops the music and, with sound
	/// on, continues when the exit sound ends. With sound off, OnZoombiniWalking continues once
	/// walking stops. A later press continues at once.
	/// </summary>
	private void OnHUDArrow()
	{
		if (!_arrowPressed)
		{
			_arrowPressed = true;

			ZoombiniController firstZoombini = _destinationGroup.GetControllerAtIndex(0) as ZoombiniController;
			_boatDestination.AddToNextAvailable(firstZoombini);
			_boatDestination.AllZoombinisMoveIntoPosition();
			
			MusicController.Instance.StopMusic();

			if (_dm.CurrentUserData.sfx)
			{
				SecondaryAudioController.PlayResource("audio/sfx/ExitEQ", () =>
				{
					ContinueWithCurrentSet();
				});
			}
		}
		else
		{
			ContinueWithCurrentSet();
		}
	}

	private void ContinueWithCurrentSet()
	{
		SaveCurrentSet();

		// go back to map
		_dm.BreakCamp(Module.ZoombiniIsle, 0);
	}

	/// <summary>
	/// Saves the group as it stands before the map takes over.
	/// </summary>
	private void OnMapButton()
	{
		// only one condition (map button cannot be clicked)
		SaveCurrentSet();
	}

	/// <summary>
	/// Logs the exit reason as a return to the map unless the whole app is quitting. Departure
	/// counts come from the user's cohort record.
	/// </summary>
	public override void LogLocationQuit(bool appQuit = false)
	{
		base.LogLocationQuit(appQuit);

		ZMBLogData zld = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT, null);
		zld.eventData["reason"] = ZMBLogExitReason.RETURNED_TO_MAP.ToString();
		if (appQuit)
		{
			zld.eventData["reason"] = ZMBLogExitReason.QUIT_GAME.ToString();
		}
		zld.eventData["numCohortsDeparted"] = _dm.CurrentUserData.cohortCounts.GetCohortCount(Module.ZoombiniIsle, false).ToString();
		zld.eventData["numZoombinisDeparted"] = _dm.CurrentUserData.cohortCounts.GetZoombiniCount(Module.ZoombiniIsle, false).ToString();
		zld.eventData["numZoombinisDeparting"] = "0"; // nothing yet
		zld.eventData["cohortID"] = ".";
		MainController.Instance.DataArcadeLog(zld);
	}

	/// <summary>
	/// Saves grid creatures plus any random ones still waiting to spawn, so a roll cut short by
	/// leaving is not lost.
	/// </summary>
	private void SaveCurrentSet()
	{
		List<Zoombini> appearances = _destinationGroup.GetDataForAll();

		if (_pendingRandomZoombinis != null)
		{
			foreach (Zoombini z in _pendingRandomZoombinis)
			{
				appearances.Add(z);
			}
		}

		// sends ids for data creation
		_dm.SaveZoombinisFromCreator(appearances);
	}

	// 1 if already exists in rail, 0 if not
	private int CountDuplicates(Zoombini z)
	{
		int count = 0;
		bool isComplete = z.IsComplete();
		if (isComplete)
		{
			bool unique = _destinationGroup.IsZoombiniUnique(z);
			if (!unique)
			{
				count = 1;
			}
		}
		return count;
	}
}
