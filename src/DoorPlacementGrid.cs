/*
 * Builds a row-by-column table of marker objects from this object's children and grandchildren on
 * wake-up, so GetPos can later return a marker's world x and y by grid index.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoorPlacementGrid : MonoBehaviour
{
    private List<List<GameObject>> _markers;
    public float scaleFactor = 1f;

	// Use this for initialization
	void Awake ()
    {
        _markers = new List<List<GameObject>>();

        // Each direct child is one row, and its children are that row's markers in sibling order,
        // so rows may differ in length.
        for (int row = 0; row < this.transform.childCount; ++row)
        {
            Transform rowObj = this.transform.GetChild(row);

            _markers.Add(new List<GameObject>());

            for (int col = 0; col < rowObj.childCount; ++col)
            {
                GameObject marker = rowObj.GetChild(col).gameObject;

                _markers[row].Add(marker);

				GameObject cube = marker.GetComponentInChildren<Transform>().gameObject;

				cube.SetActive(false);
            }
        }
	}

    public Vector2 GetPos(int row, int col)
    {
        var result = new Vector2();

        // An index past the end of the table or of a row gives the zero vector instead of an
        // error.
        if (row < _markers.Count && col < _markers[row].Count)
        {
            var marker = _markers[row][col];

            result.x = marker.transform.position.x;
            result.y = marker.transform.position.y;
        }

        return result;
    }
}
