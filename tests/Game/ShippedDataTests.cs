using System;
using System.IO;
using System.Linq;
using quarefen.core;
using quarefen.core.remote;
using telvivik.fluffyfall.remote;
using telvivik.fluffyfall.services;
using UnityEngine;
using Xunit;

/// <summary>The assets in src/Resources, read through the game's own loaders.</summary>
public class ShippedDataTests : EngineTest
{
	static Type[] GameTypes<T>() { return typeof(Services).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(T)).ToArray(); }

	[Fact]
	public void EverySettingsTypeIsShippedAndFoundOnlyWhileEnabled()
	{
		var find = typeof(Services).GetMethod(nameof(Services.GetServiceSettings));
		foreach (var type in GameTypes<ServiceSettings>())
			Assert.True(find.MakeGenericMethod(type).Invoke(null, null) != null, type.Name + " is not shipped enabled");

		var settings = Services.GetServiceSettings<RandomSkinServiceData>();
		try
		{
			settings.IsEnabled = false;
			Assert.Null(Services.GetServiceSettings<RandomSkinServiceData>());
		}
		finally { settings.IsEnabled = true; }
	}

	[Fact]
	public void EveryRemoteModelComesFromTheDatabaseAndTheUnityRemoteOverridesIt()
	{
		var get = typeof(RemoteModels).GetMethod(nameof(RemoteModels.GetRemoteModel));
		foreach (var type in GameTypes<RemoteModel>())
			Assert.Equal(type.Name, ((RemoteModel)get.MakeGenericMethod(type).Invoke(null, null)).name);

		var remote = Path.Combine(dataPath, "remote.json");
		File.WriteAllText(remote, "{ \"LuckyCardsRemoteData\": \"{\\\"Card1Reward\\\": 25}\" }");
		var cards = RemoteModels.GetRemoteModel<LuckyCardsRemoteData>();
		try
		{
			RemoteSettings.LoadFile(remote);
			RemoteModels.FetchAll();
			Assert.Equal(25, cards.Card1Reward);
		}
		finally { cards.Card1Reward = 20; RemoteSettings.LoadFile(null); }
	}
}
