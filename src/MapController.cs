using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The Map area: shows each location's state and takes the player where a location leads; in
/// practice mode to a puzzle at the level chosen, in journey mode to the camps reached. The
/// options panel and the log view open from here.
/// </summary>
public class MapController : ModuleControllerBase {

	DataManager								_dm;
	[SerializeField]	List<MapLocationController>	_locations;
	[SerializeField]	OptionsController		_options;

	[SerializeField]	GameObject				_levelPanel;
	[SerializeField]	Text					_levelTitle;
	[SerializeField]	List<Button>			_levelButtons;	// one per level, from 0

	[SerializeField]	GameObject				_logPanel;
	[SerializeField]	Text					_logText;

	Module									_selectedPuzzle;

	void Start() {
		if(CheckForMainScene()) {
			_dm = DataManager.Instance;

			_options.SetParent(this);
			_options.languageChanged += UpdateScreenText;
			_options.Hide();
			_levelPanel.SetActive(false);
			_logPanel.SetActive(false);

			UpdateButtonStates();
			UpdateScreenText();
		}
	}

	#region Locations
	public void UpdateButtonStates() {
		foreach(MapLocationController location in _locations) {
			location.SetDisplayMode(GetDisplayMode(location.CorrespondingModule));
		}
	}

	/// <summary>
	/// Practice plays the puzzles only. On the journey a camp flashes while it holds Zoombinis to
	/// send on (Zoombiniville, the journey's end, sends none); camps reached and puzzles played are
	/// active; the rest inactive.
	/// </summary>
	MapLocationDisplayMode GetDisplayMode(Module module) {
		UserData user = _dm.CurrentUserData;
		bool isCamp = IsCamp(module);

		if(_dm.CurrentPuzzleMode == PuzzleMode.PRACTICE) {
			return isCamp ? MapLocationDisplayMode.INACTIVE : MapLocationDisplayMode.ACTIVE;
		}
		if(isCamp && module != Module.Zoombiniville && user.CountZoombinisAtSite(module) > 0) {
			return MapLocationDisplayMode.FLASHING;
		}
		if(module == Module.ZoombiniIsle || user.CountZoombinisAtSite(module) > 0 || user.visitedModules.GetModuleVisitedInJourneyMode(module)) {
			return MapLocationDisplayMode.ACTIVE;
		}
		return MapLocationDisplayMode.INACTIVE;
	}

	/// <summary>
	/// Camps are where the paths start and end.
	/// </summary>
	bool IsCamp(Module module) {
		return _dm.mapPaths.paths.Exists(p => p.start == module || p.end == module);
	}

	/// <summary>
	/// A practice puzzle opens the level choice; a journey camp loads at once.
	/// </summary>
	public void OnLocationSelected(MapLocationController location) {
		Module module = location.CorrespondingModule;
		bool practice = _dm.CurrentPuzzleMode == PuzzleMode.PRACTICE;
		if(GetDisplayMode(module) == MapLocationDisplayMode.INACTIVE || (!practice && !IsCamp(module))) {
			return;
		}

		MainController.Instance.PlayUIClick();

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.SELECT_PUZZLE);
		logData.eventData["location"] = ((int)module).ToString();
		MainController.Instance.DataArcadeLog(logData);

		if(practice) {
			_selectedPuzzle = module;
			_levelPanel.SetActive(true);
			UpdateScreenText();
		}
		else {
			MainController.Instance.LoadModule(module);
		}
	}

	public void OnLevelSelected(int level) {
		MainController.Instance.PlayUIClick();

		ZMBLogData logData = new ZMBLogData(ZMBLogEventType.SELECT_PUZZLE_LEVEL);
		logData.eventData["location"] = ((int)_selectedPuzzle).ToString();
		logData.eventData["selectedLevel"] = (level + 1).ToString();
		MainController.Instance.DataArcadeLog(logData);

		_dm.CurrentPuzzleLevel = level;
		_levelPanel.SetActive(false);
		MainController.Instance.LoadModule(_selectedPuzzle);
	}
	#endregion

	void UpdateScreenText() {
		foreach(MapLocationController location in _locations) {
			location.SetName(_dm.GetGameString(_dm.GetSceneNameForModule(location.CorrespondingModule)));
		}

		if(_levelPanel.activeSelf) {
			_levelTitle.text = _dm.GetGameString(_dm.GetSceneNameForModule(_selectedPuzzle)).ToUpper();
			for(int i = 0; i < _levelButtons.Count; i++) {
				_levelButtons[i].GetComponentInChildren<Text>().text = _dm.GetGameString("Level_" + i).ToUpper();
			}
		}
	}

	#region Options
	public void OnOptionsButton() {
		MainController.Instance.PlayUIClick();
		_options.Show();
		_options.UpdatePathLevels();
	}

	/// <summary>
	/// For testers: counts a journey visit of every location, at the current level.
	/// </summary>
	public void CheatVisitAll() {
		foreach(MapLocationController location in _locations) {
			_dm.CurrentUserData.visitedModules.IncrementModuleVisitCount(location.CorrespondingModule, _dm.CurrentPuzzleLevel, PuzzleMode.JOURNEY);
		}
		_dm.SaveCurrentUserData();
	}

	/// <summary>
	/// Shows or hides the log view, filled with what has been logged so far, errors last.
	/// </summary>
	public void OnLogButton() {
		_logPanel.SetActive(!_logPanel.activeSelf);
		if(_logPanel.activeSelf) {
			_logText.text = LogOutput.Instance.GetLogString(LogPanelType.LOG) + LogOutput.Instance.GetLogString(LogPanelType.ERROR);
		}
	}
	#endregion

	/// <summary>
	/// The map has no puzzle of its own, so its exit carries only the reason.
	/// </summary>
	public override void LogLocationQuit(bool appQuit = false) {
		base.LogLocationQuit(appQuit);

		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["reason"] = (appQuit ? ZMBLogExitReason.QUIT_GAME : ZMBLogExitReason.RETURNED_TO_MAP).ToString();
		MainController.Instance.DataArcadeLog(ZMBLogEventType.PUZZLE_EXIT, eventData);
	}
}
