/*
 * Loads the assets the game ships through its own loaders and checks them against each other.
 * GameTypes lists by reflection every concrete subclass of a base type in the game's assembly, so
 * settings types and remote models are checked with no hand-kept list. Some tests change shared
 * assets or remote data and put them back in finally blocks. The translation test gathers keys
 * from the code list, the skin attributes, missions, challenges and themes, then checks each one
 * in every language.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using quarefen.core;
using quarefen.core.remote;
using telvivik.fluffyfall.bundles;
using telvivik.fluffyfall.calendar;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.remote;
using telvivik.fluffyfall.services;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using UnityEngine;
using Xunit;
using Attribute = telvivik.fluffyfall.skins.Attribute;
using Value = telvivik.fluffyfall.calendar.RewardCalendarData.RewardValue;

/// <summary>The assets in src/Resources, read through the game's own loaders.</summary>
public class ShippedDataTests : GameTest
{
	/// <summary>The keys the code passes to the translation table as literals.</summary>
	static readonly string[] CodeKeys =
	{
		"OK", "CLAIM", "AVAILABLE SOON", "NO INTERNET", "SHOP ERROR", "IAP PROCESSING", "IAP CANCELED", "AD DISPLAY SOON",
		"BUY GOLD OR IAP MESSAGE", "X GOLD REMAINING", "TIME TO BUNDLE END DAYS", "TIME TO BUNDLE END",
		"RAINBOW POPUP MESSAGE", "RAINBOW POPUP CONFIRM", "RAINBOW POPUP SOON MESSAGE", "RAINBOW POPUP SOON CONFIRM",
		"TIME TO RAINBOW END", "DAYS TO NEXT RAINBOW", "TIME TO NEXT RAINBOW",
		"DAILY CHALLENGE", "CHALLENGE WIN FLUFFY", "CHALLENGE WIN GOLD", "CHALLENGE NEXT TRY",
		"NOTIFICATION DAILY REWARD HEADER", "NOTIFICATION DAILY REWARD BODY",
	};

	/// <summary>
	/// Types in the assembly that defines Services, assignable to T, not abstract and not T itself.
	/// </summary>
	static Type[] GameTypes<T>() { return typeof(Services).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(T)).ToArray(); }

	/// <summary>
	/// The challenges config from the challenge service's settings, read anew on each access.
	/// </summary>
	static ChallengesConfig Challenges => Services.GetServiceSettings<ChallengeServiceData>().challengesConfig;

	[Fact]
	public void EverySettingsTypeIsShippedAndFoundOnlyWhileEnabled()
	{
		// The generic GetServiceSettings is built for each type through reflection and called
		// statically with no arguments.
		var find = typeof(Services).GetMethod(nameof(Services.GetServiceSettings));
		foreach (var type in GameTypes<ServiceSettings>())
			Assert.True(find.MakeGenericMethod(type).Invoke(null, null) != null, type.Name + " is not shipped enabled");

		var settings = Services.GetServiceSettings<RandomSkinServiceData>();
		try
		{
			// Once disabled, the settings must no longer be found; finally enables them again so
			// later tests find them.
			settings.IsEnabled = false;
			Assert.Null(Services.GetServiceSettings<RandomSkinServiceData>());
		}
		finally { settings.IsEnabled = true; }
	}

	[Fact]
	public void EveryRemoteModelComesFromTheDatabaseAndTheUnityRemoteOverridesIt()
	{
		// Each remote model found must be named after its type.
		var get = typeof(RemoteModels).GetMethod(nameof(RemoteModels.GetRemoteModel));
		foreach (var type in GameTypes<RemoteModel>())
			Assert.Equal(type.Name, ((RemoteModel)get.MakeGenericMethod(type).Invoke(null, null)).name);

		var remote = Path.Combine(dataPath, "remote.json");
		// The value is itself a JSON string inside the JSON, so its quotes are escaped twice.
		File.WriteAllText(remote, "{ \"LuckyCardsRemoteData\": \"{\\\"Card1Reward\\\": 25}\" }");
		var cards = RemoteModels.GetRemoteModel<LuckyCardsRemoteData>();
		try
		{
			RemoteSettings.LoadFile(remote);
			RemoteModels.FetchAll();
			// After loading and FetchAll, the model reads 25 from the remote file.
			Assert.Equal(25, cards.Card1Reward);
			File.WriteAllText(remote, "{ \"LuckyCardsRemoteData\": \"{\\\"Card1Reward\\\": 30}\" }");
			RemoteSettings.LoadFile(remote);
			// After the file is rewritten and loaded again, with no second FetchAll, the same
			// model must read 30; finally sets it back to 20 and clears the remote file.
			Assert.Equal(30, cards.Card1Reward);
		}
		finally { cards.Card1Reward = 20; RemoteSettings.LoadFile(null); }
	}

	[Fact]
	public void DataManagerReadsTheCatalogueAndEverythingTheDataNamesIsThere()
	{
		var data = DataManager.Instance;
		// The shipped skins and translation are set before Init.
		data.skins = Resources.Load<FluffiesSkins>("Data/Skins");
		data.translation = Resources.Load<I18nTranslation>("Data/Translation");
		data.Init();

		Assert.DoesNotContain(null, data.Skins.skins);
		// Guids named by the bundles and challenges: a challenge gives fluffyRewardGUID when
		// rewardAFluffy, else challengeSkinId when setSkin, else null, and the nulls are dropped.
		var named = Services.GetServiceSettings<BundlesServiceSettings>().bundles.SelectMany(b => b.skinsId)
			.Concat(new[] { Challenges.firstChallenge }.Concat(Challenges.challenges).Select(c => c.rewardAFluffy ? c.fluffyRewardGUID : c.setSkin ? c.challengeSkinId : null));
		foreach (var guid in named.Where(g => g != null))
			Assert.NotNull(data.Skins[guid]);
		// Each challenge must have gameplay set and at least one objective.
		Assert.All(Challenges.challenges.Append(Challenges.firstChallenge), c => Assert.True(c.gameplay && c.objectives.Length > 0));

		// The pools chain each tube from its exit anchor and put coins on its placeholders.
		foreach (var setup in Resources.LoadAll<GameplaySetup>("Gameplay"))
			foreach (var tube in setup.tubes.Select(t => t.tubeTemplate))
			{
				// The exit anchor sits one tube length below the tube's origin; for a Size of 10
				// its local y must be -10.
				Assert.Equal(-tube.Size, tube.nextTubePosition.localPosition.y);
				// The anchor must be a direct child of the tube.
				Assert.Same(tube.transform, tube.nextTubePosition.parent);
			}
	}

	[Fact]
	public void EveryKeyTheCodeLooksUpIsTranslatedInEveryLanguage()
	{
		var translation = Resources.Load<I18nTranslation>("Data/Translation");
		// The keys query runs again for each language.
		var keys = CodeKeys
			.Concat(Enum.GetValues(typeof(Attribute)).Cast<Attribute>().Select(AttributeUtility.GetText))
			.Concat(Resources.Load<Missions>("Data/Missions").missions.Select(m => m.text))
			.Concat(Challenges.challenges.Append(Challenges.firstChallenge).Select(c => c.descritpionKey))
			.Concat(Resources.Load<Themes>("Data/Themes").themes.Select(t => t.themeName));

		foreach (Settings.Language language in Enum.GetValues(typeof(Settings.Language)))
		{
			translation.SetLanguage(language);
			foreach (var key in keys)
				Assert.True(translation.GetTranslation(key, "1") != "TRANSLATION ERROR", key + " in " + language);
		}
	}
}
