/*
 * Drives a session until the world mesh holds objects, then changes volume, music, visual effects,
 * recording and camera following through the menu and checks that each takes effect at once. A
 * second session opened on the first one's data path then checks that the same values come back,
 * both through the static Game getters and in the menu's toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu's settings take effect and come back from sd.bin.
public class SettingsTests
{
	[Fact]
	public void MenuSettingsTakeEffectAndLoadBack()
	{
		string data;
		using (Session session = new Session(5))
		{
			data = session.DataPath;
			session.Drive();
			session.Run(2.0f);
			session.CrashAhead();
			session.Run(0.5f);
			Assert.True(session.Game.GetWorldMesh().GetObjectCount() > 0);

			session.Click("menu_button");
			session.Find<Slider>("Volume").value = 0.3f;
			session.Find<Slider>("Music").value = 0.5f;
			session.Click("VFX");
			// Turning VFX off drops the quality level to 0, empties the world mesh and moves the
			// player back to the respawn point, which the run waits up to 2 seconds for.
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.Equal(0, session.Game.GetWorldMesh().GetObjectCount());
			Vector3 respawn = session.Game.GetWorld().GetRespawnTransform().position;
			session.RunUntil(() => (session.Player.GetPosition() - respawn).magnitude < 1.0f, 2.0f, "move to the respawn point");
			Assert.Equal(session.Player.GetPosition().x, Camera.main.transform.position.x, 1);
			session.Click("Recording");
			session.Click("CameraFollow");
			session.Run(0.1f);
			Assert.Equal("0.3", session.Find<Text>("VolumeValue").text);
			session.Click("menu_button");
			// Not following in x, the camera keeps to the side where the scene placed it.
			session.Run(1.0f);
			Assert.Equal(session.Player.GetPosition().x + 1.0f, Camera.main.transform.position.x, 1);
			Assert.Equal(0.3f, Game.GetVolume());
			Assert.Equal(0.5f, session.Game.m_musicSource.volume);
			Assert.False(session.Game.IsUserRecordingEnabled());
		}
		using Session next = new Session(5, data);
		next.Run(0.5f);
		Assert.Equal(0.3f, Game.GetVolume());
		Assert.Equal(0.5f, Game.GetMusicVolume());
		Assert.False(Game.IsVFXOn());
		Assert.False(next.Game.IsUserRecordingEnabled());
		next.FlyIn();
		next.Click("menu_button");
		Assert.False(next.Find<Toggle>("VFX").isOn);
		Assert.False(next.Find<Toggle>("Recording").isOn);
	}
}
