/*
 * Runs scenes that hold the visual helpers and checks what each one visibly changes. It covers
 * fades, a cabinet placed from the camera, button dimming, a slider's label and cycling crystal
 * materials. It also covers a light and vehicle parts that follow the run, and a debug HUD and
 * wheel controller built in code. Every assertion comes after the session.Run or Hold that gives
 * its helper the time it needs.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The visual helpers, each in a scene that holds it.
public class HelperTests
{
	[Fact]
	public void SceneHelpersFadeFollowShowAndSwap()
	{
		using Session session = new Session(2);
		session.Run(1.0f);
		Text title = session.Find<Text>("Title");
		// One second in, the title is mid-fade, and the cabinet must hold still over the next
		// second until Ready.
		Assert.InRange(title.color.a, 0.3f, 0.7f);
		Transform cabinet = session.Find<Cabinet>("Cabinet").transform;
		Vector3 start = cabinet.position;
		session.Run(1.0f);
		Assert.InRange((cabinet.position - start).magnitude, 0.0f, 0.001f);

		session.Ready();
		// Ready ends the fade at full alpha and removes the TextFadeIn component.
		Assert.Equal(1.0f, title.color.a);
		Assert.Null(title.GetComponent<TextFadeIn>());
		Vector3 cameraAt = Camera.main.transform.position;
		// The cabinet sits opposite the camera in x, keeps its own y, and in z lies 2 units short
		// of the camera's distance from the x axis; a camera at (1, 3, 4) gives x -1 and z 5 - 2 =
		// 3.
		Vector3 expected = new Vector3(-cameraAt.x, cabinet.localPosition.y, new Vector3(0, cameraAt.y, cameraAt.z).magnitude - 2.0f);
		Assert.InRange((cabinet.localPosition - expected).magnitude, 0.0f, 0.001f);

		// A press dims a button to 70 percent until it is released.
		GameObject restart = Runner.FindUi("restart_button");
		Host.PointerDown(restart);
		session.Run(0.2f);
		Assert.Equal(0.7f, restart.GetComponent<RawImage>().color.r, 4);
		Host.PointerUp(restart);
		session.Run(0.2f);
		Assert.Equal(1.0f, restart.GetComponent<RawImage>().color.r);

		session.Click("menu_button");
		// Setting value fires onValueChanged; a frame later the label reads 0.25.
		session.Find<Slider>("Music").value = 0.25f;
		session.Run(0.1f);
		Assert.Equal("0.25", session.Find<Text>("MusicValue").text);
		// A second click closes the menu again.
		session.Click("menu_button");

		// The world's crystals swap their material every half second.
		session.RunUntil(() => Host.Live<CycleMaterials>().Exists(c => c.gameObject.activeInHierarchy), 10.0f, "a crystal");
		MeshRenderer crystal = Host.Live<CycleMaterials>().Find(c => c.gameObject.activeInHierarchy).GetComponent<MeshRenderer>();
		// The material is checked for null first, since the crystal may not have one yet; red must
		// come within 1.1 s, and blue within 0.6 s after that.
		session.RunUntil(() => crystal.material != null && crystal.material.name == "CrystalRed", 1.1f, "red");
		session.RunUntil(() => crystal.material.name == "CrystalBlue", 0.6f, "blue");
	}

	[Fact]
	public void LightAndVehiclePartsFollowTheRun()
	{
		using Session session = new Session(4);
		// On the first frames, the vehicle still at the respawn point, the light keeps the angle the
		// scene gave it.
		session.Run(0.05f);
		Transform light = session.Find<WorldDirectionalLight>("Directional Light").transform;
		Assert.InRange(Quaternion.Angle(Quaternion.Euler(50, -30, 0), light.rotation), 0.0f, 0.1f);
		session.Ready();
		Quaternion lightBefore = light.rotation;
		Vector3 before = session.Player.GetPosition();
		Transform fan = session.Find<RotateWithSpeed>("Fan").transform;
		Quaternion fanBefore = fan.localRotation;
		Transform wheel = session.Find<BRIVOBEXWheelRenderer>("WheelMeshFrontLeft").transform;
		Quaternion wheelBefore = wheel.localRotation;
		Transform aerial = session.Find<SwingWithTurn>("Aerial").transform;

		session.PlaceVehicle();
		session.Run(1.0f);
		Assert.True(session.Find<VehicleEmitter>("SmokeEmitter(Clone)").GetComponent<ParticleSystem>().enableEmission);
		// Holding A for half a second must turn the aerial away from identity, and the fan and
		// wheel away from where they were before placement, each by more than one degree.
		session.Hold(KeyCode.A, 0.5f);
		Assert.True(Quaternion.Angle(Quaternion.identity, aerial.localRotation) > 1.0f, "aerial swings");
		Assert.True(Quaternion.Angle(fanBefore, fan.localRotation) > 1.0f, "fan spins");
		Assert.True(Quaternion.Angle(wheelBefore, wheel.localRotation) > 1.0f, "wheel spins");

		// The light turns about x by as much as the vehicle went round the world.
		Vector3 after = session.Player.GetPosition();
		// The angle between the before and after positions projected on the y-z plane, in degrees;
		// it must exceed 3 so the light check measures a real turn, matched to 0.1 degree.
		float fTurned = Mathf.Acos(Vector3.Dot(new Vector3(0, before.y, before.z).normalized, new Vector3(0, after.y, after.z).normalized)) * Mathf.Rad2Deg;
		Assert.True(fTurned > 3.0f);
		Assert.InRange(Quaternion.Angle(lightBefore, light.rotation), fTurned - 0.1f, fTurned + 0.1f);

		session.ObstacleAhead(0, 1.5f);
		session.RunUntil(() => session.Player.IsExploded(), 4.0f, "explosion");
		// The explosion emitter is checked one extra frame after the vehicle explodes.
		session.Run(0.1f);
		Assert.True(session.Find<VehicleEmitter>("ExplosionEmitter(Clone)").GetComponent<ParticleSystem>().isPlaying);

		// The axle sits between the front wheels.
		Transform axle = session.Find<AlignWithObjects>("FrontAxle").transform;
		// The midpoint of the two front wheel meshes; the axle must lie within 0.01 of it.
		Vector3 middle = (wheel.position + session.Find<BRIVOBEXWheelRenderer>("WheelMeshFrontRight").transform.position) * 0.5f;
		Assert.InRange((axle.position - middle).magnitude, 0.0f, 0.01f);
	}

	[Fact]
	public void DebugHudAndWheelControllerInATestScene()
	{
		using Session session = new Session(4);
		session.Drive();

		// Built in code: DebugHud writes GROUND or AIR to its child Text named OnGround, and
		// Scenes.Set gives it the session's player through m_player.
		GameObject debug = new GameObject("DebugHud");
		Text onGround = new GameObject("OnGround", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		onGround.transform.SetParent(debug.transform);
		Scenes.Set(debug.AddComponent<DebugHud>(), "m_player", session.Player);
		session.Run(0.1f);
		Assert.Equal("GROUND", onGround.text);
		// JumpBoost lifts the vehicle, so after 0.3 s the HUD reads AIR.
		session.Player.JumpBoost();
		session.Run(0.3f);
		Assert.Equal("AIR", onGround.text);

		// UpArrow spins the wheel forward; its motion amount is capped at 0.25.
		GameObject wheel = new GameObject("Wheel", typeof(Rigidbody));
		ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
		controller.acceleration = 20.0f;
		controller.motionVectorRenderer = new GameObject("MotionVectors", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		// The controller writes _MotionAmount into this material.
		controller.motionVectorRenderer.material = new Material(null);
		int nMotion = Shader.PropertyToID("_MotionAmount");
		session.Hold(KeyCode.UpArrow, 0.5f);
		float fMotion = controller.motionVectorRenderer.material.GetFloat(nMotion);
		// After half a second the value is above 0.01 but below the cap; two more seconds reach
		// exactly 0.25, and five seconds of DownArrow reach -0.25.
		Assert.InRange(fMotion, 0.01f, 0.2499f);
		session.Hold(KeyCode.UpArrow, 2.0f);
		Assert.Equal(0.25f, controller.motionVectorRenderer.material.GetFloat(nMotion));
		session.Hold(KeyCode.DownArrow, 5.0f);
		Assert.Equal(-0.25f, controller.motionVectorRenderer.material.GetFloat(nMotion));
	}
}
