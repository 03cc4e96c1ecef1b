/*
 * Implements a vortex tile that ends a bubble's path: it loops the idle clip from the first
 * Update, and Triggered marks the bubble complete, moves bubble and Zoombini to sorting order 4,
 * then tells the controller the Zoombini fell in.
 */
using UnityEngine;

public class BubblewonderAbyssTileVoid : BubblewonderAbyssTile
{
    private bool _initialized;
    private GameObject _vortexObject;
    private SortedEntityAnimationController _animationController;

    /// <summary>
    /// Keeps the spawned vortex's world position as its local offset under the tile.
    /// </summary>
    protected void Awake()
    {
        _vortexObject = BubblewonderAbyssGrid.SpawnDropVortexObject();
        Vector3 position = _vortexObject.transform.position;
        _vortexObject.transform.parent = transform;
        _vortexObject.transform.localPosition = new Vector3(position.x, position.y, position.z);

        _animationController = _vortexObject.GetComponent<SortedEntityAnimationController>();
    }

    protected void Start()
    {
    }

    protected void Update()
    {
        if (!_initialized)
        {
            _initialized = true;
            _animationController.GoToAndPlay("idle", "idle_end");
        }
    }

    public override void Triggered(ZoombiniBubble zb)
    {
        zb.complete = true;
        zb.bubble._orderInLayer = 4;
        zb.bubble.UpdateLayerSorting();
        zb.zc.SetSortingOrder(4, false);
        BubblewonderAbyssController.ZoombiniFellIntoVoid(zb);
    }
}
