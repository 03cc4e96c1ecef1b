using UnityEngine;

/// <summary>
/// A spot that a dragged body can be dropped on. Its collider sits on the "DropTarget" layer, where
/// the dragged body looks for it; a disabled target takes no drop. While a body hovers over it, it
/// is shown highlighted.
/// </summary>
public class DropTargetController : MonoBehaviour {

	/// <summary>The glow shown while a body hovers over the target, if it has one.</summary>
	[SerializeField]
	private GameObject _highlight;

	private bool _dropEnabled = true;

	public virtual bool DropEnabled {
		get { return _dropEnabled; }
		set { _dropEnabled = value; }
	}

	public virtual void Start() {
		Hide();
	}

	public virtual void Show() {
		if(_highlight != null) {
			_highlight.SetActive(true);
		}
	}

	public virtual void Hide() {
		if(_highlight != null) {
			_highlight.SetActive(false);
		}
	}
}
