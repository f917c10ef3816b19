/*
 * Drives the menu button, Escape and app pause through Session and checks the Time.timeScale, UI
 * level and message box title each one leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu, pause, restart, quit and the link buttons.
public class MenuTests
{
	/// <summary>
	/// Holds Escape for exactly one frame, then runs 0.1 s, so the press and the release are each
	/// seen once.
	/// </summary>
	static void Escape(Session session)
	{
		Host.KeyDown(KeyCode.Escape);
		session.Run(Session.k_fFrame);
		Host.KeyUp(KeyCode.Escape);
		session.Run(0.1f);
	}

	[Fact]
	public void MenuOpensOverButtonsThatIgnorePressesAndRestartRebuildsTheWorld()
	{
		using Session session = new Session(3);
		session.Drive();
		session.Run(2.5f);
		session.CrashAhead();
		session.Run(0.5f);
		Assert.True(session.Game.GetWorldMesh().GetObjectCount() > 0);

		// While the menu is open the UI level is Minimal and restart does nothing: the world keeps
		// its objects.
		session.Click("menu_button");
		Assert.Equal(Game.UiLevel.Minimal, Game.GetUiLevel());
		Assert.True(session.Find<Slider>("Volume").gameObject.activeInHierarchy);
		session.Click("restart_button");
		Assert.True(session.Game.GetWorldMesh().GetObjectCount() > 0);
		session.Click("Website");
		Assert.Contains("OpenURL https://www.studio.example", session.Lines);

		session.Click("menu_button");
		Assert.Equal(Game.UiLevel.Full, Game.GetUiLevel());
		Assert.False(session.Find<Slider>("Volume").gameObject.activeInHierarchy);
		// With the menu closed, restart empties the world mesh, and the player must come within 1
		// unit of the respawn point inside 2 s.
		session.Click("restart_button");
		Assert.Equal(0, session.Game.GetWorldMesh().GetObjectCount());
		Vector3 respawn = session.Game.GetWorld().GetRespawnTransform().position;
		session.RunUntil(() => (session.Player.GetPosition() - respawn).magnitude < 1.0f, 2.0f, "move to the respawn point");
	}

	[Fact]
	public void EscapeAndAppPausePauseARunOnce()
	{
		using Session session = new Session(4);
		session.Drive();
		Escape(session);
		Assert.Equal(0.0f, Time.timeScale);
		Assert.Equal("Paused", session.Find<Text>("MessageTitle").text);
		session.Click("Other");
		Assert.Equal(1.0f, Time.timeScale);
		Assert.Equal(Game.UiLevel.Full, Game.GetUiLevel());

		// Pausing the app stops time as Escape does; a second pause after Pause(false) still
		// leaves time at 0 with a message open.
		Host.Pause(true);
		Assert.Equal(0.0f, Time.timeScale);
		Host.Pause(false);
		Host.Pause(true);
		Assert.Equal(0.0f, Time.timeScale);
		Assert.True(session.MessageShown());
	}

	[Fact]
	public void EscapeOutsideARunAsksToQuitOnlyAtLevelZero()
	{
		using Session session = new Session(5);
		// Escape after FlyIn first shows Control Tips; with the menu open it shows nothing; only
		// with the menu closed again does it ask to quit.
		session.FlyIn();
		Escape(session);
		Assert.Equal("Control Tips", session.Find<Text>("MessageTitle").text);
		session.Click("Other");
		session.Click("menu_button");
		Escape(session);
		Assert.False(session.MessageShown());
		session.Click("menu_button");

		Escape(session);
		Assert.Equal("Quit", session.Find<Text>("MessageTitle").text);
		session.Click("Cancel");
		Assert.False(Host.HasQuit);
		// After Cancel the quit box opens again; Confirm loads QuitGame, and only then does the
		// host report a quit.
		Escape(session);
		Assert.Equal("Quit", session.Find<Text>("ConfirmLabel").text);
		session.Click("Confirm");
		session.Run(0.1f);
		Assert.Contains("Scene loaded: QuitGame", session.Lines);
		Assert.True(Host.HasQuit);
	}
}
