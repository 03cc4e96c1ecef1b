/********************************************************************

      Manages all of the data needed for the game
      
 ********************************************************************/

using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;

/// <summary>
/// Singleton that owns the user-name list and the current user's save data, both stored in
/// PlayerPrefs as Base64-encoded JSON under "usernames" and "user_" plus the user name.
/// </summary>
public class DataManager : MonoBehaviour
{
	// PUBLIC INTERFACE


	// check for new users to open the intro video that has all of the production/special thanks
	public bool HavePlayedIntro()
	{
		return _userNames.havePlayedIntro;
	}

	public void SetIntroAsPlayed()
	{
		// The guard means the name list is only rewritten the first time, and the key is set
		// without an explicit PlayerPrefs.Save, so it is flushed by the next Save call.
		if(!_userNames.havePlayedIntro)
		{
			_userNames.havePlayedIntro = true;
			JSONNode userNames = _userNames.ToJSON();
			PlayerPrefs.SetString("usernames", userNames.SaveToBase64());
		}
	}

	public bool ShowDebugContent = true;

	// Save version number; this is the VN version with the last bug fix
	private static float SAVE_VERSION_NUMBER = 0.4938f;

	[SerializeField]
	ModuleLookup _moduleLookup;

	public string GetSceneNameForModule(Module mod)
	{
		return _moduleLookup.GetSceneNameForModule(mod);
	}

	/// <summary>
	/// Set the value of the puzzle that the user is currently playing.
	/// </summary>
	public PuzzleMode CurrentPuzzleMode
	{
		get { return _currentUserData.currentPuzzleMode; }
		set
		{
			// Every assignment saves, and choosing PRACTICE also drops the current travel party
			// for good.
			_currentUserData.currentPuzzleMode = value;
			if (value == PuzzleMode.PRACTICE) // start anew with freeplay, no travel party
			{
				_currentUserData.currentParty = new TravelParty();
			}
			SaveCurrentUserData();
		}
	}
	/// <summary>
	/// Called when a user is on a specific path and currently in a numbered puzzle. Used for rest areas to know which level they are in.
	/// </summary>
	public int CurrentPuzzleLevel
	{
		get
		{
			// In practice mode the freeplay level is returned; on a path the level comes from
			// pathLevels, or 0 when no path is set (currentPath of -1).
			if (CurrentPuzzleMode == PuzzleMode.PRACTICE)
			{
				return _currentUserData.currentFreeplayLevel;
			}
			else // if on a path
			{
				int level = 0;
				if(_currentUserData.currentPath > -1)
				{
					level = _currentUserData.pathLevels.GetLevelForPath(_currentUserData.currentPath);
				}
				return level;
			}
		}
		set
		{
			// Assigning is ignored outside practice mode, so callers cannot change a path level
			// through this setter.
			if (CurrentPuzzleMode == PuzzleMode.PRACTICE)
			{
				_currentUserData.currentFreeplayLevel = value;
				SaveCurrentUserData();
			}
			else // if on a path
			{
				// do nothing, cannot set path level in this way; path level is saved when end rest area button is chosen
			}
		}
	}

	public bool GameIsPaused
	{
		// Pausing here means a timeScale of exactly zero; slow motion does not count as paused.
		get { return Time.timeScale == 0.0f; }
	}

	public Module moduleAfterIntro = Module.ZoombiniIsle;

	public string[] LevelNames;

	[HideInInspector]
	public Names names;
	[HideInInspector]
	public Hints hints;
	public MapPaths mapPaths;

	public int MAX_ZOOMBINIS;

	[HideInInspector]
	public bool allowAutoLogin = true;

	public bool IsPublicBeta = false;

	private static DataManager _instance;
	public static DataManager Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Created to identify user experiences that are from the public
	/// beta test but one where the user data saved is based on a
	/// username of _practice_user, but we don't want to show them
	/// the puzzle-selection nor rest areas
	/// </summary>
	///
	public static string PRACTICE_ONLY_USERNAME = "_practice_user";

