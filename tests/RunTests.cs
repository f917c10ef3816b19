using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Start-up and fly-in, placing the vehicle and driving a run, crash and game over.
public class RunTests
{
	[Fact]
	public void StartUpFliesInAndAsksToPlaceTheVehicle()
	{
		// With this seed the first world picked has no store id, so it is picked again.
		using Session session = new Session(7);
		session.Run(0.1f);
		Assert.Contains("Scene loaded: game", session.Lines);
		Assert.Contains("Unity IAP: initialised, 3 products", session.Lines);
		Assert.False(string.IsNullOrEmpty(session.Game.GetWorld().GetWorldInfo().GetIAP()));
		Assert.NotNull(session.Player);
		Assert.True(session.Game.m_musicSource.isPlaying);
		Assert.Equal(GameCamera.Mode.FlyIn, session.Game.GetGameCamera().GetMode());
		Assert.False(session.Find<Text>("Continue").gameObject.activeInHierarchy);

		session.FlyIn();
		Assert.InRange(Time.time, 3.0f, 3.4f);
		Assert.True(Host.PlayGamesActive);
		Assert.True(Host.SignedIn);
		Assert.Equal("Control Tips", session.Find<Text>("MessageTitle").text);
		Assert.True(session.Find<Text>("Continue").gameObject.activeInHierarchy);
		Assert.Equal("TAP TO PLACE VEHICLE", session.Find<Text>("Continue").text);
		Assert.True(File.Exists(session.SaveFile));
	}

	[Fact]
	public async Task StartUpWithAWorldWithoutAStoreIdListedFirstStillStarts()
	{
		// The world without a store id listed first; with this seed the first five picks land on it.
		using Session session = new Session(19);
		MethodInfo build = typeof(Scenes).GetMethod("BuildGame", BindingFlags.NonPublic | BindingFlags.Static);
		Host.RegisterScene("game", () =>
		{
			build.Invoke(null, null);
			List<WorldInfo> worlds = Host.Live<WorldInfo>();
			Scenes.Set(Host.Live<Game>()[0], "m_worldInfoList", new[] { worlds[2], worlds[1], worlds[0] });
		});
		Task start = Task.Run(() => session.Run(0.1f));
		Assert.True(await Task.WhenAny(start, Task.Delay(10000)) == start, "start-up ends");
		Assert.Equal("Water", session.Game.GetWorld().GetWorldInfo().GetName());
	}

	[Fact]
	public void ControlTipsShowOnlyUntilSaved()
	{
		string data;
		using (Session first = new Session(2))
		{
			data = first.DataPath;
			first.FlyIn();
			Assert.True(first.MessageShown());
		}
		using Session second = new Session(2, data);
		second.FlyIn();
		Assert.False(second.MessageShown());
	}

	[Fact]
	public void TapPlacesTheVehicleAndTheRunScoresWhileSteering()
	{
		using Session session = new Session(4);
		session.Ready();
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(540, 900, 0));
		Assert.True(Physics.Raycast(ray, out RaycastHit ground, 1000.0f, Game.knLayerTerrainMask));
		session.PlaceVehicle();
		session.Run(0.3f);
		Assert.InRange((session.Player.GetPosition() - ground.point).magnitude, 0.0f, 1.5f);
		Assert.Contains("Everyplay: recording started", session.Lines);
		Assert.False(GameOverHud.GetInstance().gameObject.activeSelf);

