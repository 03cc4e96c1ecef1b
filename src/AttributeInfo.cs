/// <summary>
/// One trait value of one attribute (an int of ZoombiniAttributes), as the attribute pool hands
/// it out. A value type: -1 in either field marks "no trait found".
/// </summary>
public struct AttributeInfo {
	public int attributeValue;
	public int traitValue;

	public AttributeInfo(int attributeValue, int traitValue) {
		this.attributeValue = attributeValue;
		this.traitValue = traitValue;
	}
}
