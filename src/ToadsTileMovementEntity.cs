/*
 * Represents a grid-walking toad or crab. It keeps its tile, tile type, the move number of its
 * last arrival on each tile and the timing of its current jump, which ToadsTileMovementController
 * reads to choose moves. MoveTo logs turns, stores the target and starts the jump animation;
 * UpdatePosition then lerps along the animation curve and fires the completion callback once. The
 * visible part follows _tileType and is re-applied on each frame event of the clip. It also builds
 * analytics identifiers and runs a flood fill to judge whether the entity can still reach its goal
 * edge.
 */
using UnityEngine;
using System.Collections.Generic;
using pumpkin.events;
using pumpkin.display;
using System;

public class ToadsTileMovementEntity : EntityAnimationController
{
    #region Editor Settings

    public enum CrabGridType
    {
        NONE = 0,
        LILY = 1,
        FLOWER = 2,
        COLOR = 3
    }

    public enum EntityType
    {
        TOAD = 0,
        CRAB = 1
    }

    /// <summary>
    /// Time after which ReadyToMove turns true; set by ResetMoveTime.
    /// </summary>
    public float _nextMoveTime;
    public MathfEx.IntVector2 _currentTile;
    /// <summary>
    /// Indexed by the integer value of ToadsTileType in EnableToadPart, so the order must stay
    /// lilies 0 to 3, flowers 4 to 6, colors 7 to 11, matching ToDataArcadeObjectID.
    /// </summary>
    protected string[] _partNames = new string[] 
        { "lily1", "lily2", "lily3", "lily4", // Lilies
          "diamond", "flower", "cross", // Flowers
          "blue", "yellow", "aqua", "pink", "red"  // Colors
        }; 
    

    [SerializeField]
    private GameObject _childObject;
    public string _sortingLayerName;
    public int _orderInLayer;
    public ToadsTileMovementEntity.EntityType _entityType;
    public ToadsTileMovementEntity.CrabGridType _crabGridType;
    #endregion

    #region Movement Information
    public JumpDirection _fromDirection = JumpDirection.LEFT;


    private float _animationStartTime;
    private int _moveCount;

    /// <summary>
    /// Maps a tile to the move number at which the entity last arrived there; tiles never entered
    /// are absent and read as 0.
    /// </summary>
    public Dictionary<MathfEx.IntVector2, int> _previousLocationVisits = new Dictionary<MathfEx.IntVector2, int>();
    public bool _isNavigatingGrid = true;

    /// <summary>
    /// Completion callback of the running jump, cleared before it is invoked.
    /// </summary>
    private System.Action _movementCallback;
    private Vector2 _toWorldPosition = Vector2.zero;
    private Vector3 _fromWorldPosition = Vector3.zero;
    protected Vector3 _worldStartPoint;
    public ToadsTileType _tileType;
    public float _animationPlaybackSpeed = 1;
    public float _animationLoopSpeed = 1;

    public AnimationCurve _animationCurve;

    public GameObject _zmbLandingPointRight;
    public GameObject _zmbLandingPointUp;
    public GameObject _zmbLandingPointDown;
    public GameObject _zmbJumpOffPoint;

    public ZoombiniController _ridingZoombini;

    /// <summary>
    /// Previous jump direction, compared in MoveTo to detect and log turns; NONE until the first
    /// move.
    /// </summary>
    private JumpDirection _lastJumpDirection = JumpDirection.NONE;
    #endregion

    #region DataArcade Logging
    public bool lastStuckStatus; // This is used for logging to track how many of the previous tries led to being stuck.


    #endregion

    #region getters/setters

    protected bool _draggable = true;
    public bool Draggable
    {
        get
        {
            return _draggable;
        }
        set
        {
            _draggable = value;
        }
    }

    public int TimesUsed { get; set; }

    public AnimationCurve EntityAnimationCurve
    {
        get
        {
            return _animationCurve;
        }
    }

