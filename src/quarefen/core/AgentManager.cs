using UnityEngine;

namespace quarefen.core
{
	/// <summary>
	/// The object services run their coroutines on, and pass where a MonoBehaviour is expected.
	/// </summary>
	public class Agent : MonoBehaviour
	{
	}

	public static class AgentManager
	{
		static Agent agent;

		/// <summary>
		/// One agent for the whole run: created on the first call and kept across scene loads.
		/// </summary>
		public static Agent GetAgent()
		{
			if (!agent)
			{
				var go = new GameObject("Agent");
				Object.DontDestroyOnLoad(go);
				agent = go.AddComponent<Agent>();
			}
			return agent;
		}
	}
}
