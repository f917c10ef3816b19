/*
 * Drives runs past placed objects and checks the announcer's text and points labels, then calls
 * Announce directly to see which message wins. Each step waits for the announcer to go idle before
 * the next, so an earlier message cannot hold off the expected one.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Scoring events and the announcer that shows them.
public class ScoringTests
{
	/// <summary>
	/// The world's pooled object set ahead of the vehicle, then raised (or sunk) by fHeight.
	/// </summary>
	public static GameObject Place(Session session, int nWorldInfoId, float fDistance, float fHeight)
	{
		GameObject obstacle = session.ObstacleAhead(nWorldInfoId, fDistance);
		// Moves along the object's own up, which ObstacleAhead set pointing away from the x axis;
		// a negative fHeight sinks it.
		obstacle.transform.position += obstacle.transform.up * fHeight;
		return obstacle;
	}

	static int Points(Text text)
	{
		// Takes the number before the first space, as 200 from "200 pts".
		return int.Parse(text.text.Split(' ')[0]);
	}

	[Fact]
	public void PassingUnderOverAndBesideObjectsAndJumpingAreAnnounced()
	{
		using Session session = new Session(3).Drive();
		Text announcer = session.Find<Text>("Announcer");
		Text points = session.Find<Text>("AnnouncerScore");
		// Waits out the New HiScore announcement the run opens with.
		session.RunUntil(() => announcer.text == "New HiScore", 3.0f, "new hi-score");
		session.RunUntil(() => !announcer.enabled, 3.0f, "announcer idle");

		// Object 1 raised a metre is passed under: 200 pts at first, growing while shown, in
		// green.
		Place(session, 1, 2.0f, 1.0f);
		session.RunUntil(() => announcer.text == "Under", 2.0f, "under");
		Assert.Equal("200 pts", points.text);
		session.Run(0.2f);
		Assert.True(Points(points) > 200, points.text);
		Assert.Equal(new Color(0.0f, 1.0f, 0.0f), points.color);
		session.RunUntil(() => !announcer.enabled, 4.0f, "announcer idle");

		// A rock just beside the path, then the arch sunk below it: Over outranks Near Miss.
		session.ObstacleAhead(0, 1.0f).transform.position += Vector3.right * 0.45f;
		Place(session, 1, 2.0f, -0.5f);
		session.RunUntil(() => announcer.text == "Near Miss", 1.0f, "near miss");
		Assert.Equal("20 pts", points.text);
		session.RunUntil(() => announcer.text == "Over", 1.0f, "over");
		session.RunUntil(() => !announcer.enabled, 4.0f, "announcer idle");

		Rigidbody body = session.Player.GetComponentInChildren<Rigidbody>();
		// Lifted 1.5 the body gets Big Air with an empty points label; 5 more gives HUGE Air.
		body.transform.position += body.transform.up * 1.5f;
		session.RunUntil(() => announcer.text == "Big Air", 1.0f, "big air");
		Assert.Equal(string.Empty, points.text);
		session.RunUntil(() => !announcer.enabled, 4.0f, "announcer idle");
		body.transform.position += body.transform.up * 5.0f;
		session.RunUntil(() => announcer.text == "HUGE Air", 1.0f, "huge air");
	}

	[Fact]
	public void LowerPriorityIsDroppedAndEqualPriorityReplaces()
	{
		using Session session = new Session(2);
		session.FlyIn();
		Announcer announcer = GameHud.GetInstance().GetAnnouncer();
		Text text = session.Find<Text>("Announcer");
		announcer.Announce("Over", Announcer.Priority.OverObject, 50);
		session.Run(0.5f);
		// Near Miss has a lower priority than Over, so it is dropped while Over shows.
		announcer.Announce("Near Miss", Announcer.Priority.NearMiss, 20);
		session.Run(0.5f);
		Assert.Equal("Over", text.text);
		Assert.Equal("50 pts", session.Find<Text>("AnnouncerScore").text);

		// Same priority with no points replaces the message and empties the points label; once
		// idle, even Near Miss is taken within 0.1 s.
		announcer.Announce("Over the top", Announcer.Priority.OverObject);
		session.RunUntil(() => text.text == "Over the top", 1.0f, "replaced");
		Assert.Equal(string.Empty, session.Find<Text>("AnnouncerScore").text);
		session.RunUntil(() => !text.enabled, 3.0f, "announcer idle");
		announcer.Announce("Near Miss", Announcer.Priority.NearMiss, 20);
		session.RunUntil(() => text.text == "Near Miss", 0.1f, "taken when idle");
	}

	[Fact]
	public void RepeatingTheSameTextExtendsTheHold()
	{
		using Session session = new Session(2);
		session.FlyIn();
		Announcer announcer = GameHud.GetInstance().GetAnnouncer();
		Text text = session.Find<Text>("Announcer");
		announcer.Announce("Under", Announcer.Priority.UnderObject, 200);
		// Seven repeats, one every 30 frames (0.5 s), keep the text shown for 3.5 s; the last
		// points, 200 × 8 = 1600, are shown, then the hold ends within 1.5 s.
		for (int i = 2; i <= 8; i++)
		{
			for (int nFrame = 0; nFrame < 30; nFrame++)
			{
				session.Run(Session.k_fFrame);
				Assert.True(text.enabled, "shown throughout the repeats");
			}
			announcer.Announce("Under", Announcer.Priority.UnderObject, 200 * i);
		}
		session.Run(Session.k_fFrame);
		Assert.True(text.enabled);
		Assert.Equal("Under", text.text);
		Assert.Equal("1600 pts", session.Find<Text>("AnnouncerScore").text);
		session.RunUntil(() => !text.enabled, 1.5f, "hold ends");
	}
}
