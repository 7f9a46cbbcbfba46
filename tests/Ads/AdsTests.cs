using System.Collections.Generic;
using System.Reflection;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The saved game plus what the boot and utility scenes hold for ads: the ads manager, the close handler and the UI's popups.</summary>
public abstract class AdsSceneTest : SavedGameTest
{
	protected AdsSceneTest()
	{
		DataManager.Instance.translation = Resources.Load<I18nTranslation>("Data/Translation");
		Engine.RegisterScene("Ads", () =>
		{
			new GameObject("Ads").AddComponent<AdsManager>();
			new GameObject("Close Handler").AddComponent<telvivik.fluffyfall.game.ApplicationCloseHandler>();
			var popups = new GameObject("Popups").AddComponent<PopupController>();
			new GameObject("Backdrop", typeof(UnityEngine.UI.Image)).transform.SetParent(popups.transform);
		});
		SceneManager.LoadScene("Ads", LoadSceneMode.Additive);
		Engine.Step();
		new GameObject("UI").AddComponent<UIManager>().InitializeUtilsUIS();
	}
}

public class AdsTests : AdsSceneTest
{
	const AdsVideoEnum Location = AdsVideoEnum.endgame_earn_gold;

	// The ads SDK is a process-wide singleton that can be created once (a second creation answers null),
	// so its whole life, up to its close, is this one test. AdsManager sends its own rewarded ads to the
	// Android activity, so the SDK's are asked of its agency, IxtarexAds, directly.
	[Fact]
	public void InitializeAnswersWhenTheSdkIsReadyThenAdsArePolledShownRewardedAndRefusedOnceClosed()
	{
		bool? ready = null, again = null, rewarded = null;
		AdsManager.Instance.Initialize(r => ready = r);
		Assert.Null(ready);
		Engine.Step();
		Assert.True(ready);
		AdsManager.Instance.Initialize(r => again = r);
		Assert.False(again);

		var agencies = typeof(AdsManager).GetField("priorities", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AdsManager.Instance);
		var sdk = (IxtarexAds)((List<AdsAgency>)agencies)[0];
		Assert.False(sdk.IsAvailable(Location));
		Engine.RunFor(5.5f);
		Assert.True(sdk.IsAvailable(Location));
		sdk.ShowRewardedAd(r => rewarded = r, Location);
		Engine.Step();
		Assert.True(rewarded);

		var answers = new List<bool>();
		AdsManager.Instance.Quit();
		sdk.ShowRewardedAd(answers.Add, Location);
		Engine.Step();
		Assert.Equal(new[] { false }, answers);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ARewardedAdAnswersOnALaterFrameBehindTheLoadingScreen()
	{
		bool? answer = null;
		AdsManager.Instance.ShowRewardedAd(r => answer = r, Location);
		Assert.Null(answer);
		Assert.False(UIManager.Instance.canBackButton);

		Engine.Step();
		Assert.True(answer);
		Assert.True(UIManager.Instance.canBackButton);
		Assert.Empty(Engine.Exceptions);
	}
}
