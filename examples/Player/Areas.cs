using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player {

	/// <summary>Marks a builder of an area's scene (a static method taking the scene's root object).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class AreaAttribute : Attribute {
		public readonly Module Module;
		public AreaAttribute(Module module) { Module = module; }
	}

	/// <summary>Builders of the areas' scenes that the start reaches, one file each under Areas/.</summary>
	public static partial class Areas {

		public static readonly Dictionary<Module, Action<GameObject>> Builders = typeof(Areas)
			.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(m => m.GetCustomAttribute<AreaAttribute>() != null)
			.ToDictionary(m => m.GetCustomAttribute<AreaAttribute>().Module, m => (Action<GameObject>)(root => m.Invoke(null, new object[] { root })));
	}
}
