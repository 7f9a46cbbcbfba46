// Stand-in for Unity's UnityEngine.PlayerPrefs: int preferences kept in memory and written by Save() to
// playerprefs.json in Application.persistentDataPath; read again whenever that folder changes.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, int> prefs;

		static Dictionary<string, int> Prefs
		{
			get
			{
				string f = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (f != file) { file = f; prefs = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(f)) : new Dictionary<string, int>(); }
				return prefs;
			}
		}

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static void Save() { var p = Prefs; File.WriteAllText(file, JsonSerializer.Serialize(p)); }
	}
}