	void Awake()
	{
		// The last instance to wake replaces the static reference; no earlier copy is destroyed
		// here.
		_instance = this;
		DontDestroyOnLoad(gameObject);

		// Placeholder name until SetCurrentUser runs, and _currentUserData stays null until then,
		// so members that touch it need a user to be loaded first.
		_currentUserName = "TestUser";

		_gameStrings = Resources.Load<GameStrings>("Main/GameStrings");
		_captionStrings = Resources.Load<CaptionStrings>("Main/CaptionStrings");
		_achievements = Resources.Load<Achievements>("Main/Achievements");
		names = Resources.Load<Names>("Main/ZoombiniNames");
		// Names must be initialised before any Zoombini generation reads from it.
		names.InitNames();
		hints = Resources.Load<Hints>("Main/Hints");
		// Must run after the resources load because it can wipe PlayerPrefs when the save version
		// is old.
		LoadUserNames();
	}
	/// <summary>
	/// Useful for starting the game from a new user. Gets the module/scene that they should go to.
	/// </summary>
	public Module GetStartupModuleForCurrentUser()
	{
		// Resume order: practice goes to the map, a user with no Zoombinis to the creator island,
		// no path or index to the map, otherwise the saved puzzle, or the path's end camp once the
		// index has passed the last puzzle.
		Module startupModule = Module.Map;

		if (CurrentUserData.currentPuzzleMode == PuzzleMode.PRACTICE)
		{
			startupModule = Module.Map;
		}
		else if (CurrentUserData.createdZoombinis.CountZoombinis() < 1)
		{
			startupModule = Module.ZoombiniIsle;
		}
		else if(	CurrentUserData.currentPath == -1
				||	CurrentUserData.currentIndexInPath == -1)
		{
			// here in case they don't have any path specific text saved for the user
			startupModule = Module.Map;
		}
		else
		{
			MapPaths.MapPath path = mapPaths.GetPathByID(CurrentUserData.currentPath);

			// have the path handle logic of completing paths if not all puzzles have been completed
			if(CurrentUserData.currentIndexInPath < path.puzzles.Count)
			{
				startupModule = path.puzzles[CurrentUserData.currentIndexInPath];
			}
			else
			{
				// if no more puzzles then return the camp on that path
				startupModule = path.end;
			}
		}

		return startupModule;
	}

	public void IntroDone()
	{
		MainController.Instance.LoadModule(moduleAfterIntro);
	}

	/// <summary>
	/// Saves all zoombinis that were created in the creator and returns their ids
	/// </summary>
	/// <returns></returns>
	public List<int> SaveZoombinisFromCreator(List<Zoombini> zoombinis)
	{
		// Everything just created becomes the creator party, replacing whatever party was there
		// before.
		List<int> ids = _currentUserData.createdZoombinis.AddNewZoombinis(zoombinis);

		// update the creator travel party
		TravelParty creatorParty = new TravelParty();
		foreach (int id in ids)
		{
			creatorParty.AddToParty(id);
		}
		_currentUserData.creatorParty = creatorParty;

		SaveCurrentUserData();

		return ids;
	}

	/// <summary>
	/// Only the two rest camps are handled; any other module builds the party and throws it away.
	/// Nothing is saved here, so the change persists only with the next SaveCurrentUserData.
	/// </summary>
	public void UpdateTravelPartyFromCamp(Module whichCamp, List<int> zoombinis)
	{
		// update the respective travel party
		TravelParty newParty = new TravelParty();
		foreach (int id in zoombinis)
		{
			newParty.AddToParty(id);
		}
		switch (whichCamp)
		{
			case Module.ShelterRock:
				{
					_currentUserData.shelterRockParty = newParty;
				}
				break;
			case Module.ShadeTree:
				{
					_currentUserData.shadeTreeParty = newParty;
				}
				break;
		}
	}

