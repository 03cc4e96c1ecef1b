/*
 * Holds one colour's four arrow sprites and returns the one for a direction.
 */
using UnityEngine;

/// <summary>
/// The four arrow sprites of one colour, one per direction.
/// </summary>
public class BubblewonderAbyssArrowColorGroup {
	private Sprite _up;
	private Sprite _down;
	private Sprite _left;
	private Sprite _right;

	public BubblewonderAbyssArrowColorGroup(Sprite up, Sprite down, Sprite left, Sprite right) {
		_up = up;
		_down = down;
		_left = left;
		_right = right;
	}

	public Sprite GetSprite(BubblewonderAbyssDirection direction) {
		switch(direction) {
			case BubblewonderAbyssDirection.Up:
				return _up;
			case BubblewonderAbyssDirection.Down:
				return _down;
			case BubblewonderAbyssDirection.Left:
				return _left;
			// Any direction other than Up, Down or Left gets the right-facing sprite.
			default:
				return _right;
		}
	}
}
