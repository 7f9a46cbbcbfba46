// Stand-in for Unity's Animator, AnimatorStateInfo and StateMachineBehaviour. The Animator keeps the
// bools and triggers the game sets (a trigger reads as a true bool until reset) and plays nothing; the host
// says when a state enters or exits (EnterState/ExitState), which calls the behaviours attached to it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly List<KeyValuePair<string, StateMachineBehaviour>> behaviours = new List<KeyValuePair<string, StateMachineBehaviour>>();

		public static int StringToHash(string name) { int h = 17; foreach (char c in name) h = h * 31 + c; return h; }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetBool(int id, bool value) { bools[id] = value; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { return bools.TryGetValue(id, out var v) && v; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { bools[id] = true; }
		public void ResetTrigger(int id) { bools[id] = false; }
		public void SetFloat(string name, float value) { }

		/// <summary>Stand-in: attaches a behaviour to the state named (to every state when null).</summary>
		public void AddBehaviour(StateMachineBehaviour behaviour, string state = null) { behaviours.Add(new KeyValuePair<string, StateMachineBehaviour>(state, behaviour)); }
		/// <summary>Stand-in: the state starts playing; calls OnStateEnter on its behaviours.</summary>
		public void EnterState(string name) { foreach (var b in For(name)) b.OnStateEnter(this, new AnimatorStateInfo(), 0); }
		/// <summary>Stand-in: the state stops playing; calls OnStateExit on its behaviours.</summary>
		public void ExitState(string name) { foreach (var b in For(name)) b.OnStateExit(this, new AnimatorStateInfo(), 0); }
		List<StateMachineBehaviour> For(string name) { return behaviours.FindAll(p => p.Key == null || p.Key == name).ConvertAll(p => p.Value); }
	}

	public struct AnimatorStateInfo { }

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
