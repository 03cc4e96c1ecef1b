using System.Collections.Generic;

/// <summary>
/// List helpers: a random element, and a shuffle in place.
/// </summary>
public static class ListEx {

	public static T GetRandomElement<T>(this List<T> list) {
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates), each order equally likely.
	/// </summary>
	public static void Randomize<T>(this List<T> list) {
		for(int i = list.Count - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}
}
