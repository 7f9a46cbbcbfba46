using quarefen.core;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.loca;
using telvivik.fluffyfall.services.save;
using telvivik.fluffyfall.skins;
using UnityEngine;

/// <summary>The game's components made as a scene holds them, on the process-wide save service, which each test leaves as it found it.</summary>
public abstract class ComponentTest : EngineTest
{
	protected readonly SaveService saveService;

	protected ComponentTest()
	{
		// The save's settings push the sound levels to the AudioManager as the save service starts.
		Make<AudioManager>();
		saveService = Services.GetService<SaveService>();
		// Earlier tests may leave skins of their own catalogues in it, owned by IAP: each test starts from the shipped save.
		saveService.Save.CopyContent(Resources.Load<telvivik.fluffyfall.services.save.v1_0_13.Save>("Data/Game save"), false);
		global = JsonUtility.ToJson(saveService.Global.content);
	}

	// The save service outlives the test: what the tests change in it is put back.
	readonly string global;

	public override void Dispose()
	{
		JsonUtility.FromJsonOverwrite(global, saveService.Global.content);
		saveService.ResetSave();
		base.Dispose();
	}

	/// <summary>Adds a component with its serialized fields set (name, value pairs) before Awake, as a scene does.</summary>
	protected static T Make<T>(GameObject go, params object[] fields) where T : Component
	{
		bool active = go.activeSelf;
		go.SetActive(false);
		var c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
			Scenes.Set(c, (string)fields[i], fields[i + 1]);
		go.SetActive(active);
		return c;
	}

	protected static T Make<T>(params object[] fields) where T : Component { return Make<T>(new GameObject(typeof(T).Name), fields); }

	protected static GameObject Go(string name) { return new GameObject(name); }

	protected static DataManager Data()
	{
		var data = Make<DataManager>("translation", Resources.Load<I18nTranslation>("Data/Translation"), "skins", Resources.Load<FluffiesSkins>("Data/Skins"));
		data.Init();
		return data;
	}
}
