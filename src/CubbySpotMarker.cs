using UnityEngine;

/// <summary>
/// Marks one cubby spot; CubbyController finds spots by their child order, not by these fields.
/// </summary>
public class CubbySpotMarker : MonoBehaviour {

    // These probably don't need to be public, but just in case we want access to the fields.
    public int row;
    public int col;

    public override string ToString()
    {
        return string.Format("CubbySpotMarker column:{0}, row:{1}", col.ToString(), row.ToString());
    }
}
