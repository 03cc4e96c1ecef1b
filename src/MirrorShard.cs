/*
 * Shows a zoombini image as a draggable crystal shard with two renderings: a flat one and a skewed
 * one used on the platform. OnMouseDown records the start position and raises shardPickedUp.
 * OnMouseDrag keeps the shard inside _dragRect and highlights at most one enabled drop target
 * under it. OnMouseUp raises shardDropped with that target, which may be null. DropOnPlatform and
 * FlattenImage switch between the two renderings. Platform data fades in and out through blur
 * coroutines, and attribute cycling is forwarded to both sprite controllers.
 */
using UnityEngine;
using System.Collections;

public class MirrorShard : MultipartBodyController
{
	private const string DEFAULT_LAYER = "Midground";
	private const string DRAG_LAYER = "Foreground";
	
	public delegate void MirrorShardPickupEvent(MirrorShard zc);
	public delegate void MirrorShardDroppedEvent(MirrorShard zc, DropTargetController dt);
	
	public event MirrorShardPickupEvent shardPickedUp;
	public event MirrorShardDroppedEvent shardDropped;
	
	private bool _dragging = false;
	private bool _draggable = true;
	/// <summary>
	/// Added to y after clamping, so the shard sits 100 units below the pointer.
	/// </summary>
	private float _dragHeightOffset = -100;
	
	private int _lastSlot = -1;
	
	private Vector3 _preDragPosition;
	/// <summary>
	/// The default clamp box spans x from -1024 to 1024 and y from -768 to 768; the DragRect setter
	/// replaces it.
	/// </summary>
	private Rect _dragRect = new Rect(-1024,-768,2048,1536);
	
	private DropTargetController _currentDropTarget;
	
	[SerializeField]
	private MirrorSpriteController _spriteControllerFlat;
	
	[SerializeField]
	private MirrorSpriteController _spriteControllerSkewed;
	
	[SerializeField]
	private SortedEntityAnimationController _sparkleAnimation;
	
	[SerializeField]
	private SpriteRenderer _backCrystalFaceFlat;
	
	[SerializeField]
	private SpriteRenderer _backCrystalFaceSkewed;
	
	[SerializeField]
	private SpriteRenderer _frontCrystalFaceFlat;
    
    private bool _isCycling = false;
    private ZoombiniAttributes _cyclingAttribute = ZoombiniAttributes.NONE;
    
    public override bool Draggable
	{
		get{return _draggable;}
		set{_draggable = value;}
	}
	
	public override int LastSlot
	{
		get{return _lastSlot;}
		set{_lastSlot = value;}
	}
	
	public override Rect DragRect
	{
		set{_dragRect = value;}
	}
    
    public ZoombiniAttributes CyclingAttribute
    {
        get
        {
            return _cyclingAttribute;
        }
    }
    
    /// <summary>
    /// True only after StartCyclingAttribute with an attribute other than NONE and before
    /// StopCyclingAttribute. Stopping leaves _cyclingAttribute set, so CyclingAttribute still
    /// reports the last attribute.
    /// </summary>
    public bool IsCycling
    {
        get
        {
            bool value = true;
            return _cyclingAttribute != ZoombiniAttributes.NONE && _isCycling == value;
        }
    }
    
    /// <summary>
    /// Created on first read, so callers never receive null.
    /// </summary>
    public override Zoombini Data
    {
        get
        {
            if(_data == null)
            {
                _data = new Zoombini();
            }
            
            return _data;
        }
    }
	
	/// <summary>
	/// With null input, the shard's own Data is used. The result of Clone() feeds both sprite
	/// controllers and becomes _data.
	/// </summary>
	public override void InitWithData(Zoombini initData = null, bool isAvailable = true)
	{
        if(initData == null)
        {
            initData = Data;
        }
        
        initData = initData.Clone();
        _spriteControllerFlat.InitWithData(initData, isAvailable);
		_spriteControllerSkewed.InitWithData(initData, isAvailable);
        _data = initData;
    }
    
    /// <summary>
    /// Updates only the skewed rendering, then fades it in with BlurIn.
    /// </summary>
    public void InitWithDataPlatform(Zoombini initData = null, bool isAvailable = true)
    {
        if(initData == null)
        {
            initData = Data;
        }
        
        initData = initData.Clone();
        _spriteControllerSkewed.InitWithData(initData, isAvailable);
        _data = initData;
        StartCoroutine(BlurIn(isAvailable));
        _spriteControllerSkewed.gameObject.SetActive(true);
    }
    
