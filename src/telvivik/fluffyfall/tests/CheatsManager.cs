using quarefen.core;
using telvivik.fluffyfall.services.save;
using UnityEngine;


namespace telvivik.fluffyfall.tests
{
	/// <summary>
	/// CheatsManager in debug builds, adds gold and saves when the debug input is detected
	/// </summary>
	public class CheatsManager : MonoBehaviour
	{
		private SaveService saveService;

		private void Awake()
		{
			saveService = Services.GetService<SaveService>();
		}

		public void Update()
		{
			// Only debug builds react to the cheat input; release builds ignore it.
			if (Debug.isDebugBuild)
			{
				// Three touches held down fire on every frame, so gold keeps being added each
				// frame while they stay down.
				if (Input.touchCount == 3 || Input.GetKeyDown(KeyCode.Space))
				{
					saveService.Save.AddGold(100);
					saveService.SaveGame((bool success) =>
					{
						Kilogger.Debug("CHEAT : ADD 100 GOLDS SAVED : " + success);
					}, false);
				}
            }
		}
	}

}
