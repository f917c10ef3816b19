/*
 * Switches a particle system's emission on or off every frame according to a serialized EmitMode.
 * It reads the game's player and, in Wheel mode, a BRIVOBEXWheel found on a parent. References are
 * gathered once in Start, so a player that does not exist yet at that point keeps the player-based
 * modes dark. When m_requireMovement is set, emission is also cut while the player is nearly
 * still. Wheel, Crashed and Explode modes also move or turn the emitter.
 */
using UnityEngine;

public class VehicleEmitter : MonoBehaviour
{
	private BRIVOBEXWheel m_wheel;
	private Rigidbody m_rigidBody;
	private ParticleSystem m_emitter;
	/// <summary>
	/// Emission state at the end of the previous frame. Explode mode uses it to decide when to call
	/// Play.
	/// </summary>
	private bool m_bPreviouslyEnabled = false;
	[SerializeField] private bool m_requireMovement = true;
	[SerializeField] private EmitMode m_emitMode = EmitMode.Always;

	public enum EmitMode
	{
		Always = 0,
		Wheel = 1,
		OnGround = 2,
		InAir = 3,
		Crashed = 4,
		FlyMode = 5,
		Explode = 6,
	};

	private Player m_player;

	// Use this for initialization
	void Start()
	{
		m_wheel = GetComponentInParent<BRIVOBEXWheel>();
		m_rigidBody = GetComponentInParent<Rigidbody>();
		m_emitter = GetComponent<ParticleSystem>();
		m_player = Game.GetInstance().GetPlayer();
    }

	// Update is called once per frame
	void Update()
	{
		if (m_emitter == null)
		{
			return;
		}

		switch(m_emitMode)
		{
			case EmitMode.Always:
				m_emitter.enableEmission = true;
				break;
			case EmitMode.InAir:
				if(m_player != null)
				{
					m_emitter.enableEmission = !m_player.IsOnGround();
				}
				else
				{
					m_emitter.enableEmission = false;
				}
                break;
			case EmitMode.OnGround:
                if (m_player != null)
                {
                    m_emitter.enableEmission = m_player.IsOnGround();
                }
                else
                {
                    m_emitter.enableEmission = false;
                }
                break;
			case EmitMode.Wheel:
				if(m_wheel != null)
				{
                    RaycastHit hitInfo;
                    // Casts up to 10 units from the wheel along the player's gravity and puts the
                    // emitter at the hit point. Without a hit, the emitter stays where it was.
                    if (m_player != null && Physics.Raycast(m_wheel.transform.position, m_player.GetGravity(), out hitInfo, 10f))
                    {
                        transform.position = hitInfo.point;
                    }
                    // Emission follows the wheel's own ground contact, not the player's.
                    m_emitter.enableEmission = m_wheel.IsOnGround();
				}
				else if(m_player != null)
				{
					m_emitter.enableEmission = m_player.IsOnGround();
				}
                else
                {
                    m_emitter.enableEmission = false;
                }
                break;
			case EmitMode.Crashed:
                if (m_player != null)
                {
                    m_emitter.enableEmission = m_player.GetState() == Player.State.Crashed;
                    // Projects the emitter position onto the YZ plane and normalizes it into a
                    // radial up vector. It then looks at the point given by the unit cross product
                    // of world right and that vector. Explode mode repeats the same orientation.
                    var v = transform.position;
                    v.x = 0;
                    v.Normalize();
                    transform.LookAt(Vector3.Cross(Vector3.right, v).normalized, v);
                }
                else
                {
                    m_emitter.enableEmission = false;
                }
                break;
			case EmitMode.FlyMode:
                if (m_player != null)
                {
                    m_emitter.enableEmission = m_player.IsFlying();
                }
                else
                {
                    m_emitter.enableEmission = false;
                }
                break;
			case EmitMode.Explode:
                if (m_player != null)
                {
                    m_emitter.enableEmission = m_player.IsExploded();
                    var v = transform.position;
                    v.x = 0;
                    v.Normalize();
                    transform.LookAt(Vector3.Cross(Vector3.right, v).normalized, v);
                    // Play runs on every frame that follows a frame with emission off, so the
                    // system restarts as the explosion begins.
                    if (m_bPreviouslyEnabled == false)
                    {
                        m_emitter.Play();
                    }
                }
                else
                {
                    m_emitter.enableEmission = false;
                }
                break;
			default:
				m_emitter.enableEmission = true;
				break;
		}

		if(m_requireMovement && m_player != null)
		{
			// A squared speed under 0.01 means a speed under 0.1. For example, a velocity of
			// (0.05, 0.05, 0) gives 0.005, so emission is forced off whatever the mode chose.
			if(m_player.GetVelocity().sqrMagnitude < 0.01f)
			{
				m_emitter.enableEmission = false;
			}
		}

		// Records the state after the movement check, so the next frame's Explode test sees the
		// final value.
		m_bPreviouslyEnabled = m_emitter.enableEmission;
	}
}
