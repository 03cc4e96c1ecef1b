/*
 * Base for the grid's tile components: it stores the tile's grid coordinates, makes subclasses
 * handle a Zoombini bubble trigger, and ignores attribute filters unless a subclass overrides that
 * method.
 */
using UnityEngine;

public abstract class BubblewonderAbyssTile : MonoBehaviour 
{
	protected const string TILE_SORTING_LAYER = "Midground";

	protected Vector2 _coordinates;

	public abstract void Triggered(ZoombiniBubble zb);

	public Vector2 Coordinates
	{
		get
		{
			return this._coordinates;
		}
		set
		{
			this._coordinates = value;
		}
	}

	public virtual void AddZoombiniFilter(ZoombiniAttributes attribute, int traitValue){}


}
