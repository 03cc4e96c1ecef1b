/// <summary>
/// A cubby's place in a camp's cubby wall: its column and row.
/// </summary>
public class CubbyDataLocation {
	public int column;
	public int row;

	public CubbyDataLocation(int column, int row) {
		this.column = column;
		this.row = row;
	}
}
