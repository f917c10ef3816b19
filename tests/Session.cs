using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the game as the example host starts it: a fresh player, its own data folder and
/// seed, the example's scenes, frames stepped with input.
/// </summary>
public sealed class Session : IDisposable
{
	public const float k_fFrame = 1.0f / 60.0f;

	public readonly List<string> Lines = new List<string>();
	public readonly string DataPath;

	public Session(int nSeed = 1, string dataPath = null, bool bSignInFails = false)
	{
		Host.Reset();
		FreshStatics();
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		Host.SetDataPath(DataPath);
		Host.SetSeed(nSeed);
		Host.SetScreen(1080, 1920);
		Host.SignInFails = bSignInFails;
		Host.Printed += Lines.Add;
		Scenes.Register();
		Host.LoadScene("Startup");
	}

	static List<(FieldInfo field, object value)> s_statics;

	/// <summary>
	/// A fresh process: every static of the game's classes back to the value it started with.
	/// </summary>
	static void FreshStatics()
	{
		if (s_statics == null)
		{
			s_statics = new List<(FieldInfo, object)>();
			foreach (Type type in typeof(Game).Assembly.GetTypes())
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!field.IsLiteral && !field.IsInitOnly)
					{
						s_statics.Add((field, Copy(field.GetValue(null))));
					}
				}
			}
		}
		foreach ((FieldInfo field, object value) in s_statics)
		{
			field.SetValue(null, Copy(value));
		}
	}

	// A deep copy of the game's own data; engine objects and strings are shared.
	static object Copy(object value)
	{
		if (value == null || value is string || value is UnityEngine.Object || value.GetType().IsPrimitive || value.GetType().IsEnum)
		{
			return value;
		}
		if (value is Array array)
		{
			Array copy = (Array)array.Clone();
			for (int i = 0; i < copy.Length; i++)
			{
				copy.SetValue(Copy(array.GetValue(i)), i);
			}
			return copy;
		}
		if (value is System.Collections.IList list && value.GetType().IsGenericType)
		{
			System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
			foreach (object item in list)
			{
				copy.Add(Copy(item));
			}
			return copy;
		}
		if (value.GetType().Assembly != typeof(Game).Assembly)
		{
			return value;
		}
		object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
		foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			field.SetValue(clone, Copy(field.GetValue(value)));
		}
		return clone;
	}

	public Game Game { get { return Game.GetInstance(); } }
	public Player Player { get { return Game.GetInstance().GetPlayer(); } }
	public string SaveFile { get { return Path.Combine(DataPath, "sd.bin"); } }

	public void Run(float fSeconds)
	{
		for (float t = 0.0f; t < fSeconds; t += k_fFrame)
		{
			Host.Step(k_fFrame);
		}
	}

	/// <summary>
	/// Runs until the condition holds, failing after the given seconds.
	/// </summary>
	public void RunUntil(Func<bool> condition, float fSeconds, string what)
	{
		for (float t = 0.0f; t < fSeconds; t += k_fFrame)
		{
			if (condition())
			{
				return;
			}
			Host.Step(k_fFrame);
		}
		Assert.Fail("not within " + fSeconds + " s: " + what);
	}

	/// <summary>
	/// Starts the game and runs the fly-in to its end.
	/// </summary>
	public Session FlyIn()
	{
		RunUntil(() => Game != null && Game.GetGameCamera().GetMode() == GameCamera.Mode.Game, 6.0f, "fly-in");
		Run(0.1f);
		return this;
	}

	public void Tap(float x, float y)
	{
		Run(0.1f);
		Host.MouseDown(x, y);
		Run(0.1f);
		Host.MouseUp();
		Run(0.1f);
	}

	public void Hold(KeyCode key, float fSeconds)
	{
		Host.KeyDown(key);
		Run(fSeconds);
		Host.KeyUp(key);
		Run(k_fFrame);
	}

	public void Click(string name)
	{
		GameObject target = Runner.FindUi(name);
		Assert.True(target != null, "no UI object " + name);
		Host.PointerDown(target);
		Host.PointerUp(target);
		Host.PointerClick(target);
	}

	/// <summary>
	/// Taps just below the screen's centre, which looks onto the ground, and runs until the run
	/// has started.
	/// </summary>
	public void PlaceVehicle()
	{
		Tap(540, 900);
		RunUntil(() => Player.GetState() == Player.State.Running, 1.0f, "run start");
	}

	/// <summary>
	/// Runs the fly-in and closes the control tips it shows.
	/// </summary>
	public Session Ready()
	{
		FlyIn();
		Click("Other");
		return this;
	}

	/// <summary>
	/// Ready, then the vehicle placed and running.
	/// </summary>
	public Session Drive()
	{
		Ready();
		PlaceVehicle();
		return this;
	}

	/// <summary>
	/// The world's own pooled instance of an object, on the hazard layer, set on the ground straight
	/// ahead of the vehicle.
	/// </summary>
	public GameObject ObstacleAhead(int nWorldInfoId, float fDistance)
	{
		GameObject obstacle = Game.GetWorld().GetObjectInstance(nWorldInfoId);
		obstacle.layer = Game.knLayerObjects;
		Vector3 position = Player.GetPosition();
		Vector3 up = new Vector3(0, position.y, position.z).normalized;
		Vector3 forward = Vector3.Cross(Vector3.right, up);
		Assert.True(Physics.Raycast(position + forward * fDistance + up * 2.0f, -up, out RaycastHit ground, 10.0f, Game.knLayerTerrainMask));
		obstacle.transform.position = ground.point;
		obstacle.transform.rotation = Quaternion.LookRotation(forward, up);
		return obstacle;
	}

	/// <summary>
	/// Puts a rock ahead of the running vehicle and runs until it crashes into it.
	/// </summary>
	public void CrashAhead()
	{
		ObstacleAhead(0, 1.5f);
		RunUntil(() => Player.GetState() == Player.State.Crashed, 3.0f, "crash");
	}

	public T Find<T>(string name) where T : Component
	{
		return Host.Live<T>().Find(c => c.name == name);
	}

	// What the game shows of its message box: the panel.
	public bool MessageShown()
	{
		return Find<UnityEngine.UI.RawImage>("MessagePanel").gameObject.activeSelf;
	}

	public void Dispose()
	{
		Host.Printed -= Lines.Add;
		Assert.Empty(Host.Exceptions);
	}
}
