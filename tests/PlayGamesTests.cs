/*
 * Checks the game's Play Games link through Session: each test starts a seeded game, drives it,
 * then reads the lines the host printed, the tint of the buttons and the auto-login value saved to
 * disk. Host holds the service side: sign-in state, posted leaderboard scores and achievement
 * percents. The failed sign-in test chains three Sessions on one data folder, so each start reads
 * what the last one saved.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Google Play Games sign-in, leaderboards and achievements.
public class PlayGamesTests
{
	/// <summary>
	/// Both are keys of Host.AchievementPercents, whose values are percents of the achievement
	/// done.
	/// </summary>
	const string k_dedicatedDriver = "CggIqfT4wBIQAhAF";
	const string k_superPower = "CggIqfT4wBIQAhAH";

	/// <summary>
	/// Runs half a second before reading so the tint has frames to change; these tests expect red
	/// 1.0 for a live button and 0.7 for a dimmed one.
	/// </summary>
	static float Brightness(Session session, string button)
	{
		session.Run(0.5f);
		return Runner.FindUi(button).GetComponent<RawImage>().color.r;
	}

	/// <summary>
	/// Exact matches only; a line with more text after the message is not counted.
	/// </summary>
	static int Count(Session session, string line)
	{
		return session.Lines.Count(l => l == line);
	}

	/// <summary>
	/// Loads into a fresh UserData rather than reading the game's own, so the value checked is the
	/// one that reached the save file.
	/// </summary>
	static int SavedAutoLogin()
	{
		UserData saved = new UserData();
		saved.Initialise();
		saved.Load();
		return saved.m_nPlatformAutoLogin.Get();
	}

	[Fact]
	public void SignedInButtonsShowTheLeaderboardsAndAchievements()
	{
		using Session session = new Session(6);
		session.Ready();
		Assert.Contains("Play Games: signed in", session.Lines);
		Assert.Equal(1.0f, Brightness(session, "leaderboard_button_02"));
		Assert.Equal(1.0f, Brightness(session, "rank_button_03"));
		session.PlaceVehicle();
		session.Run(2.5f);
		session.CrashAhead();
		// A crash after 2.5 s of driving must leave a nonzero hi-score, which the leaderboard line
		// must then quote.
		int nScore = Game.GetUserData().GetHiScore();
		Assert.True(nScore > 0);

		session.Click("rank_button_03");
		// Single checks that this one click showed exactly one leaderboard, before the other
		// button shows the score board.
		Assert.Single(session.Lines, l => l.StartsWith("Play Games: leaderboard shown"));
		session.Click("leaderboard_button_02");
		Assert.Contains("Play Games: leaderboard shown, best score " + nScore, session.Lines);
		session.Click("achievement_button_02");
		// 0.5% is one of Dedicated Driver's 200 runs, counted by the crash above.
		Assert.Contains("Play Games: achievements shown, 0.5%", session.Lines);
	}

	[Fact]
	public void FailedSignInShowsItsMessageOnceIsSavedAndSkipsTheNextSignIn()
	{
		string data;
		// The first start signs in and saves the accepted auto-login value into the shared folder.
		using (Session first = new Session(2))
		{
			data = first.DataPath;
			first.FlyIn();
			Assert.Equal(UserData.k_nPlatformLoginAccepted, SavedAutoLogin());
		}
		// Same folder with sign-in failing: the message shows, is closed with Other, and a click
		// on the dimmed button tries again. The two failures print two lines but no second
		// message, and cancelled is saved.
		using (Session failing = new Session(2, data, true))
		{
			failing.FlyIn();
			Assert.Equal("Google Play", failing.Find<Text>("MessageTitle").text);
			failing.Click("Other");
			Assert.Equal(0.7f, Brightness(failing, "leaderboard_button_02"));
			failing.Click("leaderboard_button_02");
			failing.Run(0.1f);
			Assert.Equal(2, Count(failing, "Play Games: sign-in failed"));
			Assert.False(failing.MessageShown());
			Assert.Equal(UserData.k_nPlatformLoginCancelled, SavedAutoLogin());
		}
		using Session next = new Session(2, data);
		next.FlyIn();
		Assert.False(Host.SignedIn);
		Assert.DoesNotContain(next.Lines, l => l.StartsWith("Play Games: sign"));
		next.Click("achievement_button_02");
		next.Run(0.1f);
		Assert.True(Host.SignedIn);
		Assert.DoesNotContain(next.Lines, l => l.StartsWith("Play Games: achievements shown"));
		Assert.Equal(1.0f, Brightness(next, "achievement_button_02"));
		Assert.Equal(UserData.k_nPlatformLoginAccepted, SavedAutoLogin());
	}

	[Fact]
	public void LostSessionIsNoticedDimsTheButtonsAndIsSaved()
	{
		using Session session = new Session(3);
		session.Ready();
		// Signs out on the host side with no click in the game; the half second run inside
		// Brightness is when the game must notice.
		Host.SignOut();
		Assert.Equal(0.7f, Brightness(session, "rank_button_03"));
		Assert.Equal(UserData.k_nPlatformLoginCancelled, SavedAutoLogin());
	}

	[Fact]
	public void ScoreAndRankArePostedOnlyWhenTheyBeatTheLastConfirmed()
	{
		using Session session = new Session(4);
		session.Ready();
		string board = session.Game.GetWorld().GetWorldInfo().GetLeaderboard();
		Host.SignOut();
		// Signed out, both posts are refused; the rank goes out as a score of 1.
		Game.GetUserData().SetHiScore(500);
		Game.PostScore();
		Game.PostRank();
		Assert.Contains("Play Games: score 500 not posted, signed out", session.Lines);
		Assert.Contains("Play Games: score 1 not posted, signed out", session.Lines);

		// Nothing was confirmed, so both go out once signed in, and only once.
		session.Click("leaderboard_button_02");
		session.Run(0.1f);
		// Each post is made twice; a count of 1 means the repeat, no higher than the last
		// confirmed, is not sent.
		Game.PostScore();
		Game.PostRank();
		Game.PostScore();
		Game.PostRank();
		Assert.Equal(1, Count(session, "Play Games: score 500 posted"));
		Assert.Equal(1, Count(session, "Play Games: score 1 posted"));
		Assert.Equal(500, Host.LeaderboardScores[board]);
		// The rank lands on a board other than the world's score board, found by its value.
		Assert.Equal(1, Host.LeaderboardScores.Count(kv => kv.Key != board && kv.Value == 1));

		// 650 beats the confirmed 500, so it is posted and replaces the board's entry.
		Game.GetUserData().SetHiScore(650);
		Game.PostScore();
		Assert.Equal(650, Host.LeaderboardScores[board]);
	}

	[Fact]
	public void AchievementProgressIsFetchedBackAfterSignIn()
	{
		using Session session = new Session(6);
		session.Ready();
		// Progress the service holds from earlier play: 100 of Dedicated Driver's 200 runs.
		Social.Active.ReportProgress(k_dedicatedDriver, 50.0, null);
		Host.SignOut();
		session.Run(0.1f);
		session.Click("achievement_button_02");
		session.Run(0.1f);
		Assert.True(Host.SignedIn);

		session.PlaceVehicle();
		session.Run(1.0f);
		session.CrashAhead();
		// The 50% fetched back plus this run's 0.5% gives 50.5%.
		Assert.Contains("Play Games: achievement progress 50.5%", session.Lines);

		// A run while signed out counts only here; the fetch after the next sign-in is older and
		// lower, and keeps it.
		Host.SignOut();
		// Trace: the signed-out run raises the local value to 51%; the fetch after sign-in returns
		// the service's 50.5%, lower, so 51% is kept and the next run makes 51.5%.
		session.Run(0.1f);
		session.Player.Respawn();
		session.Run(0.5f);
		session.Player.Crash("Stuck!");
		// The click needs the game over buttons to exist.
		session.RunUntil(() => Runner.FindUi("achievement_button_02") != null, 5.0f, "game over buttons");
		session.Click("achievement_button_02");
		session.Run(0.1f);
		Assert.True(Host.SignedIn);
		session.Player.Respawn();
		session.Run(0.5f);
		session.Player.Crash("Stuck!");
		Assert.Contains("Play Games: achievement progress 51.5%", session.Lines);
	}

	[Fact]
	public void RunEndCountsDedicatedDriverAndOverlappingPowerUpsCompleteSuperPower()
	{
		using Session session = new Session(6);
		session.Drive();
		session.Run(1.0f);
		session.CrashAhead();
		// One run counts 100/200 = 0.5 percent; Super Power has no entry yet.
		Assert.Equal(100.0 / 200.0, Host.AchievementPercents[k_dedicatedDriver]);
		Assert.False(Host.AchievementPercents.ContainsKey(k_superPower));

		session.Player.Respawn();
		// Monster mode alone reports nothing; once flying overlaps it, Super Power is reported
		// complete at 100%.
		session.Player.SetMonsterModeTime(3.0f);
		Assert.False(Host.AchievementPercents.ContainsKey(k_superPower));
		session.Player.SetFlyTime(3.0f);
		Assert.Equal(100.0, Host.AchievementPercents[k_superPower]);
	}
}
