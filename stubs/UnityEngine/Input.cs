// Stand-in for Unity's UnityEngine.Input, Gyroscope and KeyCode. The host feeds the input through the
// stand-in setters below; the "this frame" states (button/key down and up) last until Input.EndFrame().
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static bool held, pressed;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		public static bool GetMouseButton(int button) => button == 0 && held;
		public static bool GetMouseButtonDown(int button) => button == 0 && pressed;
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
		public static int touchCount { get; private set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Gyroscope gyro { get; } = new Gyroscope();

		// Stand-in setters for the host. SetMouse moves the pointer and holds/releases the left button, with the fingers touching.
		public static void SetMouse(Vector3 position, bool down, int fingers = 1) { mousePosition = position; pressed |= down && !held; held = down; touchCount = down ? fingers : 0; }
		public static void SetKeyDown(KeyCode key) => keysDown.Add(key);
		public static void SetKeyUp(KeyCode key) => keysUp.Add(key);
		public static void EndFrame() { pressed = false; keysDown.Clear(); keysUp.Clear(); }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; private set; } = Quaternion.identity;
		public void SetAttitude(Quaternion value) => attitude = value; // stand-in setter
	}

	public enum KeyCode { Space, Escape }
}
