using quarefen.core;
using quarefen.services.analytics;
using telvivik.fluffyfall.analytics;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.skins;
using UnityEngine;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

/// <summary>
/// The objects the boot scene holds (audio, data), the session the start opens, and the shipped
/// default save copied over the service's save, as a reset does.
/// </summary>
public abstract class SavedGameTest : ComponentTest
{
	protected readonly Save save;

	protected SavedGameTest()
	{
		new GameObject("Data").AddComponent<DataManager>().skins = Resources.Load<FluffiesSkins>("Data/Skins");
		Services.GetService<AnalyticsService>().SetSessionEvent(new SessionEvent());
		save = saveService.Save;
	}
}
