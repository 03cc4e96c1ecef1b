/*
 * Runs wand mode, in which the player picks two unoccupied tiles that are then swapped through
 * ToadsController. A static instance, set in Start, holds the current selection and the overlay.
 * Each pick is logged. The second pick logs both new locations, clears the glow, swaps the tiles
 * and empties the selection. StartFairyMode and EndFairyMode fade the overlay with coroutines, and
 * PlaybackBrunoAnimation schedules scripted picks on animation frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToadsFairyModeController : MonoBehaviour
{
    [SerializeField]
    EntityAnimationController _brunoAnimation;
    [SerializeField]
    SpriteRenderer _fairyModeOverlay;
    [SerializeField]
    int _fadeSpeedMultiplier;

    float _currentAlpha = 0;

    static ToadsFairyModeController _instance = null;

    /// <summary>
    /// Static, so the chime sequence carries over between levels and scene instances. It cycles
    /// through chime 0, 1, 2, 3 and then 0 again.
    /// </summary>
    static int wandUses = 0;

    List<MathfEx.IntVector2> _selectedTiles;

    /// <summary>
    /// True only when no pick is pending. Between calls, the selection holds zero or one tile
    /// because a second pick empties it.
    /// </summary>
    public static bool CanMove
    {
        get { return _instance._selectedTiles.Count == 0; }
    }

    /// <summary>
    /// Clicks are ignored unless the wand is active and the tile is not occupied. The
    /// clickedByFairy flag is logged as "1" or "0" and skips the stuck-status update.
    /// </summary>
    public static void OnTileClick(int x, int y, bool clickedByFairy = false)
    {
        if (ToadsController.IsWandActive && !ToadsTileMovementController.IsGridTileOccupied(x, y))
        {
            if (ToadsController.IsLevelStarted)
            {
                ToadsAudioManager.PlayChime(wandUses % 4);
                wandUses++;
            }

            _instance._selectedTiles.Add(new MathfEx.IntVector2(x, y));
            ToadsController.GetTileView(x, y).SetGlowVisible(true);

            if (_instance._selectedTiles.Count == 1)
            {
                MathfEx.IntVector2 firstVector = _instance._selectedTiles[0];

                ZMBLogData firstLogEntry = new ZMBLogData(ZMBLogEventType.WAND_SELECT_FIRST_LILYPAD);
                firstLogEntry.eventData["location"] = ToadsController.ConvertTwoToLocationString(firstVector.x, firstVector.y);
                firstLogEntry.eventData["objectID"] = ToadsController.GetLilypadObjectID(firstVector.x, firstVector.y);
                firstLogEntry.eventData["instanceID"] = ToadsController.LilypadInstanceIDs._tiles[ToadsController.ConvertTwoToOneDimension(firstVector.x, firstVector.y)].ToString();
                firstLogEntry.eventData["fairy"] = clickedByFairy ? "1" : "0";
                MainController.Instance.DataArcadeLog(firstLogEntry);
            }

            if (_instance._selectedTiles.Count == 2)
            {
                MathfEx.IntVector2 firstVector = _instance._selectedTiles[0];
                MathfEx.IntVector2 secondVector = _instance._selectedTiles[1];

                ZMBLogData secondLogEntry = new ZMBLogData(ZMBLogEventType.WAND_SELECT_SECOND_LILYPAD);
                secondLogEntry.eventData["location"] = ToadsController.ConvertTwoToLocationString(secondVector.x, secondVector.y);
                secondLogEntry.eventData["objectID"] = ToadsController.GetLilypadObjectID(secondVector.x, secondVector.y);
                secondLogEntry.eventData["instanceID"] = ToadsController.LilypadInstanceIDs._tiles[ToadsController.ConvertTwoToOneDimension(secondVector.x, secondVector.y)].ToString();

                // The log records the outcome of the swap: the first lily pad moves to the
                // second's location, and the second moves to the first's.
                secondLogEntry.eventData["lilypad1NewLocation"] = secondLogEntry.eventData["location"];
                secondLogEntry.eventData["lilypad1ObjectID"] = ToadsController.GetLilypadObjectID(firstVector.x, firstVector.y);
                secondLogEntry.eventData["lilypad2NewLocation"] = ToadsController.ConvertTwoToLocationString(firstVector.x, firstVector.y);
                secondLogEntry.eventData["lilypad2ObjectID"] = secondLogEntry.eventData["objectID"];
                secondLogEntry.eventData["fairy"] = clickedByFairy ? "1" : "0";
                MainController.Instance.DataArcadeLog(secondLogEntry);

                // Must run before Clear, because it walks the selection list to find which tiles
                // to un-glow.
                RemoveAllSelectionGlow();

                int tilesMoved = ToadsController.SwapTiles(_instance._selectedTiles[0].x, _instance._selectedTiles[0].y, _instance._selectedTiles[1].x, _instance._selectedTiles[1].y);
                // A swap that moved no tiles switches the game mode, passing along whether the
                // fairy made the click.
                if (tilesMoved <= 0)
                {
                    ToadsController.SwitchGameMode(clickedByFairy, true);
                }

                _instance._selectedTiles.Clear();

                if (!clickedByFairy)
                {
                    ToadsController.UpdateStuckStatusForAll();
                }
            }
        }
    }

    void Start()
    {
        _instance = this;
        _selectedTiles = new List<MathfEx.IntVector2>();
    }

    void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// The four clicks and two swaps first run directly against the current wand state. The frame
    /// commands then replay the same two pairs as fairy clicks at frames 9, 16, 26 and 32. At frame
    /// 77, the mode switches, the wand is shown and a landing sound plays. The animation runs
    /// frames 1 to 79 and is given the callback.
    /// </summary>
    public static void PlaybackBrunoAnimation(System.Action callback)
    {
        ToadsFairyModeController.OnTileClick(4, 5);
        ToadsFairyModeController.OnTileClick(3, 7);
        ToadsFairyModeController.OnTileClick(8, 4);
        ToadsFairyModeController.OnTileClick(10, 4);
        ToadsController.SwapTiles(4, 5, 3, 7);
        ToadsController.SwapTiles(8, 4, 10, 4);
        _instance._brunoAnimation.AddFrameCommand(()=>SecondaryAudioController.PlayResource("audio/Toads/LPADfairy"), 1);
        _instance._brunoAnimation.AddFrameCommand(() =>
        {
            ToadsController.SwitchGameMode(true, false);
            ToadsFairyModeController.OnTileClick(4, 5, true);
        }, 9);
        _instance._brunoAnimation.AddFrameCommand(() => ToadsFairyModeController.OnTileClick(3, 7, true), 16);
        _instance._brunoAnimation.AddFrameCommand(() => ToadsFairyModeController.OnTileClick(8, 4, true), 26);
        _instance._brunoAnimation.AddFrameCommand(() => ToadsFairyModeController.OnTileClick(10, 4, true), 32);
        _instance._brunoAnimation.AddFrameCommand(() => {
            ToadsController.SwitchGameMode(true, false);
            // Make sure wand is shown
            ToadsFairyWandController.ShowWand(true);
            ToadsAudioManager.PlayWandLand();
        }, 77);
        _instance._brunoAnimation.GoToAndPlay(1, 79, false, callback );
    }

    /// <summary>
    /// Stopping running coroutines keeps a fade-out from fighting the new fade-in. The fade starts
    /// from the current alpha, so an interrupted fade continues from where it stopped.
    /// </summary>
    public static void StartFairyMode()
    {
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.DoFadeIn());
    }

    /// <summary>
    /// The glow is removed before the selection is cleared, for the same reason as after a swap.
    /// </summary>
    public static void EndFairyMode()
    {
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.DoFadeOut());
        RemoveAllSelectionGlow();
        _instance._selectedTiles.Clear();
    }

    static void RemoveAllSelectionGlow()
    {
        for (int i = 0; i < _instance._selectedTiles.Count; i++)
        {
            ToadsController.GetTileView(_instance._selectedTiles[i].x, _instance._selectedTiles[i].y).SetGlowVisible(false);
        }
    }

    /// <summary>
    /// Each frame adds deltaTime times the multiplier, so a multiplier of 2 reaches full opacity in
    /// about half a second. The multiplier must be positive for the loop to end. The final step can
    /// overshoot, so the alpha is set to exactly 1.
    /// </summary>
    IEnumerator DoFadeIn()
    {
        while (_currentAlpha < 1)
        {
            _currentAlpha += Time.deltaTime * _fadeSpeedMultiplier;
            UpdateOverlayAlpha(_currentAlpha);
            yield return 0;
        }

        _currentAlpha = 1;
        UpdateOverlayAlpha(_currentAlpha);
    }

    IEnumerator DoFadeOut()
    {
        while (_currentAlpha > 0)
        {
            _currentAlpha -= Time.deltaTime * _fadeSpeedMultiplier;
            UpdateOverlayAlpha(_currentAlpha);
            yield return 0;
        }

        _currentAlpha = 0;
        UpdateOverlayAlpha(_currentAlpha);
    }

    /// <summary>
    /// The color is read, changed and assigned back as a whole, because Color is a struct returned
    /// by value.
    /// </summary>
    void UpdateOverlayAlpha(float alpha)
    {
        Color tempColor = _fairyModeOverlay.color;
        tempColor.a = alpha;
        _fairyModeOverlay.color = tempColor;
    }
}
