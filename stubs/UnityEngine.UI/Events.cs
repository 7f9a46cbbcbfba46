// Stand-in for Unity's UnityEngine.Events: UnityAction and UnityEvent (runtime listeners only).
// Invoke calls the listeners present when it starts, in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
		internal readonly List<UnityAction> calls = new List<UnityAction>();
		public void RemoveAllListeners() { calls.Clear(); }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (var call in calls.ToArray()) call(); }
	}
}
