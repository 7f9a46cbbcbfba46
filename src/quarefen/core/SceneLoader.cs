/*
 * Loads one scene by name, and when it arrives, deactivates flagged KiloBehaviour objects,
 * optionally merges it into another scene and reports back. Each public static overload builds a
 * fresh Loader, or a Loader<T> when a component of type T should be handed to the callback. The
 * loader subscribes to SceneManager.sceneLoaded and starts the load. On the first load event whose
 * scene name matches, it unsubscribes and finishes. Load defaults to additive mode, while every
 * LoadAndMerge overload loads additively and merges into the given scene, or into the active scene
 * when none is given.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace quarefen.core
{
	public class SceneLoader {

		#region Load

		public static void Load(SceneStruct scene, LoadSceneMode loadMode = LoadSceneMode.Additive) {
			new Loader().Load(scene.sceneName, () => {}, loadMode);
		}

		public static void Load(SceneStruct scene, Action onSceneLoaded, LoadSceneMode loadMode = LoadSceneMode.Additive) {
			new Loader().Load(scene.sceneName, onSceneLoaded, loadMode);
		}

		public static void Load(SceneStruct scene, Action<Scene> onSceneLoaded, LoadSceneMode loadMode = LoadSceneMode.Additive) {
			new Loader().Load(scene.sceneName, onSceneLoaded, loadMode);
		}

		#endregion Load
		#region LoadAndMerge

		public static void LoadAndMerge(SceneStruct scene) {
			// The active scene is read when this call is made, not when the load completes.
			new Loader().Load(scene.sceneName, SceneManager.GetActiveScene(), () => {});
		}
		public static void LoadAndMerge(SceneStruct scene, Action onSceneLoaded) {
			new Loader().Load(scene.sceneName, SceneManager.GetActiveScene(), onSceneLoaded);
		}
		public static void LoadAndMerge(SceneStruct scene, Action<Scene> onSceneLoaded) {
			new Loader().Load(scene.sceneName, SceneManager.GetActiveScene(), onSceneLoaded);
		}
		public static void LoadAndMerge(SceneStruct scene, Scene destinationScene) {
			new Loader().Load(scene.sceneName, destinationScene, () => {});
		}
		public static void LoadAndMerge(SceneStruct scene, Scene destinationScene, Action onSceneLoaded) {
			new Loader().Load(scene.sceneName, destinationScene, onSceneLoaded);
		}
		public static void LoadAndMerge(SceneStruct scene, Scene destinationScene, Action<Scene> onSceneLoaded) {
			new Loader().Load(scene.sceneName, destinationScene, onSceneLoaded);
		}
		public static void LoadAndMerge(SceneStruct scene, SceneStruct destinationScene) {
			// The destination name is resolved through SceneManager.GetSceneByName when the call
			// is made, so it has to name a scene that is loaded at that time.
			new Loader().Load(scene.sceneName, destinationScene.sceneName, () => {});
		}
		public static void LoadAndMerge(SceneStruct scene, SceneStruct destinationScene, Action onSceneLoaded) {
			new Loader().Load(scene.sceneName, destinationScene.sceneName, onSceneLoaded);
		}
		public static void LoadAndMerge(SceneStruct scene, SceneStruct destinationScene, Action<Scene> onSceneLoaded) {
			new Loader().Load(scene.sceneName, destinationScene.sceneName, onSceneLoaded);
		}

		#endregion LoadAndMerge

		#region Load<T>

		/// <summary>
		/// T must be a Component so the loaded scene's hierarchy can be searched for it with
		/// GetComponentInChildren.
		/// </summary>
		public static void Load<T>(SceneStruct scene, Action<T> onSceneLoaded, LoadSceneMode loadMode = LoadSceneMode.Additive) where T : Component {

			new Loader<T>().Load(scene.sceneName, onSceneLoaded, loadMode);
		}

		public static void Load<T>(SceneStruct scene, Action<T, Scene> OnSceneLoaded, LoadSceneMode loadMode = LoadSceneMode.Additive) where T : Component {
			new Loader<T>().Load(scene.sceneName, OnSceneLoaded, loadMode);
		}

		#endregion Load<T>
		#region LoadAndMerge<T>

		public static void LoadAndMerge<T>(SceneStruct scene, Action<T> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, SceneManager.GetActiveScene(), onSceneLoaded);
		}
		public static void LoadAndMerge<T>(SceneStruct scene, Action<T, Scene> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, SceneManager.GetActiveScene(), onSceneLoaded);
		}
		public static void LoadAndMerge<T>(SceneStruct scene, SceneStruct destinationScene, Action<T> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, destinationScene.sceneName, onSceneLoaded);
		}
		public static void LoadAndMerge<T>(SceneStruct scene, SceneStruct destinationScene, Action<T, Scene> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, destinationScene.sceneName, onSceneLoaded);
		}
		public static void LoadAndMerge<T>(SceneStruct scene, Scene destinationScene, Action<T> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, destinationScene, onSceneLoaded);
		}
		public static void LoadAndMerge<T>(SceneStruct scene, Scene destinationScene, Action<T, Scene> onSceneLoaded) where T : Component {
			new Loader<T>().Load(scene.sceneName, destinationScene, onSceneLoaded);
		}
		#endregion LoadAndMerge<T>

		/// <summary>
		/// Holds the state of one load. Only one of callback and sceneCallback is set, chosen by
		/// the Load overload used.
		/// </summary>
		private class Loader {

			private Action callback;	
			private Action<Scene> sceneCallback;
			private string sceneName;
			/// <summary>
			/// This is nullable because Scene is a struct; null means no merge after loading.
			/// </summary>
			private Scene? destinationScene = null;
			public Loader() {}

			public void Load(string sceneName, Action callback, LoadSceneMode loadMode = LoadSceneMode.Additive) {
				this.callback = callback;
				DoLoad(sceneName, loadMode);
			}

			public void Load(string sceneName, Action<Scene> callback, LoadSceneMode loadMode = LoadSceneMode.Additive) {
				this.sceneCallback = callback;
				DoLoad(sceneName, loadMode);
			}

			public void Load(string sceneName, string destinationSceneName, Action callback) {
				Load(sceneName, SceneManager.GetSceneByName(destinationSceneName), callback);
			}
			public void Load(string sceneName, string destinationSceneName, Action<Scene> callback) {
				Load(sceneName, SceneManager.GetSceneByName(destinationSceneName), callback);
			}


			/// <summary>
			/// The loaded scene is merged into a destination that must stay open, so this path
			/// always loads additively and takes no mode.
			/// </summary>
			public void Load(string sceneName, Scene destinationScene, Action callback) {
				this.callback = callback;
				this.destinationScene = destinationScene;
				DoLoad(sceneName, LoadSceneMode.Additive);
			}

			public void Load(string sceneName, Scene destinationScene, Action<Scene> callback) {
				this.sceneCallback = callback;
				this.destinationScene = destinationScene;
				DoLoad(sceneName, LoadSceneMode.Additive);
			}

			private void DoLoad(string sceneName, LoadSceneMode loadMode) {
				this.sceneName = sceneName;
				// Subscribing before LoadScene lets the handler see this scene's load event. The
				// subscription also keeps the otherwise unreferenced loader alive until then.
				SceneManager.sceneLoaded += OnSceneLoaded;
				SceneManager.LoadScene(sceneName, loadMode);
			}

			private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode) {
				// Load events for other scenes are ignored, and the handler stays subscribed until
				// its own scene arrives.
				if (scene.name != sceneName) return;

				SceneManager.sceneLoaded -= OnSceneLoaded;

				// Flagged objects are deactivated before merging and before the callbacks, so
				// callers see them already inactive.
				var rootObjects = scene.GetRootGameObjects();
				foreach (var root in rootObjects) {
					DisableKilobehaviours(root);
				}

				if (destinationScene != null) {
					SceneManager.MergeScenes(scene, (Scene) destinationScene);
				}

				// This runs after the merge, so when a destination was given, the scene's objects
				// have already been moved there by the time the callback sees the loaded Scene
				// value.
				sceneCallback?.Invoke(scene);

				callback?.Invoke();
			}

		}

		/// <summary>
		/// Follows the same flow as Loader, except the callback also receives the first T found in
		/// the loaded scene. It receives null with a logged warning when the scene holds none.
		/// </summary>
		private class Loader<T> where T : Component {
			private Action<T, Scene> callback;
			private string sceneName;
			private Scene? destinationScene = null;

			public Loader() {}

			public void Load(string sceneName, Action<T> loadCallback, LoadSceneMode loadMode = LoadSceneMode.Additive) {
				// Wraps a component-only callback so a single two-argument field serves every
				// overload.
				this.callback = (T c, Scene s) => { loadCallback?.Invoke(c); };
				DoLoad(sceneName, loadMode);
			}

			public void Load(string sceneName, Action<T, Scene> loadCallback, LoadSceneMode loadMode = LoadSceneMode.Additive) {
				this.callback = loadCallback;
				DoLoad(sceneName, loadMode);
			}

			public void Load(string sceneName, string destinationSceneName, Action<T> loadCallback) {
				Load(sceneName, SceneManager.GetSceneByName(destinationSceneName), loadCallback);
			}
			public void Load(string sceneName, string destinationSceneName, Action<T, Scene> loadCallback) {
				Load(sceneName, SceneManager.GetSceneByName(destinationSceneName), loadCallback);
			}


			public void Load(string sceneName, Scene destinationScene, Action<T> loadCallback) {
				this.callback = (T c, Scene s) => { loadCallback?.Invoke(c); };
				this.destinationScene = destinationScene;
				DoLoad(sceneName, LoadSceneMode.Additive);
			}

			public void Load(string sceneName, Scene destinationScene, Action<T, Scene> loadCallback) {
				this.callback = loadCallback;
				this.destinationScene = destinationScene;
				DoLoad(sceneName, LoadSceneMode.Additive);
			}

			private void DoLoad(string sceneName, LoadSceneMode loadMode) {
				this.sceneName = sceneName;
				SceneManager.sceneLoaded += OnSceneLoaded;
				SceneManager.LoadScene(sceneName, loadMode);
			}

			private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode) {
				if (scene.name != sceneName) return;

				SceneManager.sceneLoaded -= OnSceneLoaded;

				T component = null;

				var rootObjects = scene.GetRootGameObjects();
				foreach (var root in rootObjects) {
					// Searches each root's hierarchy in order, including inactive objects, and
					// stops at the first hit. The search runs before flagged objects are
					// deactivated.
					component = root.GetComponentInChildren<T>(true);
					if (component)
						break;
				}
				// A missing component is only logged; the load still completes and the callback
				// receives null.
				if (!component) {
					Kilogger.Warn("LEVEL LOADER :: THERE IS NO COMPONENT OF TYPE " + typeof(T) + " IN LOADED SCENE");
				}
				foreach (var root in rootObjects) {
					DisableKilobehaviours(root);
				}

				if (destinationScene != null) {
					SceneManager.MergeScenes(scene, (Scene) destinationScene);
				}
				
				callback?.Invoke(component, scene);
			}

		}

		/// <summary>
		/// For every KiloBehaviour under the root, active or not, whose IsDisabledOnLoad is true,
		/// the whole GameObject is deactivated, not just the component.
		/// </summary>
		private static void DisableKilobehaviours(GameObject rootObject) {
			var kbs = rootObject.GetComponentsInChildren<KiloBehaviour>(true);
			foreach(var kb in kbs) {
				if (kb.IsDisabledOnLoad) {
					kb.gameObject.SetActive(false);
				}
			}
		}
	}
}
