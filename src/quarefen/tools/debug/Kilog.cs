global using Kilogger = quarefen.tools.debug.Kilog;

namespace quarefen.tools.debug
{
	/// <summary>
	/// The game's logger: level-tagged messages handed on to the engine's console.
	/// </summary>
	public static class Kilog
	{
		public static void Debug(object message)
		{
			UnityEngine.Debug.Log("[DEBUG] " + message);
		}

		public static void Info(object message)
		{
			UnityEngine.Debug.Log("[INFO] " + message);
		}

		public static void Warn(object message)
		{
			UnityEngine.Debug.LogWarning("[WARN] " + message);
		}

		public static void Error(object message)
		{
			UnityEngine.Debug.LogError("[ERROR] " + message);
		}
	}
}