	/// <summary>
	/// Order matters: the camp party moves into currentParty first, the counts are increased next,
	/// and only then are the cohort number and log fields read, so they already include this
	/// departure.
	/// </summary>
	public void BreakCamp(Module whichCamp, int newPathID)
	{
		// set currentParty to the correct party
		switch (whichCamp)
		{
			case Module.ZoombiniIsle:
				{
					_currentUserData.currentParty = _currentUserData.creatorParty.Clone();
					// set creator party to an empty party
					_currentUserData.creatorParty = new TravelParty();
				}
				break;
			case Module.ShelterRock:
				{
					_currentUserData.currentParty = _currentUserData.shelterRockParty.Clone();
					_currentUserData.shelterRockParty = new TravelParty();
				}
				break;
			case Module.ShadeTree:
				{
					_currentUserData.currentParty = _currentUserData.shadeTreeParty.Clone();
					_currentUserData.shadeTreeParty = new TravelParty();
				}
				break;
		}

		// update global cohort counts
		_currentUserData.cohortCounts.IncrementCohortCount(whichCamp, false);
		// The number of Zoombinis in the departing party is added to that camp's running departed
		// total.
		_currentUserData.cohortCounts.IncrementZoombiniCount(whichCamp, false, _currentUserData.currentParty.CountParty());

		// update their cohort creation layout
		int newCohortNumber = _currentUserData.cohortCounts.GetCohortCount(whichCamp, false);
		List<int> zoombinis = _currentUserData.currentParty.IDs;
		foreach (int id in zoombinis)
		{
			Zoombini theZoombini = _currentUserData.createdZoombinis.GetZoombiniByID(id);
			theZoombini.Cohort_Module = whichCamp;
			theZoombini.Cohort_Number = newCohortNumber;
		}

		ZMBLogData leavingCampData = new ZMBLogData(ZMBLogEventType.PUZZLE_EXIT);

		// use the CohortCounts's GetCohortCount() and GetZoombiniCount() because their counts have already been updated at this point
		leavingCampData.eventData["numCohortsDeparted"] = _currentUserData.cohortCounts.GetCohortCount(whichCamp, false).ToString();
		leavingCampData.eventData["numZoombinisDeparted"] = _currentUserData.cohortCounts.GetZoombiniCount(whichCamp, false).ToString();
		leavingCampData.eventData["numZoombinisDeparting"] = _currentUserData.currentParty.CountParty().ToString();
		// The cohort ID is the camp prefix plus the departed-cohort count padded to four digits,
		// so the 7th cohort gets the prefix plus "0007".
		leavingCampData.eventData["cohortID"] = CohortCounts.GetCohortNamePrefix(whichCamp) + leavingCampData.eventData["numCohortsDeparted"].ToString().PadLeft(4, '0');

		MainController.Instance.DataArcadeLog(leavingCampData);

		// set the new path for the travel party to take
		_currentUserData.currentPath = newPathID;
		// An index of -1 means the next GetNextPuzzleOnPath increment lands on puzzle 0.
		_currentUserData.currentIndexInPath = -1;

		if (whichCamp == Module.ZoombiniIsle)
		{
			MainController.Instance.LoadModule(Module.CliffScene);
		}
		else
		{
			MainController.Instance.LoadModule(Module.MapInterstitial);
		}

		SaveCurrentUserData();
	}

	/// <summary>
	/// Using the user's current puzzle mode and level, this will
	/// get the zoombinis that will play the puzzle that they are about
	/// to play.
	/// </summary>
	/// <returns></returns>
	public List<Zoombini> GetZoombinisForPuzzle(int practiceZoombiniCount = 16)
	{
		// in practice mode; randomly generate zoombinis based on the travel party for each camp
		if (_currentUserData.currentPuzzleMode == PuzzleMode.PRACTICE)
		{
			return Zoombini.GenerateRandomSetFreeplay(practiceZoombiniCount);
		}
		else // get the zoombinis from the travel party they created
		{
			TravelParty currentParty = _currentUserData.currentParty;

			List<Zoombini> zoombinis = new List<Zoombini>();
			foreach (int id in currentParty.IDs)
			{
				zoombinis.Add(_currentUserData.createdZoombinis.GetZoombiniByID(id));
			}

			return zoombinis;
		}
	}

	public CubbyData GetCubbyZoombinisForRestArea(Module restArea)
	{
		CubbyData cubbies = null;
		if (restArea == Module.ShelterRock)
		{
			cubbies = _currentUserData.shelterRockCubbies;
		}
		else if (restArea == Module.ShadeTree)
		{
			cubbies = _currentUserData.shadeTreeCubbies;
		}
		return cubbies;
	}

	/// <summary>
	/// Get the zoombini that will be displayed in the hints area of the Shelter Rock scene.
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public Zoombini GetZoombiniByID(int id)
	{
		return _currentUserData.createdZoombinis.GetZoombiniByID(id);
	}

