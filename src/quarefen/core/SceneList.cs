/*
 * Loads a configured set of scenes and reports when all of them have arrived. Load rejects a null
 * list or a list with no enabled item, then creates a SceneListLoader that tracks each enabled
 * SceneItem as not yet loaded, subscribes to SceneManager.sceneLoaded and requests every load.
 * Each loaded scene marks one matching item, and an item flagged isMainScene becomes the active
 * scene. Once all items are marked, the loader unsubscribes and runs the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace quarefen.core
{

[Serializable]
public class SceneItem {
	public string scene = default;
	public bool enabled = default;
	public bool isMainScene = default;
}

[Serializable]
[CreateAssetMenu(menuName = "quarefen/SceneList")]
public class SceneList : ScriptableObject
{
	[Header("Loading")]
	public bool loadAdditive = default;

	[SerializeField]
	[HideInInspector]
	public List<SceneItem> scenesToLoad = new List<SceneItem>();

	public bool HasScenesToLoad {
		get {
			if (scenesToLoad.Count == 0) return false;
			foreach (var scene in scenesToLoad) {
				if (scene.enabled)
					return true;
			}
			return false;
		}
	}

	public static void Load(SceneList sceneList, bool loadAsync) {
		Load(sceneList, loadAsync, null);
	}

	public static void Load(SceneList sceneList, bool loadAsync, Action onSceneListLoaded) {
		if (sceneList == null) {
			Kilogger.Warn("trying to load a null scene list, aborted");
			return;
		}

		if (!sceneList.HasScenesToLoad) {
			Kilogger.Warn("trying to load an empty scene list, aborted");
			return;
		}

		// The loader is not stored anywhere. The sceneLoaded subscription made in its constructor
		// keeps it reachable until its handler unsubscribes after the last scene arrives.
		var sceneListLoader = new SceneListLoader(sceneList, onSceneListLoaded);

		sceneListLoader.Load(loadAsync);
		
		
	}


private class SceneListLoader {
		
		private SceneList sceneList = default;

		private Dictionary<SceneItem, bool> scenesToLoad = default;

		private Action loadedCallback = default;

		public SceneListLoader(SceneList sceneList, Action loadedCallback) {
			// The subscription is made before Load requests any scene, so the handler is attached
			// before the first load event for this list can fire.
			SceneManager.sceneLoaded += OnSceneLoaded;
			this.sceneList = sceneList;
			scenesToLoad = new Dictionary<SceneItem, bool>();
			foreach (var scene in sceneList.scenesToLoad) {
				if (scene.enabled) {
					scenesToLoad.Add(scene, false);
				}
			}
			this.loadedCallback = loadedCallback;
		}

		private bool AreAllSceneLoaded {
			get {
				foreach (var kVP in scenesToLoad) {
					if (!kVP.Value) return false;
				}
				return true;
			}
		}

		public void Load(bool loadAsync) {
			bool isLoadingFirstScene = true;
			foreach (var kVP in scenesToLoad) {
				var sceneToLoad = kVP.Key;
				// Only the first scene may use Single mode, and only when loadAdditive is false.
				// For items A, B, C with loadAdditive false, A loads Single and replaces the open
				// scenes, while B and C load Additive. With loadAdditive true, all three load
				// Additive.
				var useAdditiveMode = (isLoadingFirstScene && sceneList.loadAdditive) || !isLoadingFirstScene;
				
				isLoadingFirstScene = false;

				LoadSceneMode loadMode = useAdditiveMode ? LoadSceneMode.Additive : LoadSceneMode.Single;

				if (loadAsync) {
					SceneManager.LoadSceneAsync(sceneToLoad.scene, loadMode);
				} else {
					SceneManager.LoadScene(sceneToLoad.scene, loadMode);
				}
			}
		}

		private void OnSceneLoaded(Scene s, LoadSceneMode loadMode) {
			// Matches by scene name among the tracked items not loaded yet, so two items with the
			// same scene are marked one load each.
			var si = sceneList.scenesToLoad.Find(item => item.scene == s.name && scenesToLoad.ContainsKey(item) && !scenesToLoad[item]);
			// Runs for any scene loaded while subscribed; a scene not tracked here is ignored.
			if (si == null) {
				return;
			}
			if (si.isMainScene) {
				SceneManager.SetActiveScene(s);
			}
			scenesToLoad[si] = true;
			if (AreAllSceneLoaded) {
				SceneManager.sceneLoaded -= OnSceneLoaded;
				loadedCallback?.Invoke();
			}
		}

		
	}

}
}
