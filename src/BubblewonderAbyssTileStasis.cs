/*
 * Implements a sparkle tile that traps a bubble: Triggered stops it, points its destination one
 * tile further along its heading, plays a sound and logs it as stuck. Release, called by a switch
 * tile, sets it moving again and logs the release. The colored idle animation starts on the first
 * Update after SetColor supplies a valid color.
 */
using UnityEngine;

public class BubblewonderAbyssTileStasis : BubblewonderAbyssTile
{
    private const string STASIS_SOUND = "swf/BubblewonderAbyss/audio/MAZglitter";

    private bool _initialized;

    private GameObject _stasisObject;
    private SortedEntityAnimationController _animationController;
    private BubblewonderAbyssColors _stasisColor;
    /// <summary>
    /// Indexed by the color's integer value, so this order must match the color enum's.
    /// </summary>
    private string[] _clipLabels = { "green_idle", "yellow_idle", "red_idle", "purple_idle"};

    private ZoombiniBubble _trappedZoombiniBubble;

    protected void Awake()
    {
        // The spawned object's world position becomes its local offset under this tile.
        _stasisObject = BubblewonderAbyssGrid.SpawnDropStasisObject();
        Vector3 position = _stasisObject.transform.position;
        _stasisObject.transform.parent = transform;
        _stasisObject.transform.localPosition = new Vector3(position.x, position.y, position.z);

        _animationController = _stasisObject.GetComponent<SortedEntityAnimationController>();
    }

    protected void Update()
    {
        // Waits until a color has been set, then starts the clip once; a color of value 0 plays
        // green_idle to green_idle_end.
        if (!_initialized && _stasisColor != BubblewonderAbyssColors.None)
        {
            _initialized = true;
            string clip = _clipLabels[(int)_stasisColor];
            _animationController.GoToAndPlay(clip, clip + "_end");
        }
    }

    public override void Triggered(ZoombiniBubble zb)
    {
        // Only one bubble is held; a second arrival replaces the first.
        _trappedZoombiniBubble = zb;

        zb.moving = false;

        // Set now so that Release only has to restart movement.
        BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, zb.direction);
        zb.destination = nextTile.Coordinates;

        SecondaryAudioController.PlayResource(STASIS_SOUND);

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.OBJECT_STUCK);
        logData.eventData["objectID"] = _trappedZoombiniBubble.zc.Data.ToDataArcadeString();
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(_trappedZoombiniBubble.zc.Data, BubblewonderAbyssController.Instance.Zoombinis).ToString();
        logData.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(this).ToString();
        logData.eventData["cohortID"] = _trappedZoombiniBubble.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(logData);
    }

    public void Release()
    {
        // With nothing trapped nothing is logged; the field is cleared either way.
        if (_trappedZoombiniBubble != null)
        {
            _trappedZoombiniBubble.moving = true;

            ZMBLogData logData = new ZMBLogData(ZMBLogEventType.RELEASE_BUBBLE_FROM_SPARKLE_GRID);
            logData.eventData["objectID"] = _trappedZoombiniBubble.zc.Data.ToDataArcadeString();
            logData.eventData["instanceID"] = Zoombini.CountDuplicates(_trappedZoombiniBubble.zc.Data, BubblewonderAbyssController.Instance.Zoombinis).ToString();
            logData.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(this).ToString();
            logData.eventData["cohortID"] = _trappedZoombiniBubble.zc.Data.GetCohortID();

            MainController.Instance.DataArcadeLog(logData);
        }

        _trappedZoombiniBubble = null;
    }

    public void SetColor(BubblewonderAbyssColors color)
    {
        // None and Inactive are rejected and leave the previous color in place.
        if (color == BubblewonderAbyssColors.None || color == BubblewonderAbyssColors.Inactive)
        {
            Debug.LogError("Invalid color selection, not setting any color animation");
            return;
        }

        _stasisColor = color;
    }
}
