/*
 * Drives the trial through GameOverHud.OnTrialWorld, with Host choosing each ad outcome. A
 * finished ad lends the chosen vehicle for a measured stretch of driving. A skipped ad is
 * explained at once. Service failures are held back until the next game over shows them, after any
 * pause box is dismissed.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

// The ad trial behind the purchase dialog's Trial button.
public class AdTests
{
	/// <summary>
	/// Shared by the two rows whose service is supported, so both end in the same text.
	/// </summary>
	const string k_noAd = "No advertisement could be shown.\nTry restarting the game or connecting to the internet.";

	[Fact]
	public void FinishedAdStartsATrialThatEndsAndTakesTheVehicleBack()
	{
		using Session session = new Session(3).Ready();
		// The world and garage thumbnails picked here decide the vehicle the trial lends; the
		// later Monster Truck check comes from thumb_truck.
		session.Click("world_button");
		session.Run(0.6f);
		session.Click("thumb_grass");
		session.Click("garage_button");
		session.Run(0.6f);
		session.Click("thumb_truck");
		session.Run(0.1f);
		Host.SetNextAdResult(ShowResult.Finished);
		GameOverHud.GetInstance().OnTrialWorld();
		Assert.False(session.MessageShown());

		session.PlaceVehicle();
		Text announcer = session.Find<Text>("Announcer");
		float fDriven = 0.0f;
		// Only time spent in the Running state counts toward fDriven, 0.5 s per step, and any
		// other state is cleared by a respawn so the trial keeps going; the 250 s cap turns a
		// trial that never ends into a failure instead of an endless loop.
		while (announcer.text != "Trial over")
		{
			Assert.True(fDriven < 250.0f, "trial ends");
			Host.Step(0.5f);
			if (session.Player.GetState() == Player.State.Running)
			{
				fDriven += 0.5f;
			}
			else
			{
				session.Player.Respawn();
			}
		}
		Assert.InRange(fDriven, 209.0f, 241.0f);
		// The truck is still held when the announcer reads Trial over; it only goes back after the
		// next crash, forced here by an obstacle.
		Assert.Equal("Monster Truck", session.Player.GetVehicleName());
		session.ObstacleAhead(0, 1.5f);
		session.RunUntil(() => session.Player.GetVehicleName() == "Buggy", 5.0f, "vehicle taken back");
	}

	[Theory]
	[InlineData(false, false, false, "Unity Ads are not supported on this device.")]
	[InlineData(true, false, false, k_noAd)]
	[InlineData(true, true, true, k_noAd)]
	public void EachFailureQueuesItsMessageForTheGameOver(bool bSupported, bool bInitialised, bool bReady, string message)
	{
		using Session session = new Session(2).Ready();
		// Sets whether the service is supported, initialised and ready; even the all-true row ends
		// in the no-ad message.
		Host.SetAds(bSupported, bInitialised, bReady);
		session.PlaceVehicle();
		GameOverHud.GetInstance().OnTrialWorld();
		// Only a supported service is started by the attempt, when it was not yet initialised.
		Assert.Equal(bSupported, Advertisement.isInitialized);
		session.Run(0.5f);
		// The failure text is not shown when the trial is attempted; it waits for the game over.
		Assert.False(session.MessageShown());

		// Escape pauses first, so the crash finds the Paused box open; the ads message only
		// appears after that box is dismissed with Other.
		session.Hold(KeyCode.Escape, 0.1f);
		session.Player.Crash("Stuck!");
		session.Run(0.5f);
		Assert.Equal("Paused", session.Find<Text>("MessageTitle").text);
		session.Click("Other");
		session.Run(0.1f);
		Assert.Equal("Unity Ads", session.Find<Text>("MessageTitle").text);
		Assert.Equal(message, session.Find<Text>("MessageText").text);
	}

	[Fact]
	public void SkippedAdExplainsAtOnce()
	{
		using Session session = new Session(2).Ready();
		// Unlike a failure, a skipped ad opens its Trial message at once, with no game over in
		// between.
		Host.SetNextAdResult(ShowResult.Skipped);
		GameOverHud.GetInstance().OnTrialWorld();
		Assert.Equal("Trial", session.Find<Text>("MessageTitle").text);
		Assert.Equal("To trial this world, make sure you watch the whole advertisement.", session.Find<Text>("MessageText").text);
	}
}
