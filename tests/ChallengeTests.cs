/*
 * Checks that ChallengeManager counts only events of the current challenge type and raises the
 * rank once progress meets a goal set by rank and type. After that the game announces a new
 * challenge, posts the rank as a score and saves it. PickChallenge rerolls RandomiseChallenge
 * until the wanted type comes up, so these tests need every type to be reachable at random.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Challenges and the rank they raise.
public class ChallengeTests
{
	/// <summary>
	/// Loops with no limit, so a type the randomiser never gives would hang the test.
	/// </summary>
	static void PickChallenge(ChallengeManager.Type eType)
	{
		while (ChallengeManager.GetChallengeType() != eType)
		{
			ChallengeManager.RandomiseChallenge();
		}
	}

	[Fact]
	public void MatchingEventCompletesTheChallengeAndTheRankIsPostedAndSaved()
	{
		using Session session = new Session(3);
		session.Ready();
		ParticleSystem cannon = session.Find<ParticleSystem>("CannonLeft");
		// Idle before the completion, so the later isPlaying check shows that the completion fired
		// it.
		Assert.False(cannon.isPlaying);
		// At rank 0 the near-miss goal is still 1, so nothing completes without play.
		ChallengeManager.SetRank(0);
		PickChallenge(ChallengeManager.Type.NearMissObject);
		Assert.Equal(1.0f, ChallengeManager.GetGoal());
		session.Run(0.1f);
		Assert.Equal(0, ChallengeManager.GetRank());
		// With only the new-challenge celebration on, the completion itself fires the cannon.
		Scenes.Set(session.Game, "m_nCelebrationFlags", Game.knCelebrationFlagNewChallenge);
		// True because the single near miss meets the goal of 1, yet the rank and the cannon only
		// change on the next frame, after session.Run.
		Assert.True(ChallengeManager.AddNearMiss());
		Assert.False(cannon.isPlaying);
		session.Run(0.1f);
		Assert.Equal(1, ChallengeManager.GetRank());
		Assert.True(cannon.isPlaying);

		PickChallenge(ChallengeManager.Type.UnderObject);
		Assert.Equal(1.0f, ChallengeManager.GetGoal());
		session.PlaceVehicle();
		session.Run(2.5f);
		ScoringTests.Place(session, 1, 2.0f, 1.0f);
		// After a run with one object placed by ScoringTests.Place, the rank reaches 2; the
		// announcer then shows the new challenge's text, with progress back at 0.
		session.RunUntil(() => ChallengeManager.GetRank() == 2, 2.0f, "challenge complete");
		Text announcer = session.Find<Text>("Announcer");
		session.RunUntil(() => announcer.text == "New Challenge", 2.0f, "new challenge");
		Assert.Equal(ChallengeManager.GetChallengeString(), session.Find<Text>("AnnouncerChallenge").text);
		Assert.Equal(0.0f, ChallengeManager.GetProgress());

		session.CrashAhead();
		// CrashAhead ends the run, which posts 2 as the score; resetting the rank to 0 and loading
		// a fresh UserData brings back 2, so the rank was saved too.
		Assert.Contains("Play Games: score 2 posted", session.Lines);
		ChallengeManager.SetRank(0);
		UserData saved = new UserData();
		saved.Initialise();
		saved.Load();
		Assert.Equal(2, ChallengeManager.GetRank());
	}

	[Fact]
	public void GoalsFollowTheRankForEachType()
	{
		using Session session = new Session(4);
		session.Run(0.1f);
		ChallengeManager.SetRank(3);
		Dictionary<ChallengeManager.Type, float> goals = new Dictionary<ChallengeManager.Type, float>();
		// Rerolls until all five types have been seen, keeping each type's goal at rank 3; like
		// PickChallenge it has no limit.
		while (goals.Count < 5)
		{
			goals[ChallengeManager.GetChallengeType()] = ChallengeManager.GetGoal();
			ChallengeManager.RandomiseChallenge();
		}
		Assert.Equal(4.0f, goals[ChallengeManager.Type.JumpObject]);
		Assert.Equal(9.0f, goals[ChallengeManager.Type.NearMissObject]);
		Assert.Equal(1.5f, goals[ChallengeManager.Type.UnderObject]);
		Assert.Equal(1.5f, goals[ChallengeManager.Type.HugeAir]);
		// Pickups has a fractional goal at rank 3, so it is compared to three decimal places.
		Assert.Equal(17.0f / 3.0f, goals[ChallengeManager.Type.Pickups], 3);
	}

	[Fact]
	public void OnlyEventsOfTheChallengeTypeCount()
	{
		using Session session = new Session(4);
		session.Run(0.1f);
		ChallengeManager.SetRank(3);
		PickChallenge(ChallengeManager.Type.JumpObject);
		// Each Add returns whether the event counted toward the current challenge; for a
		// JumpObject challenge only AddJumpOver does.
		Assert.False(ChallengeManager.AddNearMiss());
		Assert.False(ChallengeManager.AddUnderObject());
		Assert.False(ChallengeManager.AddHugeAir());
		Assert.False(ChallengeManager.AddPickup());
		Assert.Equal(0.0f, ChallengeManager.GetProgress());
		Assert.True(ChallengeManager.AddJumpOver());
		Assert.Equal(1.0f, ChallengeManager.GetProgress());
		Assert.Equal("1 / 4 Objects Jumped", ChallengeManager.GetChallengeString());
		// One of four jumps does not complete the challenge, so a frame later the rank is still 3.
		session.Run(0.1f);
		Assert.Equal(3, ChallengeManager.GetRank());
	}

	[Fact]
	public void EleventhRunWithoutCompletionPicksANewChallenge()
	{
		using Session session = new Session(5);
		session.Run(0.1f);
		PickChallenge(ChallengeManager.Type.Pickups);
		session.Ready();
		Text announcer = session.Find<Text>("Announcer");
		// Each of the first ten respawns keeps the Pickups challenge; the eleventh, still without
		// a completion, replaces it and the announcer shows New Challenge.
		for (int i = 0; i < 10; i++)
		{
			session.Player.Respawn();
			session.Run(0.1f);
			Assert.NotEqual("New Challenge", announcer.text);
		}
		session.Player.Respawn();
		session.Run(0.1f);
		Assert.Equal("New Challenge", announcer.text);
	}
}
