using UnityEngine;

/// <summary>
/// Base of the things in an area that the player handles; names the sorting layer they are drawn
/// on once placed at the front of the play field, over the area's scenery.
/// </summary>
public abstract class InteractableBase : MonoBehaviour
{
	public const string SORTING_LAYER_FIELD_FRONT = "Foreground";
}
