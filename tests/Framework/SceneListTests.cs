/*
 * Tests of SceneList.Load. Enabled scenes of the list are loaded, the callback runs once after all
 * of them, and the item flagged isMainScene becomes the active scene. Each registered scene just
 * creates one root object.
 */
using System.Collections.Generic;
using quarefen.core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneListTests : EngineTest
{
	[Fact]
	public void CallbackRunsOnceEveryListedSceneIsLoadedAndTheMainSceneIsActive()
	{
		Engine.RegisterScene("menu", () => new GameObject("menu root"));
		Engine.RegisterScene("hud", () => new GameObject("hud root"));
		var list = ScriptableObject.CreateInstance<SceneList>();
		// "missing" is disabled and never registered, so Load must skip it rather than wait for
		// it.
		list.scenesToLoad = new List<SceneItem>
		{
			new SceneItem { scene = "menu", enabled = true },
			new SceneItem { scene = "hud", enabled = true, isMainScene = true },
			new SceneItem { scene = "missing", enabled = false },
		};
		int calls = 0;

		SceneList.Load(list, true, () => calls++);
		// The callback is not called synchronously; loading takes frames.
		Assert.Equal(0, calls);
		Engine.RunFor(0.2f);

		Assert.Equal(1, calls);
		Assert.Equal("hud", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ASceneOutsideTheListLoadingMeanwhileIsIgnored()
	{
		Engine.RegisterScene("menu", () => new GameObject("menu root"));
		Engine.RegisterScene("other", () => new GameObject("other root"));
		var list = ScriptableObject.CreateInstance<SceneList>();
		list.scenesToLoad = new List<SceneItem> { new SceneItem { scene = "menu", enabled = true } };
		int calls = 0;

		// "other" loads alongside the list. Its load must neither throw nor count towards the
		// list, and the callback still runs exactly once.
		SceneManager.LoadScene("other", LoadSceneMode.Additive);
		SceneList.Load(list, true, () => calls++);
		Engine.RunFor(0.2f);

		Assert.Empty(Engine.Exceptions);
		Assert.Equal(1, calls);
	}
}
