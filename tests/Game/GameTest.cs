/*
 * Builds the game's services and scene managers for each test in a fixed order: analytics with a
 * session event, the audio, missions, rainbow and data managers, then a SaveService whose defaults
 * are parsed from JSON. The catalogue is created empty and handed to the DataManager, so a test
 * sees only the skins it adds with AddSkin. The last constructor step overwrites the current save
 * with empty content. Subclasses read the save through Save and build their own assets from JSON
 * with Asset.
 */
using System.Collections.Generic;
using quarefen.core;
using quarefen.services.analytics;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.rainbowday;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using telvivik.fluffyfall.themes;
using UnityEngine;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

/// <summary>
/// The game's data for one test: an empty current save, a DataManager whose catalogue holds the
/// skins the test adds, and the managers the save reports to.
/// </summary>
public abstract class GameTest : EngineTest
{
	/// <summary>
	/// The service built in the constructor; tests reset, load and save through it.
	/// </summary>
	protected readonly SaveService saveService;
	/// <summary>
	/// Starts empty; AddSkin appends to it, and the DataManager reads skins from this same
	/// instance.
	/// </summary>
	protected readonly FluffiesSkins catalogue;

	protected GameTest()
	{
		// The analytics service gets a session event before the save service and managers are
		// created.
		var analytics = Services.GetService<AnalyticsService, AnalyticsServiceData>(ScriptableObject.CreateInstance<AnalyticsServiceData>());
		analytics.SetSessionEvent(new SessionEvent());
		new GameObject("Audio").AddComponent<AudioManager>();
		var missions = new GameObject("Missions").AddComponent<MissionsAndAchievementsManager>();
		// The missions manager gets the shipped achievements asset through Scenes.Set.
		Scenes.Set(missions, "achievements", Resources.Load<telvivik.fluffyfall.achievements.Achievements>("Data/Achievements"));
		new GameObject("Rainbow").AddComponent<RainbowDayManager>();

		catalogue = ScriptableObject.CreateInstance<FluffiesSkins>();
		new GameObject("Data").AddComponent<DataManager>().skins = catalogue;

		var settings = ScriptableObject.CreateInstance<SaveServiceData>();
		// The default global data holds an empty settings object, so settings exists after the
		// JSON is read.
		settings.defaultGlobalData = Asset<GlobalData>("{\"content\":{\"settings\":{}}}");
		settings.defaultSave = Asset<Save>("{\"content\":{}}");
		// A single save version, "1".
		settings.saveVersions = new List<string> { "1" };
		saveService = Services.GetService<SaveService, SaveServiceData>(settings);
		// Overwrites whatever the service loaded with empty content, so nothing from an earlier
		// test's save carries into this one.
		saveService.Save.CopyContent(Asset<Save>("{\"content\":{}}"), false);
	}

	protected Save Save => saveService.Save;

	/// <summary>
	/// JsonUtility.FromJsonOverwrite sets only the fields the JSON names; every other field keeps
	/// the value CreateInstance gave it.
	/// </summary>
	protected static T Asset<T>(string json) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T>();
		JsonUtility.FromJsonOverwrite(json, asset);
		return asset;
	}

	/// <summary>
	/// Each skin added is drawable in the gatcha; the attributes are appended to the skin's own
	/// list, and the skin goes into the catalogue the DataManager reads.
	/// </summary>
	protected Skin AddSkin(string guid, ThemeId theme = ThemeId.Color, Rarity rarity = Rarity.Common, params Attribute[] attributes)
	{
		var skin = ScriptableObject.CreateInstance<Skin>();
		skin.guid = guid;
		skin.themeId = theme;
		skin.rarity = rarity;
		skin.availableInGatcha = true;
		skin.attributes.AddRange(attributes);
		catalogue.skins.Add(skin);
		return skin;
	}
}
