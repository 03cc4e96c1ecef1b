/*
 * Base class for gameplay modules. Awake publishes the module's root object and shared animation
 * data as statics. The first Update runs PostStart, which tells MainController the module is ready
 * and starts an inactivity timeout. After that, Update calls DoTimeout each time the timeout
 * passes without a mouse press.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

public class ModuleControllerBase : MonoBehaviour {

	public Camera moduleCamera;

	[SerializeField]
	private int _timeoutDuration = 40;
	protected int TimeoutDuration {
		get { return _timeoutDuration;}
		set {
			_timeoutDuration = value;
			RestartTimeoutTimer();
		}
	}
	/// <summary>
	/// float.MaxValue keeps the timeout from firing before PostStart sets the first target.
	/// </summary>
	private float _targetTime = float.MaxValue;

	protected virtual void Awake() {

		ModuleControllerBase.SceneRootObject = this.gameObject;

		ModuleControllerBase.CustomAnimationData = Resources.Load<CustomZoombiniAnimations>("CustomAnimations/CustomZoombiniAnimations");
	
	}

	public static GameObject SceneRootObject;
	public static CustomZoombiniAnimations CustomAnimationData;

	private bool _postStartCalled;
	protected virtual IEnumerator PostStart() {
		MainController.Instance.ModuleReadyToDisplay();
		RestartTimeoutTimer();
		yield return null;
	}

	protected virtual void Update() {

		#region post start
		if(_postStartCalled == false) {
			StartCoroutine(PostStart());
			_postStartCalled = true;
		}
		#endregion

		#region timeout
		// Example: a 40-second duration started at Time.time 10 fires at 50, then rearms for 90.
		if(Time.time >= _targetTime) {
			DoTimeout();
			RestartTimeoutTimer();
		} else if(Input.GetMouseButtonDown(0)) {
			RestartTimeoutTimer();
		}
		#endregion

	}

	/// <summary>
	/// Returns false when the scene was opened without MainController, in which case MainScene is
	/// reloaded on its own.
	/// </summary>
	protected bool CheckForMainScene() {
		
		if(MainController.Instance == null) {
			DestroyThisModule();
			UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene", LoadSceneMode.Single);
			
			return false;
		} else {
			MainController.Instance.ActiveModule = this;
			return true;
		}
		
	}

	public virtual void DestroyThisModule() {
		//unwire events, etc.
		Destroy(this.gameObject);
	}

	protected void RestartTimeoutTimer() {
		_targetTime = Time.time + _timeoutDuration;
	}

	protected virtual void DoTimeout() {

	}

	public virtual void LogLocationQuit(bool appQuit = false) {

	}

}