	/// <summary>
	/// Associated with ZoombiniCreator:
	/// Use this for getting the travel parties after the last puzzle in a path is completed; 
	/// if processNewArrivals is true then this puts all of the players that were in the survivor party before this into the next camp so
	/// that the next camp can display the travel party correctly
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	public List<Zoombini> GetZoombinisForNonPuzzle(Module type, bool processNewArrivals, out int newArrivalCount, out List<ZMBLogData> earnedAchievementEvents)
	{
		newArrivalCount = 0;
		earnedAchievementEvents = new List<ZMBLogData>();

		if (processNewArrivals)
		{
			if (type == Module.ShelterRock || type == Module.ShadeTree || type == Module.Zoombiniville)
			{
				TravelParty otherParty = _currentUserData.currentParty;

				int newZoombiniCount = otherParty.CountParty();
				if (newZoombiniCount > 0)
				{
					newArrivalCount = newZoombiniCount;

					// we assume that since we are coming back into this module in this case that it should be
					// considered the because we get here only after the last puzzle for the path is completed
					CurrentUserData.pathLevels.SetPathCompleted(CurrentUserData.currentPath);

					// Only a full party of 16 or more counts as a perfect run that can earn an
					// award, raise the perfect count and level up the path.
					if (newZoombiniCount >= 16) // else not all of the 16 made it here
					{
						ZMBLogData achievement = CurrentUserData.zoombinivilleState.AwardEarned(CurrentUserData.currentPath, CurrentUserData.pathLevels.GetLevelForPath(CurrentUserData.currentPath));
						if (achievement != null && earnedAchievementEvents != null)
						{
							if (type == Module.ShelterRock)
							{
								achievement.eventData["location"] = ((int)Module.ShelterRock).ToString();
							}
							else if (type == Module.ShadeTree)
							{
								achievement.eventData["location"] = ((int)Module.ShadeTree).ToString();
							}
							else if (type == Module.Zoombiniville)
							{
								achievement.eventData["location"] = ((int)Module.Zoombiniville).ToString();
							}

							earnedAchievementEvents.Add(achievement);
						}

						CurrentUserData.pathLevels.IncrementPerfectCountForPath(CurrentUserData.currentPath);

						// if any existing achievements can go a level up
						string achievementString = CurrentUserData.pathLevels.TryToLevelUpPath(CurrentUserData.currentPath);
						if (achievementString != string.Empty)
						{
							bool isNewAchievement = CurrentUserData.earnedAchievements.SetAchievementAsEarned(achievementString);

							if (isNewAchievement) // award the next level of that achievement to the user
							{
								HUDController.Instance.ShowAchievementPopup(AchievementData.GetAchievement(achievementString));
								SaveCurrentUserData();

								ZMBLogData newLevelData = new ZMBLogData(ZMBLogEventType.ACHIEVEMENT_NEW_LEVEL_UNLOCKED);
								newLevelData.eventData["achievementCount"] = CurrentUserData.GetAchievementCount().ToString();

								newLevelData.eventData["objectID"] = "1";

								if (type == Module.ShelterRock)
								{
									newLevelData.eventData["location"] = ((int)Module.ShelterRock).ToString();
								}
								else if (type == Module.ShadeTree)
								{
									newLevelData.eventData["location"] = ((int)Module.ShadeTree).ToString();
								}
								else if (type == Module.Zoombiniville)
								{
									newLevelData.eventData["location"] = ((int)Module.Zoombiniville).ToString();
								}

								newLevelData.eventData["pathName"] = mapPaths.GetPathByID(CurrentUserData.currentPath).displayName;
								// The level is reported one-based.
								newLevelData.eventData["highestLevel"] = (CurrentUserData.pathLevels.GetLevelForPath(CurrentUserData.currentPath) + 1).ToString();
								newLevelData.eventData["achievementName"] = AchievementData.GetAchievement(achievementString).name_en;

								int sum = 0;

								// The sum of the levels of path IDs 0 to 3 is logged as
								// instanceID.
								for (int i = 0; i < 4; i++)
								{
									sum += CurrentUserData.pathLevels.GetLevelForPath(i);
								}

								newLevelData.eventData["instanceID"] = sum.ToString();

								if (earnedAchievementEvents != null)
								{
									earnedAchievementEvents.Add(newLevelData);
								}
							}
						}
					}

					// put the travel party in the next camp if not going to the zoombinville scene
					if (type == Module.ShadeTree || type == Module.ShelterRock)
					{
						// Arrivals are added onto the camp's existing party rather than replacing
						// it.
						TravelParty otherTravelParty = _currentUserData.shelterRockParty;
						if (type == Module.ShadeTree)
						{
							otherTravelParty = _currentUserData.shadeTreeParty;
						}

						foreach (int id in otherParty.IDs)
						{
							otherTravelParty.AddToParty(id);
						}
					}
					else if(type == Module.Zoombiniville)
					{
						_currentUserData.zoombinivilleState.AddNewParty(_currentUserData.currentParty);
					}

					_currentUserData.currentParty = new TravelParty();

					// update cohort counts, where cohorts are entities of Zoombinis (exist past completion of just this path)
					// as they travel down new paths together
					CurrentUserData.cohortCounts.IncrementCohortCount(type, true);
					CurrentUserData.cohortCounts.IncrementZoombiniCount(type, true, newZoombiniCount);
				}
			}
		}

		// get zoombinis that are returning from the current path, (or are the zoombinis on their first path)
		List<Zoombini> travelZoombinis = new List<Zoombini>();
		switch (type)
		{
			case Module.ZoombiniIsle:
				{
					travelZoombinis = GetZoombinisInTravelParty(TravelPartyType.Creator);
				}
				break;
			case Module.ShelterRock:
				{
					travelZoombinis = GetZoombinisInTravelParty(TravelPartyType.Camp1);
				}
				break;
			case Module.ShadeTree:
				{
					travelZoombinis = GetZoombinisInTravelParty(TravelPartyType.Camp2);
				}
				break;
			// Zoombiniville returns an empty list; its arrivals are kept in zoombinivilleState.
			case Module.Zoombiniville:
				{
				}
				break;
		}
		return travelZoombinis;
	}

