using UnityEngine;
using System;

/// <summary>
/// Moves its object along a path (iTween) and raises OnTweenComplete when the object arrives.
/// </summary>
public class TweenPathFollower : MonoBehaviour {

	public event Action OnTweenComplete;

	/// <summary>From where the object is, through the points of the path, in time seconds.</summary>
	public void TweenAlongPath(Vector3[] path, float time) {
		iTween.Stop(gameObject);
		iTween.MoveTo(gameObject, iTween.Hash(
			"path", path,
			"time", time,
			"easetype", iTween.EaseType.linear,
			"oncomplete", "OnPathTweenComplete"));
	}

	public void ClearAllCallbacks() {
		OnTweenComplete = null;
	}

	private void OnPathTweenComplete() {
		if(OnTweenComplete != null) {
			OnTweenComplete();
		}
	}
}
