using UnityEngine;

/// <summary>
/// A Zoombini on screen (the prefab "Main/ZoombiniController", with a 2D collider). Its clip shows
/// the look of its Zoombini data and plays its animations; it can be dragged: the engine calls
/// OnMouseDown, OnMouseDrag and OnMouseUp. While dragged it follows the pointer and highlights the
/// enabled DropTargetController under it (a collider on the "DropTarget" layer); when released it
/// tells its listeners which target it was dropped on (null for none).
/// </summary>
public class ZoombiniController : MultipartBodyController {

	public delegate void ZoombiniControllerEvent(ZoombiniController zc);
	public delegate void ZoombiniDroppedEvent(ZoombiniController zc, DropTargetController dt);
	public delegate void ZoombiniWalkingEvent(ZoombiniController zc, bool isWalking);

	public event ZoombiniControllerEvent zoombiniPickedUp;
	public event ZoombiniDroppedEvent zoombiniDropped;
	/// <summary>Raised with true when a walk starts and false when it ends.</summary>
	public event ZoombiniWalkingEvent zoombiniWalking;

	private const float MIN_IDLE_DELAY = 3f;
	private const float MAX_IDLE_DELAY = 8f;

	private static readonly ZoombiniAnimations[] IDLE_ANIMATIONS = {
		ZoombiniAnimations.IDLE_BLINK, ZoombiniAnimations.IDLE_BOP, ZoombiniAnimations.IDLE_TURN
	};

	/// <summary>The body's clip: one range per animation, and a child part per trait value (named as Zoombini.TRAIT_NAMES).</summary>
	[SerializeField]
	private EntityAnimationController _animation;

	private bool _dragging;
	private DropTargetController _currentDropTarget;
	private ZoombiniAnimations _currentAnimation = ZoombiniAnimations.NONE;
	private float _nextIdleTime;

	public bool Dragging {
		get { return _dragging; }
	}

	/// <summary>While true, a picked up Zoombini stays where it is instead of following the pointer.</summary>
	public bool DraggingPositionLocked { get; set; }

	/// <summary>While true, a Zoombini standing still now and then plays an idle animation.</summary>
	public bool IdleAllowed { get; set; } = true;

	/// <summary>The logged location it was last placed at.</summary>
	public ZMBLogLocation LastKnownLocation { get; set; }

	/// <summary>
	/// Takes the data and resets the controller (a pooled one may be reused): draggable, no slot,
	/// default layer, facing right, standing. showLook shows the parts of its look.
	/// </summary>
	public override void InitWithData(Zoombini initData = null, bool showLook = true) {
		base.InitWithData(initData, showLook);
		_dragging = false;
		_currentDropTarget = null;
		Draggable = true;
		DraggingPositionLocked = false;
		LastSlot = -1;
		IdleAllowed = true;
		SetSortingLayer(DEFAULT_LAYER, true);
		SetSortingOrder(0, true);
		SetOrientation(Orient.RIGHT);
		// Of each trait, only the part of the Zoombini's value is visible.
		for(int a = 0; a < (int)ZoombiniAttributes.NUM_ATTRIBUTES; a++) {
			int value = initData.GetTraitValue((ZoombiniAttributes)a);
			for(int v = 0; v < Zoombini.TRAIT_NAMES.GetLength(1); v++) {
				_animation.Clip.getChildByName(Zoombini.TRAIT_NAMES[a, v]).visible = showLook && v == value;
			}
		}
		PlayAnimation(ZoombiniAnimations.FRONT34);
	}

	#region Animation

	/// <summary>Plays the animation (its clip labels are the animation's name and name + "_end"); once over, a Zoombini stands again.</summary>
	public void PlayAnimation(ZoombiniAnimations animation, bool loop = false) {
		_currentAnimation = animation;
		string label = animation.ToString();
		_animation.GoToAndPlay(label, label + "_end", loop, loop ? (System.Action)null : OnAnimationDone);
		_nextIdleTime = Time.time + Random.Range(MIN_IDLE_DELAY, MAX_IDLE_DELAY);
	}

	/// <summary>Holds the first frame of the animation.</summary>
	public void ShowSingleFrame(ZoombiniAnimations animation) {
		_currentAnimation = animation;
		_animation.GoToAndStop(animation.ToString());
	}

	private void OnAnimationDone() {
		if(_currentAnimation != ZoombiniAnimations.FRONT34) {
			PlayAnimation(ZoombiniAnimations.FRONT34);
		}
	}

	private void Update() {
		if(IdleAllowed && _currentAnimation == ZoombiniAnimations.FRONT34 && !_dragging && !IsTweening && Time.time >= _nextIdleTime) {
			PlayAnimation(IDLE_ANIMATIONS[Random.Range(0, IDLE_ANIMATIONS.Length)]);
		}
	}

	protected override void OnWalking(bool walking) {
		if(walking) {
			PlayAnimation(ZoombiniAnimations.WALK_PROFILE, true);
		}
		else if(_currentAnimation == ZoombiniAnimations.WALK_PROFILE) {
			PlayAnimation(ZoombiniAnimations.FRONT34);
		}
		if(zoombiniWalking != null) {
			zoombiniWalking(this, walking);
		}
	}

	#endregion

	#region Dragging

	private void OnMouseDown() {
		if(Draggable && !_dragging && !DataManager.Instance.GameIsPaused) {
			_dragging = true;
			_homePosition = transform.position;
			if(HUDController.Instance != null) {
				HUDController.Instance.ShowActiveZoombiniName(Data);
			}
			if(zoombiniPickedUp != null) {
				zoombiniPickedUp(this);
			}
		}
	}

	private void OnMouseDrag() {
		if(_dragging && !DraggingPositionLocked) {
			Vector3 pointer = MainController.Instance.ModuleCamera.ScreenToWorldPoint(Input.mousePosition);
			Rect bounds = DragRect;
			pointer.x = Mathf.Clamp(pointer.x, bounds.xMin, bounds.xMax);
			pointer.y = Mathf.Clamp(pointer.y, bounds.yMin, bounds.yMax);
			// Z is kept so the Zoombini's depth is unchanged while dragged.
			transform.position = new Vector3(pointer.x, pointer.y, transform.position.z);
			UpdateDropTarget();
		}
	}

	private void OnMouseUp() {
		if(_dragging) {
			_dragging = false;
			UpdateDropTarget();
			DropTargetController dropTarget = _currentDropTarget;
			if(_currentDropTarget != null) {
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}
			if(HUDController.Instance != null) {
				HUDController.Instance.HideActiveZoombiniName();
			}
			if(zoombiniDropped != null) {
				zoombiniDropped(this, dropTarget);
			}
		}
	}

	/// <summary>Highlights the enabled drop target under the Zoombini, one at a time; a disabled one counts as none.</summary>
	private void UpdateDropTarget() {
		RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
		DropTargetController target = hit ? hit.collider.GetComponent<DropTargetController>() : null;
		if(target != null && !target.DropEnabled) {
			target = null;
		}
		if(target == _currentDropTarget) {
			return;
		}
		if(_currentDropTarget != null) {
			_currentDropTarget.Hide();
		}
		_currentDropTarget = target;
		if(_currentDropTarget != null) {
			_currentDropTarget.Show();
		}
	}

	#endregion
}
