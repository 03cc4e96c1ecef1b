using UnityEngine;

public class MirrorPlatformController : MonoBehaviour 
{
	/// <summary>
	/// The platform has eight stops; opposite crystals sit four stops apart.
	/// </summary>
	private const int ROTATE_POSITIONS = 8;
	[SerializeField]
	private GameObject[] _crystalPositions;
	
	private int _rotatePosition;
	private System.Action _callbackOnComplete;
	private System.Action<int> _callbackOnUpdate;

	/// <summary>
	/// Unity method called every frame
	/// </summary>
	private void Update()
	{
		bool isPlaying = GetComponent<Animation>().isPlaying;

		// Completion is polled: the callback fires on the first frame the animation is no longer
		// playing, and only once.
		if(!isPlaying && _callbackOnComplete != null)
		{
			_callbackOnComplete();
			_callbackOnComplete = null;
		}
	}

	/// <summary>
	/// Start rotation of the platform assembly.
	/// </summary>
	/// <param name="callbackOnComplete">Callback to be called when the platform stops.</param>
	public void PlayRotate( System.Action<int> callbackOnUpdate, System.Action callbackOnComplete )
	{
		_callbackOnComplete = callbackOnComplete;
		_callbackOnUpdate = callbackOnUpdate;
		GetComponent<Animation>().Play();
	}

	/// <summary>
	/// Signal from the platform's animation that it has just rotated one spot
	/// All platform crystals should update to reflect their new position
	/// </summary>
	public void PlatformRotateUpdate()
	{
		UpdateCrystals();
		MirrorSoundController.PlayPlatformRotate();

		if(_callbackOnUpdate != null)
		{
			_callbackOnUpdate(_rotatePosition);
		}
	}

	private void UpdateCrystals()
	{
		DisableAllCrystals();
		// Advances one stop with wraparound, e.g. from 7 to 0, which pairs with 4.
		_rotatePosition = MathfEx.BetterMod(_rotatePosition+1,ROTATE_POSITIONS);
		// Only the crystal at the current stop and the one opposite it stay lit.
		int _position = _rotatePosition, _offset = MathfEx.BetterMod(_rotatePosition+4,ROTATE_POSITIONS);
		_crystalPositions[_position].SetActive(true);
		_crystalPositions[_offset].SetActive(true);
    }

	private void DisableAllCrystals()
	{
		for(int i = 0; i < _crystalPositions.Length; i++)
		{
			_crystalPositions[i].SetActive(false);
		}
	}
};