    public float AnimationPlaybackSpeed
    {
        get
        {
            return _animationPlaybackSpeed;
        }
    }

    public float AnimationLoopSpeed
    {
        get
        {
            return _animationLoopSpeed;
        }
    }


    public ToadsTileType TileType
    {
        get
        {
            return _tileType;
        }
        set
        {
            _tileType = value;
        }
    }

    /// <summary>
    /// True once the current time is strictly past _nextMoveTime.
    /// </summary>
    public bool ReadyToMove
    {
        get
        {
            return Time.time > _nextMoveTime;
        }
    }

    public float SampleAnimationSpeed
    {
        get
        {
            // Elapsed jump time is divided by _animationPlaybackSpeed before sampling: with a
            // speed of 2, one second in samples the curve at 0.5.
            return EntityAnimationCurve.Evaluate((Time.time - _animationStartTime) / _animationPlaybackSpeed);
        }
    }

    /// <summary>
    /// Looks up the MovieClipBehaviour on the child on every read; when it is absent, logs an
    /// error, schedules this component for destruction and returns null.
    /// </summary>
    public override MovieClip Clip
    {
        get
        {
            MovieClipBehaviour mcb = _childObject.GetComponent<MovieClipBehaviour>();
            if (mcb != null && mcb.movieClip != null)
            {
                _clip = mcb.movieClip;
            }
            else
            {
                Debug.LogError("Unable to find MovieClipBehaviour on GameObject " + _childObject.name + ". Removing this component.");
                Destroy(this);
                return null;
            }

            return _clip;
        }
    }

    #endregion

    public void OnEnterFrame(CEvent e)
    {
        UpdateToadParts();
    }

    public virtual void PlayRightAnimation()
    {
    }

    public virtual void PlayUpAnimation()
    {
    }

    public virtual void PlayDownAnimation()
    {
    }


    #region Unity MonoBehaviour Functions
    /// <summary>
    /// Listens to both frame and change events so the visible part keeps following _tileType while
    /// the clip plays, then applies sorting before the base start.
    /// </summary>
    protected override void Start()
    {
        _worldStartPoint = this.transform.position;

        // Setup listeners for animation updates (color change animations, etc...)
        Clip.addEventListener(CEvent.ENTER_FRAME, OnEnterFrame);
        Clip.addEventListener(CEvent.CHANGED, OnEnterFrame);

        UpdateToadParts();

        UpdateLayerSorting();

        base.Start();
    }

    protected override void OnDestroy()
    {
        Clip.removeEventListener(CEvent.ENTER_FRAME, OnEnterFrame);
        Clip.removeEventListener(CEvent.CHANGED, OnEnterFrame);

        base.OnDestroy();
    }
    #endregion

    #region Toad Functions

    /// <summary>
    /// Parts sit under a child named body when the clip has one, otherwise directly under the clip.
    /// </summary>
    private DisplayObject GetObjectByName(string partName)
    {
        DisplayObject obj = Clip.getChildByName("body");
        if(obj == null)
        {
            obj = Clip.getChildByName(partName);
        }
        else
        {
            obj = obj.getChildByName(partName);
        }

        return obj;
    }

    /// <summary>
    /// Hides every part, then shows only the one for the current tile type; NONE shows nothing.
    /// </summary>
    protected void UpdateToadParts()
    {
        DisableAllToadParts();
        if (_tileType != ToadsTileType.NONE)
        {
            EnableToadPart(_tileType);
        }
    }

    public void SetInitialWorldPosition()
    {
        _fromWorldPosition = this.transform.position;
        _toWorldPosition = _fromWorldPosition;
    }

    public void DisableAllToadParts()
    {
        for (int i = 0; i < _partNames.Length; i++)
        {
            DisplayObject obj = GetObjectByName(_partNames[i]);
            if (obj != null)
            {
                obj.visible = false;
            }
        }
    }

