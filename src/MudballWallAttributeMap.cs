using System.Collections.Generic;

/// <summary>
/// Which mudball attribute each dimension of the wall runs along, and the order in which that
/// attribute's five values follow each other along the dimension (drawn at random per mapping).
/// </summary>
public class MudballWallAttributeMap
{
	private const int VALUE_COUNT = 5;

	private Dictionary<MudballDimensions, MudballAttributes> _attributes = new Dictionary<MudballDimensions, MudballAttributes>();
	private Dictionary<MudballDimensions, List<int>> _orders = new Dictionary<MudballDimensions, List<int>>();

	public void AddMapping(MudballDimensions dimension, MudballAttributes attribute)
	{
		List<int> order = new List<int>();
		for(int i = 0; i < VALUE_COUNT; i++)
		{
			order.Add(i);
		}
		order.Randomize();

		_attributes[dimension] = attribute;
		_orders[dimension] = order;
	}

	/// <summary>
	/// Invalid for a dimension with no mapping (the panels of an easy wall).
	/// </summary>
	public MudballAttributes GetAttribute(MudballDimensions dimension)
	{
		MudballAttributes attribute;
		if(_attributes.TryGetValue(dimension, out attribute))
		{
			return attribute;
		}
		return MudballAttributes.Invalid;
	}

	/// <summary>
	/// The attribute value (as an int of MudballWallColors or MudballWallShapes) at that place along
	/// the dimension.
	/// </summary>
	public int GetAttributeAtIndex(MudballDimensions dimension, int index)
	{
		return _orders[dimension][index];
	}

	/// <summary>
	/// E.g. "ROW_COLOR_31524": the dimension, its attribute and the one-based values in order.
	/// </summary>
	public string GetSolutionStringForDimension(MudballDimensions dimension)
	{
		string values = string.Empty;
		foreach(int value in _orders[dimension])
		{
			values += (value + 1);
		}
		return string.Format("{0}_{1}_{2}", dimension.ToString().ToUpper(), GetAttribute(dimension).ToString().ToUpper(), values);
	}
}
