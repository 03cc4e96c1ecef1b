/*
 * Implements a switch tile linked to other tiles through AddTargetTile. When a bubble passes,
 * Triggered logs the hit, advances each linked arrow tile and releases each linked sparkle tile,
 * sends the bubble on along its heading, and plays the activate animation, which chains into
 * deactivate and then stops on neutral. The neutral frame first appears on the Update after
 * SetColor gives a valid color.
 */
using System.Collections.Generic;
using UnityEngine;

public class BubblewonderAbyssTileSwitch : BubblewonderAbyssTile
{
    private const string SWITCH_SOUND = "swf/BubblewonderAbyss/audio/MAZsizzleDiverter";

    /// <summary>
    /// Values index _clipLabels, so the two must stay in the same order.
    /// </summary>
    private enum AnimationClips
    {
        Neutral = 0,
        Activate = 1,
        Active = 2,
        Deactivate = 3
    }

    private bool _initialized;

    private GameObject _switchObject;
    private SortedEntityAnimationController _animationController;
    private BubblewonderAbyssColors _switchColor;
    private List<BubblewonderAbyssTile> _directionalTiles;
    /// <summary>
    /// Indexed by the switch color's integer value.
    /// </summary>
    private string[] _colorNames = { "green", "yellow", "red", "purple" };
    private string[] _clipLabels = { "neutral", "activate", "active", "deactivate" };

    protected void Awake()
    {
        _switchObject = BubblewonderAbyssGrid.SpawnDropSwitchObject();
        Vector3 position = _switchObject.transform.position;
        _switchObject.transform.parent = transform;
        _switchObject.transform.localPosition = new Vector3(position.x, position.y, position.z);

        _animationController = _switchObject.GetComponent<SortedEntityAnimationController>();
    }

    protected void Update()
    {

        // Runs once, after a valid color exists, so the neutral clip name can be built.
        if (!_initialized && _switchColor != BubblewonderAbyssColors.None)
        {
            _initialized = true;
            PlayNeutralAnimation();
        }
    }

    /// <summary>
    /// Example: a color of value 2 builds red_activate, plays to red_activate_end, then
    /// red_deactivate, then stops on red_neutral.
    /// </summary>
    private void PlayActiveateAnimation()
    {
        string color = _colorNames[(int)_switchColor];

        string state = _clipLabels[(int)AnimationClips.Activate];
        string animationTag = color + "_" + state;

        _animationController.GoToAndPlay(animationTag, animationTag + "_end", false, PlayDeactivateAnimation);
    }

    private void PlayDeactivateAnimation()
    {
        string color = _colorNames[(int)_switchColor];

        string state = _clipLabels[(int)AnimationClips.Deactivate];
        string animationTag = color + "_" + state;

        _animationController.GoToAndPlay(animationTag, animationTag + "_end", false, PlayNeutralAnimation);
    }

    private void PlayNeutralAnimation()
    {
        string color = _colorNames[(int)_switchColor];

        string state = _clipLabels[(int)AnimationClips.Neutral];

        _animationController.GoToAndStop(color + "_" + state);
    }

    public override void Triggered(ZoombiniBubble zb)
    {

        ZMBLogData logData = new ZMBLogData(ZMBLogEventType.HIT_TARGET_GRID);
        logData.eventData["objectID"] = zb.zc.Data.ToDataArcadeString();
        logData.eventData["instanceID"] = Zoombini.CountDuplicates(zb.zc.Data, BubblewonderAbyssController.Instance.Zoombinis).ToString();
        logData.eventData["location"] = BubblewonderAbyssGrid.ConvertTileToDataArcadeCell(this).ToString();
        logData.eventData["cohortID"] = zb.zc.Data.GetCohortID();

        MainController.Instance.DataArcadeLog(logData);

        // Targets that are neither arrow nor sparkle tiles are ignored; a tile added twice is
        // toggled twice, which for a two-arrow tile cancels out.
        foreach (BubblewonderAbyssTile directionalTile in _directionalTiles)
        {
            BubblewonderAbyssTileDirectional directional = directionalTile as BubblewonderAbyssTileDirectional;
            if (directional != null)
            {
                directional.ToggleDirection();
            }
            else
            {
                BubblewonderAbyssTileStasis stasis = directionalTile as BubblewonderAbyssTileStasis;
                if (stasis != null)
                {
                    stasis.Release();
                }
            }
        }

        // The bubble itself is not redirected; it continues to the next tile in its current
        // heading.
        BubblewonderAbyssTile nextTile = BubblewonderAbyssGrid.GetNextTileFromCoordInDirection(Coordinates, zb.direction);
        zb.destination = nextTile.Coordinates;

        PlayActiveateAnimation();

        SecondaryAudioController.PlayResource(SWITCH_SOUND);
    }

    public void SetColor(BubblewonderAbyssColors color)
    {
        // None and Inactive are rejected, keeping the previous color.
        if (color == BubblewonderAbyssColors.None || color == BubblewonderAbyssColors.Inactive)
        {
            Debug.LogError("Invalid color selection, not setting any color animation");
            return;
        }

        _switchColor = color;
    }

    public BubblewonderAbyssColors GetColor()
    {
        return _switchColor;
    }

    /// <summary>
    /// The list is created on first use and accepts duplicates.
    /// </summary>
    public void AddTargetTile(BubblewonderAbyssTile directionalTile)
    {
        if (_directionalTiles == null)
        {
            _directionalTiles = new List<BubblewonderAbyssTile>();
        }
        _directionalTiles.Add(directionalTile);
    }

    /// <summary>
    /// Returns the live list, or null if no target was ever added.
    /// </summary>
    public List<BubblewonderAbyssTile> GetTargetTiles()
    {
        return _directionalTiles;
    }
}
