using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new run of the program: a fresh save folder, the engine and the game's statics reset.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		Restart();
	}

	/// <summary>
	/// Ends this run as if the process stopped; the save folder stays.
	/// </summary>
	protected static void Restart()
	{
		EngineHost.Reset(typeof(Lookat).Assembly, typeof(Play).Assembly);
	}

	/// <summary>
	/// An inactive object with a component, for a test to set its inspector fields before it wakes.
	/// </summary>
	protected static T Inactive<T>(string path) where T : Component
	{
		GameObject go = Play.Make(path);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	public void Dispose()
	{
		Restart();
		Directory.Delete(dataDir, true);
	}
}
