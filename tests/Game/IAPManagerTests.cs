/*
 * Tests the in-app purchase manager against a test store. The constructor gives the missions
 * manager the achievements and the save service, creates the IAPManager with IAP switched on and
 * the shipped non-fluffy product list, and calls Init with no callback. Purchases succeed only
 * after TestStore.PayNext names the product; skins are named by skin.name and bundles by bundleId.
 * Dispose clears the manager's static store fields and restores the network reachability that one
 * test changes.
 */
using System.Linq;
using System.Reflection;
using quarefen.core;
using telvivik.fluffyfall.bundles;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.iap;
using telvivik.fluffyfall.missions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

public class IAPManagerTests : AdsSceneTest
{
	/// <summary>
	/// The manager under test, initialized once per test by the constructor.
	/// </summary>
	readonly IAPManager iap;

	public IAPManagerTests()
	{
		var missions = new GameObject("Missions").AddComponent<MissionsAndAchievementsManager>();
		Scenes.Set(missions, "achievements", Resources.Load<telvivik.fluffyfall.achievements.Achievements>("Data/Achievements"));
		Scenes.Set(missions, "saveService", quarefen.core.Services.GetService<telvivik.fluffyfall.services.save.SaveService>());
		iap = new GameObject("IAP").AddComponent<IAPManager>();
		Set("isIAPActivated", true);
		Set("nonFluffyIAPs", Resources.Load<NonFluffyIAPs>("Data/NonFluffyIAPs"));
		iap.Init(null);
	}

	/// <summary>
	/// Writes a field of the manager by name through Scenes.Set.
	/// </summary>
	void Set(string field, object value) { Scenes.Set(iap, field, value); }

	// The store controller is static: the next test's Init builds a store of its own.
	public override void Dispose()
	{
		// The store fields are cleared before base.Dispose, and the reachability is set back to
		// LAN for the next test.
		CloseStore();
		Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		base.Dispose();
	}

	static void CloseStore()
	{
		// Both fields are looked up by name; if one is missing, GetField returns null and SetValue
		// throws.
		foreach (var field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(IAPManager).GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	[Fact]
	public void InitRegistersEverySkinBundleAndTheNoAdsItemWithTheStore()
	{
		Assert.True(iap.IsInitialized());
		// Every catalogue skin, every bundle and the no-ads item must have a non-empty price.
		Assert.All(DataManager.Instance.Skins.skins, s => Assert.NotEmpty(iap.GetProductPrice(s)));
		Assert.All(Services.GetService<BundlesService>().GetAllBundles(), b => Assert.NotEmpty(iap.GetProductPrice(b)));
		Assert.NotEmpty(iap.GetProductPrice(NonFluffyIAPType.NO_ADS));
	}

	[Fact]
	public void ASkinIsBoughtOnlyWhenPaidAndThenOwnedShinyAndKeptByAReset()
	{
		// First throws if every catalogue skin is already owned.
		var skin = DataManager.Instance.Skins.skins.First(s => !save.IsOwned(s));
		(bool, string)? answer = null;
		// With no payment queued, the callback answers (false, null) and the skin stays unowned.
		iap.BuySkin(skin, (bought, guid) => answer = (bought, guid));
		Assert.Equal((false, null), answer);
		Assert.False(save.IsOwned(skin));

		// The payment is queued under skin.name, the name the purchase uses for the product.
		TestStore.PayNext(skin.name);
		iap.BuySkin(skin, (bought, guid) => answer = (bought, guid));
		Assert.Equal((true, skin.guid), answer);
		Assert.True(save.IsShiny(skin));
		// The shipped default save is copied over with the flag set to true, and the bought skin
		// must still be owned afterwards.
		save.CopyContent(Resources.Load<Save>("Data/Game save"), true);
		Assert.True(save.IsOwned(skin));
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void StartedOfflineTheStoreOpensOnceTheConnectionComes()
	{
		// Clears the store the constructor's Init built, so this Init has to start a new one.
		CloseStore();
		Application.SetInternetReachability(NetworkReachability.NotReachable);
		// One step so the unreachable network is in effect before Init.
		Engine.Step();
		bool answered = false;
		// Offline, Init still calls back at once but leaves the store uninitialized.
		iap.Init(() => answered = true);
		Assert.True(answered);
		Assert.False(iap.IsInitialized());

		Application.SetInternetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
		// A single step after the connection returns must be enough for the store to open.
		Engine.Step();
		Assert.True(iap.IsInitialized());
	}

	[Fact]
	public void APaidBundleGivesItsFluffiesShinyAndItsGold()
	{
		var bundle = Services.GetService<BundlesService>().GetAllBundles()[0];
		// Gold is read first, so the assertion checks the bundle's goldAmount is added on top of
		// it.
		int gold = save.Gold;
		(bool, Bundle)? answer = null;

		TestStore.PayNext(bundle.bundleId);
		iap.BuyBundle(bundle, (bought, b) => answer = (bought, b));

		Assert.Equal((true, bundle), answer);
		Assert.Equal(gold + bundle.goldAmount, save.Gold);
		// Every skin guid in the bundle must be shiny in the save.
		Assert.All(bundle.skinsId, guid => Assert.True(save.IsShiny(DataManager.Instance.Skins[guid])));
		Assert.Empty(Engine.Exceptions);
	}
}