	/// <summary>
	/// Associated with ZoombiniCreator
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private List<Zoombini> GetZoombinisInTravelParty(TravelPartyType type)
	{
		List<Zoombini> zoombinis = new List<Zoombini>();
		// The current party is the fallback for any party type not listed below.
		TravelParty theParty = _currentUserData.currentParty;

		switch (type)
		{
			case TravelPartyType.Creator:
				{
					theParty = _currentUserData.creatorParty;
				}
				break;
			case TravelPartyType.Camp1:
				{
					theParty = _currentUserData.shelterRockParty;
				}
				break;
			case TravelPartyType.Camp2:
				{
					theParty = _currentUserData.shadeTreeParty;
				}
				break;
		}


		foreach (int id in theParty.IDs)
		{
			zoombinis.Add(_currentUserData.createdZoombinis.GetZoombiniByID(id));
		}

		return zoombinis;
	}



	public void PuzzleDone()
	{
		PuzzleDone(new List<int>());
	}

	/// <summary>
	/// Called when a puzzle is completed.
	/// </summary>
	public void PuzzleDone(List<int> lostZoombinis)
	{
		// A completion that arrives while a module is still loading is dropped, so one finish
		// cannot trigger two loads.
		if(MainController.Instance.ModuleIsLoading) {
			return;
		}

		if (_currentUserData.currentPuzzleMode == PuzzleMode.PRACTICE)
		{
			MainController.Instance.LoadModule(Module.Map);
			return;
		}
		
		// take the lost Zoombinis out of the current party, and put them in the party from which they departed
		if (lostZoombinis.Count > 0)
		{
			// put them in the previous travel party
			TravelParty lostParty = GetPreviousCampParty();

			foreach (int zoombiniID in lostZoombinis)
			{
				_currentUserData.currentParty.RemoveFromParty(zoombiniID);
				lostParty.AddToParty(zoombiniID);
			}
		}
		
		// Peeking without advancing the index; when the next stop is BubblewonderAbyss the road
		// scene plays in place of the interstitial.
		if (GetNextPuzzleOnPath(false) == Module.BubblewonderAbyss)
		{
			MainController.Instance.LoadModule(Module.RoadToZoombiniville);
		}
		else
		{
			MainController.Instance.LoadModule(Module.MapInterstitial);
		}
		
		SaveCurrentUserData();
	}

	/// <summary>
	/// Called from the Map Interstitial module when the user is ready to get to next puzzle
	/// </summary>
	public void MapInterstitialDone()
	{
		Module nextPuzzle = GetNextPuzzleOnPath(false);
		MainController.Instance.LoadModule(nextPuzzle);
		SaveCurrentUserData();
	}

