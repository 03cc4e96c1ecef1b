/*
 * Holds the serializable description of one puzzle tile: its grid position, tile type, active
 * arrow direction, a set of boolean flags, up to three linked switch coordinates, a mimic
 * coordinate, an exit kind and a sorting index. Unity's serializer writes and reads the public
 * [SerializeField] fields.
 */
using System;
using UnityEngine;

/// <summary>
/// A data object defining a tile. This is meant to be serialized to and from a level.
/// </summary>
[Serializable]
public class BubblewonderAbyssTileData
{
    /// <summary>
    /// Explicit values keep the stored integers fixed even if the members are reordered.
    /// </summary>
    public enum TileTypes
    {
        Start = 0,
        Directional = 1,
        Switch = 2,
        Stasis = 3,
        Abyss = 4,
        Exit = 5
    }

    public enum PuzzleExitTypes
    {
        Exit = 0,
        UpperLeft = 1,
        BottomRight = 2
    }

    [SerializeField] public int _x;
    [SerializeField] public int _y;
    [SerializeField] public TileTypes _tileType;
    [SerializeField] public BubblewonderAbyssDirection _activeDirection;
    [SerializeField] public bool _up;
    [SerializeField] public bool _down;
    [SerializeField] public bool _right;
    [SerializeField] public bool _left;
    [SerializeField] public bool _key;
    [SerializeField] public bool _alt1;
    [SerializeField] public bool _alt2;
    [SerializeField] public bool _switcher;
    [SerializeField] public bool _vulnerable;
    [SerializeField] public bool _helpful;
    [SerializeField] public bool _hero;
    [SerializeField] public bool _trigger;
    [SerializeField] public bool _releaser;
    [SerializeField] public bool _pivot;
    [SerializeField] public bool _nl;
    [SerializeField] public bool _na1;
    [SerializeField] public bool _na2;
    [SerializeField] public bool _distractor1;
    [SerializeField] public bool _distractor2;
    /// <summary>
    /// The first switch coordinate defaults to 0, while the second and third pairs, the mimic pair
    /// and the sorting index default to -1, so a fresh tile points its first switch link at (0, 0).
    /// </summary>
    [SerializeField] public int _switchX1;
    [SerializeField] public int _switchY1;
    [SerializeField] public int _switchX2 = -1;
    [SerializeField] public int _switchY2 = -1;
    [SerializeField] public int _switchX3 = -1;
    [SerializeField] public int _switchY3 = -1;
    [SerializeField] public int _mimicX = -1;
    [SerializeField] public int _mimicY = -1;
    [SerializeField] public PuzzleExitTypes _puzzleExitType;
    [SerializeField] public int _sortingIndex = -1;
}
