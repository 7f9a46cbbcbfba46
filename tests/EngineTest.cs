using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide player: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player and an empty save folder for each test.</summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Engine.Reset();
		Directory.CreateDirectory(dataPath);
		Application.SetPersistentDataPath(dataPath);
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
