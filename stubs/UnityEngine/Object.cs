// Stand-in for Unity's UnityEngine.Object and ScriptableObject: identity, names, the "destroyed object
// equals null" rule, Instantiate (serialized-field copy of a hierarchy with internal references
// remapped), deferred Destroy, FindObjectOfType over loaded active objects and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Gives engine objects an identity kept in a weak registry, and keeps Unity's rule that a
	/// destroyed object compares equal to null. Instantiate clones a whole hierarchy while Awake is
	/// held back. It copies each component's serialized fields through SerializedFields, remapping
	/// references inside the hierarchy to their clones, and then activates the copy. Objects
	/// outside a hierarchy are copied alone, and a copied ScriptableObject is registered so that
	/// its Awake and OnEnable run.
	/// </summary>
	public class Object
	{
		static int nextInstanceId;
		internal static readonly Dictionary<int, WeakReference<Object>> registry = new Dictionary<int, WeakReference<Object>>();
		readonly int instanceId;
		string objectName = "";
		internal bool destroyed;

		public Object()
		{
			instanceId = ++nextInstanceId;
			registry[instanceId] = new WeakReference<Object>(this);
		}

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
		public int GetInstanceID() { return instanceId; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static Object FindByInstanceId(int id)
		{
			return registry.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && o ? o : null;
		}

		// ---- Destroy ----
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (!go) return;
			// Unity applies DontDestroyOnLoad only to root GameObjects and warns for a child,
			// while this stub moves the child's whole root hierarchy instead.
			var root = go.transform.root.gameObject;
			SceneManagement.SceneManager.MoveToScene(root, SceneManagement.SceneManager.DontDestroyScene);
		}

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in SceneManagement.SceneManager.AllLoadedRoots().SelectMany(r => r.SelfAndDescendants()))
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			if (found.Count == 0 && typeof(ScriptableObject).IsAssignableFrom(type))
				found.AddRange(ScriptableObject.live.Where(s => s && type.IsInstanceOfType(s)));
			return found.ToArray();
		}

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Clone(original, parent, worldPositionStays, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, false, t => { t.position = position; t.rotation = rotation; });
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, t => { t.position = position; t.rotation = rotation; });
		}

		static Object Clone(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				var map = new Dictionary<Object, Object> { [original] = copy };
				SerializedFields.CopyFields(original, copy, map, true);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) so.Register();
				return copy;
			}
			var mapping = new Dictionary<Object, Object>();
			GameObject clone;
			using (Engine.SuspendAwake())
			{
				clone = CloneHierarchy(sourceGo, mapping);
				foreach (var pair in mapping)
					if (pair.Key is Component src && !(src is Transform))
						SerializedFields.CopyFields(src, pair.Value, mapping, SerializedFields.IsEngineType(src.GetType()));
				clone.name = sourceGo.name + "(Clone)";
				var t = clone.transform;
				t.CopyLocal(sourceGo.transform);
				if (parent != null)
				{
					if (worldPositionStays) { var p = sourceGo.transform.position; var r = sourceGo.transform.rotation; t.SetParent(parent, false); t.position = p; t.rotation = r; }
					else t.SetParent(parent, false);
				}
				else SceneManagement.SceneManager.MoveToScene(clone, SceneManagement.SceneManager.SceneForNewObjects());
				place?.Invoke(t);
			}
			Engine.Activate(clone);
			return original is Component ? mapping[original] : clone;
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> mapping)
		{
			var copy = new GameObject(source.name, source.activeSelf, source.transform.GetType());
			copy.tag = source.tag;
			copy.layer = source.layer;
			mapping[source] = copy;
			mapping[source.transform] = copy.transform;
			foreach (var c in source.components)
			{
				if (c is Transform) continue;
				var nc = copy.AddComponentInternal(c.GetType());
				mapping[c] = nc;
			}
			foreach (var child in source.transform.children.ToArray())
			{
				var cc = CloneHierarchy(child.gameObject, mapping);
				cc.transform.CopyLocal(child);
				cc.transform.SetParentInternal(copy.transform);
			}
			return copy;
		}
	}

	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.Register();
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		/// <summary>Runs Awake and OnEnable as Unity does once a ScriptableObject exists with its values.</summary>
		internal void Register()
		{
			live.RemoveAll(s => !s);
			live.Add(this);
			Engine.SendMessage(this, "Awake");
			Engine.SendMessage(this, "OnEnable");
		}
	}

	/// <summary>Unity's field copy by its serialization rules, used by Instantiate.</summary>
	internal static class SerializedFields
	{
		internal static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		internal static IEnumerable<FieldInfo> Fields(Type type, bool allFields)
		{
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly && !allFields) continue;
					if (allFields || IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
						if (IsSerializableType(f.FieldType)) yield return f;
				}
		}

		internal static bool IsSerializableType(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
			if (t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(decimal) || t.IsInterface || t.IsAbstract) return false;
			return IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		/// <summary>Unity's serializer keeps no null arrays, lists or serializable classes: the empty value it gives one, or null.</summary>
		internal static object Empty(Type t)
		{
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsValueType || t == typeof(string) || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			return Activator.CreateInstance(t, true);
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool allFields)
		{
			foreach (var f in Fields(from.GetType(), allFields))
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
		}

		static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
		{
			// A null value stays null in the copy, whereas Unity's serializer gives a null array,
			// list or serializable-class field a new empty value.
			if (value == null || depth > 10) return value;
			if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var vt = value.GetType();
			if (vt.IsPrimitive || vt.IsEnum || value is string) return value;
			if (value is Array a)
			{
				var et = vt.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
				return na;
			}
			if (value is IList list && vt.IsGenericType)
			{
				var et = vt.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(vt);
				foreach (var item in list) nl.Add(CopyValue(item, et, map, depth + 1));
				return nl;
			}
			if (!IsSerializableType(vt)) return value;
			var copy = vt.IsValueType ? value : Activator.CreateInstance(vt, true);
			foreach (var f in Fields(vt, IsEngineType(vt)))
				f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			return copy;
		}
	}
}
