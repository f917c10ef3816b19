// The example host's player: starts the game from the first scene, feeds it the input script frame
// by frame and prints what the screen shows.
//
// dotnet run --project example -- [--data DIR] [--seed N] [--fps N] [--screen WxH] [--signin-fails]
//                                  [--seconds N] [input-file]
// Input lines are "<seconds> <command>": tap X Y, hold KEY S, key KEY, drag X1 Y1 X2 Y2 S, click NAME,
// screen W H, pause, resume. Pixels count from the bottom left. "#" starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Runner
{
	public static int Main(string[] args)
	{
		try
		{
			return Run(args, Console.In, Console.Out);
		}
		catch (ArgumentException e)
		{
			Console.Error.WriteLine(e.Message);
			return 2;
		}
	}

	class Command
	{
		public float time;
		public string[] words;
	}

	class Shown
	{
		public string printed;
		public float printedAt = -10.0f;
	}

	static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Runs the game with the options and input script, writing the screen's lines to output.
	/// </summary>
	public static int Run(string[] args, TextReader stdin, TextWriter output)
	{
		string data = "save";
		int nSeed = 1;
		int nFps = 60;
		int nWidth = 1080;
		int nHeight = 1920;
		float fSeconds = -1.0f;
		string inputFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--data": data = args[++i]; break;
				case "--seed": nSeed = int.Parse(args[++i]); break;
				case "--fps": nFps = int.Parse(args[++i]); break;
				case "--screen":
					string[] size = args[++i].Split('x');
					nWidth = int.Parse(size[0]);
					nHeight = int.Parse(size[1]);
					break;
				case "--signin-fails": Host.SignInFails = true; break;
				case "--seconds": fSeconds = Number(args[++i]); break;
				default:
					if (args[i].StartsWith("--"))
					{
						throw new ArgumentException("unknown option " + args[i]);
					}
					inputFile = args[i];
					break;
			}
		}

		List<Command> commands = new List<Command>();
		TextReader input = inputFile == null ? stdin : new StreamReader(inputFile);
		string line;
		while ((line = input.ReadLine()) != null)
		{
			int hash = line.IndexOf('#');
			string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length >= 2)
			{
				commands.Add(new Command { time = Number(words[0]), words = words[1..] });
			}
		}
		commands.Sort((a, b) => a.time.CompareTo(b.time));
		if (fSeconds < 0.0f)
		{
			fSeconds = (commands.Count > 0 ? commands[commands.Count - 1].time : 0.0f) + 1.0f;
		}

		float fTime = 0.0f;
		Host.Printed += Print;
		void Print(string text)
		{
			output.WriteLine(string.Format(CultureInfo.InvariantCulture, "[{0:F2}] {1}", fTime, text.Replace("\n", " / ")));
		}

		Directory.CreateDirectory(data);
		Host.SetDataPath(data);
		Host.SetSeed(nSeed);
		Host.SetScreen(nWidth, nHeight);
		Scenes.Register();
		Host.LoadScene("Startup");

		float dt = 1.0f / nFps;
		int nNext = 0;
		List<(float end, Action step, Action done)> running = new List<(float, Action, Action)>();
		Dictionary<Component, Shown> shown = new Dictionary<Component, Shown>();
		float fNextStatus = 5.0f;
		try
		{
			while (fTime <= fSeconds && !Host.HasQuit)
			{
				while (nNext < commands.Count && commands[nNext].time <= fTime)
				{
					Start(commands[nNext++], fTime, dt, running, Print);
				}
				foreach (var action in running.ToArray())
				{
					if (fTime >= action.end)
					{
						action.done();
						running.Remove(action);
					}
					else
					{
						action.step?.Invoke();
					}
				}
				Host.Step(dt);
				fTime += dt;
				ShowTexts(shown, fTime, Print, false);
				if (fTime >= fNextStatus)
				{
					fNextStatus += 5.0f;
					Status(Print);
				}
			}
			ShowTexts(shown, fTime, Print, true);
		}
		finally
		{
			Host.Printed -= Print;
		}
		return 0;
	}

	static void Start(Command command, float fNow, float dt, List<(float, Action, Action)> running, Action<string> print)
	{
		string[] w = command.words;
		switch (w[0])
		{
			case "tap":
				Host.MouseDown(Number(w[1]), Number(w[2]));
				running.Add((fNow + 0.1f, null, Host.MouseUp));
				break;
			case "hold":
				KeyCode held = Enum.Parse<KeyCode>(w[1], true);
				Host.KeyDown(held);
				running.Add((fNow + Number(w[2]), null, () => Host.KeyUp(held)));
				break;
			case "key":
				KeyCode pressed = Enum.Parse<KeyCode>(w[1], true);
				Host.KeyDown(pressed);
				running.Add((fNow + dt * 0.5f, null, () => Host.KeyUp(pressed)));
				break;
			case "drag":
				Vector3 from = new Vector3(Number(w[1]), Number(w[2]), 0);
				Vector3 to = new Vector3(Number(w[3]), Number(w[4]), 0);
				float fLength = Mathf.Max(Number(w[5]), dt);
				float fElapsed = 0.0f;
				Host.MouseDown(from.x, from.y);
				running.Add((fNow + fLength, () =>
				{
					fElapsed += dt;
					Vector3 at = Vector3.Lerp(from, to, fElapsed / fLength);
					Host.MouseMove(at.x, at.y);
				}, () =>
				{
					Host.MouseMove(to.x, to.y);
					Host.MouseUp();
				}));
				break;
			case "click":
				GameObject target = FindUi(w[1]);
				if (target == null)
				{
					print("click: nothing named " + w[1]);
					break;
				}
				Host.PointerDown(target);
				Host.PointerUp(target);
				Host.PointerClick(target);
				break;
			case "screen":
				Host.SetScreen(int.Parse(w[1]), int.Parse(w[2]));
				break;
			case "pause":
				Host.Pause(true);
				break;
			case "resume":
				Host.Pause(false);
				break;
			default:
				print("unknown command " + w[0]);
				break;
		}
	}

	/// <summary>
	/// The active UI object named NAME, else the first whose name or RawImage texture starts with
	/// it.
	/// </summary>
	public static GameObject FindUi(string name)
	{
		GameObject found = null;
		foreach (IEventSystemHandler handler in Host.Live<IEventSystemHandler>())
		{
			GameObject o = ((Component)handler).gameObject;
			if (!o.activeInHierarchy)
			{
				continue;
			}
			if (o.name == name)
			{
				return o;
			}
			RawImage image = o.GetComponent<RawImage>();
			if (found == null && (o.name.StartsWith(name) || (image != null && image.texture != null && image.texture.name.StartsWith(name))))
			{
				found = o;
			}
		}
		return found;
	}

	static void ShowTexts(Dictionary<Component, Shown> shown, float fNow, Action<string> print, bool bFlush)
	{
		foreach (Text text in Host.Live<Text>())
		{
			Show(shown, text, text.enabled && text.gameObject.activeInHierarchy ? text.text : null, fNow, print, bFlush);
		}
		foreach (TextMesh mesh in Host.Live<TextMesh>())
		{
			Show(shown, mesh, mesh.gameObject.activeInHierarchy ? mesh.text : null, fNow, print, bFlush);
		}
	}

	// A changed, visible, non-empty text prints at most once a second, with its latest value.
	static void Show(Dictionary<Component, Shown> shown, Component text, string value, float fNow, Action<string> print, bool bFlush)
	{
		Shown state;
		if (!shown.TryGetValue(text, out state))
		{
			state = new Shown();
			shown[text] = state;
		}
		if (string.IsNullOrEmpty(value))
		{
			state.printed = null;
			return;
		}
		if (value != state.printed && (bFlush || fNow - state.printedAt >= 1.0f))
		{
			state.printed = value;
			state.printedAt = fNow;
			print(text.name + ": " + value);
		}
	}

	static void Status(Action<string> print)
	{
		Game game = Game.GetInstance();
		if (game == null || game.GetPlayer() == null)
		{
			return;
		}
		Player player = game.GetPlayer();
		print(string.Format(CultureInfo.InvariantCulture, "status: {0} {1}{2}, score {3}, hi-score {4}", player.GetVehicleName(), player.GetState(), player.IsExploded() ? " (exploded)" : string.Empty, (int)player.GetScore(), Game.GetUserData().GetHiScore()));
	}
}