	/// <summary>
	/// This is used if the user messes up the current puzzle and has to start over
	/// </summary>
	public void SendCurrentPartyBack()
	{
		TravelParty sendBackHere = GetPreviousCampParty();
		TravelParty here = _currentUserData.currentParty;
		foreach(int id in here.IDs)
		{
			sendBackHere.AddToParty(id);
		}
		_currentUserData.currentParty = new TravelParty();
		SaveCurrentUserData();
	}

	private TravelParty GetPreviousCampParty()
	{
		// Lost or sent-back Zoombinis go to the party of the path's starting camp, and to the
		// creator party when the path ID is unknown.
		MapPaths.MapPath path = mapPaths.GetPathByID(_currentUserData.currentPath);
		Module from;
		if (path != null)
		{
			from = path.start;
		}
		else
		{
			from = Module.ZoombiniIsle;
		}
		TravelParty sendBackHere = _currentUserData.creatorParty;
		if (from == Module.ShelterRock)
		{
			sendBackHere = _currentUserData.shelterRockParty;
		}
		if (from == Module.ShadeTree)
		{
			sendBackHere = _currentUserData.shadeTreeParty;
		}

		return sendBackHere;
	}

	/// <summary>
	/// With the default argument the index advances and is saved before the lookup. Past the last
	/// puzzle the index is clamped to the puzzle count, marking the path complete, and the end camp
	/// is returned.
	/// </summary>
	public Module GetNextPuzzleOnPath(bool incrementPosition = true)
	{
		MapPaths.MapPath path = mapPaths.GetPathByID(_currentUserData.currentPath);

		int whichPuzzle = _currentUserData.currentIndexInPath;

		// have the path handle logic of completing paths if not all puzzles have been completed
		if (incrementPosition)
		{
			// the next camp or puzzle
			_currentUserData.currentIndexInPath++;
			whichPuzzle++;
			SaveCurrentUserData();
		}

		if (whichPuzzle < path.puzzles.Count)
		{
			return path.puzzles[whichPuzzle];
		}
		else
		{
			// this is to indicate that the player has completed the level/path
			_currentUserData.currentIndexInPath = path.puzzles.Count;
		}
		// if no more puzzles then return the camp on that path
		return path.end;
	}

	public void SetSFX(bool value)
	{
		if (_currentUserData.sfx != value)
		{
			_currentUserData.sfx = value;
			SaveCurrentUserData();
		}

		// The sound manager is updated even when the value has not changed, so loading a user
		// applies its saved setting.
		SoundManager.instance.setSfxMuted(!value);
	}

	public void SetMusic(bool value)
	{
		if (_currentUserData.music != value)
		{
			_currentUserData.music = value;
			SaveCurrentUserData();
		}
		SoundManager.instance.setMusicMuted(!value);
	}

	public void SetCaptions(bool value)
	{
		// The captions event is logged only when the setting actually changes.
		if (_currentUserData.captions != value)
		{
			_currentUserData.captions = value;
			SaveCurrentUserData();

			ZMBLogData captionsData = new ZMBLogData(ZMBLogEventType.CAPTIONS_ON);

			if (!value) // turn captions off
			{
				captionsData.eventType = ZMBLogEventType.CAPTIONS_OFF;
			}

			MainController.Instance.DataArcadeLog(captionsData);
		}
	}

	public void SetDebugStatus(bool value)
	{
		ShowDebugContent = value;
	}

	/*
	 * This is used by the GameHelpMenu prefab, it uses the IDs from the
	 * AchievementManager prefab stored in Resources/Main/Achievements
	 */

	Achievements _achievements;
	public Achievements AchievementData
	{
		get { return _achievements; }
	}

	GameStrings _gameStrings;

	public string GetGameString(string id)
	{
		// English is used until a user is loaded.
		Language language = CurrentUserData != null ? CurrentUserData.language : Language.ENGLISH;
		return _gameStrings.GetGameString(id, language);
	}

	CaptionStrings _captionStrings;

	public string GetCaptionString(string filename)
	{
		Language language = CurrentUserData != null ? CurrentUserData.language : Language.ENGLISH;
		return _captionStrings.GetCaptionString(filename, language);
	}

	UserData _currentUserData;
	public UserData CurrentUserData
	{
		get { return _currentUserData; }
	}

	private string _currentUserName;
	public string CurrentUserName
	{
		get { return _currentUserName; }
	}

	public bool IsPracticeOnlyUser
	{
		get { return _currentUserName == PRACTICE_ONLY_USERNAME; }
	}

