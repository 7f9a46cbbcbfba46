/*
 * Stateless extension helpers for Unity types: picking or cycling list items, destroying or
 * pose-copying transform trees, returning struct copies with one color or vector component
 * replaced, scheduling callbacks as coroutines on a given MonoBehaviour, and setting a layer
 * across a GameObject tree.
 */
using System;
using System.Collections;
using UnityEngine;

namespace quarefen.core
{
	using Random = UnityEngine.Random;
	using Object = UnityEngine.Object;

	public static class Extensions
	{
		#region List Extensions

		/// <summary>
		/// Random.Range with int arguments excludes its maximum, so the index runs from 0 to Count
		/// - 1.
		/// </summary>
		public static T GetRandom<T>(this System.Collections.Generic.List<T> list)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			return list[Random.Range(0, list.Count)];
		}

		public static T GetNextCircular<T>(this System.Collections.Generic.List<T> list, T item)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			// An absent item has IndexOf -1 and so yields the first element; for the item at index
			// 2 of three, (2 + 1) % 3 = 0 wraps to the front.
			return list[(list.IndexOf(item) + 1) % list.Count];
		}

		/// <summary>
		/// On a List&lt;int&gt;, an int argument binds to this overload, as C# prefers the
		/// non-generic parameter type.
		/// </summary>
		public static T GetNextCircular<T>(this System.Collections.Generic.List<T> list, int previous)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			// previous must be at least -1; -2 gives -1 % Count = -1, which is not a valid index.
			return list[(previous + 1) % list.Count];
		}
		#endregion

		#region Transform Extensions

		public static void DestroyAllChildren(this Transform t)
		{
			// Only direct children are visited; Object.Destroy defers removal to the end of the
			// frame, so the children stay in place while the loop runs.
			foreach (Transform child in t)
			{
				if (child == t) // Avoid destroying self
				{
					continue;
				}
				Object.Destroy(child.gameObject);
			}
		}

		/// <summary>
		/// Copies the childs also, makes drag easy!
		/// </summary>
		/// <param name="t"></param>
		/// <param name="source"></param>
		public static void CopyFromRecursive(this Transform t, Transform source)
		{
			if (!t || !source)
			{
				return;
			}

			// World position and rotation are copied, but scale is not.
			t.transform.position = source.transform.position;
			t.transform.rotation = source.transform.rotation;

			// Children are paired by index, so counts must match at every level; on a mismatch
			// this node keeps its copied position and rotation, but none of its descendants are
			// updated.
			if (source.childCount != t.childCount)
			{
				Kilogger.Warn("TRANSFORM :: CANNOT COPY CHILDS OF " + source.gameObject.name + ", TO " + t.gameObject.name);
				return;
			}

			for (int i = 0; i < source.childCount; ++i)
			{
				CopyFromRecursive(t.GetChild(i), source.GetChild(i));
			}
		}
		#endregion

		#region Color Extensions
		public static Color CopySetR(this Color c, float r)
		{
			// Color is a struct passed by value, so Color.white.CopySetA(0.5f) returns (1, 1, 1,
			// 0.5) and the caller's color is unchanged.
			c.r = r;
			return c;
		}

		public static Color CopySetG(this Color c, float g)
		{
			c.g = g;
			return c;
		}

		public static Color CopySetB(this Color c, float b)
		{
			c.b = b;
			return c;
		}

		public static Color CopySetA(this Color c, float a)
		{
			c.a = a;
			return c;
		}

		#endregion

		#region Vector Extensions

		public static Vector2 CopySetX(this Vector2 v, float x)
		{
			v.x = x;
			return v;
		}

		public static Vector2 CopySetY(this Vector2 v, float y)
		{
			v.y = y;
			return v;
		}

		public static Vector3 CopySetX(this Vector3 v, float x)
		{
			v.x = x;
			return v;
		}

		public static Vector3 CopySetY(this Vector3 v, float y)
		{
			v.y = y;
			return v;
		}

		public static Vector3 CopySetZ(this Vector3 v, float z)
		{
			v.z = z;
			return v;
		}

		#endregion

		#region MonoBehaviour Extensions

		/// <summary>
		/// Delayed scaled Invoke
		/// </summary>
		/// <param name="mbh"></param>
		/// <param name="callback"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		public static Coroutine DelayInvoke(this MonoBehaviour mbh, Action callback, float delay)
		{
			// WaitForSeconds follows Time.timeScale, so at a scale of 0 the callback keeps
			// waiting; Unity also drops it if mbh is deactivated or destroyed first.
			return mbh.StartCoroutine(DelayInvokeCoroutine(callback, delay));
		}

		static IEnumerator DelayInvokeCoroutine(Action callback, float delay)
		{
			yield return new WaitForSeconds(delay);
			callback?.Invoke();
		}

		/// <summary>
		/// Delayed unscaled Invoke
		/// </summary>
		/// <param name="mbh"></param>
		/// <param name="callback"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		public static Coroutine DelayInvokeUnscaled(this MonoBehaviour mbh, Action callback, float delay)
		{
			return mbh.StartCoroutine(DelayInvokeUnscaledCoroutine(callback, delay));
		}

		static IEnumerator DelayInvokeUnscaledCoroutine(Action callback, float delay)
		{
			yield return new WaitForSecondsRealtime(delay);
			callback?.Invoke();
		}

		/// <summary>
		/// Delayed invoke by frames
		/// </summary>
		/// <param name="mbh"></param>
		/// <param name="callback"></param>
		/// <param name="frames"></param>
		/// <returns></returns>
		public static Coroutine DelayInvokeFrames(this MonoBehaviour mbh, Action callback, int frames)
		{
			return mbh.StartCoroutine(DelayInvokeFramesCoroutine(callback, frames));
		}

		public static Coroutine DelayInvokeFrame(this MonoBehaviour mbh, Action callback)
		{
			return mbh.StartCoroutine(DelayInvokeFramesCoroutine(callback, 1));
		}

		public static Coroutine DelayInvokeTwoFrames(this MonoBehaviour mbh, Action callback)
		{
			return mbh.StartCoroutine(DelayInvokeFramesCoroutine(callback, 2));
		}
		static IEnumerator DelayInvokeFramesCoroutine(Action callback, int frames)
		{
			// Each null yield waits one frame; for frames of 0 or less, the callback runs inside
			// StartCoroutine before it returns.
			for (int i = 0; i < frames; ++i)
			{
				yield return null;
			}
			callback?.Invoke();
		}

		/// <summary>
		/// Wait for coroutine complete some blocking process
		/// </summary>
		/// <param name="mbh"></param>
		/// <param name="unblocked"></param>
		/// <param name="callback"></param>
		public static void WaitUntil(this MonoBehaviour mbh, Func<bool> unblocked, Action callback)
		{
			// unblocked is checked once per frame, starting immediately; no Coroutine is returned,
			// so the wait ends only when it turns true or mbh stops its coroutines.
			mbh.StartCoroutine(WaitUntilCoroutine(unblocked, callback));
		}

		static IEnumerator WaitUntilCoroutine(Func<bool> unblocked, Action callback)
		{
			while(!unblocked())
			{
				yield return null;
			}
			callback?.Invoke();
		}
		#endregion

		#region GameObject Extension

		public static void SetLayerRecursive(this GameObject go, string layerName)
		{
			if (!go)
			{
				return;
			}

			go.layer = LayerMask.NameToLayer(layerName);
			foreach (Transform child in go.transform)
			{
				if (child == go.transform)
				{
					// Layers any childs other than that of itself
					continue;
				}
				SetLayerRecursive(child.gameObject, layerName);
			}
		}
		#endregion
	}
}
