/*
 * Holds one row of editor-assigned tile views and forwards per-tile sprite and position requests
 * to the view at index x, which must be valid for that list.
 */
using UnityEngine;
using pumpkin.display;
using System.Collections.Generic;
using pumpkin.events;

public class ToadsTileRowView : MonoBehaviour
{

    /// <summary>
    /// Indexed by x in every method below.
    /// </summary>
    [SerializeField]
    private List<ToadsTileView> _tilesInRow;

    #region Getters and Setters
    public List<ToadsTileView> Tiles
    {
        get
        {
            return _tilesInRow;
        }
    }

    #endregion


    public void SetLily(int x, Sprite sprite)
    {
        _tilesInRow[x].SetLilySprite(sprite);
    }
    public void SetLilyGlow(int x, Sprite sprite)
    {
        _tilesInRow[x].SetLilyGlowSprite(sprite);
    }
    public void SetFlower(int x, Sprite sprite)
    {
        _tilesInRow[x].SetFlowerSprite(sprite);
    }
        
    public Vector2 GetTileWorldPosiiton(int x)
    {
        return _tilesInRow[x].GetTileWorldPosition();
    }

    public void SetTileValueEditor(int x, int value, int tileType)
    {
    }

    public void SetTileViewType(int x, int viewType)
    {
    }
}
