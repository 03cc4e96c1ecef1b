/*
 * Builds a 13x13 puzzle board from level data. LoadGrid walks the tile records and gives each grid
 * cell a tile component or a button prefab, links switches to the directional or stasis tiles they
 * recolor, and records the tiles flagged for each role. Awake must run first, because it sets the
 * static singleton and the color-to-arrow-sprite table that the static helpers read; OnDestroy
 * clears both. The static Set* methods later push a Zoombini attribute filter onto the tiles
 * stored for a role. For data collection, LoadGrid also records cell numbers,
 * SortArrowsForDataArcade groups the directional tiles, and GetDataArcadeSolutionString formats
 * either set as an underscore-joined string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BubblewonderAbyssGrid : PuzzleGrid 
{
	private const string POWER_UP_LABEL = "power_up";

	public Sprite _up;
	public Sprite _down;
	public Sprite _left;
	public Sprite _right;

	public Sprite _upInactive;
	public Sprite _downInactive;
	public Sprite _leftInactive;
	public Sprite _rightInactive;

	public Sprite _upRed;
	public Sprite _downRed;
	public Sprite _leftRed;
	public Sprite _rightRed;

	public Sprite _upPurple;
	public Sprite _downPurple;
	public Sprite _leftPurple;
	public Sprite _rightPurple;

	public Sprite _upYellow;
	public Sprite _downYellow;
	public Sprite _leftYellow;
	public Sprite _rightYellow;

	public Sprite _upGreen;
	public Sprite _downGreen;
	public Sprite _leftGreen;
	public Sprite _rightGreen;

	public Sprite _void;

	/// <summary>
	/// Green sparkle.
	/// </summary>
	public Sprite _greenStars;
	/// <summary>
	/// Yellow version.
	/// </summary>
	public Sprite _yellowStars;
	/// <summary>
	/// Purple version.
	/// </summary>
	public Sprite _purpleStars;
	/// <summary>
	/// Red version.
	/// </summary>
	public Sprite _redStars;

	public Sprite _launchUp;
	public Sprite _launchRight;
	public Sprite _launchLeft;
	public Sprite _launchDown;

	/// <summary>
	/// GetZoombiniBodyImage indexes these arrays by trait value 0 to 4, so each array needs at
	/// least five entries for every trait to resolve.
	/// </summary>
	public Sprite[] _zoombiniEyes;
	public Sprite[] _zoombiniHair;
	public Sprite[] _zoombiniNose;
	public Sprite[] _zoombiniFeet;
	/// <summary>
	/// The static Spawn* helpers instantiate these prefabs and hand the new objects to the caller,
	/// who positions them.
	/// </summary>
	public GameObject _glowPrefab;
	public GameObject _vortexPrefab;
	public GameObject _stasisPrefab;
	public GameObject _switchPrefab;

	/// <summary>
	/// A Start tile instantiates the right-facing button if its record's _right flag is set, and
	/// the up-facing button otherwise.
	/// </summary>
	public GameObject _platformButtonPrefabUp;
	public GameObject _platformButtonPrefabRight;

	/// <summary>
	/// Only these two directions have hoop prefabs, so SpawnBubbleHoopObject returns null for Left
	/// and Down.
	/// </summary>
	public GameObject _rightBubbleHoopPrefab;
	public GameObject _upBubbleHoopPrefab;

	/// <summary>
	/// Built in Awake from the sprite quartets above; each group holds one sprite per direction.
	/// </summary>
	private BubblewonderAbyssArrowColorGroup _baseArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _redArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _greenArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _purpleArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _yellowArrowColorGroup;
	private BubblewonderAbyssArrowColorGroup _inactiveArrowColorGroup;

	/// <summary>
	/// Fetched from this same GameObject in Awake; PlayPowerupAnimation needs it to be present.
	/// </summary>
	private SortedEntityAnimationController _animationController;

	/// <summary>
	/// These bound the walk in GetNextTileFromCoordInDirection, and WIDTH is also the row stride of
	/// the data-collection cell numbers.
	/// </summary>
	private const int WIDTH = 13;
	private const int HEIGHT = 13;

	/// <summary>
	/// Each switch without a mimic draws one color from this pool and removes it. Because the pool
	/// is filled only in Awake, four such switches use up every color.
	/// </summary>
	private List<BubblewonderAbyssColors> _availableSwitchColors;
	/// <summary>
	/// Every tile flagged as a key or as a switcher is stored and receives the filter from SetKey
	/// or SetSwitcher.
	/// </summary>
	private List<BubblewonderAbyssTile> _keys;
	/// <summary>
	/// Each single-role field keeps the last tile flagged for that role and stays null if no record
	/// sets the flag. The level must therefore flag a tile before that role's Set* method is
	/// called.
	/// </summary>
	private BubblewonderAbyssTile _alt1;
	private BubblewonderAbyssTile _alt2;
	private List<BubblewonderAbyssTile> _switcher;
	private BubblewonderAbyssTile _vulnerable;
	private BubblewonderAbyssTile _helpful;
	private BubblewonderAbyssTile _hero;
	private BubblewonderAbyssTile _trigger;
	private BubblewonderAbyssTile _releaser;
	private BubblewonderAbyssTile _pivot;
	private BubblewonderAbyssTile _nl;
	private BubblewonderAbyssTile _na1;
	private BubblewonderAbyssTile _na2;
	private BubblewonderAbyssTile _distractor1;
	private BubblewonderAbyssTile _distractor2;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static helper that reads prefabs, sprite
	/// arrays, tiles or role fields goes through it.
	/// </summary>
	private static BubblewonderAbyssGrid _singleton;

	/// <summary>
	/// Keyed by color, including None for the base arrows and Inactive; GetArrowSprite reads it
	/// without going through the singleton.
	/// </summary>
	private static Dictionary<BubblewonderAbyssColors, BubblewonderAbyssArrowColorGroup> _arrowColorGroups;






	#region Data Collection
	/// <summary>
	/// Maps WORMHOLES, SPARKLING_LIGHTS and COLORED_TRIGGER_GRIDS to the cell numbers of the abyss,
	/// stasis and switch tiles. It is rebuilt on each LoadGrid.
	/// </summary>
	private Dictionary<string, List<int>> _solutionAttributes;
	/// <summary>
	/// Holds every directional tile that LoadGrid creates, for later sorting by
	/// SortArrowsForDataArcade.
	/// </summary>
	private List<BubblewonderAbyssTileDirectional> _directionalTiles;
	/// <summary>
	/// Maps each arrow category to a cell-number-to-label table; SortedDictionary makes the output
	/// ordered by cell number.
	/// </summary>
	private Dictionary<string, SortedDictionary<int, string>> _arrowSolutionAttributes;
	#endregion

	protected override void Awake()
	{
		base.Awake();

		// Static helpers such as GetNextTileFromCoordInDirection and the Set* methods reach this
		// instance through the singleton.
		_singleton = this;

		_animationController = this.GetComponent<SortedEntityAnimationController>();

		_baseArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_up, _down, _left, _right);
		_redArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upRed, _downRed, _leftRed, _rightRed);
		_greenArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upGreen, _downGreen, _leftGreen, _rightGreen);
		_purpleArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upPurple, _downPurple, _leftPurple, _rightPurple);
		_yellowArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upYellow, _downYellow, _leftYellow, _rightYellow);
		_inactiveArrowColorGroup = new BubblewonderAbyssArrowColorGroup(_upInactive, _downInactive, _leftInactive, _rightInactive);

		// The table is created anew rather than added to, so a later grid's Awake replaces the
		// sprites that every static caller sees.
		_arrowColorGroups = new Dictionary<BubblewonderAbyssColors, BubblewonderAbyssArrowColorGroup>();
		_arrowColorGroups.Add(BubblewonderAbyssColors.None, _baseArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Red, _redArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Purple, _purpleArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Yellow, _yellowArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Green, _greenArrowColorGroup);
		_arrowColorGroups.Add(BubblewonderAbyssColors.Inactive, _inactiveArrowColorGroup);

		// These four colors are the whole pool that switches without a mimic draw from at random.
		_keys = new List<BubblewonderAbyssTile>();
		_switcher = new List<BubblewonderAbyssTile>();
		_availableSwitchColors = new List<BubblewonderAbyssColors>();
		_availableSwitchColors.Add(BubblewonderAbyssColors.Green);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Yellow);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Red);
		_availableSwitchColors.Add(BubblewonderAbyssColors.Purple);
	}

	protected void OnDestroy()
	{
		// Clearing the statics stops static helpers from reaching a destroyed grid's prefabs and
		// sprites.
		_singleton = null;
		_arrowColorGroups = null;
	}

	/// <summary>
	/// Gives the target tile the switch's color and registers it with the switch. A directional
	/// component is checked first, then stasis; a tile with neither is skipped without an error.
	/// </summary>
	private void SetupSwitchTarget(BubblewonderAbyssTileSwitch switchTile, PuzzleTile tile, BubblewonderAbyssColors color)
	{
		//Check to see if it's a directional tile
		BubblewonderAbyssTileDirectional dirTile = tile.GetComponent<BubblewonderAbyssTileDirectional>();
		if(dirTile != null)
		{
			dirTile.SetColor(color);
			switchTile.AddTargetTile(dirTile);
		}
		else
		{
			BubblewonderAbyssTileStasis stasisTile = tile.GetComponent<BubblewonderAbyssTileStasis>();
			if(stasisTile != null)
			{
				stasisTile.SetColor(color);
				switchTile.AddTargetTile(stasisTile);
			}
		}

		//Voids can't be turned back on
	}

	/// <summary>
	/// Get a direction vector for the given direction.
	/// </summary>
	/// <param name="direction">Direction.</param>
	public static Vector2 GetDirection(BubblewonderAbyssDirection direction)
	{
		// Y grows downward in grid coordinates, so Up is (0,-1) and Down is (0,1); any other value
		// returns the zero vector.
		Vector2 dirVector = Vector2.zero;
		switch(direction)
		{
		case BubblewonderAbyssDirection.Left:
			dirVector = new Vector2(-1, 0);
			break;
		case BubblewonderAbyssDirection.Right:
			dirVector = new Vector2(1, 0);
			break;
		case BubblewonderAbyssDirection.Up:
			dirVector = new Vector2(0, -1);
			break;
		case BubblewonderAbyssDirection.Down:
			dirVector = new Vector2(0, 1);
			break;
		}
		return dirVector;
	}

	/// <summary>
	/// Resets the data-collection state, then handles each tile record in list order. A switch that
	/// mimics another reads that switch's color and targets, so the mimicked switch must come
	/// earlier in _tiles. Coordinates are passed straight to GetTile.
	/// </summary>
	public void LoadGrid(BubblewonderAbyssGridData data)
	{
		_solutionAttributes = new Dictionary<string, List<int>>();
		_solutionAttributes["WORMHOLES"] = new List<int>();
		_solutionAttributes["SPARKLING_LIGHTS"] = new List<int>();
		_solutionAttributes["COLORED_TRIGGER_GRIDS"] = new List<int>();
		_directionalTiles = new List<BubblewonderAbyssTileDirectional>();

		//There are no validation checks for this, if you give it invalid parameters, make sure you fix them in the level.
		for(int i = 0; i < data._tiles.Count; i++)
		{
			BubblewonderAbyssTileData tileData = data._tiles[i];

			//Get the tile we're talking about
			PuzzleTile tile = GetTile(tileData._x, tileData._y);

			// Each handled tile type sets this value before the shared role-flag code below stores
			// it.
			BubblewonderAbyssTile tileComponent = null;
			switch(tileData._tileType)
			{
			case BubblewonderAbyssTileData.TileTypes.Start:
				// A Start tile is a prefab parented to the grid cell and centered at local zero,
				// and its tile component comes from the prefab rather than from the cell.
				GameObject buttonObject = null;
				if(tileData._right)
				{
					buttonObject = Instantiate(_platformButtonPrefabRight);
				}
				else
				{
					buttonObject = Instantiate(_platformButtonPrefabUp);
				}

				buttonObject.transform.parent = tile.transform;
				buttonObject.transform.localPosition = Vector3.zero;

				tileComponent = buttonObject.GetComponent<BubblewonderAbyssTile>();
				BubblewonderAbyssTilePlatformButton button = buttonObject.GetComponent<BubblewonderAbyssTilePlatformButton>();

				// Each set flag is passed in turn in Up, Down, Left, Right order; the button's
				// SetDirection decides how repeated calls combine.
				if(tileData._up)
				{
					button.SetDirection(BubblewonderAbyssDirection.Up);
				}
				if(tileData._down)
				{
					button.SetDirection(BubblewonderAbyssDirection.Down);
				}
				if(tileData._left)
				{
					button.SetDirection(BubblewonderAbyssDirection.Left);
				}
				if(tileData._right)
				{
					button.SetDirection(BubblewonderAbyssDirection.Right);
				}

				button.SetSortingLayerIndex(tileData._sortingIndex);
				break;
			case BubblewonderAbyssTileData.TileTypes.Directional:
				// The directional component goes on the cell itself, and the base tile component
				// is then read back from the cell.
				BubblewonderAbyssTileDirectional directionalTile = tile.gameObject.AddComponent<BubblewonderAbyssTileDirectional>();
				tileComponent = tile.GetComponent<BubblewonderAbyssTile>();
				// For example, _up and _left set gives dirCount 2, so isSingle is false and the
				// active direction comes from the data. With exactly one flag, isSingle is true
				// and SetActiveDirection is skipped.
				int dirCount = (tileData._up == true ? 1 : 0) + (tileData._down == true ? 1 : 0) + (tileData._left == true ? 1 : 0) + (tileData._right == true ? 1 : 0);
				bool isSingle = dirCount == 1;
				// Directions are added clockwise: Up, Right, Down, Left.
				if(tileData._up == true)
				{
					directionalTile.AddDirection(BubblewonderAbyssDirection.Up, isSingle);
				}
				if(tileData._right == true)
				{
					directionalTile.AddDirection(BubblewonderAbyssDirection.Right, isSingle);
				}
				if(tileData._down == true)
				{
					directionalTile.AddDirection(BubblewonderAbyssDirection.Down, isSingle);
				}
				if(tileData._left == true)
				{
					directionalTile.AddDirection(BubblewonderAbyssDirection.Left, isSingle);
				}

				if(dirCount >= 2)
				{
					directionalTile.SetActiveDirection(tileData._activeDirection);
				}

				//Datacollection.
				_directionalTiles.Add(directionalTile);
				break;
			case BubblewonderAbyssTileData.TileTypes.Stasis:
				tile.gameObject.AddComponent<BubblewonderAbyssTileStasis>();
				tileComponent = tile.GetComponent<BubblewonderAbyssTile>();
				// Cell numbers come from ConvertTileToDataArcadeCell; a tile at x=3, y=2 is
				// recorded as 2*13+3+1 = 30.
				_solutionAttributes["SPARKLING_LIGHTS"].Add(ConvertTileToDataArcadeCell(tileData));
				break;
			case BubblewonderAbyssTileData.TileTypes.Switch:
				BubblewonderAbyssTileSwitch switchTile = tile.gameObject.AddComponent<BubblewonderAbyssTileSwitch>();
				BubblewonderAbyssColors switchColors = BubblewonderAbyssColors.Inactive;
				// A value of -1 in either mimic coordinate means "no mimic". Otherwise this switch
				// copies the mimicked switch's color instead of drawing from the pool.
				if(tileData._mimicX != -1 && tileData._mimicY != -1)
				{
					PuzzleTile mimicTile = GetTile(tileData._mimicX, tileData._mimicY);
					BubblewonderAbyssTileSwitch mimicSwitch = mimicTile.GetComponent<BubblewonderAbyssTileSwitch>();
					switchColors = mimicSwitch.GetColor();
				}
				else
				{
					// The integer Range excludes its maximum, so the index is 0 to Count-1.
					int colorIndex = UnityEngine.Random.Range(0, _availableSwitchColors.Count);
					switchColors = _availableSwitchColors[colorIndex];
					// Removing the drawn color keeps a later non-mimic switch from getting the
					// same color.
					_availableSwitchColors.Remove(switchColors);
				}
				switchTile.SetColor(switchColors);

				// The first target is always linked, while the second and third are linked only
				// when neither of their coordinates is -1.
				int switchX1 = tileData._switchX1;
				int switchY1 = tileData._switchY1;
				PuzzleTile targetTile = GetTile(switchX1, switchY1);
				SetupSwitchTarget(switchTile, targetTile, switchColors);

				int switchX2 = tileData._switchX2;
				int switchY2 = tileData._switchY2;
				if(switchX2 != -1 && switchY2 != -1)
				{
					targetTile = GetTile(switchX2, switchY2);
					SetupSwitchTarget(switchTile, targetTile, switchColors);
				}
				
				int switchX3 = tileData._switchX3;
				int switchY3 = tileData._switchY3;
				if(switchX3 != -1 && switchY3 != -1)
				{
					targetTile = GetTile(switchX3, switchY3);
					SetupSwitchTarget(switchTile, targetTile, switchColors);
				}
				
				// After this step, each switch's target list also includes the other switch's
				// targets, so both drive the tiles of their shared color.
				if(tileData._mimicX != -1 && tileData._mimicY != -1)
				{
					PuzzleTile mimicTile = GetTile(tileData._mimicX, tileData._mimicY);
					BubblewonderAbyssTileSwitch mimicSwitch = mimicTile.GetComponent<BubblewonderAbyssTileSwitch>();

					// Store this switches target array for iterating.
					List<BubblewonderAbyssTile> list1 = switchTile.GetTargetTiles();

					// Store the target tiles from the mimic switch.
					List<BubblewonderAbyssTile> mimicList = mimicSwitch.GetTargetTiles();

					// Add the mimic list to this list.
					foreach(BubblewonderAbyssTile target in mimicList)
					{
						switchTile.AddTargetTile(target);
					}

					// Now go the other way.
					foreach(BubblewonderAbyssTile target in list1)
					{
						mimicSwitch.AddTargetTile(target);
					}
				}

				// Read after the switch component is added, so the cell's base tile component is
				// found.
				tileComponent = tile.GetComponent<BubblewonderAbyssTile>();
				_solutionAttributes["COLORED_TRIGGER_GRIDS"].Add(ConvertTileToDataArcadeCell(tileData));
				break;
			case BubblewonderAbyssTileData.TileTypes.Abyss:
				tile.gameObject.AddComponent<BubblewonderAbyssTileVoid>();
				tileComponent = tile.GetComponent<BubblewonderAbyssTile>();
				_solutionAttributes["WORMHOLES"].Add(ConvertTileToDataArcadeCell(tileData));
				break;
			case BubblewonderAbyssTileData.TileTypes.Exit:
				BubblewonderAbyssTileExit exitTile = tile.gameObject.AddComponent<BubblewonderAbyssTileExit>();
				tileComponent = tile.GetComponent<BubblewonderAbyssTile>();
				// The exit type is copied from the record so the exit tile knows which exit this
				// is.
				exitTile.PuzzleExitType = tileData._puzzleExitType;
				break;
			}

			// Stored as a float vector; ConvertTileToDataArcadeCell casts the coordinates back to
			// int.
			tileComponent.Coordinates = new Vector2(tileData._x, tileData._y);

			//Setup the target deck.
			if(tileData._key == true)
			{
				_keys.Add(tileComponent);
			}
			// Single-role flags overwrite one another, so if two records set _alt1 the later one
			// wins. One record may carry several roles.
			if(tileData._alt1 == true)
			{
				_alt1 = tileComponent;
			}
			if(tileData._alt2 == true)
			{
				_alt2 = tileComponent;
			}
			if(tileData._switcher == true)
			{
				_switcher.Add(tileComponent);
			}
			if(tileData._helpful == true)
			{
				_helpful = tileComponent;
			}
			if(tileData._vulnerable == true)
			{
				_vulnerable = tileComponent;
			}
			if(tileData._hero == true)
			{
				_hero = tileComponent;
			}
			if(tileData._trigger == true)
			{
				_trigger = tileComponent;
			}
			if(tileData._releaser == true)
			{
				_releaser = tileComponent;
			}
			if(tileData._pivot == true)
			{
				_pivot = tileComponent;
			}
			if(tileData._nl == true)
			{
				_nl = tileComponent;
			}
			if(tileData._na1 == true)
			{
				_na1 = tileComponent;
			}
			if(tileData._na2 == true)
			{
				_na2 = tileComponent;
			}
			if(tileData._distractor1 == true)
			{
				_distractor1 = tileComponent;
			}
			if(tileData._distractor2 == true)
			{
				_distractor2 = tileComponent;
			}
		}
	}

	public void PlayPowerupAnimation()
	{
		// Plays from the power_up label to power_up_end with no completion callback.
		_animationController.GoToAndPlay(POWER_UP_LABEL, "power_up_end", false, null);
	}

	/// <summary>
	/// Steps one cell at a time from the given coordinate, skips cells without a tile component and
	/// returns the first tile found; the starting cell itself is never checked. For example, going
	/// Right from (2,5) past empty (3,5) and (4,5) returns the tile at (5,5). Leaving the 13x13
	/// bounds logs an error and returns null.
	/// </summary>
	public static BubblewonderAbyssTile GetNextTileFromCoordInDirection(Vector2 coordinate, BubblewonderAbyssDirection direction)
	{
		// The casts truncate the float coordinates to whole cells.
		int x = (int)coordinate.x;
		int y = (int)coordinate.y;
		Vector2 dirVector = GetDirection(direction);

		BubblewonderAbyssTile nextTile = null;
		while(nextTile == null)
		{
			x += (int)dirVector.x;
			y += (int)dirVector.y;

			if(x < 0 || y < 0 || x >= WIDTH || y >= HEIGHT)
			{
				Debug.LogError("Went out of range of the grid, this is not good.");
				break;
			}

			PuzzleTile tile = _singleton.GetTile(x, y);
			nextTile = tile.GetComponent<BubblewonderAbyssTile>();
			
			if(nextTile != null)
			{
				return nextTile;
			}
		}
		
		return null;
	}

	public static Sprite GetZoombiniBodyImage(ZoombiniAttributes attribute, int traitIndex)
	{
		// Trait values run from 0 to 4; any other value logs an error and returns null before an
		// array is touched.
		if(traitIndex < 0 || traitIndex > 4)
		{
			Debug.LogError("Trait value must be between 0 and 4.");
			return null;
		}

		Sprite[] sprites = null;
		switch(attribute)
		{
		case ZoombiniAttributes.EYES:
			sprites = _singleton._zoombiniEyes;
			break;
		case ZoombiniAttributes.FEET:
			sprites = _singleton._zoombiniFeet;
			break;
		case ZoombiniAttributes.HAIR:
			sprites = _singleton._zoombiniHair;
			break;
		case ZoombiniAttributes.NOSE:
			sprites = _singleton._zoombiniNose;
			break;
		default:
			Debug.LogError("Invalid Attribute " + attribute + " passed to funciton.");
			return null;
		}

		return sprites[traitIndex];
	}

	public static Sprite GetArrowSprite(BubblewonderAbyssColors color, BubblewonderAbyssDirection direction)
	{
		// Only the six colors registered in Awake have groups; any other color makes the
		// dictionary indexer throw KeyNotFoundException.
		BubblewonderAbyssArrowColorGroup group = _arrowColorGroups[color];
		return group.GetSprite(direction);
	}

	public static GameObject SpawnDropTargetObject()
	{
		// The spawned object has no parent; the caller places it and owns its lifetime.
		GameObject drop = (GameObject)GameObject.Instantiate(_singleton._glowPrefab);
		return drop;
	}

	public static GameObject SpawnDropVortexObject()
	{
		GameObject drop = (GameObject)GameObject.Instantiate(_singleton._vortexPrefab);
		return drop;
	}

	public static GameObject SpawnDropStasisObject()
	{
		GameObject stasis = (GameObject)GameObject.Instantiate(_singleton._stasisPrefab);
		return stasis;
	}

	public static GameObject SpawnDropSwitchObject()
	{
		GameObject dropSwitch = (GameObject)GameObject.Instantiate(_singleton._switchPrefab);
		return dropSwitch;
	}

	public static GameObject SpawnBubbleHoopObject(BubblewonderAbyssDirection direction)
	{
		switch(direction)
		{
		case BubblewonderAbyssDirection.Right:
			GameObject hoop = (GameObject)GameObject.Instantiate(_singleton._rightBubbleHoopPrefab);
			return hoop;
		case BubblewonderAbyssDirection.Up:
			GameObject hoop2 = (GameObject)GameObject.Instantiate(_singleton._upBubbleHoopPrefab);
			return hoop2;
		}
		return null;
	}

	public static void SetKey(ZoombiniAttributes attribute, int traitIndex)
	{
		// An empty key list makes this a no-op. The single-role setters below, by contrast,
		// dereference their tile directly.
		foreach(BubblewonderAbyssTile tile in _singleton._keys)
		{
			tile.AddZoombiniFilter(attribute, traitIndex);
		}
	}

	public static void SetAlt1(ZoombiniAttributes attribute, int traitIndex)
	{
		// Each single-role setter forwards to the one tile recorded for that role; the base tile's
		// AddZoombiniFilter does nothing unless a subclass overrides it.
		_singleton._alt1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetAlt2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._alt2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetSwitcher(ZoombiniAttributes attribute, int traitIndex)
	{
		foreach(BubblewonderAbyssTile tile in _singleton._switcher)
		{
			tile.AddZoombiniFilter(attribute, traitIndex);
		}
	}

	public static void SetHero(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._hero.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetTrigger(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._trigger.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetReleaser(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._releaser.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetPivot(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._pivot.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNL(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._nl.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNA1(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._na1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetNA2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._na2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetDistractor1(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._distractor1.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetDistractor2(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._distractor2.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetHelper(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._helpful.AddZoombiniFilter(attribute, traitIndex);
	}

	public static void SetVulnerable(ZoombiniAttributes attribute, int traitIndex)
	{
		_singleton._vulnerable.AddZoombiniFilter(attribute, traitIndex);
	}



	#region DataCollection
	/// <summary>
	/// Cell numbers are 1-based and row-major: (y*13)+x+1, so (0,0) gives 1 and (12,12) gives 169.
	/// </summary>
	public static int ConvertTileToDataArcadeCell(BubblewonderAbyssTileData td)
	{
		return ConvertTileToDataArcadeCell(td._x, td._y);
	}
	
	public static int ConvertTileToDataArcadeCell(BubblewonderAbyssTile tile)
	{
		// Truncates the stored float coordinates before computing the cell number.
		return ConvertTileToDataArcadeCell((int)tile.Coordinates.x, (int)tile.Coordinates.y);
	}
	
	public static int ConvertTileToDataArcadeCell(int x, int y)
	{
		return (y * WIDTH) + x + 1;
	}
	
	/// <summary>
	/// Must run after LoadGrid, which fills _directionalTiles, and before arrow keys are passed to
	/// GetDataArcadeSolutionString. Multi-direction arrows go to CHANGING_ARROWS; single arrows go
	/// to STATIC_ARROWS or to the table for their controlling attribute.
	/// </summary>
	public void SortArrowsForDataArcade()
	{
		_arrowSolutionAttributes = new Dictionary<string, SortedDictionary<int, string>>();
		_arrowSolutionAttributes["STATIC_ARROWS"] = new SortedDictionary<int, string>();
		_arrowSolutionAttributes["CHANGING_ARROWS"] = new SortedDictionary<int, string>();
		_arrowSolutionAttributes["HAIR_ARROWS"] = new SortedDictionary<int, string>();
		_arrowSolutionAttributes["FEET_ARROWS"] = new SortedDictionary<int, string>();
		_arrowSolutionAttributes["NOSE_ARROWS"] = new SortedDictionary<int, string>();
		_arrowSolutionAttributes["EYES_ARROWS"] = new SortedDictionary<int, string>();

		//First, sort arrows.
		foreach(BubblewonderAbyssTileDirectional tile in _directionalTiles)
		{
			int tileIndex = ConvertTileToDataArcadeCell(tile);

			//Need to find hair arrows, feet arrows, nose arrows, eye arrows
			if(tile.IsMultidirection == true)
			{
				// Each directional tile sits in its own cell, so the indexer sets one entry per
				// tile.
				_arrowSolutionAttributes["CHANGING_ARROWS"][tileIndex] = tile.ActiveDirectionString;
			}
			else
			{
				ZoombiniAttributes attr = tile.ControllingZoombiniAttribute;
				if(attr == ZoombiniAttributes.NONE)
				{
					_arrowSolutionAttributes["STATIC_ARROWS"][tileIndex] = tile.ActiveDirectionString;
				}
				else
				{
					// For a single arrow controlled by HAIR with trait value 2, the label is the
					// direction string, then "HAIR", then "3", because trait values are shifted to
					// 1-based. It is stored under HAIR_ARROWS, which is one of the EYES, FEET,
					// HAIR and NOSE tables created above.
					string str = tile.ActiveDirectionString + attr.ToString();
					str = str + (tile.ZoombiniTraitValue + 1).ToString();
					_arrowSolutionAttributes[attr.ToString() + "_ARROWS"][tileIndex] = str;
				}
			}
		}
	}

	/// <summary>
	/// For a cell-list key, the cells are sorted and joined, so WORMHOLES with cells 30 and 5 gives
	/// "WORMHOLES_5_30", and an empty list gives "WORMHOLES_0". For an arrow key, each entry adds
	/// "_", its cell number and its label, with "_0" when the table is empty. An unknown key is
	/// returned unchanged.
	/// </summary>
	public string GetDataArcadeSolutionString(string key)
	{
		string soln = key;
		if(_solutionAttributes.ContainsKey(key) == true)
		{
			soln = soln + "_";
			if(_solutionAttributes[key].Count == 0)
			{
				soln += "0";
			}
			else
			{
				// Sorts the stored list in place, so it stays sorted after this call.
				_solutionAttributes[key].Sort();
				soln += string.Join("_", System.Array.ConvertAll<int, string>(_solutionAttributes[key].ToArray(), delegate(int x) { return x.ToString();}));
			}
		}
		else
		if(_arrowSolutionAttributes.ContainsKey(key) == true)
		{
			SortedDictionary<int, string> dic = _arrowSolutionAttributes[key];
			int count = 0;
			foreach(KeyValuePair<int, string> pair in dic)
			{
				soln = soln + "_" + pair.Key.ToString() + pair.Value;
				count++;
			}

			if(count == 0)
			{
				soln += "_0";
			}
		}

		return soln;
	}
	#endregion
}
