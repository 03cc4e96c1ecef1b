/*
 * Holds one wall tile's attribute values, score value and hit state, and drives its Image: SetTile
 * writes attributes and SetImage shows a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class MudballWallTile : MonoBehaviour 
{
	public int					_value;
	public bool 				_hit;
	
	public MudballWallColors 	_color;
	public MudballWallShapes	_shape;
	public MudballWallColors	_fillColor;

    public Image 				_image;
	public int					_hatch;
	public bool					_hasBeenTargeted 		= false;

	public int					DataArcadeLocation;
	public string				DataArcadeID;

	public bool ImageEnabled 
	{
		get{ return _image.enabled; }
		set{ _image.enabled = value; }
	}

    protected void Start()
	{
        _image = GetComponent<Image>();

		// Any attributes set before Start runs are reset to None here.
		_color = MudballWallColors.None;
		_shape = MudballWallShapes.None;
		_fillColor = MudballWallColors.None;
    }

    public void SetImage(Sprite sprite)
	{
        _image.enabled = true;
        _image.sprite = sprite;
        // Sizing the rect to the sprite's pixel rect shows each sprite at its native size.
        _image.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
    }

	public void SetValue(int value)
	{
		_value = value;
	}

	public void SetTile(MudballAttributes attribute, int value)
	{
		// Attributes other than Color, Shape and FillColor, such as Invalid, leave the tile
		// unchanged.
		switch(attribute)
		{
			case MudballAttributes.Color:
			{
				_color = (MudballWallColors)value;
			} break;

			case MudballAttributes.Shape:
			{
				_shape = (MudballWallShapes)value;
			} break;

			case MudballAttributes.FillColor:
			{
				_fillColor = (MudballWallColors)value;
			} break;
		}
	}

	/// <summary>
	/// Always returns 0; the DataArcadeLocation field holds the value the controller computes.
	/// </summary>
	public int ToDataArcadeLocation()
	{
		return 0;
	}

	public string ToDataArcadeID()
	{
		return "0";
	}
}
