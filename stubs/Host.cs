// The host's side of the engine stand-in, for the example and the tests only: what Unity's player
// would do (scenes and assets from disk, the screen, input, frames) as calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static partial class Host
	{
		internal static readonly List<Exception> s_exceptions = new List<Exception>();

		/// <summary>
		/// Every Debug.Log, scene load, link, quit and stand-in service event, as a line.
		/// </summary>
		public static event Action<string> Printed;

		public static IReadOnlyList<Exception> Exceptions { get { return s_exceptions; } }

		internal static void Report(string line)
		{
			Printed?.Invoke(line);
		}

		public static void RegisterScene(string name, Action builder)
		{
			Engine.s_scenes[name] = builder;
		}

		/// <summary>
		/// Builds an asset (a prefab, when a GameObject) that is not in the scene and gets no
		/// messages, and registers it for Resources.Load under its name.
		/// </summary>
		public static T RegisterAsset<T>(string name, Func<T> build) where T : Object
		{
			Engine.s_assetMode = true;
			T asset;
			try
			{
				asset = build();
			}
			finally
			{
				Engine.s_assetMode = false;
			}
			asset.name = name;
			Engine.s_assets[name] = asset;
			return asset;
		}

		public static void LoadScene(string name)
		{
			Engine.LoadScene(name);
		}

		public static void SetScreen(int width, int height)
		{
			SetScreen(width, height, new Rect(0, 0, width, height));
		}

		public static void SetScreen(int width, int height, Rect safeArea)
		{
			Screen.width = width;
			Screen.height = height;
			Screen.safeArea = safeArea;
		}

		public static void SetDpi(float dpi)
		{
			Screen.dpi = dpi;
		}

		public static void SetDataPath(string path)
		{
			Application.persistentDataPath = path;
		}

		public static void SetSeed(int seed)
		{
			Random.InitState(seed);
		}

		public static void KeyDown(KeyCode key)
		{
			Input.s_held.Add(key);
		}

		public static void KeyUp(KeyCode key)
		{
			Input.s_held.Remove(key);
			Input.s_up.Add(key);
		}

		public static void MouseDown(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.s_mouseHeld = true;
		}

		public static void MouseMove(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0);
		}

		public static void MouseUp()
		{
			Input.s_mouseHeld = false;
		}

		static void SendPointer<T>(GameObject target, Action<T, PointerEventData> send)
		{
			PointerEventData data = new PointerEventData { pointerId = -1 };
			foreach (T handler in target.GetComponents<T>())
			{
				Engine.Call((Component)(object)handler, () => { send(handler, data); return true; });
			}
		}

		public static void PointerDown(GameObject target)
		{
			SendPointer<IPointerDownHandler>(target, (h, d) => h.OnPointerDown(d));
		}

		public static void PointerUp(GameObject target)
		{
			SendPointer<IPointerUpHandler>(target, (h, d) => h.OnPointerUp(d));
		}

		public static void PointerClick(GameObject target)
		{
			SendPointer<IPointerClickHandler>(target, (h, d) => h.OnPointerClick(d));
		}

		/// <summary>
		/// One frame of the given length: fixed steps with physics, Update, coroutines, destroys.
		/// </summary>
		public static void Step(float seconds)
		{
			Engine.Frame(seconds);
		}

		public static void Pause(bool paused)
		{
			Engine.SendAll("OnApplicationPause", paused);
		}

		public static bool HasQuit { get { return Application.s_quit; } }

		/// <summary>
		/// A fresh player, for a test: no scene, assets, input, saved preferences or service
		/// records, time running at scale 1.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject o in Engine.s_objects.ToArray())
			{
				Object.Destroy(o);
			}
			Engine.ProcessDestroys();
			Engine.s_coroutines.Clear();
			Engine.s_nextFrame.Clear();
			Engine.s_assets.Clear();
			Engine.s_scenes.Clear();
			Engine.s_pendingScene = null;
			Input.s_held.Clear();
			Input.EndFrame();
			Input.s_mouseHeld = false;
			Time.timeScale = 1.0f;
			Time.s_fixedAccumulator = 0.0f;
			Time.s_time = 0.0f;
			Screen.dpi = 400.0f;
			PlayerPrefs.s_strings.Clear();
			Application.s_quit = false;
			s_exceptions.Clear();
			ResetServices();
		}

		/// <summary>
		/// The live components of a type in the scene, in creation order.
		/// </summary>
		public static List<T> Live<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in Engine.s_components.ToArray())
			{
				if (c is T t && !c.m_destroyed)
				{
					list.Add(t);
				}
			}
			return list;
		}
	}
}
