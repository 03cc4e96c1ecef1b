using UnityEngine;

/// <summary>
/// The part images of every trait value, in value order, that the scene sets: the creator's
/// choices and the Zoombini it is making are drawn with them.
/// </summary>
public class PartMap : SingletonBehavior<PartMap> {
	[SerializeField] private Sprite[] _hair;
	[SerializeField] private Sprite[] _eyes;
	[SerializeField] private Sprite[] _nose;
	[SerializeField] private Sprite[] _feet;

	public Sprite[] GetAllPartsOfType(ZoombiniAttributes attribute) {
		switch(attribute) {
			case ZoombiniAttributes.HAIR:
				return _hair;
			case ZoombiniAttributes.EYES:
				return _eyes;
			case ZoombiniAttributes.NOSE:
				return _nose;
			case ZoombiniAttributes.FEET:
				return _feet;
			default:
				return null;
		}
	}

	public Sprite GetPart(ZoombiniAttributes attribute, int value) {
		return GetAllPartsOfType(attribute)[value];
	}
}
