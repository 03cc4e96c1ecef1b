/*
 * Keeps one static instance, set in Start and cleared on destroy, so static callers can get a drop
 * target's position in the serialized list.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToadsDropTargetController : MonoBehaviour
{
	static ToadsDropTargetController _instance;

	[SerializeField]
	List<ToadsDropTarget> _dropTargetCollection;

	void Start()
	{
		_instance = this;
	}
	
	void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Needs Start to have run. Returns -1 when the target is not in the list.
	/// </summary>
	public static int GetDropTargetIndex(ToadsDropTarget target)
	{
		return _instance._dropTargetCollection.IndexOf(target);
	}
}
