/// <summary>
/// Integer helpers that Mathf lacks.
/// </summary>
public static class MathfEx {

	/// <summary>A tile position on a grid: equal when x and y are, so it can key a dictionary or be found in a list.</summary>
	public class IntVector2 {
		public int x;
		public int y;

		public IntVector2(int x, int y) {
			this.x = x;
			this.y = y;
		}

		public override bool Equals(object obj) {
			IntVector2 other = obj as IntVector2;
			return other != null && other.x == x && other.y == y;
		}

		public override int GetHashCode() {
			return x * 397 ^ y;
		}
	}

	/// <summary>The remainder of a by n, from 0 to n - 1 even for a negative a (unlike %).</summary>
	public static int BetterMod(int a, int n) {
		return (a % n + n) % n;
	}
}
