// Stand-in for Unity's GameObject, Component, Behaviour, MonoBehaviour, Transform and RectTransform:
// the hierarchy, active state with Awake/OnEnable/OnDisable by Unity's rules, component lookup,
// SendMessage and coroutines. Every transform is a RectTransform here, as UI and 3D objects
// share one kind of object in this stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal SceneManagement.SceneData scene;
		bool active = true;
		Transform transformComponent;

		public GameObject(string name) : this(name, true, typeof(RectTransform)) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}
		internal GameObject(string name, bool active, Type transformType)
		{
			this.name = name;
			this.active = active;
			transformComponent = (Transform)Activator.CreateInstance(transformType, true);
			transformComponent.gameObject = this;
			components.Add(transformComponent);
			if (!Engine.CreatingAsset) SceneManagement.SceneManager.MoveToScene(this, SceneManagement.SceneManager.SceneForNewObjects());
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && !destroyed && (transform.parent == null ? scene != null : transform.parent.gameObject.activeInHierarchy); }
		}
		/// <summary>
		/// Any tag string is stored and compared as is; Unity logs an error when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (active == value) return;
			Engine.ChangeActivation(this, () => active = value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			var c = AddComponentInternal(type);
			if (Engine.BuildingScene != null) Engine.builtComponents.Add(c);
			foreach (var required in Engine.RequiredComponents(type))
				if (GetComponent(required) == null) AddComponent(required);
			if (activeInHierarchy && !Engine.AwakeSuspended) Engine.AwakeAndEnable(c);
			return c;
		}
		internal Component AddComponentInternal(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (var child in transform.children.ToArray())
				foreach (var g in child.gameObject.SelfAndDescendants()) yield return g;
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			// Receivers are called even when the object is inactive, and a non-null value reaches
			// only one-parameter methods; Unity skips inactive objects and also calls a
			// parameterless method of that name.
			foreach (var c in components.OfType<MonoBehaviour>().ToArray())
				received |= value == null ? Engine.SendMessage(c, methodName) : Engine.SendMessage(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

	}

	public class Component : Object
	{
		GameObject owner;
		public GameObject gameObject { get { return owner; } internal set { owner = value; } }
		public Transform transform { get { return owner != null ? owner.transform : null; } }
		public override string name { get { return owner != null ? owner.name : base.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public bool CompareTag(string tag) { return owner.CompareTag(tag); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (gameObject != null && gameObject.activeInHierarchy && Engine.IsAwake(this))
					Engine.SendMessage(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = (IEnumerator)(value == null ? Engine.CallMethod(this, methodName) : Engine.CallMethod(this, methodName, value));
			var c = StartCoroutine(routine);
			if (c != null) c.methodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { Engine.coroutines.Where(c => c.owner == this && c.root == routine).ToList().ForEach(c => c.Stop()); }
		public void StopCoroutine(string methodName) { Engine.coroutines.Where(c => c.owner == this && c.methodName == methodName).ToList().ForEach(c => c.Stop()); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public Transform Find(string n)
		{
			var t = this;
			foreach (var p in n.Split('/')) { t = t.children.FirstOrDefault(c => c.name == p); if (t == null) return null; }
			return t;
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			var pos = position; var rot = rotation; var scale = lossyScale;
			Engine.ChangeActivation(gameObject, () => SetParentInternal(p));
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
		}
		static float Div(float a, float b) { return b == 0 ? a : a / b; }
		internal void SetParentInternal(Transform p)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			else if (gameObject.scene != null) gameObject.scene.roots.Remove(gameObject);
			parentTransform = p;
			if (p != null) { p.children.Add(this); gameObject.scene = null; }
			else SceneManagement.SceneManager.MoveToScene(gameObject, SceneManagement.SceneManager.SceneForNewObjects());
		}
		internal void SetParentInternalDetached()
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			else if (gameObject.scene != null) gameObject.scene.roots.Remove(gameObject);
			parentTransform = null;
			gameObject.scene = null;
		}
		internal void CopyLocal(Transform other) { localPosition = other.localPosition; localRotation = other.localRotation; localScale = other.localScale; }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// <summary>
		/// Applies the lossy scale and then the world rotation, which matches Unity's matrix result
		/// only when no non-uniformly scaled ancestor has a rotated transform below it.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			var q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
		}
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp);
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// Reads and writes localPosition's x and y because this stub has no anchors; in Unity
		/// anchoredPosition is measured from the anchor reference point, so the two agree only when
		/// that point sits at the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMax
		{
			// Gives the upper-right corner relative to the same point as anchoredPosition; in
			// Unity it is relative to the upper-right anchor, which matches only when both anchors
			// meet at one point.
			get { var p = anchoredPosition; var s = sizeDelta; return new Vector2(p.x + s.x * (1 - pivot.x), p.y + s.y * (1 - pivot.y)); }
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y); }
		}
		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>A screen point in the rectangle's local space (screen-space canvas: the camera is not used).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			// Always returns true and ignores the rectangle's plane; Unity returns false when the
			// point cannot be projected onto the rectangle.
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}
	}
}
