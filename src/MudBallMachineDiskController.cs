/*
 * Plays a mud ball machine's shoot animation toward a wall tile and creates the mud ball when the
 * clip reaches its MudballFired event. FireMudball stores the target and look, then picks the
 * animation by the tile's hatch. MudballFired reads the stored values later, so a second
 * FireMudball before the event replaces them.
 */
using UnityEngine;
using pumpkin.animation;
using pumpkin.events;

public class MudBallMachineDiskController : SortedEntityAnimationController
{
    private const string IDLE = "idle";
    private const string SHOOT_LEFT = "shoot_left";
    private const string SHOOT_CENTER = "shoot_center";
    private const string SHOOT_RIGHT = "shoot_right";
    private const int PIVOT_LEFT = 0;
    private const int PIVOT_RIGHT = 4;

    public MudballClipController _mudballClipController;
    public GameObject _fireSpawnPosition;

    private MudballWallTile _tile;
    private MudballWallColors _color;
    private MudballWallShapes _shape;
    private MudballWallColors _fillColor;
    private System.Action _callback;

    protected override void Start()
    {
        base.Start();
        // Stops the clip so the machine stays still until the first shot.
        Clip.stop();
        Clip.addEventListener("MudballFired", MudballFired);
    }


    void PlayShootAnimation(int hatchNumber)
    {
        // Hatch 0 or below shoots left, 4 or above shoots right, and 1 to 3 use the center
        // animation.
        if(hatchNumber <= 0)
        {
            GoToAndPlay(SHOOT_LEFT, "shoot_left_end", false, MudballWallController.FormMudball);
        }
        else if(hatchNumber >= 4)
        {
            GoToAndPlay(SHOOT_RIGHT, "shoot_right_end", false, MudballWallController.FormMudball);
        }
        else
        {
            GoToAndPlay(SHOOT_CENTER, "shoot_center_end", false, MudballWallController.FormMudball);
        }

    }

    void MudballFired(CEvent evt)
    {
        Vector2 spawnPosition = new Vector2(_fireSpawnPosition.transform.position.x, _fireSpawnPosition.transform.position.y);
        Vector2 destPosition = new Vector2(_tile.transform.position.x, _tile.transform.position.y);

        MudballController.CreateMudball(spawnPosition, destPosition, _color, _shape, _fillColor);

        // The callback is cleared before it runs, so a callback that calls FireMudball again keeps
        // its new callback, and a repeated event cannot call the old one twice.
        System.Action callback = _callback;
        _callback = null;
        if(callback != null)
        {
            callback();
        }
    }


    public void FireMudball(MudballWallTile tile, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor, System.Action callback)
    {
        _tile = tile;
        _color = color;
        _shape = shape;
        _fillColor = fillColor;
        _callback = callback;
        PlayShootAnimation(tile._hatch);
    }
}
