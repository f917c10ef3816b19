/*
 * Checks boost, jump boost, monster mode, flying and invincibility by calling Player's setters on
 * a running vehicle and measuring its physics body. The track curves around the x axis, so the
 * helpers take height as distance from that axis and forward as right × up, and turn the body's
 * position and velocity into those quantities.
 */
using UnityEngine;
using Xunit;

// Power-ups, started by the game's public Player calls.
public class PowerUpTests
{
	static Rigidbody Body(Session session)
	{
		return session.Player.GetComponentInChildren<Rigidbody>();
	}

	static float Height(Session session)
	{
		Vector3 position = Body(session).position;
		// Distance from the x axis: y 3, z 4 gives 5, whatever x steering has reached.
		return new Vector3(0, position.y, position.z).magnitude;
	}

	static float ForwardSpeed(Session session)
	{
		Rigidbody body = Body(session);
		// up points away from the x axis and right × up runs along the track, so the dot product
		// leaves out sideways and vertical motion.
		Vector3 up = new Vector3(0, body.position.y, body.position.z).normalized;
		return Vector3.Dot(body.velocity, Vector3.Cross(Vector3.right, up));
	}

	[Fact]
	public void BoostRaisesSpeedAndScoreUntilItRunsOut()
	{
		using Session session = new Session(3).Drive();
		session.Run(2.5f);
		float fSpeed = ForwardSpeed(session);
		session.Player.SetBoostTime(3.0f);
		float fScore = session.Player.GetScore();
		session.Run(1.0f);
		Assert.True(ForwardSpeed(session) > fSpeed * 1.5f, "boosted speed");
		Assert.True(session.Player.GetScore() - fScore >= 80.0f, "boost points");
		// Three more seconds run past the 3 s boost; speed must come back within 10% of where it
		// started.
		session.Run(3.0f);
		Assert.InRange(ForwardSpeed(session), fSpeed * 0.9f, fSpeed * 1.1f);
	}

	[Fact]
	public void JumpBoostKicksTheVehicleUp()
	{
		using Session session = new Session(3).Drive();
		session.Run(2.5f);
		float fHeight = Height(session);
		session.Player.JumpBoost();
		session.Run(0.4f);
		Assert.True(Height(session) > fHeight + 0.7f, "jumped");
	}

	[Fact]
	public void MonsterModeGrowsToTheGameAmountAndShrinksBack()
	{
		using Session session = new Session(3).Drive();
		session.Run(1.0f);
		session.Player.SetMonsterModeTime(3.0f);
		session.Run(2.5f);
		// Scale x matches the game's monster amount to one decimal place, and the physics body is
		// scaled with the drawn vehicle.
		Assert.Equal(session.Game.GetMonsterAmount(), session.Player.GetRenderObject().transform.localScale.x, 1);
		Assert.Equal(session.Player.GetRenderObject().transform.localScale, Body(session).transform.localScale);
		// At 5.5 s the 3 s mode is over and both scales are back to one.
		session.Run(3.0f);
		Assert.Equal(Vector3.one, session.Player.GetRenderObject().transform.localScale);
		Assert.Equal(Vector3.one, Body(session).transform.localScale);
	}

	static float Bank(Session session)
	{
		// How far the body's up leans toward +x: 0 when upright, positive when banked right.
		return Vector3.Dot(Body(session).transform.up, Vector3.right);
	}

	static int FramesInAir(Session session, int nFrames)
	{
		int nInAir = 0;
		for (int i = 0; i < nFrames; i++)
		{
			session.Run(Session.k_fFrame);
			// Counts frames, so the two 120-frame samples compare directly.
			nInAir += session.Player.IsOnGround() ? 0 : 1;
		}
		return nInAir;
	}

	[Fact]
	public void FlyingLiftsTheVehicleAndBanksWithItsSidewaysSpeed()
	{
		using Session session = new Session(3).Drive();
		session.Run(2.0f);
		int nDriving = FramesInAir(session, 120);
		session.Player.SetFlyTime(4.0f);
		int nFlying = FramesInAir(session, 120);
		Assert.True(nFlying > nDriving * 2, "off the ground " + nDriving + " " + nFlying);

		Host.KeyDown(KeyCode.D);
		session.Run(1.0f);
		float fSideways = Body(session).velocity.x;
		Assert.True(Bank(session) > 0.3f, "banked");
		// Bank must follow v / sqrt(1 + v²) of sideways speed v, to one decimal place: v = 1 gives
		// about 0.71.
		Assert.Equal(fSideways / Mathf.Sqrt(1.0f + fSideways * fSideways), Bank(session), 1);
		Host.KeyUp(KeyCode.D);
		// 2 + 1 + 1.5 = 4.5 s have passed since the 4 s of flight was set, so flying has ended.
		session.Run(1.5f);
		Assert.False(session.Player.IsFlying());
	}

	[Fact]
	public void SetKeepsTheLongerTimeAndAddStacks()
	{
		using Session session = new Session(3).Drive();
		// Trace: set to 1 s, the shorter 0.5 s is ignored, then 1 s is added for 2 s, so flying at
		// 1.8 s and over by 2.2 s.
		session.Player.SetFlyTime(1.0f);
		session.Player.SetFlyTime(0.5f);
		session.Player.AddFlyTime(1.0f);
		session.Run(1.8f);
		Assert.True(session.Player.IsFlying());
		session.Run(0.4f);
		Assert.False(session.Player.IsFlying());
	}

	[Fact]
	public void InvincibilityFlashesAndPassesThroughAnObjectUntilItEnds()
	{
		using Session session = new Session(3).Drive();
		session.Run(2.0f);
		MeshRenderer paint = session.Player.GetRenderObject().GetComponent<MeshRenderer>();
		Material baseMaterial = paint.material;
		session.Player.SetInvincibleTime(2.5f);
		session.ObstacleAhead(0, 1.5f);
		bool bFlashedOff = false;
		bool bFlashedOn = false;
		// 90 frames, 1.5 s, take the vehicle past the rock 1.5 ahead and must catch both the
		// invincible and the base material.
		for (int i = 0; i < 90; i++)
		{
			session.Run(Session.k_fFrame);
			bFlashedOn |= paint.material == session.Game.GetInvincibleMaterial();
			bFlashedOff |= paint.material == baseMaterial;
		}
		Assert.True(bFlashedOn && bFlashedOff, "flashing");
		Assert.Equal(Player.State.Running, session.Player.GetState());
		session.Run(1.5f);
		Assert.Equal(baseMaterial, paint.material);
		// 1.5 + 1.5 = 3 s outlast the 2.5 s of invincibility, so this rock must crash the vehicle.
		session.ObstacleAhead(0, 1.5f);
		session.RunUntil(() => session.Player.GetState() == Player.State.Crashed, 3.0f, "crash once solid again");
	}
}
