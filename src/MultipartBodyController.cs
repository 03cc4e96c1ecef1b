using UnityEngine;
using System;

/// <summary>
/// A body drawn from several parts (a Zoombini, a Fleen, a mirror shard): its data, its slot in a
/// DestinationGroup, the sorting of all its renderers, the way it faces and its walks along a path.
/// </summary>
public class MultipartBodyController : MonoBehaviour {

	protected const string DEFAULT_LAYER = "Zoombini";
	protected const string DRAG_LAYER = "Foreground";

	/// <summary>Raised when a walk along a path ends (not when it is stopped).</summary>
	public event Action zoombiniTweenComplete;

	protected Zoombini _data;
	private bool _draggable = true;
	private int _lastSlot = -1;
	/// <summary>The pointer is clamped to these bounds while dragging.</summary>
	private Rect _dragRect = new Rect(-1024, -768, 2048, 1536);
	/// <summary>Where the body was picked up; SendBackHome returns it there.</summary>
	protected Vector3 _homePosition;
	private string _defaultSortingLayer = DEFAULT_LAYER;
	private int _defaultSortingOrder;
	private bool _tweening;

	public virtual Zoombini Data {
		get { return _data; }
	}

	public virtual bool Draggable {
		get { return _draggable; }
		set { _draggable = value; }
	}

	/// <summary>The slot index of the DestinationGroup it was last placed in; -1 for none.</summary>
	public virtual int LastSlot {
		get { return _lastSlot; }
		set { _lastSlot = value; }
	}

	public virtual Rect DragRect {
		get { return _dragRect; }
		set { _dragRect = value; }
	}

	/// <summary>Walking speed in units per second, used when a walk is given no duration.</summary>
	public float Speed { get; set; } = 300f;

	internal bool IsTweening {
		get { return _tweening; }
	}

	public virtual void InitWithData(Zoombini initData = null, bool isAvailable = true) {
		_data = initData;
	}

	#region Sorting

	/// <summary>Puts every renderer of the body on the layer; setAsDefault makes it the layer ReturnToDefaultSortLayer goes back to.</summary>
	public void SetSortingLayer(string layerName, bool setAsDefault = false) {
		if(setAsDefault) {
			_defaultSortingLayer = layerName;
		}
		foreach(Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.sortingLayerName = layerName;
		}
	}

	public void SetSortingOrder(int order, bool setAsDefault = false) {
		if(setAsDefault) {
			_defaultSortingOrder = order;
		}
		foreach(Renderer r in GetComponentsInChildren<Renderer>(true)) {
			r.sortingOrder = order;
		}
	}

	public virtual void ReturnToDefaultSortLayer() {
		SetSortingLayer(_defaultSortingLayer);
	}

	public void ReturnToDefaultSortOrder() {
		SetSortingOrder(_defaultSortingOrder);
	}

	/// <summary>Draws the body above the scene while it is dragged, or back on its default layer.</summary>
	public virtual void MoveToDragLayer(bool dragLayer) {
		SetSortingLayer(dragLayer ? DRAG_LAYER : _defaultSortingLayer);
	}

	#endregion

	public virtual void SendBackHome() {
		transform.position = _homePosition;
	}

	/// <summary>The position on screen, as logged.</summary>
	public Vector2 GetPreciseLocation() {
		return MainController.Instance.ModuleCamera.WorldToScreenPoint(transform.position);
	}

	/// <summary>Left is shown by a negative x scale.</summary>
	public virtual void SetOrientation(Orient orientation) {
		Vector3 scale = transform.localScale;
		scale.x = orientation == Orient.LEFT ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
		transform.localScale = scale;
	}

	#region Walking

	/// <summary>
	/// Walks from where the body is through the points of the path, facing the way it goes. It
	/// takes tweenDuration seconds, or the path's length at Speed when that is not above 0. A slot
	/// of 0 or more becomes its LastSlot.
	/// </summary>
	public void TweenAlongPath(Vector3[] path, int slot = -1, float tweenDuration = -1f) {
		StopTweening();
		if(slot > -1) {
			LastSlot = slot;
		}
		float dx = path[path.Length - 1].x - transform.position.x;
		if(dx != 0f) {
			SetOrientation(dx < 0f ? Orient.LEFT : Orient.RIGHT);
		}
		_tweening = true;
		OnWalking(true);
		iTween.MoveTo(gameObject, iTween.Hash(
			"path", path,
			tweenDuration > 0f ? "time" : "speed", tweenDuration > 0f ? tweenDuration : Speed,
			"easetype", iTween.EaseType.linear,
			"oncomplete", "OnPathTweenComplete"));
	}

	/// <summary>Stops a walk where the body is; the walk doesn't complete.</summary>
	public void StopTweening() {
		iTween.Stop(gameObject);
		if(_tweening) {
			_tweening = false;
			OnWalking(false);
		}
	}

	public void ClearOnTweenCompleteEvent() {
		zoombiniTweenComplete = null;
	}

	/// <summary>Called when a walk starts (true) and when it ends or is stopped (false).</summary>
	protected virtual void OnWalking(bool walking) {
	}

	private void OnPathTweenComplete() {
		_tweening = false;
		OnWalking(false);
		if(zoombiniTweenComplete != null) {
			zoombiniTweenComplete();
		}
	}

	#endregion
}
