using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test that runs the program as the start does, with its saves in a fresh folder of its own.
/// </summary>
public abstract class GameTest : IDisposable {

	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "zmb-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest() {
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
		Debug.Output = TextWriter.Null;
		Host.Areas.Clear();
	}

	/// <summary>Starts (or restarts) the program and runs it to Zoombini Isle.</summary>
	protected static CreatorController StartToZoombiniIsle() {
		Host.Start();
		return Host.WaitForArea<CreatorController>();
	}

	/// <summary>Fails on any exception the game's code threw during the frames run so far.</summary>
	protected static void AssertNoErrors() {
		Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => e.ToString())));
	}

	public void Dispose() {
		Engine.Reset();
		if(Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
