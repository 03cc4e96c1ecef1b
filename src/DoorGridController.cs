/*
 * Builds the hotel as a rows-by-columns grid of TreeSpotController platforms, each holding a list
 * of doors, and lays them out for intro or game mode from placement grids. Init must run before
 * the other methods, since they all read the grid it builds. CanZoombiniEnterDoor applies the
 * puzzle rule: a Zoombini whose traits no other door already claims defines the criteria for its
 * column, row and hallway, and later Zoombinis must then match. Mismatches found during that check
 * are kept for a Data Arcade string. Other Data Arcade methods encode the solution for each axis
 * and a numbered location for each door.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorGridController : MonoBehaviour
{
	/***************/
	/** VARIABLES **/

	private int                                            _numRows;
	private int                                            _numCols;
	private bool                                           _useHallways;

	[SerializeField]
	private DoorPlacementGrid                              _introPlacementWide;
	[SerializeField]
	private DoorPlacementGrid                              _gamePlacementWide;
	[SerializeField]
	private DoorPlacementGrid                              _introPlacementNarrow;
	[SerializeField]
	private DoorPlacementGrid                              _gamePlacementNarrow;

	private List<List<TreeSpotController>>                 _treeSpotControllers;

	private List<ZoombiniAttributes>                       _mismatches;

	public ZoombiniAttributes                              horizontalAttribute = ZoombiniAttributes.NONE;
	public ZoombiniAttributes                              verticalAttribute = ZoombiniAttributes.NONE;
	public ZoombiniAttributes                              hallwayAttribute = ZoombiniAttributes.NONE;

	/*************/
	/** METHODS **/

	void Awake()
	{
		// All four placement grids are switched on at wake-up so each is active when
		// SetDoorsForMode reads one.
		_introPlacementWide.gameObject.SetActive(true);
		_gamePlacementWide.gameObject.SetActive(true);
		_introPlacementNarrow.gameObject.SetActive(true);
		_gamePlacementNarrow.gameObject.SetActive(true);
	}

	public void Init(int numRows, int numCols, bool useHallways,bool useBarriers)
	{
		_numRows = numRows;
		_numCols = numCols;
		_useHallways = useHallways;

		GameObject prefab;

		if (_useHallways)
		{
			// The narrow prefab is used in hallway layouts and the wide one otherwise; each
			// instance is a platform.
			prefab = Resources.Load<GameObject>("HotelDimensia/DoorsNarrow");
		}
		else
		{
			prefab = Resources.Load<GameObject>("HotelDimensia/DoorWide");
		}

		// first, build the platforms
		_treeSpotControllers = new List<List<TreeSpotController>>();

		for (int r = 0; r < _numRows; r++)
		{
		    List<TreeSpotController> row = new List<TreeSpotController>();
		
			for (int c = 0; c < _numCols; c++)
			{
			    GameObject treeSpotGameObject = (GameObject)GameObject.Instantiate(prefab);
			    treeSpotGameObject.transform.parent = gameObject.transform;
			    Vector3 temp = treeSpotGameObject.transform.position;
			    // Every platform sits at z -0.5; SetDoorsForMode later changes only x and y and
			    // keeps this depth.
			    temp.z = -0.5f;
			    treeSpotGameObject.transform.position = temp;

			    TreeSpotController treeSpotController = treeSpotGameObject.GetComponent<TreeSpotController>();
			    treeSpotController.SetIndices(r,c);

			    row.Add(treeSpotController);
			}

			_treeSpotControllers.Add(row);
		}
	}

	public void SetDoorBarred(int r,int c)
	{
		// Bars apply only to the wide, non-hallway layout; in hallway layouts the call does
		// nothing.
		if (!_useHallways)
		{
		    TreeSpotController platform = _treeSpotControllers[r][c];
		    platform.SetDoorsBarred();
		}
	}

	public void InitAppearance()
	{
		for (int r = 0; r < _numRows; r++)
		{
			for (int c = 0; c < _numCols; c++)
			{
			    TreeSpotController platform = _treeSpotControllers[r][c];
			    platform.InitAppearance();
			}
		}
	}

	public DoorController GetDoorAbove(DoorController thisDoor)
	{
	    DoorController doorAbove = null;

		int row = thisDoor.rowIndex;
		int col = thisDoor.columnIndex;
		int hall = thisDoor.hallwayIndex;

		// Rows count upward, so row+1 is the platform above; the top row returns null. Outside a
		// hallway the first door is used, otherwise the door at the same hallway index.
		if (row < _treeSpotControllers.Count - 1)
		{
		    TreeSpotController platformAbove = _treeSpotControllers[row+1][col];
		    
		    if (platformAbove != null)
		    {
			    if (hall == -1)
				    doorAbove = platformAbove.doors[0];
				else
				    doorAbove = platformAbove.doors[hall];
			}
		}   

		return doorAbove;
	}

	/*******************/
	/** Check Matches **/

	public bool CanZoombiniEnterDoor(ZoombiniController zc,DoorController dc)
	{
		bool canEnter = true;

		Zoombini zmb = zc.Data;

		// True when every criterion the door already has matches, and also when it has none yet.
		bool       criteriaEmpty    = dc.checkZoombiniAgainstCriteria(zmb);
				    	
		// Starts the mismatch list from the door's own criteria; the scan below adds attributes
		// whose trait is already claimed elsewhere.
		_mismatches = dc.GetMismatches(zmb);

		// A door that already holds Zoombinis has fixed criteria, so a full match is enough to
		// enter.
		if (criteriaEmpty && dc.CountOccupants() > 0)
		{
			canEnter = true;
		}
		else
		{
			bool anotherDoorInRowOrColumnHasMatch = false;
			
		    for (int r = 0; r < _numRows; r++)
		    {
			    for (int c = 0; c < _numCols; c++)
			    {
			    	TreeSpotController platform = _treeSpotControllers[r][c];

			    	DoorController thisRowTS = platform.doors[0];

			    	// Another column of the same row whose first door already wants the same
			    	// horizontal trait means the trait is taken, so it counts as a mismatch. The
			    	// break leaves only the column loop, and the scan goes on with the next row.
			    	if (r == dc.rowIndex && 
			    		c != dc.columnIndex && 
			    		thisRowTS.GetCriterion(horizontalAttribute) == zmb.GetTraitValue(horizontalAttribute))
			    	{
			        		anotherDoorInRowOrColumnHasMatch = true;

			        		if (_mismatches.IndexOf(horizontalAttribute) == -1)
				        		_mismatches.Add(horizontalAttribute);
			        	break;
			        }
			        else if (
			        	verticalAttribute != ZoombiniAttributes.NONE &&
			        	c == dc.columnIndex && 
			        	r != dc.rowIndex && 
			        	thisRowTS.GetCriterion(verticalAttribute) == zmb.GetTraitValue(verticalAttribute))
			        {
			        		anotherDoorInRowOrColumnHasMatch = true;

			        		if (_mismatches.IndexOf(verticalAttribute) == -1)
			        		_mismatches.Add(verticalAttribute);
			        	break;
			        }
			        else if (hallwayAttribute != ZoombiniAttributes.NONE)
			        {
			        	// same row, same column, other doors
			        	List<DoorController> otherDoors = platform.doors;

			        	for (int o = 0; o < otherDoors.Count; o++)
			        	{
			        		if (o != dc.hallwayIndex)
			        		{
			        			DoorController otherDoor = otherDoors[o];

					        	if (otherDoor.GetCriterion(hallwayAttribute) == zmb.GetTraitValue(hallwayAttribute))
					        	{
					        		if (_mismatches.IndexOf(hallwayAttribute) == -1)
					        			_mismatches.Add(hallwayAttribute);

					                anotherDoorInRowOrColumnHasMatch = true;
					            }

					        }
					    }
			        }

			    }
			}

			// Entry is allowed only when nothing conflicts; the Zoombini's traits then become the
			// criteria for every platform in its column (horizontal), its row (vertical) and the
			// door at its hallway index on each platform.
			if (criteriaEmpty && !anotherDoorInRowOrColumnHasMatch)
			{
			    // needs to set all the criteria for rows and columns
			    canEnter = true;

			    for (int r = 0; r < _numRows; r++)
			    {
				    for (int c = 0; c < _numCols; c++)
				    {
				    	TreeSpotController platform = _treeSpotControllers[r][c];

				        if (c == dc.columnIndex)
				        {
				            // same column
				            platform.SetCriterion(horizontalAttribute,zmb.GetTraitValue(horizontalAttribute));
				        }

				        if (verticalAttribute != ZoombiniAttributes.NONE &&
				        	r == dc.rowIndex)
				        {
				            platform.SetCriterion(verticalAttribute,zmb.GetTraitValue(verticalAttribute));
				        }

				        if (hallwayAttribute!= ZoombiniAttributes.NONE)
				        {
				        	DoorController otherDoor = platform.doors[dc.hallwayIndex];

				            otherDoor.SetCriterion(hallwayAttribute,zmb.GetTraitValue(hallwayAttribute));
				        }

				    }
			    }
			}
			else
			{
			    canEnter = false;
			}
		}

        return canEnter;
	}

	public string GetDataArcadeMismatchString()
	{
		// Built from the list left by the last CanZoombiniEnterDoor call: no entries give
		// "Mismatch", one attribute A gives "Mismatch_A_ONLY", and A and B give
		// "Mismatch_A_AND_B".
		string str = "Mismatch";

		if (_mismatches.Count == 1)
		{
			str += ("_" + _mismatches[0].ToString() + "_ONLY");
		}
		else if (_mismatches.Count > 1)
		{
			for (int m = 0; m < _mismatches.Count; m++)
			{
				if (m > 0)
					str += "_AND";

				str += ("_" + _mismatches[m].ToString());
			}
		}

		return str;
	}

	public void SetDoorsForMode(HotelDimensiaController.GAME_MODE mode)
	{
		DoorPlacementGrid useThisGrid = _introPlacementWide;

		switch(mode)
		{
		case HotelDimensiaController.GAME_MODE.Intro:
		    useThisGrid = ( (_useHallways) ? _introPlacementNarrow : _introPlacementWide);
			break;
		case HotelDimensiaController.GAME_MODE.Game:
		    useThisGrid = ( (_useHallways) ? _gamePlacementNarrow : _gamePlacementWide);
			break;
		}
		
		Vector3 scale = Vector3.one;
		// A factor of 1 leaves the scale at Vector3.one.
		if (useThisGrid.scaleFactor != 1f)
		{
	        scale.x = useThisGrid.scaleFactor;
	        scale.y = useThisGrid.scaleFactor;
	    }

		for (int r = 0; r < _numRows; r++)
		{
			for (int c = 0; c < _numCols; c++)
			{
				GameObject go = _treeSpotControllers[r][c].gameObject;
				
				Vector2 temp = useThisGrid.GetPos(r,c);
				go.transform.position = new Vector3(temp.x,temp.y,go.transform.position.z);

			   	go.transform.localScale = scale;

			    if (mode == HotelDimensiaController.GAME_MODE.Game && _useHallways)
			    {
			        // In game mode with hallways, the third door of each platform gets sort order
			        // 3 plus its row, so row 0 draws at 3 and row 2 at 5; platforms therefore need
			        // at least three doors.
			        int sortOrder = 3 + r;

			    	TreeSpotController tsc = go.GetComponent<TreeSpotController>();
			    	DoorController door = tsc.doors[2];
			    	door.doorAnimation._orderInLayer = sortOrder;
			    	door.doorAnimation.UpdateLayerSorting();
			    }

			}
		}
	}

	public void SetInspectionEnabled(bool enabled)
	{
		for (int r = 0; r < _numRows; r++)
		{
			for (int c = 0; c < _numCols; c++)
			{
			     TreeSpotController platform = _treeSpotControllers[r][c];
			    platform.SetInspectionEnabled(enabled);
			}
		}
	}

	public void PutAwayAllInspectedZoombinis()
	{
		for (int r = 0; r < _numRows; r++)
		{
			for (int c = 0; c < _numCols; c++)
			{
			    TreeSpotController platform = _treeSpotControllers[r][c];
			    platform.PutAwayAllInspectedZoombinis();
			}
		}
	}

	public void RetractAllPlatforms(DoorController exceptThisOne=null)
	{
		for (int r = 0; r < _numRows; r++)
		{
			for (int c = 0; c < _numCols; c++)
			{
			    TreeSpotController platform = _treeSpotControllers[r][c];
			    platform.RetractAllPlatforms(exceptThisOne);
			}
		}
	}

	/****/

	public string GetDataArcadeSolutionForAxis(HotelAxis axis)
	{
		string axisString = axis.ToString();

		string attributeString = string.Empty;
		string valueString = string.Empty;;

		switch(axis)
		{
			case HotelAxis.COL:
				attributeString = horizontalAttribute.ToString();
				
				for (int c = 0; c < _numCols; c++)
				{
					TreeSpotController tsc = _treeSpotControllers[0][c];

					// Reads the horizontal criterion of each column's bottom-row first door from
					// left to right, adding 1 to each; criteria 0, 2, 1 give "132", and an unset
					// criterion (-1) shows as 0.
					valueString += (tsc.doors[0].GetCriterion(horizontalAttribute) +1);
				}
				break;
			case HotelAxis.ROW:
				attributeString = verticalAttribute.ToString();

				// Rows are read from the top row down, so the digits run top to bottom.
				for (int r = _numRows - 1; r >= 0; r--)
				{
					TreeSpotController tsc = _treeSpotControllers[r][0];

					valueString += (tsc.doors[0].GetCriterion(verticalAttribute) +1);
				}
				break;
			case HotelAxis.CELL:
				attributeString = hallwayAttribute.ToString();

				TreeSpotController platform = _treeSpotControllers[0][0];

				// The hallway code comes from the doors of platform [0][0] only, in door order.
				for (int d = 0; d < platform.doors.Count; d++)
				{
					valueString += (platform.doors[d].GetCriterion(hallwayAttribute) + 1);
				}
					
				break;
		}

		string str = string.Format("{0}_{1}_{2}",axisString,attributeString,valueString);

		return str;
	}

	public int GetDataArcadeLocationForDoor(DoorController dc)
	{
		int location;

		// Rows are flipped so the top row is 0 and numbering is 1-based. With hallways each
		// platform gets 5 numbers; in a 3x3 grid, row 2, column 1, hallway 2 gives 0 + 5 + 2 + 1 =
		// 8. Without hallways, row 0, column 2 gives 2*3 + 2 + 1 = 9.
		int r = (_numRows- 1) - dc.rowIndex;
		int c = dc.columnIndex;

		if (_useHallways)
		{
			int rowMultiplier = 5;
			location = (r * _numCols * rowMultiplier) + (c * rowMultiplier) + dc.hallwayIndex + 1;
		}
		else
		{
			location = (r * _numCols) + c + 1;
		}

		return location;
	}

	public int GetDataArcadeLocationForDoor(int row,int column,int hallway)
	{
		// Looks up the door by row, column and door index, then numbers it the same way as the
		// overload above.
		TreeSpotController tsc = _treeSpotControllers[row][column];

		DoorController dc = tsc.doors[hallway];

		return GetDataArcadeLocationForDoor(dc);
	}
}
