// Stand-in for Unity's UnityEngine.Screen on a portrait phone (1080x1920 unless SetResolution changes it),
// and the ScreenOrientation enum. The safe area is the whole screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public enum ScreenOrientation { Portrait, LandscapeLeft, AutoRotation }
}
