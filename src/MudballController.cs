using UnityEngine;

/// <summary>
/// A fired mudball: it flies from the machine to its tile, tells the wall controller it hit and
/// stays stuck there as a splat. Only one flies at a time.
/// </summary>
public class MudballController : SortedEntityAnimationController
{
	private const string PREFAB_PATH = "MudballWall/Mudball";

	private static MudballController _flying;

	[SerializeField]
	private float _flightTime = 0.5f;

	/// <summary>
	/// True from a fire until that ball hits the wall.
	/// </summary>
	public static bool InFlight
	{
		get { return _flying != null; }
	}

	/// <summary>
	/// The frame label of a ball's look, e.g. "Blue_Star" or, with a fill color, "Blue_Star_Red".
	/// </summary>
	public static string LookLabel(MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
	{
		string label = color + "_" + shape;
		if(fillColor != MudballWallColors.None)
		{
			label += "_" + fillColor;
		}
		return label;
	}

	public static void CreateMudball(Vector2 spawnPosition, Vector2 destPosition, MudballWallColors color, MudballWallShapes shape, MudballWallColors fillColor)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load(PREFAB_PATH));
		go.transform.position = spawnPosition;
		_flying = go.GetComponent<MudballController>();
		_flying.GoToAndStop(LookLabel(color, shape, fillColor));
		iTween.MoveTo(go, iTween.Hash("position", (Vector3)destPosition, "time", _flying._flightTime, "oncomplete", "HitWall"));
	}

	private void HitWall()
	{
		_flying = null;
		GoToAndPlay("splat", "splat_end");
		MudballWallController.MudballHitWall();
	}
}
