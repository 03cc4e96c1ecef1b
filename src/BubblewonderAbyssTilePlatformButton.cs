/*
 * Runs a launch platform that sends a Zoombini off in a bubble. LaunchZoombini shows the hoop;
 * once it is in position the form animation plays, and when that ends ZoombiniLaunched hands the
 * Zoombini and bubble to the controller, spawns a new bubble and re-enables dropping.
 * SetSortingLayerIndex must run before Start to take effect, and SetDirection after Awake, since
 * it uses the animation controller Awake finds.
 */
using UnityEngine;

public class BubblewonderAbyssTilePlatformButton : BubblewonderAbyssTile
{
    public Vector2 _hoopPosition;
    public Vector2 _bubblePostAnimAdjustment;

    private bool _initialized;

    private BubblewonderAbyssDirection _direction;

    private BubblewonderAbyssButtonAnimationController _animationController;
    private BubblewonderAbyssHoopController _hoopController;
    private ZoombiniController _zoombiniOnPlatform;
    private BubblewonderAbyssBubbleAnimationController _bubble;
    private DropTargetController _dropTarget;
    private int _sortingLayerIndex;

    /// <summary>
    /// Both lookups run in Awake so SetDirection can use the animation controller before Start
    /// runs.
    /// </summary>
    protected void Awake()
    {
        _animationController = GetComponentInChildren<BubblewonderAbyssButtonAnimationController>();
        _dropTarget = GetComponent<DropTargetController>();
    }

	// Use this for initialization
	protected void Start()
	{
        // Start finds the hoop among the children, so a hoop parented by SetDirection has to exist
        // by now; SpawnBubble below also needs the hoop for its offset.
        _animationController._orderInLayer = _sortingLayerIndex;
        _animationController.UpdateLayerSorting();

	    _hoopController = GetComponentInChildren<BubblewonderAbyssHoopController>();
        _hoopController.SetSortingLayerIndex(_sortingLayerIndex);

        _animationController.SetZoombiniPassedThroughHoopCallback(ZoombiniPassedThroughHoop);

	    SpawnBubble();
    }

    protected void Update()
    {
        
    }

    public override void Triggered(ZoombiniBubble zb)
    {
        // Platforms don't trigger.  Launch zoombins.
    }

    private void HoopInPosition()
    {
        _animationController.PlayFormAnimation(_zoombiniOnPlatform, ZoombiniLaunched);
        _hoopController.ShowMask();
    }

    /// <summary>
    /// Runs once per launch; clearing _zoombiniOnPlatform and spawning a fresh bubble readies the
    /// platform for the next one.
    /// </summary>
    private void ZoombiniLaunched()
    {
        _hoopController.Hide();
        _zoombiniOnPlatform.PlayAnimation(ZoombiniAnimations.DANGLE, true);
        _zoombiniOnPlatform.SetOrientation(Orient.RIGHT);
        BubblewonderAbyssController.ZoombiniLaunched(_zoombiniOnPlatform, _bubble);
        _bubble.transform.position += new Vector3(_bubblePostAnimAdjustment.x, _bubblePostAnimAdjustment.y);
        _bubble._orderInLayer = 15;
        _bubble.UpdateLayerSorting();
        _zoombiniOnPlatform.SetSortingOrder(15, false);
        _zoombiniOnPlatform = null;
        SpawnBubble();
	    _dropTarget.DropEnabled = true;
    }

    private void SpawnBubble()
    {
        GameObject bubbleObject = BubblewonderAbyssController.SpawnBubblePrefab();
        _bubble = bubbleObject.GetComponent<BubblewonderAbyssBubbleAnimationController>();
        _bubble.transform.parent = transform;
        _bubble.transform.localPosition = _hoopController._bubbleOffset;
        _animationController.SetBubble(_bubble);
    }

    public void ZoombiniPassedThroughHoop(pumpkin.events.CEvent evt)
    {
        // Puts bubble and Zoombini on the tile layer three orders below the platform's index, e.g.
        // index 10 gives 7.
        int layer = _sortingLayerIndex - 3;
        _bubble._sortingLayerName = BubblewonderAbyssTile.TILE_SORTING_LAYER;
        _bubble._orderInLayer = layer;
        _bubble.UpdateLayerSorting();
        _zoombiniOnPlatform.SetSortingLayer(BubblewonderAbyssTile.TILE_SORTING_LAYER, false);
        _zoombiniOnPlatform.SetSortingOrder(layer, false);
    }

    public void SetDirection(BubblewonderAbyssDirection direction)
    {
        // Down and Left only log an error; the hoop is still spawned and the direction kept.
        if (direction == BubblewonderAbyssDirection.Down || direction == BubblewonderAbyssDirection.Left)
        {
            Debug.LogError("Direction not supported.");
        }

        var hoopObject = BubblewonderAbyssGrid.SpawnBubbleHoopObject(direction);
        hoopObject.transform.parent = transform;
        hoopObject.transform.localPosition = _hoopPosition;
        
        _direction = direction;
        _animationController.SetDirection(direction);
    }

    public void SetSortingLayerIndex(int index)
    {
        _sortingLayerIndex = index;
    }

    public BubblewonderAbyssDirection GetDirection()
    {
        return _direction;
    }

    /// <summary>
    /// The Zoombini is stored before the hoop is shown, since HoopInPosition reads it when the hoop
    /// callback fires.
    /// </summary>
    public void LaunchZoombini(ZoombiniController zc)
    {
        _zoombiniOnPlatform = zc;
        _hoopController.Show(HoopInPosition);
        _bubble.AssignZoombini(zc);
    }
}
