/*
 * Implements a toad that the player drags onto drop targets and that later hops across the grid
 * carrying a Zoombini. Mouse down moves it to the foreground sorting layer and raises
 * ToadPickedUp. Each drag step clamps the pointer, places the toad below it and raycasts for a
 * drop target to highlight. Mouse up raises ToadDropped with the highlighted target, which may be
 * null, and clears the highlight; listeners decide what the drop means and can call SendBackHome.
 * Hitting the right edge runs nested move callbacks that dismount the rider and then return or
 * retire the toad.
 */
using UnityEngine;
using System;
using pumpkin.events;

public class ToadController : ToadsTileMovementEntity {
	
	private const string DRAG_LAYER_NAME = "Foreground"; 
	private const string NORMAL_LAYER_NAME = "Zoombini"; 

	public event Action<ToadController> ToadPickedUp;
	public event Action<ToadController, ToadsDropTarget> ToadDropped;
	
	/// <summary>
	/// Start always overwrites this with the base plus the additional offset, so the initializer
	/// value never reaches a drag.
	/// </summary>
	protected float _dragHeightOffset = -87.5f;
	protected const float _baseDragHeightOffset = 0.0f;
	protected bool _dragging;
	/// <summary>
	/// Zero in the editor and -137.5 elsewhere. It lifts the y clamp bounds by the same amount that
	/// _dragHeightOffset lowers the toad, so the toad itself stays inside _dragRect.
	/// </summary>
	protected float _additionalDragHeightOffset;
	protected Vector3 _preDragPosition;
	protected Orient _preDragOrientation;
	/// <summary>
	/// Spans x -1024 to 1024 and y -768 to 768 in world coordinates unless DragRect replaces it.
	/// </summary>
	protected Rect _dragRect = new Rect(-1024, -768, 2048, 1536);
	
	protected ToadsDropTarget _currentDropTarget;
		
	public bool Dragging { get { return _dragging; } }
	
	public Rect DragRect { set { _dragRect = value; } }
	
	/// <summary>
	/// Restores the position saved at the start of the last drag and the land sorting order.
	/// </summary>
	public void SendBackHome() {
		gameObject.transform.position = _preDragPosition;
		SwitchToLandLayer();
	}
		
	private void OnMouseDown()
	{
		// The position is saved before ToadPickedUp runs, so a listener can already rely on
		// SendBackHome.
		if (_draggable && !_dragging && !DataManager.Instance.GameIsPaused) {
			SwitchToDragLayer();
			_dragging = true;
			_preDragPosition = gameObject.transform.position;
			if (ToadPickedUp != null) {
				ToadPickedUp(this);
			}
		}
	}
		
	private void OnMouseDrag()
	{
		if (_dragging) {
			// Worked example off-editor: a pointer at yMax+200 clamps to yMax+137.5, then adding
			// the -137.5 offset puts the toad at yMax.
			Vector3 mousePos = MainController.Instance.ModuleCamera.ScreenToWorldPoint(Input.mousePosition);
			mousePos.x = Mathf.Max(Mathf.Min(_dragRect.xMax, mousePos.x), _dragRect.xMin);
			mousePos.y = Mathf.Max(Mathf.Min(_dragRect.yMax - _additionalDragHeightOffset, mousePos.y), _dragRect.yMin - _additionalDragHeightOffset);
			gameObject.transform.position = new Vector3(mousePos.x, mousePos.y + _dragHeightOffset, gameObject.transform.position.z);
			// A zero-direction raycast acts as a point test at the toad's new position, limited to
			// the DropTarget layer.
			RaycastHit2D hitInfo = Physics2D.Raycast(gameObject.transform.position, Vector2.zero, Mathf.Infinity, 1 << LayerMask.NameToLayer("DropTarget"));
			if (hitInfo) {
				GameObject go = hitInfo.collider.gameObject;
				ToadsDropTarget dropTarget = go.GetComponent<ToadsDropTarget>();
				// A disabled target under the toad clears any highlight and ends this step with no
				// current target.
				if (!dropTarget.DropEnabled) {
					if (_currentDropTarget != null) {
						_currentDropTarget.Hide();
						_currentDropTarget = null;
					}
					return;
				}
				// When the toad crosses from one target straight onto another, the old highlight
				// is hidden first.
				if (_currentDropTarget != null && _currentDropTarget != dropTarget) {
					_currentDropTarget.Hide();
					_currentDropTarget = null;
				}
				// The target is adopted even if the tile can't be occupied, but it is shown only
				// when it can be. The check runs once on entering the target, and the drop still
				// reports that target.
				if (_currentDropTarget == null) {
					_currentDropTarget = dropTarget;
					if (ToadsTileMovementController.CanOccupyTile(_tileType, 0, ToadsDropTargetController.GetDropTargetIndex(_currentDropTarget))) {
						_currentDropTarget.Show();
					}
				}
			} else if (_currentDropTarget != null) {
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}
		}
	}
		