    public void StopCyclingAttribute(int traitValueInherited)
    {
        // Stops nothing if no attribute was ever started.
        if(CyclingAttribute == ZoombiniAttributes.NONE)
        {
            return;
        }
		
		_spriteControllerFlat.StopCyclingAttribute(traitValueInherited);
		_spriteControllerSkewed.StopCyclingAttribute(traitValueInherited);
        _isCycling = false;
    }
    
    public void StartCyclingAttribute(ZoombiniAttributes attrib, int traitValue = -1)
    {
        // The trait value is written into Data before cycling begins; the default of -1 is stored
        // as is.
        Data.SetAttributeValue(attrib, traitValue);
        _cyclingAttribute = attrib;
		
		_spriteControllerFlat.StartCyclingAttribute(attrib, traitValue);
		_spriteControllerSkewed.StartCyclingAttribute(attrib, traitValue);
        _isCycling = true;
    }
    
    /// <summary>
    /// After the blur out finishes, this hides the skewed rendering, resets the id and four traits
    /// to -1, redraws with that data, and calls onComplete if given.
    /// </summary>
    public void ClearDataPlatform(System.Action onComplete = null, bool isAvailable = true)
    {
        StartCoroutine(BlurOut(()=>
        {
            _spriteControllerSkewed.gameObject.SetActive(false);
            Data.id = -1;
            Data.eyes = -1;
            Data.feet = -1;
            Data.nose = -1;
            Data.hair = -1;
            _spriteControllerSkewed.InitWithData(Data, true);
            if(onComplete != null)
            {
                onComplete();
            }
        }, isAvailable));
    }
    
    /// <summary>
    /// Blur falls from 0.01 to 0 at 0.05 per second, about 0.2 seconds, updating once per frame. It
    /// ends at exactly 0 because the loop can overshoot below zero.
    /// </summary>
    private IEnumerator BlurIn(bool isAvailable = true)
    {
        float blurAmt = 0.01f;
        while(blurAmt >= 0f)
        {
            _spriteControllerSkewed.blurAmount = blurAmt;
            blurAmt -= Time.deltaTime * 0.05f;
            _spriteControllerSkewed.UpdateDeformers(isAvailable);
            yield return 0;
        }
        _spriteControllerSkewed.blurAmount = 0f;
        _spriteControllerSkewed.UpdateDeformers(isAvailable);
    }
    
    /// <summary>
    /// Rises from 0 to 0.01 at the same rate, fixes the final value at 0.01, and then invokes
    /// onComplete, which must not be null.
    /// </summary>
    private IEnumerator BlurOut(System.Action onComplete, bool isAvailable = true)
    {
        float blurAmt = 0f;
        while(blurAmt <= 0.01)
        {
            _spriteControllerSkewed.blurAmount = blurAmt;
            blurAmt += Time.deltaTime * 0.05f;
            _spriteControllerSkewed.UpdateDeformers(isAvailable);
            yield return 0;
        }
        _spriteControllerSkewed.blurAmount = 0.01f;
        _spriteControllerSkewed.UpdateDeformers(isAvailable);
        onComplete();
    }
    
    public void InitWithRandom()
    {
        // Draws one random zoombini from a generated set of size 1.
        Zoombini zmb = Zoombini.GenerateRandomSet(1)[0];
        InitWithData(zmb);
    }
	
	public override void ReturnToDefaultSortLayer()
	{
		MoveToDragLayer(false);
	}
	
	/// <summary>
	/// Both sprite controllers, the three crystal faces and the sparkle move together so their
	/// parts keep the same sort layer.
	/// </summary>
	public override void MoveToDragLayer(bool dragLayer)
	{
		string layerName = dragLayer ? DRAG_LAYER : DEFAULT_LAYER;
		_spriteControllerFlat.UpdateLayerName(layerName);
		_spriteControllerSkewed.UpdateLayerName(layerName);
		
		(_backCrystalFaceFlat).sortingLayerName = layerName;
		(_backCrystalFaceSkewed).sortingLayerName = layerName;
		(_frontCrystalFaceFlat).sortingLayerName = layerName;
		_sparkleAnimation._sortingLayerName = layerName;
		_sparkleAnimation.UpdateLayerSorting();
	}
	
