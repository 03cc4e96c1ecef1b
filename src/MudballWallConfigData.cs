using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Mudball Wall level data: one wall configuration per party size, entry 0 for a party of one.
/// </summary>
public class MudballWallConfigData : ScriptableObject
{
	public List<MudballWallConfig> _data;
}
