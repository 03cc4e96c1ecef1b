using UnityEngine;

/// <summary>
/// The data of the Zoombini animations that an area syncs to its own clips (read by the area's
/// animation sync); loaded from Resources/CustomAnimations.
/// </summary>
public class CustomZoombiniAnimations : ScriptableObject {
}
