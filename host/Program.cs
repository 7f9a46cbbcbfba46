// The host: what Unity and the device do for the game. It registers a builder for every scene the game
// loads, loads the boot scene, drives the frame loop and turns typed commands into the player's touches.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	const float Frame = 1f / 60f;

	public static int Main(string[] args)
	{
		string save = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
		TextReader input = Console.In;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
			else if (args[i] == "--fresh") { if (Directory.Exists(save)) Directory.Delete(save, true); }
			else if (args[i] == "--debug") Debug.SetDebugBuild(true);
			else input = new StreamReader(args[i]);
		}
		Directory.CreateDirectory(save);
		Application.SetPersistentDataPath(save);
		Run(input, Console.Out);
		return Engine.Exceptions.Count == 0 ? 0 : 1;
	}

	/// <summary>Starts the game on its boot scene and plays the commands until the input ends, then quits it.</summary>
	public static void Run(TextReader input, TextWriter output)
	{
		Start();
		Play(input, output);
		Engine.SendApplicationQuit();
		Engine.Step(Frame);
	}

	/// <summary>Loads the boot scene, as the player does when the app is launched.</summary>
	public static void Start()
	{
		Scenes.Register();
		// The sign-in service knows the game's achievements, as set up on it.
		Social.SetAchievementIds(Resources.Load<telvivik.fluffyfall.achievements.Achievements>("Data/Achievements").objectives.SelectMany(o => o.steps).Select(s => s.achievementId));
		UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.Boot);
		Engine.RunFor(0.1f, Frame);
	}

	/// <summary>Plays the commands, one a line, until the input ends or says quit.</summary>
	public static void Play(TextReader input, TextWriter output)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			output.WriteLine("> " + line);
			if (!Command(words, output)) break;
		}
	}

	static string Label(Button b) { return b.transform.parent != null ? b.transform.parent.name + "/" + b.name : b.name; }

	/// <summary>A button's labels, else the texts beside it that belong to no other button.</summary>
	static System.Collections.Generic.IEnumerable<string> Labels(Button b)
	{
		var own = Texts(b.transform);
		return own.Any() ? own : b.transform.parent.Cast<Transform>().Where(t => t != b.transform && t.GetComponentsInChildren<Button>().Length == 0).SelectMany(Texts).Distinct();
	}

	static System.Collections.Generic.IEnumerable<string> Texts(Transform t) { return t.GetComponentsInChildren<Text>().Select(x => x.text).Where(x => !string.IsNullOrEmpty(x)).Distinct(); }

	/// <summary>Shown and touchable: neither it nor a panel above it is scaled to nothing, faded out or lets touches through.</summary>
	internal static bool OnScreen(Component c)
	{
		for (var t = c.transform; t != null; t = t.parent)
		{
			if (t.localScale.x == 0 || t.localScale.y == 0) return false;
			var group = t.GetComponent<CanvasGroup>();
			if (group != null && (group.alpha <= 0 || !group.blocksRaycasts)) return false;
		}
		return true;
	}

	/// <summary>The buttons a player can touch: active, enabled and on screen; while a popup is open, only its own, as its full-screen backdrop takes the other touches.</summary>
	static System.Collections.Generic.List<Button> Touchable()
	{
		var popup = Scenes.OpenPopup();
		return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.enabled && OnScreen(b) && (popup == null || Under(b, popup))).ToList();
	}

	/// <summary>Whether it hangs from the root, or is it.</summary>
	static bool Under(Component c, Transform root)
	{
		for (var t = c.transform; t != null; t = t.parent) if (t == root) return true;
		return false;
	}

	static float Number(string[] words, int index, float fallback) { return words.Length > index ? float.Parse(words[index], System.Globalization.CultureInfo.InvariantCulture) : fallback; }

	static bool Command(string[] words, TextWriter output)
	{
		switch (words[0])
		{
			case "wait": Engine.RunFor(Number(words, 1, 1f), Frame); break;
			case "tap":
				Input.SetMouse(new Vector3(Number(words, 1, Screen.width / 2f), Number(words, 2, Screen.height / 2f), 0), true, (int)Number(words, 3, 1));
				Engine.Step(Frame);
				Input.SetMouse(Input.mousePosition, false);
				Engine.Step(Frame);
				break;
			case "drag":
				{
					var from = new Vector3(Number(words, 1, 0), Number(words, 2, 0), 0);
					var to = new Vector3(Number(words, 3, 0), Number(words, 4, 0), 0);
					int frames = Math.Max(1, (int)(Number(words, 5, 0.5f) / Frame));
					for (int i = 0; i <= frames; i++) { Input.SetMouse(Vector3.Lerp(from, to, i / (float)frames), true); Engine.Step(Frame); }
					Input.SetMouse(to, false);
					Engine.Step(Frame);
					break;
				}
			case "back": Input.SetKeyUp(KeyCode.Escape); Engine.Step(Frame); break;
			case "key":
				if (words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key)) Input.SetKeyDown(key);
				else output.WriteLine("  keys: " + string.Join(", ", Enum.GetNames(typeof(KeyCode))));
				Engine.Step(Frame);
				break;
			case "load": UnityEngine.SceneManagement.SceneManager.LoadScene(string.Join(" ", words.Skip(1)), UnityEngine.SceneManagement.LoadSceneMode.Additive); Engine.Step(Frame); break;
			case "tilt": Input.gyro.SetAttitude(Quaternion.Euler(Number(words, 1, 0), Number(words, 2, 0), Number(words, 3, 0))); Engine.Step(Frame); break;
			case "buttons":
				foreach (var b in Touchable())
					output.WriteLine("  [" + Label(b) + "]" + (b.interactable ? "" : " (off)") + " " + string.Join(" | ", Labels(b)));
				break;
			case "texts":
				foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text) && OnScreen(t)))
					output.WriteLine("  " + t.name + ": " + t.text);
				break;
			case "press":
				{
					var name = string.Join(" ", words.Skip(1));
					var onScreen = Touchable();
					var button = onScreen.FirstOrDefault(b => Label(b) == name) ?? onScreen.FirstOrDefault(b => b.name == name);
					if (button == null) output.WriteLine("  no button " + name + " on screen");
					else if (!button.interactable) output.WriteLine("  " + name + " is off");
					else
					{
						// An exception in a click handler is logged and play goes on, as in Unity.
						try { button.onClick.Invoke(); }
						catch (Exception e) { Debug.LogException(e); }
					}
					Engine.Step(Frame);
					break;
				}
			case "hit": Scenes.Hit(words.Length > 1 ? words[1] : "Obstacle", output); Engine.Step(Frame); break;
			case "pause": Engine.SendApplicationFocus(false); Engine.SendApplicationPause(true); Engine.Step(Frame); break;
			case "resume": Engine.SendApplicationPause(false); Engine.SendApplicationFocus(true); Engine.Step(Frame); break;
			case "state": output.WriteLine("  " + Scenes.Describe()); break;
			case "quit": return false;
			default: output.WriteLine("  commands: wait S, tap X Y [N], drag X1 Y1 X2 Y2 [S], back, key NAME, tilt X Y Z, buttons, texts, press NAME, hit TAG, load NAME, pause, resume, state, quit"); break;
		}
		return true;
	}
}