    /// <summary>
    /// Also sets _tileType. The value indexes _partNames, so it must lie between 0 and 11.
    /// </summary>
    public void EnableToadPart(ToadsTileType partName)
    {
        _tileType = partName;
        DisplayObject obj = GetObjectByName(_partNames[(int)partName]);
        if(obj != null)
        {
            obj.visible = true;
        }
    }

    public void UpdateLayerSorting()
    {
        _childObject.GetComponent<Renderer>().sortingLayerName = _sortingLayerName;
        _childObject.GetComponent<Renderer>().sortingOrder = _orderInLayer;
    }

    /// <summary>
    /// Bumps the move count, records the current tile with it, captures start position and time,
    /// reschedules the next decision and plays the jump. The callback is stored last and replaces
    /// any unfinished one.
    /// </summary>
    public void MoveTo(Vector3 worldPosition, JumpDirection jumpDirection, System.Action callback = null)
    {
        _moveCount++;
        // The tile overload has already set _currentTile, so the landing tile, not the departure
        // tile, gets the new move number.
        UpdateLocationVisits(_currentTile, _moveCount);

        _fromWorldPosition = this.transform.position;
        _toWorldPosition = worldPosition;

        _animationStartTime = Time.time;
        ResetMoveTime();

        JumpTo(jumpDirection);
        _movementCallback = callback;
    }

    /// <summary>
    /// Updates _currentTile at once, logs a turn when the direction differs from the previous jump,
    /// then jumps to the tile's world position.
    /// </summary>
    public void MoveTo(MathfEx.IntVector2 tile, JumpDirection jumpDirection, System.Action callback = null)
    {
        MathfEx.IntVector2 oldTile = _currentTile;
        _currentTile = tile;

        if (_lastJumpDirection != JumpDirection.NONE && _lastJumpDirection != jumpDirection)
        {
            // Need to log the last jump direction

            Vector2 prevJumpDirection = ToadsTileMovementController.GetJumpDirectionAsVector2(_lastJumpDirection);
            Vector2 curJumpDirection = ToadsTileMovementController.GetJumpDirectionAsVector2(jumpDirection);

            // Vector2.Angle is unsigned, so the cross product's z gives the side. With y downward,
            // right (1,0) then down (0,1) gives z = 1 and 360 - 90 = 270, a right turn; right then
            // up gives z = -1 and stays 90, a left turn; a reversal gives 180.
            float angle = Vector2.Angle(prevJumpDirection, curJumpDirection);
            Vector3 cross = Vector3.Cross(prevJumpDirection, curJumpDirection);

            if (cross.z > 0)
            {
                angle = 360 - angle;
            }

            ZMBLogData logData = new ZMBLogData( ZMBLogEventType.TURN_RIGHT, null);
            if(_entityType == EntityType.TOAD)
            {
                if(angle == 270)
                {
                    logData.eventType = ZMBLogEventType.TOAD_TURN_RIGHT;
                }
                else if(angle == 90)
                {
                    logData.eventType = ZMBLogEventType.TOAD_TURN_LEFT;
                }
                else if(angle == 180)
                {
                    logData.eventType = ZMBLogEventType.TOAD_TURN_180;
                }

                // This branch dereferences _ridingZoombini, so a toad needs a rider set whenever
                // it changes direction.
                logData.eventData["toadObjectID"] = ToDataArcadeObjectID();
                logData.eventData["toadInstanceID"] = ToDataArcadeInstanceID().ToString();
                logData.eventData["location"] = ToadsController.ConvertTwoToLocationString(oldTile.x, oldTile.y);
                logData.eventData["lilypadObjectID"] = ToadsController.GetLilypadObjectID(oldTile.x, oldTile.y);
                logData.eventData["objectID"] = _ridingZoombini.Data.ToDataArcadeString();
                logData.eventData["instanceID"] = Zoombini.CountDuplicates(_ridingZoombini.Data, ToadsController.PuzzleZoombinis).ToString();
                logData.eventData["cohortID"] = _ridingZoombini.Data.GetCohortID();
            }
            else
            {
                if (angle == 270)
                {
                    logData.eventType = ZMBLogEventType.CRAB_TURN_RIGHT;
                }
                else if (angle == 90)
                {
                    logData.eventType = ZMBLogEventType.CRAB_TURN_LEFT;
                }
                else if (angle == 180)
                {
                    logData.eventType = ZMBLogEventType.CRAB_TURN_180;
                }

                logData.eventData["objectID"] = ToDataArcadeObjectID();
                logData.eventData["instanceID"] = ToDataArcadeInstanceID().ToString();
                logData.eventData["location"] = ToadsController.ConvertTwoToLocationString(oldTile.x, oldTile.y);
                logData.eventData["lilypadObjectID"] = ToadsController.GetLilypadObjectID(oldTile.x, oldTile.y);
            }

            MainController.Instance.DataArcadeLog(logData);
        }

        _lastJumpDirection = jumpDirection;


        MoveTo(ToadsController.GetTileWorldPosition(tile),
            jumpDirection,
            callback);
    }

