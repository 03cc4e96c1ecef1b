/*
 * Builds and fills a 5x5 (or 5x5x5) wall of MudballWallTile objects for a puzzle. SetupWall picks
 * the large or small MudballWallGrid and its sprites by puzzle level. RandomizeWall then gives
 * each tile attribute values from a random dimension-to-attribute mapping, and runs a coroutine
 * that flashes glowing tiles for four seconds before placing the 1-, 2- and 3-dot tiles and
 * raising initComplete. SetupWall must run first because it sets _grid and the sprites that every
 * later step uses. The dot-tile locations and shift offsets recorded along the way are read back
 * as strings, and AxisContainsValidTargets searches the filled grid for unhit scoring tiles.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MudballWallGridController : MonoBehaviour 
{
	/// <summary>
	/// RandomizeGrid compares the elapsed Time.time seconds against this value.
	/// </summary>
	private const int RANDOMIZE_DURATION 		= 4;
	private const int EASY_RANDOMIZE_TILE_COUNT = 1;
	private const int HARD_RANDOMIZE_TILE_COUNT = 8;

	private const int EASY_SHIFT_DIMENSIONS = 2;
	private const int EASY_SHIFT_LEVEL 		= 1;

	private const int HARD_SHIFT_DIMENSIONS = 3;
	private const int HARD_SHIFT_LEVEL 		= 3;
	private const int SHIFT_MAX_DISTANCE 	= 4;

	private const int GRID_ROWS 			= 5;
	private const int GRID_COLUMNS 			= 5;
	private const int GRID_PANELS 			= 5;

	public delegate void InitComplete();
	public event InitComplete initComplete;
	
	public Sprite 						_small1;
	public Sprite 						_small2;
	public Sprite 						_small3;
	public Sprite 						_smallGlow;

	public Sprite 						_large1;
	public Sprite 						_large2;
	public Sprite 						_large3;
	public Sprite 						_largeGlow;

	public MudballWallGrid 				_smallGrid;
	public MudballWallGrid 				_largeGrid;

	public SpriteRenderer				_hardWallImage;

	private MudballWallGrid 			_grid;

	private Sprite 						_oneDot;
	private Sprite 						_twoDot;
	private Sprite 						_threeDot;
	private Sprite 						_glow;

	/// <summary>
	/// Set by SetupWall to 1 on levels below 2 and to 8 otherwise; each flash frame lights this
	/// many random picks.
	/// </summary>
	private int 						_randomizedGlowTilesCount;

	/// <summary>
	/// These are shift multipliers. In InitializeGrid, _fyx and _fzx scale col and row in the
	/// row-dimension position, _fxy and _fzy scale pan and row in the column position, and _fxz and
	/// _fyz scale pan and col in the panel position. They start at 0, so with no shift each
	/// position equals a plain loop index.
	/// </summary>
	private int 						_fyx;
	private int 						_fzx;
	private int 						_fxy;
	private int 						_fzy;
	private int 						_fxz;
	private int 						_fyz;

	private int 						_threeDotTiles;
	private int 						_twoDotTiles;
	private int 						_oneDotTiles;

	private MudballWallAttributeMap		_attributeMap;
	public MudballWallAttributeMap AttributeMap 
	{
		get { return _attributeMap; }
	}

	/// <summary>
	/// Holds three lists indexed by dot count minus one, filled by PopulateGrid with each dot
	/// tile's DataArcadeLocation and read by GetTileLocationsWithDots.
	/// </summary>
	private List<List<int>>				_dataArcadeDotTileLocations;

	/// <summary>
	/// Logs a tile's value, color and shape, and adds the fill color only when it isn't None.
	/// </summary>
	private void PrintDebugTileInfo(MudballWallTile tile)
	{
		if(tile._fillColor != MudballWallColors.None)
		{
			DebugText.Instance.AppendText(tile._value + " tile: "
			                              + tile._color.ToString() + " , "
			                              + tile._shape.ToString() + " , "
			                              + tile._fillColor.ToString() + " fill");
		}
		else
		{
			DebugText.Instance.AppendText(tile._value + " tile: "
			                              + tile._color.ToString() + " , "
			                              + tile._shape.ToString());
		}
	}
	private void PopulateGrid()
	{
		// Recreated on every call so that locations from an earlier population don't carry over.
		_dataArcadeDotTileLocations = new List<List<int>>();
		_dataArcadeDotTileLocations.Add(new List<int>());
		_dataArcadeDotTileLocations.Add(new List<int>());
		_dataArcadeDotTileLocations.Add(new List<int>());

		// Hiding first clears the last glow frame left by RandomizeGrid before the dot tiles are
		// drawn.
		_grid.HideGrid();

		for(int i = 0; i < _oneDotTiles; i++)
		{
			MudballWallTile tile = _grid.GetRandomTile();
			
			// GetRandomTile can return null, so the pick is retried until a tile comes back.
			while(tile == null)
			{
				tile = _grid.GetRandomTile();
			}
			
			tile.SetImage(_oneDot);
			// AxisContainsValidTargets treats a tile as a target only when _value is above 0.
			tile.SetValue(1);

			PrintDebugTileInfo(tile);

			_dataArcadeDotTileLocations[0].Add(tile.DataArcadeLocation);
		}
		
		for(int i = 0; i < _twoDotTiles; i++)
		{
			MudballWallTile tile = _grid.GetRandomTile();
			
			while(tile == null)
			{
				tile = _grid.GetRandomTile();
			}
			
			tile.SetImage(_twoDot);
			tile.SetValue(2);

			PrintDebugTileInfo(tile);

			_dataArcadeDotTileLocations[1].Add(tile.DataArcadeLocation);
		}
		
		for(int i = 0; i < _threeDotTiles; i++)
		{
			MudballWallTile tile = _grid.GetRandomTile();
			
			while(tile == null)
			{
				tile = _grid.GetRandomTile();
			}
			
			tile.SetImage(_threeDot);
			tile.SetValue(3);

			PrintDebugTileInfo(tile);

			_dataArcadeDotTileLocations[2].Add(tile.DataArcadeLocation);
		}
	}

	private void InitializeGrid()
	{
		_attributeMap = new MudballWallAttributeMap();

		// Shift offsets must be chosen before the positions below are computed from them.
		DetermineShift();

		List<MudballDimensions> dimensions;
		List<MudballAttributes> attributes;

		if(!MudballWallController.Instance.IsHardMode)
		{
			dimensions = new List<MudballDimensions>{ MudballDimensions.Row, MudballDimensions.Column };
			attributes = new List<MudballAttributes>{ MudballAttributes.Color, MudballAttributes.Shape };
		}
		else
		{
			dimensions = new List<MudballDimensions>{ MudballDimensions.Row, MudballDimensions.Column, MudballDimensions.Panel };
			attributes = new List<MudballAttributes>{ MudballAttributes.Color, MudballAttributes.Shape, MudballAttributes.FillColor };
		}

		// Both lists have equal length in each mode and each pass removes one entry from each, so
		// every dimension gets a distinct random attribute; for example, hard mode might give
		// Row→Shape, Column→FillColor and Panel→Color.
		while(dimensions.Count > 0)
		{
			int chosenIndex = UnityEngine.Random.Range(0, dimensions.Count);
			MudballDimensions chosenDimension = dimensions[chosenIndex];
			dimensions.Remove(chosenDimension);

			chosenIndex = UnityEngine.Random.Range(0, attributes.Count);
			MudballAttributes chosenAttribute = attributes[chosenIndex];
			attributes.Remove(chosenAttribute);

			_attributeMap.AddMapping(chosenDimension, chosenAttribute);
		}

		for(int row = 0; row < GRID_ROWS; row++)
		{
			for(int col = 0; col < GRID_COLUMNS; col++)
			{
				for(int pan = 0; pan < GRID_PANELS; pan++)
				{
					MudballWallTile tile = _grid.GetTile(pan, col, row);

					MudballAttributes rowAttr = _attributeMap.GetAttribute(MudballDimensions.Row);
					// With _fyx = 2 and the other offsets 0, pan 1 and col 3 give 1 + 6 = 7, and 7
					// % 5 = 2, so the row attribute takes its value at index 2; with no shift the
					// index is just pan.
					int pos = pan + _fyx*col + _fzx*row;
					pos %= GRID_PANELS;
					int rowVal = _attributeMap.GetAttributeAtIndex(MudballDimensions.Row, pos);
					tile.SetTile(rowAttr, rowVal);

					MudballAttributes colAttr = _attributeMap.GetAttribute(MudballDimensions.Column);
					pos  = col + _fxy*pan + _fzy*row;
					pos %= GRID_COLUMNS;
					int colVal = _attributeMap.GetAttributeAtIndex(MudballDimensions.Column, pos);
					tile.SetTile(colAttr, colVal);
					// _hatch keeps the column position, and is overwritten by the panel position
					// when a panel attribute is mapped.
					tile._hatch = pos;

					MudballAttributes panAttr = _attributeMap.GetAttribute(MudballDimensions.Panel);
					// Stays -1 when the panel attribute is Invalid, and that pair is still passed
					// to _grid.SetTile.
					int panVal = -1;
					if(panAttr != MudballAttributes.Invalid)
					{
						pos = row + _fxz*pan + _fyz*col;
						pos %= GRID_ROWS;
						panVal = _attributeMap.GetAttributeAtIndex(MudballDimensions.Panel, pos);
						tile.SetTile(panAttr, panVal);
						tile._hatch = pos;
					}

					List<Tuple<MudballAttributes, int>> attribPairs = new List<Tuple<MudballAttributes, int>>();
					attribPairs.Add(new Tuple<MudballAttributes, int>(rowAttr, rowVal));
					attribPairs.Add(new Tuple<MudballAttributes, int>(colAttr, colVal));
					attribPairs.Add(new Tuple<MudballAttributes, int>(panAttr, panVal));
					_grid.SetTile(tile, attribPairs);

					if(MudballWallController.Instance.IsHardMode)
					{
						tile.DataArcadeID = string.Format("{0}{1}{2}", pan + 1, col + 1, row + 1);
						// For example, pan 1, col 2, row 3 gives the ID "234" and the location 25
						// + 15 + 2 + 1 = 43.
						tile.DataArcadeLocation = ((pan * 25) + (row * GRID_ROWS)) + col + 1;

					}
					else
					{
						tile.DataArcadeID = string.Format("{0}{1}{2}", pan + 1, col + 1, 0);
						// Easy IDs end in 0; for example, pan 1, col 2 gives "230" and the
						// location 5 + 2 + 1 = 8.
						tile.DataArcadeLocation = (pan * GRID_ROWS) + col + 1;
					}
				}
			}

			// In easy mode the loop stops after row 0, so only one layer of tiles is assigned.
			if(!MudballWallController.Instance.IsHardMode)
			{
				break;
			}
		}
	}

 	/// <summary>
 	/// A dimension is picked only on puzzle level 1 or 3: a random integer below 2 or 3 is cast to
 	/// MudballDimensions and matched against Row, Column and Panel. Any other level, or a value
 	/// matching none of them, changes no offset. Range(1, SHIFT_MAX_DISTANCE + 1) yields 1 to 4
 	/// because the integer upper bound is exclusive.
 	/// </summary>
 	private void DetermineShift()
	{
		MudballDimensions shiftDimension = MudballDimensions.Invalid;

		int level = DataManager.Instance.CurrentPuzzleLevel;

		if(level == EASY_SHIFT_LEVEL)
		{
			shiftDimension = (MudballDimensions)UnityEngine.Random.Range(0, EASY_SHIFT_DIMENSIONS);
		}
		else if(level == HARD_SHIFT_LEVEL)
		{
			shiftDimension = (MudballDimensions)UnityEngine.Random.Range(0, HARD_SHIFT_DIMENSIONS);
		}

		switch(shiftDimension)
		{
			case MudballDimensions.Row:
			{
				_fyx = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE + 1);
			} break;

			case MudballDimensions.Column:
			{
				_fxy = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE + 1);
			} break;

			case MudballDimensions.Panel:
			{
				//Panel shifts with column
				_fyz = UnityEngine.Random.Range(1, SHIFT_MAX_DISTANCE + 1);
			} break;
		}
	}

	/// <summary>
	/// Reports the first nonzero offset among _fyx, _fxy and _fyz; for example, _fxy = 3 gives
	/// "COLUMN_LEFT3", and "." means no shift.
	/// </summary>
	public string GetDataArcadeShiftString()
	{
		string result = ".";
		if(_fyx != 0)
		{
			result = "ROW_UP" + _fyx;
		}
		else if(_fxy != 0)
		{
			result = "COLUMN_LEFT" + _fxy;
		}
		else if(_fyz != 0)
		{
			result = "PANEL_LEFT" + _fyz;
		}
		return result;
	}

	/// <summary>
	/// Levels below 2 use the large grid and sprites, one glow tile per frame and a hidden
	/// hard-wall image; other levels use the small grid and eight glow tiles. The grid not chosen
	/// is destroyed.
	/// </summary>
	public void SetupWall(MudballWallConfig configData)
	{
		_oneDotTiles 	= configData._1dotTiles;
		_twoDotTiles 	= configData._2dotTiles;
		_threeDotTiles 	= configData._3dotTiles;

		int level = DataManager.Instance.CurrentPuzzleLevel;

		if(level < 2)
		{
			_grid = _largeGrid;

			_oneDot 						= _large1;
			_twoDot 						= _large2;
			_threeDot 						= _large3;
			_glow 							= _largeGlow;

			_randomizedGlowTilesCount		= EASY_RANDOMIZE_TILE_COUNT;
			
			Destroy(_smallGrid.gameObject);

			_hardWallImage.enabled = false;
		}
		else
		{
			_grid = _smallGrid;

			_oneDot 						= _small1;
			_twoDot 						= _small2;
			_threeDot 						= _small3;

			_glow 							= _smallGlow;

			_randomizedGlowTilesCount		= HARD_RANDOMIZE_TILE_COUNT;

			Destroy(_largeGrid.gameObject);
		}
	}

	/// <summary>
	/// Assigns attributes to every tile synchronously, then starts the flash coroutine;
	/// initComplete fires only when that coroutine ends, about four seconds later.
	/// </summary>
	public void RandomizeWall()
	{
		InitializeGrid();
		StartCoroutine(RandomizeGrid());
	}

	public MudballWallTile GetTileToShootAt(MudballWallColors color, MudballWallShapes shape, MudballWallColors shapeColor)
	{
		return _grid.GetTile(color, shape, shapeColor);
	}

	private IEnumerator RandomizeGrid()
	{
		float startTime = Time.time;

		while(Time.time - startTime < RANDOMIZE_DURATION)
		{
			int highlighted = 0;
			int target = _randomizedGlowTilesCount;

			_grid.HideGrid();

			// highlighted counts successful picks, not distinct tiles, so the same tile can be lit
			// twice in one frame.
			while(highlighted < target)
			{
				MudballWallTile tile = _grid.GetRandomTile();

				if(tile != null)
				{
					tile.SetImage(_glow);
					highlighted++;
				}
			}

			yield return new WaitForSeconds(0.1f);
		}

		// Dot tiles are placed only after the flashing ends.
		PopulateGrid();

		// The null check skips raising the event when nothing has subscribed.
		if(initComplete != null)
		{
			initComplete();
		}
	}

	/// <summary>
	/// numDots must be 1 to 3, and any other value throws from the list indexer; PopulateGrid must
	/// have run first. The list is sorted in place, so 2-dot locations 8 and 3 give "2TILES_3_8",
	/// and an empty list gives "2TILES_".
	/// </summary>
	public string GetTileLocationsWithDots(int numDots)
	{
		List<int> locations = _dataArcadeDotTileLocations[numDots - 1];
		locations.Sort();

		string result = string.Empty;
		switch(numDots)
		{
			case 1:
			{
				result = "1TILES_";
			} break;
			case 2:
			{
				result = "2TILES_";
			} break;
			case 3:
			{
				result = "3TILES_";
			} break;
		}

		result += string.Join("_", System.Array.ConvertAll<int, string>(locations.ToArray(), x => x.ToString()));

		return result;
	}

	/// <summary>
	/// Each of ballID's first three digits is reduced by one and cast to color, shape and fill
	/// color. The method returns true once it finds a tile that differs only in the given attribute
	/// and that has _value above 0 and isn't hit.
	/// </summary>
	public bool AxisContainsValidTargets(MudballAttributes attribute, string ballID)
	{
		int columnIndex 		= int.Parse(ballID[0].ToString()) - 1;
		int rowIndex 			= int.Parse(ballID[1].ToString()) - 1;
		int panelIndex 			= int.Parse(ballID[2].ToString()) - 1;

		// A 0 digit gives -1, which is replaced by GRID_PANELS, i.e. 5.
		if(panelIndex < 0)
		{
			panelIndex = GRID_PANELS;
		}

		MudballWallColors 		color 		= (MudballWallColors)columnIndex;
		MudballWallShapes 		shape 		= (MudballWallShapes)rowIndex;
		MudballWallColors 		fillColor 	= (MudballWallColors)panelIndex;

		bool 					isValid 	= false;

		switch(attribute)
		{
			case MudballAttributes.Color:
			{
				// Tries each color value from Blue while its integer stays below 5, skipping the
				// ball's own color.
				for(MudballWallColors i = MudballWallColors.Blue; (int)i < 5; i++)
				{
					if(i != color)
					{
						MudballWallTile tile = _grid.GetTile(i, shape, fillColor);
		
						if(tile != null && tile._value > 0 && !tile._hit)
						{
							isValid = true;
							break;
						}
					}
				}
			}
			break;
			
			case MudballAttributes.Shape:
			{
				for(MudballWallShapes i = MudballWallShapes.Square; (int)i < 5; i++)
				{
					if(i != shape)
					{
						MudballWallTile tile = _grid.GetTile(color, i, fillColor);

						if(tile != null && tile._value > 0 && !tile._hit)
						{
							isValid = true;
							break;
						}
					}
				}
			}
			break;
			
			case MudballAttributes.FillColor:
			{
				for(MudballWallColors i = MudballWallColors.Blue; (int)i < 5; i++)
				{
					if(i != fillColor)
					{
						MudballWallTile tile = _grid.GetTile(color, shape, i);

						if(tile != null && tile._value > 0 && !tile._hit)
						{
							isValid = true;
							break;
						}
					}
				}
			}
			break;
		}

		return isValid;
	}
}
