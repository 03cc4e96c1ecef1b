using SimpleJSON;

/// <summary>
/// One saved game: where the player is on the journey, the settings, the parties at each camp, the
/// Zoombinis made, the levels reached and what was earned. Saved under "user_" plus the game's name.
/// </summary>
public class UserData : ISaveable {
	/// <summary>
	/// The path being travelled, and the index of its puzzle being played; -1 when not on a path.
	/// </summary>
	public int currentPath = -1;
	public int currentIndexInPath = -1;
	public PuzzleMode currentPuzzleMode = PuzzleMode.JOURNEY;
	public int currentFreeplayLevel;

	public Language language = Language.ENGLISH;
	public bool captions;
	public bool sfx = true;
	public bool music = true;

	public TravelParty creatorParty = new TravelParty();
	public TravelParty shelterRockParty = new TravelParty();
	public TravelParty shadeTreeParty = new TravelParty();
	public TravelParty currentParty = new TravelParty();

	public CubbyData shelterRockCubbies = new CubbyData();
	public CubbyData shadeTreeCubbies = new CubbyData();
	public RestStopState shelterRockState = new RestStopState();
	public RestStopState shadeTreeState = new RestStopState();
	public ZoombinivilleState zoombinivilleState = new ZoombinivilleState();

	public CreatedZoombinis createdZoombinis = new CreatedZoombinis();
	public CohortCounts cohortCounts = new CohortCounts();
	public PathLevels pathLevels = new PathLevels();
	public VisitedModules visitedModules = new VisitedModules();
	public EarnedAchievements earnedAchievements = new EarnedAchievements();

	/// <summary>
	/// Not saved: true until the Ferryboat has been played since the game was started.
	/// </summary>
	public bool ferryboatFirstTimeThisLaunch = true;

	public UserData() {
	}

	public UserData(JSONNode input) {
		FromJSON(input);
	}

	/// <summary>
	/// Achievements earned plus Zoombiniville buildings.
	/// </summary>
	public int GetAchievementCount() {
		return earnedAchievements.Count + zoombinivilleState.BuildingAwardCount;
	}

	/// <summary>
	/// The Zoombinis a site holds. The island holds those still waiting there and those not yet
	/// made (up to DataManager's MAX_ZOOMBINIS); a camp its party and its cubbies.
	/// </summary>
	public int CountZoombinisAtSite(Module site) {
		switch(site) {
			case Module.ZoombiniIsle:
				return DataManager.Instance.MAX_ZOOMBINIS - createdZoombinis.CountZoombinis() + creatorParty.CountParty();
			case Module.ShelterRock:
				return shelterRockParty.CountParty() + shelterRockCubbies.CountZoombinis();
			case Module.ShadeTree:
				return shadeTreeParty.CountParty() + shadeTreeCubbies.CountZoombinis();
			case Module.Zoombiniville:
				return zoombinivilleState.CountOccupants();
			default:
				return 0;
		}
	}

	public JSONNode ToJSON() {
		JSONClass node = new JSONClass();
		node["currentPath"] = new JSONData(currentPath);
		node["currentIndexInPath"] = new JSONData(currentIndexInPath);
		node["currentPuzzleMode"] = currentPuzzleMode.ToString();
		node["currentFreeplayLevel"] = new JSONData(currentFreeplayLevel);
		node["language"] = language.ToString();
		node["captions"] = new JSONData(captions);
		node["sfx"] = new JSONData(sfx);
		node["music"] = new JSONData(music);
		node["creatorParty"] = creatorParty.ToJSON();
		node["shelterRockParty"] = shelterRockParty.ToJSON();
		node["shadeTreeParty"] = shadeTreeParty.ToJSON();
		node["currentParty"] = currentParty.ToJSON();
		node["shelterRockCubbies"] = shelterRockCubbies.ToJSON();
		node["shadeTreeCubbies"] = shadeTreeCubbies.ToJSON();
		node["shelterRockState"] = shelterRockState.ToJSON();
		node["shadeTreeState"] = shadeTreeState.ToJSON();
		node["zoombinivilleState"] = zoombinivilleState.ToJSON();
		node["createdZoombinis"] = createdZoombinis.ToJSON();
		node["cohortCounts"] = cohortCounts.ToJSON();
		node["pathLevels"] = pathLevels.ToJSON();
		node["visitedModules"] = visitedModules.ToJSON();
		node["earnedAchievements"] = earnedAchievements.ToJSON();
		return node;
	}

	public void FromJSON(JSONNode input) {
		currentPath = input["currentPath"].AsInt;
		currentIndexInPath = input["currentIndexInPath"].AsInt;
		currentPuzzleMode = (PuzzleMode)System.Enum.Parse(typeof(PuzzleMode), input["currentPuzzleMode"]);
		currentFreeplayLevel = input["currentFreeplayLevel"].AsInt;
		language = (Language)System.Enum.Parse(typeof(Language), input["language"]);
		captions = input["captions"].AsBool;
		sfx = input["sfx"].AsBool;
		music = input["music"].AsBool;
		creatorParty.FromJSON(input["creatorParty"]);
		shelterRockParty.FromJSON(input["shelterRockParty"]);
		shadeTreeParty.FromJSON(input["shadeTreeParty"]);
		currentParty.FromJSON(input["currentParty"]);
		shelterRockCubbies.FromJSON(input["shelterRockCubbies"]);
		shadeTreeCubbies.FromJSON(input["shadeTreeCubbies"]);
		shelterRockState.FromJSON(input["shelterRockState"]);
		shadeTreeState.FromJSON(input["shadeTreeState"]);
		zoombinivilleState.FromJSON(input["zoombinivilleState"]);
		createdZoombinis.FromJSON(input["createdZoombinis"]);
		cohortCounts.FromJSON(input["cohortCounts"]);
		pathLevels.FromJSON(input["pathLevels"]);
		visitedModules.FromJSON(input["visitedModules"]);
		earnedAchievements.FromJSON(input["earnedAchievements"]);
	}
}