    /// <summary>
    /// Moves any rider to the direction's landing point, sets the horizontal scale and plays the
    /// animation; left reuses the right landing point and animation, mirrored by an x scale of -1.
    /// </summary>
    public void JumpTo(JumpDirection jumpDirection)
    {
        switch (jumpDirection)
        {
            case JumpDirection.LEFT:
                if(_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointRight.transform.position;
                }

                this.transform.localScale = new Vector3(-1, 1, 1);
                PlayRightAnimation();
                break;
            case JumpDirection.RIGHT:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointRight.transform.position;
                }

                this.transform.localScale = new Vector3(1, 1, 1);
                PlayRightAnimation();
                break;
            case JumpDirection.UP:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointUp.transform.position;
                }

                this.transform.localScale = new Vector3(1, 1, 1);
                PlayUpAnimation();
                break;
            case JumpDirection.DOWN:
                if (_ridingZoombini != null)
                {
                    _ridingZoombini.transform.position = _zmbLandingPointDown.transform.position;
                }

                this.transform.localScale = new Vector3(1, 1, 1);
                PlayDownAnimation();
                break;
        }
    }

    public int GetTileMoveCount()
    {
        return GetTileMoveCount(_currentTile);
    }

    /// <summary>
    /// Returns the recorded arrival move number, or 0 for a tile never entered, which makes
    /// unvisited tiles score best.
    /// </summary>
    public int GetTileMoveCount(MathfEx.IntVector2 tileLocation)
    {
        if (_previousLocationVisits.ContainsKey(tileLocation))
        {
            return _previousLocationVisits[tileLocation];
        }
        else
        {
            return 0;
        }
    }
    
    public void ResetTileMoveCounts()
    {
        _previousLocationVisits = new Dictionary<MathfEx.IntVector2, int>();
    }

    /// <summary>
    /// Makes one visited tile look unvisited; tiles with no entry are left alone.
    /// </summary>
    public void ResetTileMoveCounts(MathfEx.IntVector2 loc)
    {
        if(_previousLocationVisits.ContainsKey(loc))
        { 
            _previousLocationVisits[loc] = 0;
        }
    }

    public void ResetMoveTime()
    {
        // Next decision comes one loop length from now, jittered by up to a quarter either way:
        // with AnimationLoopSpeed 2, between 1.5 and 2.5 seconds later.
        _nextMoveTime = Time.time + 1 * AnimationLoopSpeed + UnityEngine.Random.Range(AnimationLoopSpeed * -0.25f, AnimationLoopSpeed * 0.25f);
    }

    public void UpdatePosition()
    {
        // Lerp clamps the curve value to 0..1, so values past 1 hold the entity on the target.
        this.transform.position = Vector3.Lerp(_fromWorldPosition, _toWorldPosition, SampleAnimationSpeed);

        if (SampleAnimationSpeed >= 1 && _movementCallback != null)
        {
            // Clearing before invoking stops a second firing and lets the callback start a new
            // move whose own callback is not wiped afterwards.
            System.Action action = _movementCallback;
            _movementCallback = null;
            action();
        }

        base.Update();
    }

    /// <summary>
    /// The base entity never leaves through the right or bottom edge; an override returning true
    /// triggers the edge exit in SetNextLocation.
    /// </summary>
    public virtual bool HitRight()
    {
        return false;
    }

    public virtual bool HitBottom()
    {
        return false;
    }

    #endregion

    private void UpdateLocationVisits(MathfEx.IntVector2 tile, int moveNumber)
    {
        if (_previousLocationVisits.ContainsKey(tile))
        {
            _previousLocationVisits[tile] = moveNumber;
        }
        else
        {
            _previousLocationVisits.Add(tile, moveNumber);
        }
    }

    /// <summary>
    /// Builds a three-digit code where the digit's position names the family: lily types 0 to 3
    /// give 100 to 400, flowers 4 to 6 give 010 to 030, colors 7 to 11 give 001 to 005. For example
    /// type 9 gives 9 - 7 + 1 = 3, so 003. Values above 11 give an empty string.
    /// </summary>
    public string ToDataArcadeObjectID()
    {
        string retVal = string.Empty;
        
        int tileTypeID = 0;
        if ((int)_tileType <= 3)
        {
            tileTypeID = ((int)_tileType) + 1;
            retVal += tileTypeID.ToString() + "00";
        }
        else if ((int)_tileType <= 6)
        {
            tileTypeID = ((int)_tileType - 4) + 1;
            retVal += "0" + tileTypeID.ToString() + "0";
        }
        else if ((int)_tileType <= 11)
        {
            tileTypeID = ((int)_tileType - 7) + 1;
            retVal += "00" + tileTypeID.ToString();
        }

        return retVal;
    }
 
    /// <summary>
    /// Toads report TimesUsed; any other entity is cast to CrabController, so crabs must be that
    /// component.
    /// </summary>
    public int ToDataArcadeInstanceID()
    {
        int instanceID = 1;

        if(_entityType == EntityType.TOAD)
        {
            instanceID = TimesUsed;
        }
        else
        {
            instanceID = (this as CrabController).instanceID;
        }

        
        return instanceID;
    }

    // Was this Toad/Crab stuck?
    public bool AmIStuck()
    {
        
        // Breadth-first search over tiles whose terrain suits _tileType, ignoring other entities.
        // The entity is not stuck once any reached neighbor lies in the last column while it
        // carries a rider, or in the last row while it does not; the result is also kept in
        // lastStuckStatus.
        List<MathfEx.IntVector2> unchecked_tiles = new List<MathfEx.IntVector2>();
        List<MathfEx.IntVector2> checked_tiles = new List<MathfEx.IntVector2>();
        unchecked_tiles.Add(_currentTile);
        // Marking the start as checked keeps the search from queuing it again.
        checked_tiles.Add(_currentTile);
        
        
        while(unchecked_tiles.Count > 0)
        {
            MathfEx.IntVector2 curTile = unchecked_tiles[0];
            unchecked_tiles.RemoveAt(0);

            List<MathfEx.IntVector2> m = ToadsTileMovementController.GetValidAdjacentSpots(this._tileType, curTile);
            foreach (MathfEx.IntVector2 mv in m)
            {

                // Only neighbors are tested against the goal, so an entity already on the goal
                // edge counts as free only if a suitable neighbor also lies there.
                if ((_ridingZoombini != null && mv.x == ToadsController.NUM_COLS-1 ) || (_ridingZoombini == null && mv.y == ToadsController.NUM_COLS-1))
                {
                    lastStuckStatus = false;
                    return false;
                }

                if (checked_tiles.IndexOf(mv) == -1)
                {
                   unchecked_tiles.Add(mv);
                   checked_tiles.Add(mv);
                }
            }
        }
        lastStuckStatus = true;
        return true;
        

    }


}
