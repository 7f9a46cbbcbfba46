using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TransitionPanelTests : EngineTest
{
	[Fact]
	public void CallsBackOnceTheScreenIsCoveredNeverInsideTheCallAndOutlivesSceneLoads()
	{
		var go = new GameObject("transition");
		var group = go.AddComponent<CanvasGroup>();
		go.AddComponent<TransitionPanelManager>();
		Engine.RegisterScene("next", () => new GameObject("next root"));
		float alphaWhenCalled = -1;

		TransitionPanelManager.Instance.TransitionStart(() => alphaWhenCalled = group.alpha);
		Assert.Equal(-1, alphaWhenCalled);
		Engine.RunFor(1f);
		Assert.Equal(1, alphaWhenCalled);

		SceneManager.LoadScene("next");
		Engine.Step();
		TransitionPanelManager.Instance.TransitionEnd();
		Engine.RunFor(1f);
		Assert.Equal(0, group.alpha);
		Assert.False(group.blocksRaycasts);
	}
}
