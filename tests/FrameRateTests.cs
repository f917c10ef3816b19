using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The frame-rate test of the first runs of an install.
public class FrameRateTests
{
	static void Frames(int nCount, float fSeconds)
	{
		for (int i = 0; i < nCount; i++)
		{
			Host.Step(fSeconds);
		}
	}

	[Fact]
	public void SlowFramesTurnVfxAndRecordingOffOnce()
	{
		string data;
		using (Session session = new Session(3))
		{
			data = session.DataPath;
			// The tester's first frame is the game scene's first, the second of the start.
			Frames(2, 0.1f);
			Assert.NotNull(session.Game.GetComponent<FrameRateTester>());
			Frames(49, 0.1f);
			Assert.True(Game.IsVFXOn());
			Frames(1, 0.1f);
			Assert.False(Game.IsVFXOn());
			Assert.False(session.Game.IsUserRecordingEnabled());
			Assert.Equal("Frame Rate", session.Find<Text>("MessageTitle").text);
		}
		using Session next = new Session(3, data);
		next.Run(0.2f);
		Assert.Null(next.Game.GetComponent<FrameRateTester>());
		Assert.False(Game.IsVFXOn());
	}

	[Fact]
	public void AFastFrameResetsTheStreak()
	{
		using Session session = new Session(3);
		Frames(45, 0.1f);
		// One frame at 1000 FPS lifts the running average over 20; it takes 54 slow frames to
		// fall below again.
		Frames(1, 0.001f);
		Frames(100, 0.1f);
		Assert.True(Game.IsVFXOn());
		Frames(10, 0.1f);
		Assert.False(Game.IsVFXOn());
	}
}
