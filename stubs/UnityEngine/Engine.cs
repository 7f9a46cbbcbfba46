// Stand-in for the Unity player loop: Time, coroutines and their yield instructions, Unity's messages
// called by name through reflection, deferred Destroy, and the frame loop that a host drives
// (Engine.Step / RunFor are the stand-in's own API, standing in for the running player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		/// <summary>
		/// Advances only by the dt each Step passes, so it tracks stepped frames and not the wall
		/// clock as in Unity; WaitForSecondsRealtime therefore waits on this same stepped time.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int yieldFrame;
		internal bool done;
		internal void Stop() { done = true; Engine.coroutines.Remove(this); }
	}

	public static class Engine
	{
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		internal static readonly List<Component> builtComponents = new List<Component>();
		internal static SceneManagement.SceneData BuildingScene;
		internal static bool CreatingAsset;
		static int awakeSuspended;
		static float fixedAccumulator;

		/// <summary>Every exception a message, coroutine or callback threw (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		static readonly Dictionary<Type, Type[]> companions = new Dictionary<Type, Type[]>();

		/// <summary>
		/// The components a scene's objects carry beside a component of this type (as [RequireComponent] adds
		/// them): the host says what its scenes hold.
		/// </summary>
		public static void RequireComponents(Type type, params Type[] required) { companions[type] = required; }

		internal static IEnumerable<Type> RequiredComponents(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) yield return r.type;
			for (var t = type; t != null; t = t.BaseType)
				if (companions.TryGetValue(t, out var list)) foreach (var r in list) yield return r;
		}

		/// <summary>Called for each component of a scene being built, once its references are set and before Awake.</summary>
		public static Action<Component> SceneComponentBuilt;

		/// <summary>Registers the builder that creates a scene's root objects when the scene is loaded.</summary>
		public static void RegisterScene(string sceneName, Action build) { SceneManagement.SceneManager.builders[sceneName] = build; }

		/// <summary>Runs one frame of the player loop.</summary>
		public static void Step(float dt = 1f / 60f)
		{
			SceneManagement.SceneManager.ProcessPending();
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.unscaledTime += dt;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			fixedAccumulator += Time.deltaTime;
			// At most five fixed steps run per frame and the leftover time stays in the
			// accumulator for later frames, whereas Unity bounds catch-up through
			// Time.maximumDeltaTime; for example a 0.2 s frame at fixedDeltaTime 0.02 runs five
			// steps and carries about 0.1 s into the next frame.
			for (int n = 0; fixedAccumulator >= Time.fixedDeltaTime && n < 5 && Time.fixedDeltaTime > 0; n++)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Rigidbody.Move(Time.fixedDeltaTime);
				ResumeCoroutines(c => c.waitingOn is WaitForFixedUpdate);
			}
			foreach (var mb in Live())
				if (!started.Contains(mb) && awoken.Contains(mb)) { started.Add(mb); SendMessage(mb, "Start"); }
			Broadcast("Update");
			ResumeCoroutines(Ready);
			Broadcast("LateUpdate");
			// WaitForEndOfFrame resumes right after LateUpdate because this stub renders nothing;
			// in Unity it resumes after the frame has been rendered.
			ResumeCoroutines(c => c.waitingOn is WaitForEndOfFrame);
			foreach (var d in pendingDestroy.Where(p => p.Value <= Time.time).ToList())
			{
				pendingDestroy.Remove(d);
				if (d.Key) DestroyNow(d.Key);
			}
			Input.EndFrame();
		}

		/// <summary>Runs frames for a span of (unscaled) time.</summary>
		public static void RunFor(float seconds, float dt = 1f / 60f)
		{
			for (float t = 0; t < seconds; t += dt) Step(dt);
		}

		public static void SendApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
		public static void SendApplicationFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }
		public static void SendApplicationQuit() { Broadcast("OnApplicationQuit"); }

		/// <summary>Unloads every scene and forgets every object, as a fresh start of the player.</summary>
		public static void Reset()
		{
			SceneManagement.SceneManager.UnloadAll();
			behaviours.Clear(); coroutines.Clear(); awoken.Clear(); started.Clear(); pendingDestroy.Clear(); Exceptions.Clear();
			ScriptableObject.live.Clear();
			Resources.UnloadAll();
			Purchasing.TestStore.Clear();
			Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1; fixedAccumulator = 0;
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.ToArray().Where(b => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy);
		}

		static void Broadcast(string message, params object[] args)
		{
			foreach (var mb in Live())
				if (awoken.Contains(mb) && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && (message != "Update" && message != "LateUpdate" && message != "FixedUpdate" || started.Contains(mb)))
					SendMessage(mb, message, args);
		}

		// ---- messages ----
		static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = type.FullName + ":" + name + ":" + argCount + ":" + type.GetHashCode();
			if (methodCache.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
			return methodCache[key] = m;
		}

		/// <summary>Calls a Unity message by name, private or inherited; answers whether the receiver has it.</summary>
		internal static bool SendMessage(object target, string name, params object[] args)
		{
			var m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return false;
			var result = Invoke(target, m, args);
			if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
			return true;
		}

		internal static object CallMethod(object target, string name, params object[] args)
		{
			var m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) { Debug.LogError("Method " + name + " not found on " + target); return null; }
			return Invoke(target, m, args);
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Report(e.InnerException ?? e); return null; }
		}

		internal static void Report(Exception e)
		{
			Debug.LogException(e);
		}

		// ---- activation ----
		internal static bool AwakeSuspended { get { return awakeSuspended > 0; } }
		internal static IDisposable SuspendAwake() { awakeSuspended++; return new Resume(); }
		sealed class Resume : IDisposable { public void Dispose() { awakeSuspended--; } }
		internal static bool IsAwake(Component c) { return awoken.Contains(c); }

		internal static void AwakeAndEnable(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.destroyed) return;
			if (!awoken.Contains(mb))
			{
				awoken.Add(mb);
				SendMessage(mb, "Awake");
			}
			if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) SendMessage(mb, "OnEnable");
		}

		/// <summary>Awakes and enables every active object under root (after a scene build or an Instantiate).</summary>
		internal static void Activate(GameObject root)
		{
			if (AwakeSuspended) return;
			foreach (var go in root.SelfAndDescendants().ToList())
				if (go.activeInHierarchy)
					foreach (var c in go.components.ToList())
						if (!awoken.Contains(c) && go.activeInHierarchy) AwakeAndEnable(c);
		}

		internal static void ChangeActivation(GameObject go, Action change)
		{
			var before = go.SelfAndDescendants().ToDictionary(g => g, g => g.activeInHierarchy);
			change();
			if (AwakeSuspended) return;
			foreach (var pair in before)
			{
				var g = pair.Key;
				bool now = g.activeInHierarchy;
				if (now == pair.Value) continue;
				foreach (var c in g.components.ToList())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
					if (now) { if (g.activeInHierarchy) AwakeAndEnable(mb); }
					else
					{
						StopCoroutines(mb);
						if (awoken.Contains(mb) && mb.enabled) SendMessage(mb, "OnDisable");
					}
				}
			}
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				foreach (var g in go.SelfAndDescendants().Reverse().ToList())
				{
					foreach (var c in g.components.ToList()) DestroyComponent(c, g.activeInHierarchy);
					g.destroyed = true;
				}
				go.transform.SetParentInternalDetached();
			}
			else if (obj is Transform t) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject " + t.name + " instead.");
			else if (obj is Component c) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject.components.Remove(c); }
			else
			{
				if (obj is ScriptableObject) { SendMessage(obj, "OnDisable"); SendMessage(obj, "OnDestroy"); }
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c, bool wasActive)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb);
				if (awoken.Contains(mb))
				{
					if (wasActive && mb.enabled) SendMessage(mb, "OnDisable");
					SendMessage(mb, "OnDestroy");
				}
				awoken.Remove(mb); started.Remove(mb);
			}
			c.destroyed = true;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (var c in coroutines.Where(c => c.owner == owner).ToList()) c.Stop();
		}

		static bool Ready(Coroutine c)
		{
			switch (c.waitingOn)
			{
				case null: return Time.frameCount > c.yieldFrame;
				case WaitForSeconds _: return Time.time >= c.resumeAt;
				case IEnumerator custom: return !custom.MoveNext();
				case Coroutine other: return other.done;
				case AsyncOperation op: return op.isDone;
				case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
				default: return Time.frameCount > c.yieldFrame;
			}
		}

		static void ResumeCoroutines(Func<Coroutine, bool> ready)
		{
			foreach (var c in coroutines.ToList())
				if (!c.done && c.owner && c.owner.gameObject.activeInHierarchy && ready(c)) Advance(c);
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Report(e); c.Stop(); return; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { c.Stop(); return; }
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
				c.waitingOn = y;
				c.yieldFrame = Time.frameCount;
				if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
				return;
			}
		}
	}
}
