/*
 * Checks that driving deforms the world mesh and spawns objects onto it, that restart clears them,
 * and that turning off visual effects stops decoration and sky objects. It also checks the weights
 * of the spawn tables and the world and garage menus. Spawned objects are found by name among the
 * host's live transforms and grouped by their index in s_spawnNames, which the tests treat as the
 * spawn id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The living world, choosing a world and choosing a vehicle.
public class WorldTests
{
	/// <summary>
	/// The index is the spawn id: GetRandomDecorationId is expected to give 3 (Flower) and
	/// GetRandomSkyId 4 (Cloud).
	/// </summary>
	static readonly string[] s_spawnNames = { "Rock", "Arch", "Crystal", "Flower", "Cloud" };

	/// <summary>
	/// The objects the world mesh placed: copies of the world's pooled instances, by spawn id.
	/// </summary>
	static List<Transform>[] Spawned()
	{
		List<Transform>[] spawned = new List<Transform>[s_spawnNames.Length];
		for (int i = 0; i < spawned.Length; i++)
		{
			spawned[i] = new List<Transform>();
			foreach (Transform t in Host.Live<Transform>())
			{
				// Unity appends "(Clone)" to each instantiated copy, so the doubled suffix picks
				// out copies made from already-instantiated objects. Objects 1000 or more units
				// from the origin are left out.
				if (t.name == s_spawnNames[i] + "(Clone)(Clone)" && t.position.magnitude < 1000.0f)
				{
					spawned[i].Add(t);
				}
			}
		}
		return spawned;
	}

	/// <summary>
	/// up points away from the x axis through the object, so for an object at y 3, z 4 it is (0,
	/// 0.6, 0.8). The ray starts 10 units out and searches 20 units inward for terrain, and the
	/// assertion fails if none is hit. The dot product is the signed height along up.
	/// </summary>
	static float HeightAboveGround(Transform t)
	{
		Vector3 up = new Vector3(0, t.position.y, t.position.z).normalized;
		Assert.True(Physics.Raycast(t.position + up * 10.0f, -up, out RaycastHit ground, 20.0f, Game.knLayerTerrainMask));
		return Vector3.Dot(t.position - ground.point, up);
	}

	/// <summary>
	/// Mesh.vertices returns a copy, so an array taken earlier keeps its values while the mesh
	/// deforms.
	/// </summary>
	static Vector3[] Vertices(Session session)
	{
		return session.Game.GetWorldMesh().GetComponent<MeshFilter>().mesh.vertices;
	}

	[Fact]
	public void DrivingSpawnsObjectsOntoTheGroundAndRestartClearsThem()
	{
		using Session session = new Session(3).Drive();
		Vector3[] before = Vertices(session);
		Vector3 wind = session.Game.GetWorld().GetWindVelocity(Vector3.forward, Vector3.up);
		session.Run(6.0f);
		Vector3[] after = Vertices(session);
		// Some vertices must move in 6 seconds, but not all of them, and wind sampled at the same
		// point and direction must have changed.
		int nMoved = 0;
		for (int i = 0; i < before.Length; i++)
		{
			nMoved += before[i] == after[i] ? 0 : 1;
		}
		Assert.InRange(nMoved, 1, before.Length - 1);
		Assert.NotEqual(wind, session.Game.GetWorld().GetWindVelocity(Vector3.forward, Vector3.up));

		List<Transform>[] spawned = Spawned();
		// Every object spawned lands on the tube, none past its edges.
		int nOnTube = 0;
		foreach (List<Transform> list in spawned)
		{
			nOnTube += list.Count;
		}
		// Equal counts mean every object the mesh reports carries one of the five spawn names.
		Assert.Equal(session.Game.GetWorldMesh().GetObjectCount(), nOnTube);
		Assert.NotEmpty(spawned[0]);
		foreach (Transform rock in spawned[0])
		{
			Assert.Equal(Game.knLayerObjects, rock.gameObject.layer);
			// Rocks must rest within 0.05 of the ground, while the first cloud floats about 6
			// units above it.
			Assert.InRange(HeightAboveGround(rock), -0.05f, 0.05f);
		}
		Assert.NotEmpty(spawned[3]);
		Assert.NotEmpty(spawned[4]);
		Assert.InRange(HeightAboveGround(spawned[4][0]), 5.9f, 6.1f);

		// Restart and one short run must remove every spawned copy.
		session.Game.OnRestart();
		session.Run(0.1f);
		Assert.Equal(0, session.Game.GetWorldMesh().GetObjectCount());
		Assert.All(Spawned(), list => Assert.Empty(list));
	}

	[Fact]
	public void WithoutVisualEffectsOnlyCollisionObjectsSpawn()
	{
		using Session session = new Session(3).Drive();
		// Turned off before driving, so in 8 seconds only rocks may appear and no flowers or
		// clouds.
		Game.SetVFX(false);
		session.Run(8.0f);
		List<Transform>[] spawned = Spawned();
		Assert.NotEmpty(spawned[0]);
		Assert.Empty(spawned[3]);
		Assert.Empty(spawned[4]);
	}

	[Fact]
	public void SpawnPicksFollowTheWeightsOfEachTable()
	{
		using Session session = new Session(3);
		session.Run(0.1f);
		WorldInfo info = session.Game.GetWorld().GetWorldInfo();
		int[] picks = new int[5];
		// With 3000 draws, the ranges fit about 60% for id 0 (about 1800) and about 20% each for
		// ids 1 and 2 (about 600). Any id outside 0 to 4 would throw on the array index.
		for (int i = 0; i < 3000; i++)
		{
			picks[info.GetRandomObjectId()]++;
			Assert.Equal(3, info.GetRandomDecorationId());
			Assert.Equal(4, info.GetRandomSkyId());
		}
		Assert.InRange(picks[0], 1650, 1950);
		Assert.InRange(picks[1], 500, 700);
		Assert.InRange(picks[2], 500, 700);
	}

	[Fact]
	public void WorldButtonChangesTheWorldWithItsVehicleMusicButtonsAndHiScore()
	{
		using Session session = new Session(3);
		session.Ready();
		Assert.Equal("Water", session.Game.GetWorld().GetWorldInfo().GetName());
		Game.GetUserData().SetHiScore(500);
		session.Click("world_button");
		session.Run(0.6f);
		List<WorldButtonImage> buttons = Host.Live<WorldButtonImage>();
		// Open, the world menu spreads the first two buttons apart in x, and closing it brings
		// them back to one x.
		Assert.NotEqual(buttons[0].transform.position.x, buttons[1].transform.position.x);

		session.Click("thumb_grass");
		session.Run(0.1f);
		Assert.Equal("Grass", session.Game.GetWorld().GetWorldInfo().GetName());
		Assert.Equal("Buggy", session.Player.GetVehicleName());
		Assert.Equal("music_Grass", session.Game.m_musicSource.clip.name);
		// Grass offers the truck but not the hover car.
		Assert.NotNull(Runner.FindUi("thumb_truck"));
		Assert.Null(Runner.FindUi("thumb_hover"));
		// The 500 set under Water shows again only after returning to Water, so the high score is
		// kept per world.
		Assert.Equal("HiScore 0", session.Find<Text>("HiScore").text);
		session.Click("thumb_water");
		session.Run(0.1f);
		Assert.Equal("HiScore 500", session.Find<Text>("HiScore").text);

		session.Click("world_button");
		session.Run(0.6f);
		Assert.Equal(buttons[0].transform.position.x, buttons[1].transform.position.x);
	}

	[Fact]
	public void WorldWithoutAStoreIdIsComingSoon()
	{
		using Session session = new Session(3);
		session.Ready();
		session.Click("world_button");
		session.Run(0.6f);
		session.Click("thumb_sand");
		Assert.Equal("Sand", session.Find<Text>("MessageTitle").text);
		Assert.Equal("Coming Soon!", session.Find<Text>("MessageText").text);
		Assert.Equal("Water", session.Game.GetWorld().GetWorldInfo().GetName());
		// The world stays Water, and the thumbnail's red channel must equal 0.4 to two decimal
		// places.
		Assert.Equal(0.4f, Runner.FindUi("thumb_sand").GetComponent<RawImage>().color.r, 2);
	}

	[Fact]
	public void GarageButtonSpawnsTheVehicleAtTheRespawnPointWithCameraAndLightFollowing()
	{
		using Session session = new Session(3);
		session.Ready();
		session.Click("garage_button");
		session.Run(0.6f);
		session.Click("garage_button");
		session.Run(0.6f);
		session.Click("thumb_hover");
		session.Run(0.2f);
		Assert.Equal("Hover Car", session.Player.GetVehicleName());
		Transform respawn = session.Game.GetWorld().GetRespawnTransform();
		// The new vehicle must appear within 0.5 units of the respawn point.
		Assert.InRange((session.Player.GetPosition() - respawn.position).magnitude, 0.0f, 0.5f);

		Transform light = Host.Live<WorldDirectionalLight>()[0].transform;
		Quaternion lightBefore = light.rotation;
		Vector3 from = session.Player.GetPosition();
		session.PlaceVehicle();
		session.Run(3.0f);
		Vector3 to = session.Player.GetPosition();
		// Angle around the x axis between the start and end positions, from their y and z parts
		// only: more than 30 degrees means the vehicle moved around the tube, and the light and
		// camera must have followed.
		float fTurned = Mathf.Acos(Vector3.Dot(new Vector3(0, from.y, from.z).normalized, new Vector3(0, to.y, to.z).normalized)) * Mathf.Rad2Deg;
		Assert.True(fTurned > 30.0f, "drove around");
		Assert.True(Quaternion.Angle(lightBefore, light.rotation) > 10.0f, "light turned");
		Assert.InRange((Camera.main.transform.position - to).magnitude, 0.0f, 6.0f);
	}
}
