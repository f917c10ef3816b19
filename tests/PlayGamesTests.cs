using UnityEngine;
using Xunit;

// Job 12: Google Play Games sign-in, leaderboards and achievements.
public class PlayGamesTests
{
	const string k_dedicatedDriver = "CggIqfT4wBIQAhAF";
	const string k_superPower = "CggIqfT4wBIQAhAH";

	[Fact]
	public void RunEndCountsDedicatedDriverAndOverlappingPowerUpsCompleteSuperPower()
	{
		using Session session = new Session(6);
		session.FlyIn();
		session.Click("Other");
		session.PlaceVehicle();
		session.Run(1.0f);
		RunTests.ObstacleAhead(session, 0, 1.5f);
		session.RunUntil(() => session.Player.GetState() == Player.State.Crashed, 3.0f, "crash");
		Assert.Equal(100.0 / 200.0, Host.AchievementPercents[k_dedicatedDriver]);
		Assert.False(Host.AchievementPercents.ContainsKey(k_superPower));

		session.Player.Respawn();
		session.Player.SetMonsterModeTime(3.0f);
		Assert.False(Host.AchievementPercents.ContainsKey(k_superPower));
		session.Player.SetFlyTime(3.0f);
		Assert.Equal(100.0, Host.AchievementPercents[k_superPower]);
	}
}
