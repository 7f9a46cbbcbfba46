/*
 * Tests of the ads manager and the orientation helper on the saved game. AdsSceneTest registers an
 * "Ads" scene that builds the ads manager, the close handler and a popup controller, loads it
 * additively, steps once and then creates the UI manager. The tests call the ads API and check
 * that answers come through callbacks only on a later Engine.Step. InterstitialTests builds the
 * same pieces by hand with ComponentTest.Make and counts which of twenty end-of-game calls offer
 * the remove-ads popup.
 */
using System.Collections.Generic;
using System.Linq;
using telvivik.fluffyfall.ads;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.game;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.ui;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The saved game plus what the boot and utility scenes hold for ads: the ads manager, the close handler and the UI's popups.</summary>
public abstract class AdsSceneTest : SavedGameTest
{
	/// <summary>
	/// The translation goes onto the data manager before the scene is loaded, and the single Step
	/// creates the scene's objects before the UIManager is made and initialises its utility UIs.
	/// </summary>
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

	// The ads SDK is a process-wide singleton that can be created once (a second creation answers null).
	[Fact]
	public void InitializeAnswersWhenTheSdkIsReadyAndASecondInitializeIsRefused()
	{
		// The nullable bools tell "not answered yet" (null) apart from a false answer.
		bool? ready = null, again = null;
		AdsManager.Instance.Initialize(r => ready = r);
		Assert.Null(ready);
		Engine.Step();
		Assert.True(ready);
		AdsManager.Instance.Initialize(r => again = r);
		Assert.False(again);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ARewardedAdAnswersOnALaterFrameBehindTheLoadingScreen()
	{
		bool? answer = null;
		AdsManager.Instance.ShowRewardedAd(r => answer = r, Location);
		Assert.Null(answer);
		// While the rewarded ad is pending, the back button is blocked. One Step later the
		// callback gets true and the back button works again.
		Assert.False(UIManager.Instance.canBackButton);

		Engine.Step();
		Assert.True(answer);
		Assert.True(UIManager.Instance.canBackButton);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void AnAutoRotatingScreenLockedForAnAdAutoRotatesAgainOnRestore()
	{
		// Screen.orientation is static, so the finally puts back Portrait for later tests whatever
		// the asserts do.
		Screen.orientation = ScreenOrientation.AutoRotation;
		try
		{
			var helper = new PublishingSDKOrientationHelper();
			// Locking to landscape turns portrait auto-rotation off. RestoreOrientation brings
			// back the state seen at lock time: auto-rotation on and orientation AutoRotation.
			helper.LockOrientation(PublishingSDKOrientationHelper.Orientation.Landscape);
			Assert.False(Screen.autorotateToPortrait);

			helper.RestoreOrientation();
			Assert.True(Screen.autorotateToPortrait);
			Assert.Equal(ScreenOrientation.AutoRotation, Screen.orientation);
		}
		finally { Screen.orientation = ScreenOrientation.Portrait; }
	}
}

public class InterstitialTests : ComponentTest
{
	[Fact]
	public void RemoveAdsPopupIsOfferedAfterTheFirstInterstitialOnly()
	{
		saveService.Global.content.FTUEStep = GlobalData.FTUEStep.GatchaDone;
		Data();
		Make<ApplicationCloseHandler>();
		var backdrop = Go("Popup").AddComponent<Image>().gameObject;
		// The name/value pairs fill the popup's serialized fields before Awake, as a scene would.
		var popup = Make<PopupController>(backdrop, "loadingScreen", Go("Loading"), "loadingMessage", Go("Message").AddComponent<Text>(), "cancelLoading", Go("Cancel").AddComponent<Button>());
		Make<UIManager>("popup", popup);
		var ads = Make<AdsManager>();
		// One Step lets the hand-made components start before the first game ends.
		Engine.Step();

		// The shipped config shows an interstitial every tenth game.
		var offered = new List<bool>();
		for (int game = 0; game < 20; game++)
		{
			// Each call appends exactly one bool through the callback. RunFor gives any
			// interstitial time to finish before the next game.
			ads.DisplayEndGameInterstital(offered.Add);
			Engine.RunFor(0.1f);
		}

		// Only index 9 is true: the tenth game's interstitial offers the popup, and the twentieth
		// (index 19) does not.
		Assert.Equal(new[] { 9 }, Enumerable.Range(0, offered.Count).Where(i => offered[i]));
		Assert.Equal(20, offered.Count);
		Assert.Empty(Engine.Exceptions);
	}
}
