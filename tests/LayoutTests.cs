using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A change of screen size lays the HUD, buttons and camera edges out again.
public class LayoutTests
{
	static Vector3 At(string ui)
	{
		return Runner.FindUi(ui).transform.position;
	}

	[Fact]
	public void ResizeLaysOutTheHudButtonsAndCameraEdgesForTheNewSizeAndInsets()
	{
		using Session session = new Session(2);
		session.Ready();
		GameCamera camera = session.Game.GetGameCamera();
		Assert.Equal(3.0f - 0.2f * 1080.0f / 1920.0f, camera.ConstrainToMaxVisiblePlayArea(new Vector3(100, 0, 0)).x, 4);

		// Landscape 1280x720 with insets: left 100, right 80, bottom 50, top 40.
		Host.SetScreen(1280, 720, new Rect(100, 50, 1100, 630));
		session.Run(0.1f);
		GameHud hud = GameHud.GetInstance();
		Assert.Equal(720.0f / 1080.0f, hud.GetScale(), 4);
		Text hiScore = session.Find<Text>("HiScore");
		Assert.Equal(new Vector3(640, 720 * 0.92f - 40, 0), hiScore.rectTransform.position);
		Assert.Equal(hud.GetTextScale(), hiScore.rectTransform.localScale.x, 4);
		Assert.Equal(new Vector3(640, 360, 0), session.Find<RawImage>("MenuPanel").transform.position);
		Assert.Equal(2.9f, camera.ConstrainToMaxVisiblePlayArea(new Vector3(100, 0, 0)).x, 4);

		// Buttons at scale 0.5: restart bottom left, garage bottom right, achievements top right.
		Assert.Equal(new Vector3(201, 86, 0), At("restart_button"));
		Assert.Equal(0.5f, Runner.FindUi("restart_button").transform.localScale.x, 4);
		Assert.Equal(new Vector3(1163, 87, 0.1f), At("garage_button"));
		Assert.Equal(new Vector3(1112, 608, 0), At("achievement_button_02"));

		// A screen that cannot tell its density still steers by a drag.
		Host.SetDpi(0.0f);
		Host.SetScreen(1080, 1920);
		session.PlaceVehicle();
		float x = session.Player.GetPosition().x;
		Host.MouseDown(540, 300);
		session.Run(0.1f);
		Host.MouseMove(500, 300);
		session.Run(1.0f);
		Host.MouseUp();
		Assert.InRange(session.Player.GetPosition().x, x - 5.0f, x - 0.1f);
	}
}