	public override void SendBackHome()
	{
		// Returns to the position recorded in OnMouseDown.
		gameObject.transform.position = _preDragPosition;
	}
	
	/// <summary>
	/// Swaps from the flat rendering to the skewed one, the reverse of FlattenImage.
	/// </summary>
	public void DropOnPlatform(Orient newOrientation)
	{
		_backCrystalFaceFlat.gameObject.SetActive(false);
		_frontCrystalFaceFlat.gameObject.SetActive(false);
		_spriteControllerFlat.gameObject.SetActive(false);
		
		_backCrystalFaceSkewed.gameObject.SetActive(true);
		_sparkleAnimation.gameObject.SetActive(true);
		_spriteControllerSkewed.gameObject.SetActive(true);
		
		this.SetOrientation(newOrientation);
	}
	
	public void PlayCrystalVisual()
	{
	}
	
	public void FlattenImage()
	{
		_backCrystalFaceFlat.gameObject.SetActive(true);
		_frontCrystalFaceFlat.gameObject.SetActive(true);
		_spriteControllerFlat.gameObject.SetActive(true);
		
		_backCrystalFaceSkewed.gameObject.SetActive(false);
		_sparkleAnimation.gameObject.SetActive(false);
		_spriteControllerSkewed.gameObject.SetActive(false);
	}
	
	public override void SetOrientation(Orient orientation)
	{
		if(orientation == Orient.LEFT)
		{
			// Using Abs for both signs makes the result depend only on the orientation, so
			// repeated calls do not flip the shard back and forth.
			transform.localScale = new Vector3(-1f*Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		}
		else
		{
			transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
		}
		
		base.SetOrientation(orientation);
	}
	
	#region Draggable Methods
	void OnMouseDown()
	{
		// Presses are ignored while the game is paused or a drag is already under way.
		if(_draggable && !_dragging && !DataManager.Instance.GameIsPaused)
		{
			_dragging = true;
			_preDragPosition = this.gameObject.transform.position;
			
			if(shardPickedUp != null)
			{
				shardPickedUp(this);
			}
		}
	}

	void OnMouseDrag()
	{
		if(_dragging)
		{
			Vector3 newShardPosition = MainController.Instance.ModuleCamera.ScreenToWorldPoint(Input.mousePosition);
			// Clamping happens before the height offset, so the final y can end up to 100 below
			// _dragRect.yMin.
			newShardPosition.x = Mathf.Max(Mathf.Min(_dragRect.xMax, newShardPosition.x), _dragRect.xMin);
			newShardPosition.y = Mathf.Max(Mathf.Min(_dragRect.yMax, newShardPosition.y), _dragRect.yMin);
			
			gameObject.transform.position = new Vector3(newShardPosition.x, newShardPosition.y+_dragHeightOffset, gameObject.transform.position.z);
			
			//check to see what drop target we're over, if any 
			RaycastHit2D rayHit = Physics2D.Raycast(gameObject.transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
			
			// A zero-direction Physics2D raycast hits any collider on the DropTarget layer at the
			// shard's position.
			if(rayHit)
			{
				GameObject rayObject = rayHit.collider.gameObject;
				DropTargetController dTarget = rayObject.GetComponent<DropTargetController>();
				
				// Over a disabled target, the method returns and leaves any earlier highlight in
				// place.
				if(dTarget.DropEnabled == false)
				{
					return;
				}
				
				// Moving to a different target hides the old highlight before showing the new one.
				if(_currentDropTarget != null && _currentDropTarget != dTarget)
				{
					_currentDropTarget.Hide();
					_currentDropTarget = null;
				}
				
				if(_currentDropTarget == null)
				{
					_currentDropTarget = dTarget;
					_currentDropTarget.Show();
				}
			}
			else
			{
				if(_currentDropTarget != null)
				{
					_currentDropTarget.Hide();
					_currentDropTarget = null;
				}
			}
		}
	}

	void OnMouseUp()
	{
		if(_dragging)
		{
			_dragging = false;
			
			// Listeners run before the highlight is cleared and receive null when the shard was
			// released outside any target.
			if(shardDropped != null)
			{
				shardDropped(this, _currentDropTarget);
			}
			
			if(_currentDropTarget != null)
			{
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}
			
			if(HUDController.Instance != null)
			{
				HUDController.Instance.HideActiveZoombiniName();
			}
		}
	}
	#endregion
}
