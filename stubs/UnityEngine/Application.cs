// Stand-in for Unity's UnityEngine.Application on an Android phone, and the RuntimePlatform, SystemLanguage and
// NetworkReachability enums. Files live in the folder named by GAME_DATA_PATH, else ~/.local/share/game-data.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string dataPath;

		public static string persistentDataPath
		{
			get
			{
				string p = dataPath ?? Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static SystemLanguage systemLanguage => FromCulture(CultureInfo.CurrentCulture);
		/// <summary>
		/// version, identifier and platform are fixed values here, whereas Unity reports the built
		/// player's settings and the device it actually runs on.
		/// </summary>
		public static string version => "1.0.13"; // the current save version (services/save/v1_0_13)
		public static string identifier => "com.example.game";
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; private set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>
		/// Only logs the address, unlike Unity, which opens it with the device's default handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

		// Stand-in setters for the host and tests.
		public static void SetPersistentDataPath(string path) => dataPath = path;
		public static void SetInternetReachability(NetworkReachability value) => internetReachability = value;

		static SystemLanguage FromCulture(CultureInfo c) => c.TwoLetterISOLanguageName switch
		{
			"en" => SystemLanguage.English, "fr" => SystemLanguage.French, "de" => SystemLanguage.German, "id" => SystemLanguage.Indonesian,
			"it" => SystemLanguage.Italian, "ja" => SystemLanguage.Japanese, "ko" => SystemLanguage.Korean, "pt" => SystemLanguage.Portuguese,
			"ru" => SystemLanguage.Russian, "es" => SystemLanguage.Spanish, "th" => SystemLanguage.Thai, "tr" => SystemLanguage.Turkish,
			"zh" => c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified,
			_ => SystemLanguage.Unknown
		};
	}

	public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android }
	public enum SystemLanguage { English, French, German, Indonesian, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Thai, Turkish, ChineseSimplified, ChineseTraditional, Unknown }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
}
