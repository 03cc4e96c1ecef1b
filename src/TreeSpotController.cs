using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One platform of the hotel's grid: the door (wide) or the doors of its hallways (narrow) that
/// stand on it. What the grid asks of a platform it passes on to each of its doors.
/// </summary>
public class TreeSpotController : MonoBehaviour
{
	/// <summary>The platform's doors, in hallway order (each door's hallwayIndex is its place here, -1 for a wide door).</summary>
	public List<DoorController> doors;

	public void SetIndices(int row, int column)
	{
		foreach(DoorController door in doors)
		{
			door.rowIndex = row;
			door.columnIndex = column;
		}
	}

	public void SetDoorsBarred()
	{
		foreach(DoorController door in doors)
		{
			door.DoorIsBarred = true;
		}
	}

	public void InitAppearance()
	{
		foreach(DoorController door in doors)
		{
			door.InitAppearance();
		}
	}

	/// <summary>A column or row criterion holds for the whole platform, so every door on it gets it.</summary>
	public void SetCriterion(ZoombiniAttributes attribute, int trait)
	{
		foreach(DoorController door in doors)
		{
			door.SetCriterion(attribute, trait);
		}
	}

	public void SetInspectionEnabled(bool enabled)
	{
		foreach(DoorController door in doors)
		{
			door.InspectionEnabled = enabled;
		}
	}

	public void PutAwayAllInspectedZoombinis()
	{
		foreach(DoorController door in doors)
		{
			door.PutBackZoombinis();
		}
	}

	/// <summary>Retracts the platform under each door but the one given (whose own animation is still playing).</summary>
	public void RetractAllPlatforms(DoorController exceptThisOne)
	{
		foreach(DoorController door in doors)
		{
			if(door != exceptThisOne)
			{
				door.RetractPlatform();
			}
		}
	}
}
