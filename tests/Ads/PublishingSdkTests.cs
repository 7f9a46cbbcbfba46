using System.Collections.Generic;
using PublishingSDK;
using Xunit;

/// <summary>The ads SDK's C# binding over the native library: events reach the listener only when the SDK is pumped.</summary>
public class PublishingSdkTests
{
	class Recorder : IPublishingListener
	{
		public readonly List<string> events = new List<string>();
		public void SDKReady() { events.Add("ready"); }
		public void AdWillDisplay(string location, AdType adType) { events.Add("display " + location + " " + adType); }
		public void AdWillNotDisplay(string location, AdNotDisplayReason reason, AdType adType) { events.Add("not displayed " + location); }
		public void AdWasClosed(string location, AdType adType) { events.Add("closed " + location + " " + adType); }
		public void AdReward(string location) { events.Add("reward " + location); }
		public void BannerWillExpand() { }
		public void BannerWasMinimized() { }
		public void ReceivedAdAvailableStatus(string location, AdAvailableStatus status) { events.Add("status " + location + " " + status); }
		public void MoreFreeGamesStatusChanged(MoreFreeGamesStatus status) { }
		public void OnError(SDKErrorCode errorCode, string errorMessage) { events.Add("error " + errorCode); }
	}

	// The SDK is a process-wide singleton that can be created once, so its whole life is one test.
	[Fact]
	public void RewardedAdIsRewardedBeforeItClosesAndAClosedSdkReportsErrors()
	{
		var listener = new Recorder();
		var sdk = PublishingSDK.PublishingSDK.CreateInstance("key", "1.0", GameLanguage.FRENCH, false, listener);
		Assert.NotNull(sdk);
		Assert.Empty(listener.events);
		sdk.Update();
		Assert.Equal(new[] { "ready" }, listener.events);

		listener.events.Clear();
		sdk.ShowIncentivizedAd("mainmenu_gold");
		sdk.Update();
		Assert.Equal(new[] { "display mainmenu_gold INCENTIVIZED", "reward mainmenu_gold", "closed mainmenu_gold INCENTIVIZED" }, listener.events);

		listener.events.Clear();
		sdk.Close();
		sdk.ShowIncentivizedAd("mainmenu_gold");
		sdk.CheckIncentivizedAdAvailable("mainmenu_gold");
		sdk.Update();
		Assert.Equal(new[] { "error CLOSED_SDK", "error CLOSED_SDK" }, listener.events);
	}
}
