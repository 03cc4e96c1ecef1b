using UnityEngine;

/// <summary>
/// Raises begun and completed events tagged with id for any easter egg, whether or not it has
/// colliders.
/// </summary>
public class EasterEggBase : MonoBehaviour //Don't include collider/colliders2d here because this base is being used with easter eggs with no colliders too
{
	public delegate void EasterEggFound(int id);

	public event EasterEggFound easterEggBegun;
	public event EasterEggFound easterEggCompleted;

	[HideInInspector]
	public int id;

	protected void OnEasterEggStarted()
	{
		if(easterEggBegun != null)
		{
			easterEggBegun(id);
		}
	}

	protected void OnEasterEggEnded()
	{
		if(easterEggCompleted != null)
		{
			easterEggCompleted(id);
		}
	}
}
