using System;
using System.Reflection;
using telvivik.fluffyfall.luckyspin;
using telvivik.fluffyfall.reward;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules mended in issue 8, each through the game's own classes.</summary>
public class SlipTests : EngineTest
{
	/// <summary>Sets a serialized field, as the editor does.</summary>
	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	[Fact]
	public void GoldScreenClosesWithoutAnEarlierCallersContinuation()
	{
		var root = new GameObject("WinReward");
		root.SetActive(false);
		var screen = root.AddComponent<WinRewardScreenController>();
		var gold = Child(root, "Gold").AddComponent<GoldEffect>();
		Set(gold, "goldText", Child(root, "Text").AddComponent<Text>());
		Set(screen, "activationGO", Child(root, "Activation"));
		Set(screen, "goldRewardGO", Child(root, "GoldReward"));
		Set(screen, "fluffyRewardGO", Child(root, "FluffyReward"));
		Set(screen, "goldRewardAnimator", Child(root, "GoldAnim").AddComponent<Animator>());
		Set(screen, "fluffyRewardAnimator", Child(root, "FluffyAnim").AddComponent<Animator>());
		Set(screen, "goldEffect", gold);
		Set(screen, "goldEffectDelay", 10f);
		var ok = Child(root, "OK").AddComponent<Button>();
		Set(screen, "okButton", ok);
		Set(screen, "doubleButton", Child(root, "Double").AddComponent<Button>());
		Set(screen, "buttonPanel", Child(root, "Buttons"));
		root.SetActive(true);

		int spinClosed = 0;
		screen.Show(SpinReward.g50, false, _ => spinClosed++);
		Engine.Step();
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		screen.Show(120);
		Engine.Step();
		ok.onClick.Invoke();
		Engine.RunFor(1f);

		Assert.Equal(1, spinClosed);
		Assert.Empty(Engine.Exceptions);
	}
}
