/*
 * Implements an arrow tile that redirects bubbles passing over it. Each arrow is a child sprite
 * added by AddDirection, and the list order sets the cycle ToggleDirection walks;
 * SetActiveDirection redraws the active arrow in the tile's color and the rest as inactive.
 * Triggered turns a bubble to the active arrow, logs left or right turns, then advances the arrow
 * unless SetColor has marked the tile switch-controlled, in which case only outside calls to
 * ToggleDirection, such as from a switch tile, move it. A trait filter set by AddZoombiniFilter
 * lets non-matching bubbles pass straight through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BubblewonderAbyssTileDirectional : BubblewonderAbyssTile
{
    private const string DIRECTIONAL_CHANGE_SOUND_1 = "swf/BubblewonderAbyss/audio/MAZdiverter1";
    private const string DIRECTIONAL_CHANGE_SOUND_2 = "swf/BubblewonderAbyss/audio/MAZdiverter2";
    private const string DIRECTIONAL_CHANGE_SOUND_3 = "swf/BubblewonderAbyss/audio/MAZdiverter3";

    /// <summary>
    /// Starts as None; the active arrow is drawn in this color and every other arrow as Inactive.
    /// </summary>
    private BubblewonderAbyssColors _color = BubblewonderAbyssColors.None;
    /// <summary>
    /// Created on the first AddDirection call; insertion order is the toggle order.
    /// </summary>
    private List<Direction> _directions;
    private BubblewonderAbyssDirection _activeDirection;

    // filtered directional
    private ZoombiniAttributes _zoombiniAttributeFilter = ZoombiniAttributes.NONE;
    /// <summary>
    /// With the filter left at NONE every bubble is turned; otherwise only bubbles whose trait
    /// value equals this one are.
    /// </summary>
    private int _zoombiniTraitValue;
    /// <summary>
    /// Set by SetColor; when true, bubbles passing over no longer advance the arrow.
    /// </summary>
    private bool _switchControlled;

    // sortingOrder
    private string ZOOMBINI_BODY_PART_SORTING_LAYER = "Midground";
    private readonly string[] _sounds = {DIRECTIONAL_CHANGE_SOUND_1, DIRECTIONAL_CHANGE_SOUND_2, DIRECTIONAL_CHANGE_SOUND_3};

    private struct Direction
    {
        public BubblewonderAbyssDirection arrowDirection;
        public SpriteRenderer renderer;
    }

    public override void Triggered(ZoombiniBubble zb)
    {
        // A non-matching bubble keeps its heading and moves to the next tile along it, yet still
        // advances the arrow if the tile is not switch-controlled.
        if (_zoombiniAttributeFilter != ZoombiniAttributes.NONE)
        {
            int zoombiniTraitValue = zb.zc.Data.GetTraitValue(_zoombiniAttributeFilter);
            if (zoombiniTraitValue != _zoombiniTraitValue)
            {
                BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, zb.direction);
                zb.destination = nextTile.Coordinates;

                if (_switchControlled == false)
                {
                    ToggleDirection(zb);
                }
                return;
            }
        }

        // Read before zb.direction is overwritten so the turn can be measured.
        var prevDirection = zb.GetBubbleDirectionAsVector2();

        BubblewonderAbyssTile nextTile1 = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, _activeDirection);
        zb.destination = nextTile1.Coordinates;
        zb.direction = _activeDirection;

        var curDirection = zb.GetBubbleDirectionAsVector2();

        // Going straight logs nothing.
        if (prevDirection != curDirection)
        {
            ZMBLogData logData = null;

            // Vector2.Angle is unsigned (0 to 180), so the cross product sign folds it into 0 to
            // 360. Grid y grows downward (Up is (0, -1)), so a positive z is a clockwise, right
            // turn, folded from 90 to 270.
            float angle = Vector2.Angle(prevDirection, curDirection);
            if (Vector3.Cross(prevDirection, curDirection).z > 0)
            {
                angle = 360 - angle;
            }

            // A reversal gives 180 and logs nothing. Example: Right (1, 0) to Up (0, -1) gives
            // cross z = -1, so the angle stays 90 and is logged as a left turn.
            if (angle == 270)
            {
                logData = new ZMBLogData(ZMBLogEventType.TURN_RIGHT);
            }
            else if (angle == 90)
            {
                logData = new ZMBLogData(ZMBLogEventType.TURN_LEFT);
            }

            if (logData != null)
            {
                logData.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
                logData.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, BubblewonderAbyssController.Instance.Zoombinis).ToString();
                logData.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(this).ToString();
                // The filter's attribute name takes precedence over Changing, which needs more
                // than one arrow; otherwise Static.
                logData.eventData["arrowType"] = "Static";
                if (_zoombiniAttributeFilter != ZoombiniAttributes.NONE)
                {
                    logData.eventData["arrowType"] = _zoombiniAttributeFilter.ToString();
                }
                else if (IsMultidirection)
                {
                    logData.eventData["arrowType"] = "Changing";
                }
                logData.eventData["cohortID"] = zb.zc.Data.GetCohortID();

                MainController.Instance.DataArcadeLog(logData);
            }
        }

        // Advancing after the bubble is sent means the next bubble meets the next arrow.
        if (_switchControlled == false)
        {
            ToggleDirection(zb);
        }
    }

    public bool IsMultidirection
    {
        get { return _directions.Count > 1; }
    }

    public ZoombiniAttributes ControllingZoombiniAttribute
    {
        get { return _zoombiniAttributeFilter; }
    }

    public int ZoombiniTraitValue
    {
        get { return _zoombiniTraitValue; }
    }

    /// <summary>
    /// Each arrow is its own child object at the tile's origin, first drawn with the None sprite;
    /// passing setActiveDirection redraws every arrow already added.
    /// </summary>
    public void AddDirection(BubblewonderAbyssDirection direction, bool setActiveDirection = false)
    {
        GameObject directionObject = new GameObject(direction.ToString());
        SpriteRenderer renderer = directionObject.AddComponent<SpriteRenderer>();
        renderer.sortingLayerName = BubblewonderAbyssTile.TILE_SORTING_LAYER;
        Sprite directionSprite = BubblewonderAbyssGrid.GetArrowSprite(BubblewonderAbyssColors.None, direction);
        renderer.sprite = directionSprite;
        directionObject.transform.parent = gameObject.transform;
        directionObject.transform.localPosition = Vector3.zero;
        
        if (_directions == null)
        {
            _directions = new List<Direction>();
        }
        Direction newDirection = new Direction();
        newDirection.arrowDirection = direction;
        newDirection.renderer = renderer;
        _directions.Add(newDirection);

        if (setActiveDirection)
        {
            SetActiveDirection(direction);
        }
    }

    /// <summary>
    /// Adds a renderer on the tile object itself showing the body part, and scales the whole tile,
    /// its child arrows included, to 1.25.
    /// </summary>
    public override void AddZoombiniFilter(ZoombiniAttributes attribute, int traitValue)
    {
        SpriteRenderer renderer = gameObject.AddComponent<SpriteRenderer>();

        gameObject.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        renderer.GetComponent<Renderer>().sortingOrder = 1;
        renderer.sortingLayerName = ZOOMBINI_BODY_PART_SORTING_LAYER;

        renderer.sprite = BubblewonderAbyssGrid.GetZoombiniBodyImage(attribute, traitValue);
        _zoombiniAttributeFilter = attribute;
        _zoombiniTraitValue = traitValue;
    }

    /// <summary>
    /// Maps to compass letters for the log; Up, and any value not listed, gives N.
    /// </summary>
    public string ActiveDirectionString
    {
        get
        {
            string directionString = "N";
            switch (_activeDirection)
            {
                case BubblewonderAbyssDirection.Left:
                    directionString = "W";
                    break;
                case BubblewonderAbyssDirection.Right:
                    directionString = "E";
                    break;
                case BubblewonderAbyssDirection.Down:
                    directionString = "S";
                    break;
            }

            return directionString;
        }
    }

    /// <summary>
    /// Redraws the arrows in the new color and hands toggling to outside callers.
    /// </summary>
    public void SetColor(BubblewonderAbyssColors color)
    {
        _color = color;
        SetActiveDirection(_activeDirection);
        _switchControlled = true;
    }

    /// <summary>
    /// Does not check the list: a direction that was never added leaves every arrow drawn Inactive.
    /// </summary>
    public void SetActiveDirection(BubblewonderAbyssDirection newActiveDirection)
    {
        _activeDirection = newActiveDirection;
        foreach (Direction direction in _directions)
        {
            var thisRenderer = direction.renderer;
            BubblewonderAbyssColors assignedColor = BubblewonderAbyssColors.Inactive;
            if (direction.arrowDirection == _activeDirection)
            {
                assignedColor = _color;   
            }
            thisRenderer.sprite = BubblewonderAbyssGrid.GetArrowSprite(assignedColor, direction.arrowDirection);
        }
    }

    /// <summary>
    /// Finds the active arrow's index and moves to the next, wrapping. Example: arrows [Up, Right,
    /// Down] with Down active give index 2, (2 + 1) % 3 = 0, so Up becomes active.
    /// </summary>
    public void ToggleDirection(ZoombiniBubble zb = null)
    {
        // can't toggle direction.
        if (_directions.Count < 2)
        {
            return;
        }

        // determine the next direction.
        int directionIndex = 0;
        foreach (Direction direction in _directions)
        {
            if (direction.arrowDirection == _activeDirection)
            {
                break;
            }
            ++directionIndex;
        }

        // Captured before the change for the log's oldDirection.
        string oldDir = ActiveDirectionString;

        directionIndex = (directionIndex + 1) % _directions.Count;

        Direction newDirection = _directions[directionIndex];
        SetActiveDirection(newDirection.arrowDirection);

        // Get randomized directional sound
        int soundIndex = UnityEngine.Random.Range(0, _sounds.Length);
        string directionSound = _sounds[soundIndex];
        SecondaryAudioController.PlayResource(directionSound);

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.CHANGE_ARROW_DIRECTION);
        
        // Switch-triggered toggles pass no bubble, so the bubble fields are left out of the log.
        if (zb != null)
        {
            logData.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
            logData.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, BubblewonderAbyssController.Instance.Zoombinis).ToString();
            logData.eventData["cohortID"] = zb.zc.Data.GetCohortID();
        }
        logData.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(this).ToString();
        logData.eventData["oldDirection"] = oldDir;
        logData.eventData["newDirection"] = ActiveDirectionString;

        MainController.Instance.DataArcadeLog(logData);
    }
}
