// Plain stand-in for Unity's Time, Input, Screen, Application, QualitySettings, PlayerPrefs and
// Debug: values the host sets, read the way the game's scripts read them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static float s_unscaledDeltaTime;
		internal static float s_fixedAccumulator;
		internal static bool s_inFixedStep;
		internal static float s_time;

		/// <summary>
		/// The frame's scaled time, 0 while timeScale is 0; inside a fixed step, the fixed step.
		/// </summary>
		public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_unscaledDeltaTime * timeScale; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1.0f;
		public static float time { get { return s_time; } }
	}

	public enum KeyCode
	{
		None,
		A,
		D,
		Escape,
		UpArrow,
		DownArrow,
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		internal static bool s_mouseHeld;

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		/// <summary>
		/// Only the left button (0) is tracked in this stub, so any other button gives false,
		/// unlike Unity, which also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeld; }
		public static Vector3 mousePosition { get; internal set; }
		// The host has a mouse and no touch screen.
		public static int touchCount { get { return 0; } }

		internal static void EndFrame()
		{
			s_up.Clear();
		}
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1080;
		public static int height { get; internal set; } = 1920;
		public static float dpi { get; internal set; } = 400.0f;
		public static Rect safeArea { get; internal set; } = new Rect(0, 0, 1080, 1920);
	}

	public static class Application
	{
		internal static bool s_quit;

		public static string persistentDataPath { get; internal set; } = "save";
		public static string identifier { get { return "com.example.program"; } }

		public static void OpenURL(string url)
		{
			Host.Report("OpenURL " + url);
		}

		public static void Quit()
		{
			s_quit = true;
			Host.Report("Application quit");
		}
	}

	public static class QualitySettings
	{
		static int s_level = 5;

		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }

		public static void SetQualityLevel(int index)
		{
			s_level = index;
		}

		public static int GetQualityLevel()
		{
			return s_level;
		}
	}

	/// <summary>
	/// Strings kept in memory for the life of the process.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();

		public static string GetString(string key) { return GetString(key, string.Empty); }

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return s_strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) { s_strings[key] = value; }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Host.Report(message == null ? "Null" : message.ToString());
		}

		/// <summary>
		/// This stub draws nothing, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}
}
