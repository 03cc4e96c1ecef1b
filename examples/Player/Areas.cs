using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player {

	/// <summary>Builders of the areas' scenes that the start reaches, by module.</summary>
	public static class Areas {

		public static readonly Dictionary<Module, Action<GameObject>> Builders = new Dictionary<Module, Action<GameObject>> {
			{ Module.ZoombiniIsle, root => Wire.Add<CreatorController>(root, "CreatorController") },
		};
	}
}
