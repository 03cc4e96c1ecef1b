using System;

/// <summary>
/// One achievement's id with its name and description in English and Spanish.
/// </summary>
[Serializable]
public class Achievement {
	public string id;
	public string name_en;
	public string description_en;
	public string name_es;
	public string description_es;
}
