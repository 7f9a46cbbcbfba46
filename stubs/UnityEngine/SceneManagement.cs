// Stand-in for Unity's UnityEngine.SceneManagement: scenes are not files here; a scene's root objects
// come from a builder that the host registers under the scene's name (Engine.RegisterScene). Loads
// complete on the next frame, as in Unity, then sceneLoaded is raised after Awake/OnEnable.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData
	{
		internal string name;
		internal int handle;
		internal readonly List<GameObject> roots = new List<GameObject>();
		internal bool loaded = true;
	}

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public string name { get { return data?.name; } }
		public int handle { get { return data?.handle ?? 0; } }
		public GameObject[] GetRootGameObjects() { return data == null ? new GameObject[0] : data.roots.Where(g => g).ToArray(); }
		public override bool Equals(object obj) { return obj is Scene s && s.data == data; }
		public override int GetHashCode() { return handle; }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();
		static SceneData active;
		static SceneData dontDestroy;
		static int nextHandle;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static SceneData DontDestroyScene { get { return dontDestroy ?? (dontDestroy = new SceneData { name = "DontDestroyOnLoad", handle = ++nextHandle }); } }
		internal static SceneData SceneForNewObjects()
		{
			if (Engine.BuildingScene != null) return Engine.BuildingScene;
			if (active == null) { active = new SceneData { name = "Untitled", handle = ++nextHandle }; loaded.Add(active); }
			return active;
		}
		internal static IEnumerable<GameObject> AllLoadedRoots()
		{
			var scenes = loaded.ToList();
			if (dontDestroy != null) scenes.Add(dontDestroy);
			return scenes.SelectMany(s => s.roots.ToList()).Where(g => g);
		}
		internal static void MoveToScene(GameObject root, SceneData scene)
		{
			if (root.scene != null) root.scene.roots.Remove(root);
			root.scene = scene;
			if (scene != null && !scene.roots.Contains(root)) scene.roots.Add(root);
		}

		/// <summary>
		/// In this stub, with no scene loaded and no object made yet, this gives a scene with no
		/// data (null name, handle 0), unlike Unity, which always has an active scene.
		/// </summary>
		public static Scene GetActiveScene() { return new Scene(active); }
		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !loaded.Contains(scene.data)) return false;
			active = scene.data;
			return true;
		}
		public static Scene GetSceneByName(string name) { return new Scene(loaded.FirstOrDefault(s => s.name == name)); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode)));
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			// In this stub the first loaded scene with that name is unloaded even when it is the
			// last one, leaving no active scene, unlike Unity, which refuses to unload the last
			// loaded scene.
			pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => { var s = loaded.FirstOrDefault(x => x.name == sceneName); if (s != null) Unload(s); }));
			return op;
		}

		public static void MergeScenes(Scene sourceScene, Scene destinationScene)
		{
			if (sourceScene.data == null || destinationScene.data == null || sourceScene.data == destinationScene.data) return;
			foreach (var root in sourceScene.data.roots.ToList()) MoveToScene(root, destinationScene.data);
			sourceScene.data.loaded = false;
			loaded.Remove(sourceScene.data);
			if (active == sourceScene.data) active = destinationScene.data;
		}

		/// <summary>One load or unload completes per frame, in the order asked, as Unity's do.</summary>
		internal static void ProcessPending()
		{
			if (pending.Count == 0) return;
			var next = pending[0];
			pending.RemoveAt(0);
			next.Value();
			next.Key.isDone = true;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			if (!builders.TryGetValue(sceneName, out var build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToList()) Unload(s);
			var scene = new SceneData { name = sceneName, handle = ++nextHandle };
			loaded.Add(scene);
			Engine.BuildingScene = scene;
			Engine.builtComponents.Clear();
			try { using (Engine.SuspendAwake()) { build(); References.Fill(Engine.builtComponents); foreach (var c in Engine.builtComponents.ToList()) Engine.SceneComponentBuilt?.Invoke(c); } }
			catch (Exception e) { Engine.Report(e); }
			finally { Engine.BuildingScene = null; }
			if (mode == LoadSceneMode.Single || active == null || !loaded.Contains(active)) active = scene;
			foreach (var root in scene.roots.ToList()) Engine.Activate(root);
			try { sceneLoaded?.Invoke(new Scene(scene), mode); }
			catch (Exception e) { Engine.Report(e); }
		}

		static void Unload(SceneData scene)
		{
			foreach (var root in scene.roots.ToList()) Engine.DestroyNow(root);
			scene.loaded = false;
			loaded.Remove(scene);
			if (active == scene) active = loaded.FirstOrDefault();
		}

		internal static void UnloadAll()
		{
			foreach (var s in loaded.ToList()) Unload(s);
			if (dontDestroy != null) foreach (var root in dontDestroy.roots.ToList()) Engine.DestroyNow(root);
			dontDestroy = null; active = null; pending.Clear();
			sceneLoaded = null;
		}
	}

	/// <summary>
	/// A scene saved with every reference set: after a builder ran, each serialized field of the game's
	/// components that refers to a component, a GameObject or art (Material, Sprite, AudioClip...) and
	/// is still null gets a fresh object of that type (a child object for a component); a null array, list
	/// or serializable class gets an empty one. Values, lists and data assets (ScriptableObjects) stay as the
	/// builder set them.
	/// </summary>
	internal static class References
	{
		internal static void Fill(List<Component> built)
		{
			// A field whose type is already among the objects it hangs from stays null: no endless nesting.
			var chain = new Dictionary<Component, HashSet<Type>>();
			for (int i = 0; i < built.Count; i++)
			{
				var c = built[i];
				if (!chain.TryGetValue(c, out var types)) chain[c] = types = new HashSet<Type> { c.GetType() };
				if (types.Count > 12 || SerializedFields.IsEngineType(c.GetType())) continue;
				int before = built.Count;
				FillOne(c, types);
				for (int j = before; j < built.Count; j++) chain[built[j]] = new HashSet<Type>(types) { built[j].GetType() };
			}
		}

		static void FillOne(Component c, HashSet<Type> ancestors) { FillFields(c, c, ancestors, 0); }

		static void FillFields(object holder, Component c, HashSet<Type> ancestors, int depth)
		{
			foreach (var f in SerializedFields.Fields(holder.GetType(), false))
			{
				var t = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(t))
				{
					var value = f.GetValue(holder);
					if (value == null && (value = SerializedFields.Empty(t)) != null) f.SetValue(holder, value);
					if (value != null && !t.IsValueType && !t.IsArray && !(value is System.Collections.IList) && t != typeof(string) && depth < 3 && !SerializedFields.IsEngineType(t))
						FillFields(value, c, ancestors, depth + 1);
					continue;
				}
				if (t.IsAbstract || t.ContainsGenericParameters || typeof(ScriptableObject).IsAssignableFrom(t) || ancestors.Contains(t)) continue;
				if ((Object)f.GetValue(holder)) continue;
				if (t == typeof(GameObject)) { var g = new GameObject(f.Name); g.transform.SetParentInternal(c.transform); f.SetValue(holder, g); }
				else if (typeof(Component).IsAssignableFrom(t))
				{
					var g = new GameObject(f.Name);
					g.transform.SetParentInternal(c.transform);
					f.SetValue(holder, g.AddComponent(t));
				}
				else { var o = (Object)Activator.CreateInstance(t, true); o.name = f.Name; f.SetValue(holder, o); }
			}
		}
	}
}