	#region USER_NAMES

	UserNames _userNames;
	public bool isExpandedUserVersion = false;

	public void LoadUserNames() {
		// NOTE if updates are made to save files maintained on the ipad then I need
		// to reuse the pattern here where I create a user account
		// since _userNames are stored in a different data structure this hopefully
		// should be ok
		// If versions are changed then data will be lost, sorry!
		float saveVersion = PlayerPrefs.GetFloat("saveVersion", 0);
		// Anything saved under an older version, or with no version at all (read as 0), is deleted
		// entirely, name list included.
		if (saveVersion < SAVE_VERSION_NUMBER)
		{
			Debug.LogWarning("Deleting save data");
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}
		PlayerPrefs.SetFloat("saveVersion", SAVE_VERSION_NUMBER);

		if (PlayerPrefs.HasKey("usernames"))
		{
			_userNames = new UserNames(JSONNode.LoadFromBase64(PlayerPrefs.GetString("usernames")));
		}
		else
		{
			_userNames = new UserNames();
		}
	}

	public List<string> GetUserNames()
	{
		List<string> userNames = new List<string>(_userNames.Names);
		// The practice-only account is kept in storage but hidden from the login list.
		userNames.Remove(PRACTICE_ONLY_USERNAME); // the user whose data is loaded when a single user is in practice mode
		return userNames;
	}

	/// <summary>
	/// Called by the login module when a new user logs in
	/// </summary>
	/// <param name="name"></param>
	public bool AddNewUsername(string name)
	{
		bool validNames = false;
		// Duplicate names are rejected and return false; a new name starts with fresh data that
		// replaces any leftover "user_" entry.
		if (!_userNames.ContainsName(name))
		{
			_userNames.AddName(name);
			SetCurrentUser(name, true);

			JSONNode userNames = _userNames.ToJSON();
			PlayerPrefs.SetString("usernames", userNames.SaveToBase64());

			validNames = true;
		}
		return validNames;
	}

	public void DeleteUserData(string name)
	{
		_userNames.RemoveName(name);
		JSONNode userNames = _userNames.ToJSON();
		PlayerPrefs.SetString("usernames", userNames.SaveToBase64());

		if (PlayerPrefs.HasKey("user_" + name))
		{
			PlayerPrefs.DeleteKey("user_" + name);
		}

	}

	public void DeleteAllUserData()
	{
		// A copy is iterated because DeleteUserData changes the name list.
		List<string> names = new List<string>(GetUserNames());
		foreach (string name in names)
		{
			DeleteUserData(name);
		}
	}

	#endregion

	#region INIT

	public void SetCurrentUser(string name, bool isNewUser = false)
	{
		_currentUserName = name;
		LoadCurrentUserData(isNewUser);
	}

	public void SaveCurrentUserData()
	{
		JSONNode data = _currentUserData.ToJSON();
		PlayerPrefs.SetString("user_" + _currentUserName, data.SaveToBase64());
		PlayerPrefs.Save();
	}

	public void SaveDataArcadeGameState()
	{
	}

	public void LoadCurrentUserData(bool isNewUser = false)
	{
		string key = "user_" + _currentUserName;
		// A new user always gets default data, even if a stored key already exists.
		if (!isNewUser && PlayerPrefs.HasKey(key))
		{
			JSONNode loadedUserData = JSONNode.LoadFromBase64(PlayerPrefs.GetString(key));
			_currentUserData = new UserData(loadedUserData);


		}
		else
		{
			_currentUserData = new UserData();
		}

		// Reapplies the loaded audio settings to the sound manager.
		SetSFX(_currentUserData.sfx);
		SetMusic(_currentUserData.music);
	}

	public void LoadDataArcadeUser(string userdata)
	{

	}

	public void ClearDataArcadeUser()
	{
		if (_currentUserData != null)
		{
			SaveCurrentUserData();
			_currentUserData = null;
		}
	}

	/// <summary>
	/// Meant only for debugging
	/// </summary>
	public void PrintCurrentUserData()
	{
		JSONNode data = _currentUserData.ToJSON();
		print(data.ToString());
	}

	/// <summary>
	/// Meant only for admin
	/// </summary>
	public void ResetCurrentUserData()
	{
		_currentUserData = new UserData();
		SaveCurrentUserData();
	}

	#endregion
}