	private void OnMouseUp()
	{
		if (_dragging) {
			// Listeners receive the target before it is cleared below. They get null after a drop
			// on empty space or on a disabled target.
			if (ToadDropped != null) {
				ToadDropped(this, _currentDropTarget);
			}
			_dragging = false;
			if (_currentDropTarget != null) {
				_currentDropTarget.Hide();
				_currentDropTarget = null;
			}
		}
	}
	
	
	// Use this for initialization
	protected override void Start () {
		// Only builds outside the editor get the extra offset, so drag height differs between the
		// two.
		if (!Application.isEditor) {
			_additionalDragHeightOffset = -137.5f; // subject to change as only value 537.5 - 400 matches actual arcade
		}
		_dragHeightOffset = _baseDragHeightOffset + _additionalDragHeightOffset;

		// Toad sounds are keyed to frame numbers of this clip.
		Clip.addFrameScript (2, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (5, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		Clip.addFrameScript (11, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (13, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		Clip.addFrameScript (16, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (18, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		Clip.addFrameScript (37, (a) => {
			ToadsAudioManager.PlayRandomFrogSpring();
		});
		Clip.addFrameScript (47, (a) => {
			ToadsAudioManager.PlayRandomSplash();
		});
		Clip.addFrameScript (62, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (64, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		Clip.addFrameScript (92, (a) => {
			ToadsAudioManager.PlayRandomFrogSpring();
		});
		Clip.addFrameScript (95, (a) => {
			ToadsAudioManager.PlayRandomSplash();
		});
		Clip.addFrameScript (111, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (113, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		Clip.addFrameScript (126, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (132, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (136, (a) => {
			ToadsAudioManager.PlayRandomFrogSpring();
		});
		Clip.addFrameScript (139, (a) => {
			ToadsAudioManager.PlayRandomSplash();
		});
		Clip.addFrameScript (155, (a) => {
			ToadsAudioManager.PlayRandomFrogJump();
		});
		Clip.addFrameScript (158, (a) => {
			ToadsAudioManager.PlayRandomFrogLand();
		});
		base.Start ();

	}
	
	/// <summary>
	/// The grid order of -20 is used while carrying a rider. The land order of 20 applies after a
	/// dismount or return, and the drag order of 101 sits on the Foreground layer.
	/// </summary>
	private void SwitchToGridLayer() {
		_orderInLayer = -20;
		_sortingLayerName = NORMAL_LAYER_NAME;
		UpdateLayerSorting();
	}
	
	private void SwitchToLandLayer() {
		_orderInLayer = 20;
		_sortingLayerName = NORMAL_LAYER_NAME;
		UpdateLayerSorting();
	}
	
	private void SwitchToDragLayer() {
		_orderInLayer = 101;
		_sortingLayerName = DRAG_LAYER_NAME;
		UpdateLayerSorting();
	}
	
	/// <summary>
	/// Parenting the rider to the toad makes it move with the toad. RemoveRidingZoombini needs a
	/// rider set, since it dereferences _ridingZoombini.
	/// </summary>
	public void SetRidingZoombini(ZoombiniController zc) {
		_ridingZoombini = zc;
		zc.transform.parent = gameObject.transform;
		SwitchToGridLayer();
	}
	
	public void RemoveRidingZoombini() {
		_ridingZoombini.transform.parent = ModuleControllerBase.SceneRootObject.transform;
		_ridingZoombini = null;
	}
	
	public override void PlayRightAnimation() {
		GoToAndPlay("hop_right", "hop_right_end", false, null);
	}
	
	public override void PlayUpAnimation() {
		GoToAndPlay("hop_up", "hop_up_end", false, null);
	}
	
	public override void PlayDownAnimation() {
		GoToAndPlay("hop_down", "hop_down_end", false, null);
	}
	
	/// <summary>
	/// Hops 200 units right, then asks ToadsController to dismount. Afterwards, a toad with
	/// TimesUsed of 1 jumps to the jump point, plays an exit clip, reappears at the shore and hops
	/// back to its start point. Any other count jumps into the water, leaves navigation and is
	/// deactivated. The swim log is written as soon as the branch is chosen, and the method returns
	/// true before any move finishes.
	/// </summary>
	public override bool HitRight() {
		MoveTo(transform.position + Vector3.right * 200, JumpDirection.RIGHT, () => {
			ToadsController.DismountZoombini(this, () => {
				SwitchToLandLayer();
				if (TimesUsed == 1) {
					MoveTo(ToadsController.ToadJumpToPoint.transform.position, JumpDirection.UP, () => {
						//Select a random exit range from 1-3.
						int exitRand = UnityEngine.Random.Range(1, 4);
						string exitAnim = string.Format("exit{0}", exitRand);
						GoToAndPlay(exitAnim, exitAnim + "_end", false, () => {
							transform.position = ToadsController.ToadReturnToShore.transform.position;

							MoveTo(_worldStartPoint, JumpDirection.DOWN, () => {
								JumpTo(JumpDirection.RIGHT);
								GoToAndPlay(3, 5, false, null);
								// The toad becomes draggable and leaves grid navigation only once
								// it is back at its start point, so it can't be picked up
								// mid-return.
								Draggable = true;
								ToadsTileMovementController.RemoveFromGridNavigation(this);
								
								ZMBLogData endLogData = new ZMBLogData(ZMBLogEventType.ANIMATION_END);
								endLogData.eventData["objectID"] = ToDataArcadeObjectID();
								endLogData.eventData["instanceID"] = ToDataArcadeInstanceID().ToString();
								endLogData.eventData["location"] = ((int)ZMBLogLocation.PUZZLE_START_AREA).ToString();
								MainController.Instance.DataArcadeLog(endLogData);
							});
						});
					});
					
					ZMBLogData logData = new ZMBLogData(ZMBLogEventType.TOAD_SWIM_BACK);
					logData.eventData["objectID"] = ToDataArcadeObjectID();
					logData.eventData["instanceID"] = ToDataArcadeInstanceID().ToString();
					logData.eventData["previousLocation"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
					MainController.Instance.DataArcadeLog(logData);
				} else {
					MoveTo(ToadsController.ToadJumpToWater.transform.position, JumpDirection.DOWN, () => {
						ToadsTileMovementController.RemoveFromGridNavigation(this);
						gameObject.SetActive(false);
					});
					
					ZMBLogData logData = new ZMBLogData(ZMBLogEventType.TOAD_SWIM_AWAY);
					logData.eventData["objectID"] = ToDataArcadeObjectID();
					logData.eventData["instanceID"] = ToDataArcadeInstanceID().ToString();
					logData.eventData["previousLocation"] = ((int)ZMBLogLocation.PUZZLE_EXIT_AREA).ToString();
					MainController.Instance.DataArcadeLog(logData);
				}
				
			});
		});
		return true;
	}
}