		session.Run(2.0f);
		Text score = session.Find<Text>("Score");
		Assert.True(score.enabled);
		int nScore = int.Parse(score.text);
		float x = session.Player.GetPosition().x;
		session.Hold(KeyCode.A, 1.0f);
		Assert.True(session.Player.GetPosition().x < x - 0.1f, "steered left");
		x = session.Player.GetPosition().x;
		session.Hold(KeyCode.D, 1.5f);
		Assert.True(session.Player.GetPosition().x > x + 0.1f, "steered right");
		Assert.Equal(Player.State.Running, session.Player.GetState());
		Assert.True(int.Parse(score.text) > nScore);
		Vector3 position = session.Player.GetPosition();
		Assert.InRange(new Vector3(0, position.y, position.z).magnitude, Scenes.k_fWorldRadius - 0.5f, Scenes.k_fWorldRadius + 1.0f);
	}

	// How far the vehicle drifts in a second of the strongest left wind the game picks, the finger
	// held a little to the right of where it pressed.
	static float WindDrift(float fDrag)
	{
		using Session session = new Session(4);
		session.Drive();
		session.Run(1.5f);
		World world = session.Game.GetWorld();
		Scenes.Set(world, "m_v3Wind", new Vector3(-2, 0, 0));
		Scenes.Set(world, "m_v3DesiredWind", new Vector3(-2, 0, 0));
		Scenes.Set(world, "m_fWindTimer", 1000.0f);
		float x = session.Player.GetPosition().x;
		Host.MouseDown(540, 300);
		session.Run(0.05f);
		Host.MouseMove(540 + fDrag, 300);
		session.Run(1.0f);
		Host.MouseUp();
		return session.Player.GetPosition().x - x;
	}

	[Fact]
	public void SteeringAgainstAStrongerWindTakesOffSomeOfItsDrift()
	{
		float fLight = WindDrift(0.1f);
		float fHarder = WindDrift(0.5f);
		Assert.True(fLight < -0.3f, "drifts with the wind");
		Assert.True(fHarder > fLight + 0.1f, "steering harder drifts less");
	}

	[Fact]
	public void HeadOnHitCrashesAndTheGameOverCountsDownToAWorldReset()
	{
		using Session session = new Session(3);
		session.Drive();
		session.Run(2.0f);
		session.CrashAhead();
		int nScore = (int)session.Player.GetScore();
		Assert.Equal("Stuck!", session.Find<Text>("GameOverMessage").text);
		Assert.True(GameOverHud.GetInstance().gameObject.activeSelf);
		session.RunUntil(() => session.Player.IsExploded(), 1.0f, "explosion");
		// Half a second into the crash the drawn vehicle turns with the physics body.
		session.Run(0.5f);
		Assert.Equal(0.0f, Quaternion.Angle(session.Find<Rigidbody>("Physics").transform.rotation, session.Player.GetRenderObject().transform.rotation), 2);

		// The hi-score is kept, saved, shown and posted; so is the rank.
		Assert.Equal(nScore, Game.GetUserData().GetHiScore());
		Assert.Equal("HiScore " + nScore, session.Find<Text>("HiScore").text);
		Assert.Equal(nScore, Host.LeaderboardScores[session.Game.GetWorld().GetWorldInfo().GetLeaderboard()]);
		UserData saved = new UserData();
		saved.Initialise();
		saved.Load();
		Assert.Equal(nScore, saved.GetHiScore());

		Text prompt = session.Find<Text>("Continue");
		session.RunUntil(() => prompt.gameObject.activeInHierarchy && prompt.text.Contains("Reset World in 5"), 90.0f, "countdown");
		Assert.True(session.Game.GetWorldMesh().GetObjectCount() > 0);
		session.RunUntil(() => prompt.text.Contains("Reset World in 1"), 4.5f, "countdown to 1");
		session.RunUntil(() => prompt.text == "TAP TO PLACE VEHICLE", 1.5f, "reset");
		Assert.Equal(0, session.Game.GetWorldMesh().GetObjectCount());

		// Lifted a metre and turned over, the next run lands upside down: "Flipped!", exploding at once.
		session.PlaceVehicle();
		session.Run(1.0f);
		Transform body = session.Find<Rigidbody>("Physics").transform;
		body.position += body.up;
		body.rotation = Quaternion.AngleAxis(180.0f, body.forward) * body.rotation;
		session.RunUntil(() => session.Player.GetState() == Player.State.Crashed, 1.0f, "flip crash");
		Assert.Equal("Flipped!", session.Find<Text>("GameOverMessage").text);
		session.RunUntil(() => session.Player.IsExploded(), 0.05f, "explosion at once");
	}

	[Fact]
	public void HeadOnHitCrashesWithinItsWindowAndExplodesAtOnce()
	{
		// A rock set upright just ahead of the climbing vehicle is hit head-on: the run ends within
		// the 0.2 s window after the hit, not after the full stuck time (0.5 s), and the body
		// explodes at once.
		using Session session = new Session(3);
		session.Drive();
		session.Run(1.0f);
		Transform rock = session.ObstacleAhead(0, 0.6f).transform;
		Vector3 up = new Vector3(0, rock.position.y, rock.position.z).normalized;
		rock.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, up), up);
		session.RunUntil(() => session.Player.GetState() == Player.State.Crashed, 0.3f, "head-on crash");
		Assert.Equal("Stuck!", session.Find<Text>("GameOverMessage").text);
		session.RunUntil(() => session.Player.IsExploded(), 0.05f, "explosion at once");
	}
}
