/*
 * Checks, through host flags and printed lines, when a run's recording starts and stops and what
 * the watch, upload and recording toggle buttons do. DriveAndCrash brings each test to the same
 * point: a run driven 2.5 s, then crashed into a rock.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A recording per run, the watch and upload buttons and the recording toggle.
public class RecordingTests
{
	static void DriveAndCrash(Session session)
	{
		session.Drive();
		session.Run(2.5f);
		session.CrashAhead();
	}

	[Fact]
	public void RunIsRecordedUntilAfterTheCrashThenWatchedAndShared()
	{
		using Session session = new Session(3);
		DriveAndCrash(session);
		Assert.True(Host.Recording);
		Text prompt = session.Find<Text>("Continue");
		session.RunUntil(() => prompt.gameObject.activeInHierarchy, 90.0f, "game over prompt");
		// Recording outlasts the crash: still on 1.8 s after the game over prompt shows, off by
		// 2.1 s.
		session.Run(1.8f);
		Assert.True(Host.Recording);
		session.Run(0.3f);
		Assert.False(Host.Recording);

		session.Click("video_watch");
		Assert.Contains("Everyplay: opened", session.Lines);
		session.Click("video_upload");
		WorldInfo world = session.Game.GetWorld().GetWorldInfo();
		// Upload hands the run's world, score, challenge rank and vehicle to the sharing metadata.
		Assert.Equal(world.GetName(), Host.RecordingMetadata["world"]);
		Assert.Equal((int)session.Player.GetScore(), Host.RecordingMetadata["score"]);
		Assert.Equal(ChallengeManager.GetRank(), Host.RecordingMetadata["challenge_rank"]);
		Assert.Equal(session.Player.GetVehicleName(), Host.RecordingMetadata["vehicle"]);
		Assert.Contains(session.Lines, l => l.StartsWith("Everyplay: sharing opened world=" + world.GetName()));
	}

	[Fact]
	public void UploadStopsARunningRecordingBeforeSharing()
	{
		using Session session = new Session(3);
		DriveAndCrash(session);
		session.Run(0.1f);
		int nFrom = session.Lines.Count;
		session.Click("video_upload");
		session.Run(3.0f);
		Assert.False(Host.Recording);
		// Only the lines printed after the click, with any " world=" suffix cut off, must be
		// exactly the stop and then the share.
		Assert.Equal(new[] { "Everyplay: recording stopped", "Everyplay: sharing opened" }, session.Lines.GetRange(nFrom, session.Lines.Count - nFrom).ConvertAll(l => l.Split(" world=")[0]));
	}

	[Fact]
	public void RecordingToggleOffDimsUploadAndRecordsNoRun()
	{
		using Session session = new Session(2);
		session.Ready();
		RawImage upload = Runner.FindUi("video_upload").GetComponent<RawImage>();
		// The toggle sits in the menu, opened and closed around the click; afterwards upload is
		// dimmed, ignores its click and the next run records nothing.
		session.Click("menu_button");
		session.Click("Recording");
		session.Click("menu_button");
		session.Run(0.5f);
		Assert.Equal(0.7f, upload.color.r);
		session.Click("video_upload");
		Assert.DoesNotContain(session.Lines, l => l.StartsWith("Everyplay: sharing"));
		session.PlaceVehicle();
		Assert.False(Host.Recording);
	}
}
