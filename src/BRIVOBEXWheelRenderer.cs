/*
 * Drives the visible wheel mesh from a physics wheel and the player's render object. FixedUpdate
 * casts along the render object's down axis from above the wheel's rest position to pick a target
 * vertical offset, and sets the spin rate from the physics wheel. Update eases the local position
 * toward that offset and spins the mesh. They share the target, the last hit and the spin rate,
 * and FixedUpdate casts from the rest position Update last transformed, which is zero before the
 * first Update.
 */
using UnityEngine;


public class BRIVOBEXWheelRenderer : MonoBehaviour
{
	[ SerializeField ] private BRIVOBEXWheel	m_physicsWheel;
	[ SerializeField ] private float	m_radius		= 0.03f;
	[ SerializeField ] private float	m_suspensionLength	= 0.03f;
    [ SerializeField ] private float	m_rotationSpeed		= 10.0f;
	[ SerializeField ] private float	m_momentum			= 0.99f;

	private float						m_fCurrentRotationSpeed	= 0.0f;
	private float						m_fTargetDistance		= 0.0f;
	private float						m_fCurrentDistance		= 0.0f;

	private Vector3						m_v3BasePos				= Vector3.zero;
	private Vector3						m_v3ScaledBasePos		= Vector3.zero;
	private Vector3						m_v3TransformedBasePos	= Vector3.zero;

	private RaycastHit					m_groundHitInfo;

	private void Start()
	{
		// The starting local position is the rest point; every later position is this plus a
		// vertical offset.
		m_v3BasePos	= transform.localPosition;


		// Without a physics wheel Update would fail, so the component turns off at once and
		// removes itself at the end of the frame.
		if ( m_physicsWheel == null )
		{
			// Destroy this component if we have no associated physics wheel
			enabled = false;
			Destroy( this );
		}
	}
	
	
	private void Update()
	{
		Player	player	= m_physicsWheel.GetPlayer();
		if ( player == null )
		{
			return;
		}
		GameObject	playerRenderObject	= player.GetRenderObject();

		if ( playerRenderObject == null )
		{
			return;
		}


		m_v3ScaledBasePos		= m_v3BasePos;
		
		// Only the parent's rotation is applied, so the parent's scale does not affect where the
		// rest point is cast from.
		m_v3TransformedBasePos	= transform.parent.rotation * m_v3ScaledBasePos;

		// Draw a line with our hover clearance
		Debug.DrawLine( transform.parent.position + m_v3TransformedBasePos, transform.parent.position + m_v3TransformedBasePos - playerRenderObject.transform.up * ( m_suspensionLength + m_radius ), Color.white );

		// Debug lines for our wheel cross section
		Debug.DrawLine( transform.position, transform.position + transform.up * m_radius, Color.yellow );
		Debug.DrawLine( transform.position, transform.position - transform.up * m_radius, Color.yellow );
		Debug.DrawLine( transform.position, transform.position + transform.forward * m_radius, Color.yellow );
		Debug.DrawLine( transform.position, transform.position - transform.forward * m_radius, Color.yellow );




		// Easing speed scales with gravity along the render object's up: with delta 0.02 and
		// gravity 9.81 straight along it, the wheel moves about 0.059 per frame. With no gravity
		// along that axis it never eases and changes only through a snap.
		float	fDistanceMove		= Time.deltaTime * 0.3f * Mathf.Abs( Vector3.Dot( playerRenderObject.transform.up, player.GetGravity() ) );
		
		if ( m_groundHitInfo.collider != null )
		{
			// A hit on the last cast snaps straight to the target so the wheel never sinks through
			// the ground; easing applies only while falling away.
			m_fCurrentDistance	= m_fTargetDistance;
		}
		else if ( Mathf.Abs( m_fCurrentDistance - m_fTargetDistance ) <= fDistanceMove )
		{
			m_fCurrentDistance = m_fTargetDistance;
		}
		else if ( m_fTargetDistance > m_fCurrentDistance )
		{
			m_fCurrentDistance += fDistanceMove;
		}
		else
		{
			m_fCurrentDistance -= fDistanceMove;
		}


		transform.localPosition	= m_v3ScaledBasePos + Vector3.up * m_fCurrentDistance;


		if ( Mathf.Abs( m_fCurrentRotationSpeed ) > 0.01f )
		{
			// Rotate takes degrees and is not scaled by deltaTime, so the spin speed depends on
			// frame rate.
			transform.Rotate( Vector3.right, m_fCurrentRotationSpeed, Space.Self );
		}

	}


	
	private void FixedUpdate()
	{
		Player	player	= m_physicsWheel.GetPlayer();
		if ( player == null )
		{
			return;
		}
		GameObject	playerRenderObject	= player.GetRenderObject();

		if ( playerRenderObject == null )
		{
			return;
		}



		// Starts one unit above the rest point and reaches suspension plus radius below it, so
		// ground slightly above the rest point is still found.
		bool	bDidIntersect	= Physics.Raycast(
									transform.parent.position + m_v3TransformedBasePos + playerRenderObject.transform.up
								,	-playerRenderObject.transform.up
								,	out m_groundHitInfo
								,	m_suspensionLength + 1.0f + m_radius
								,	Game.knLayerAllTerrainMask
								);

		if ( bDidIntersect )
		{
			m_fTargetDistance	= Vector3.Dot( m_groundHitInfo.point - ( transform.parent.position + m_v3TransformedBasePos ), playerRenderObject.transform.up );
			// Target is the hit's signed height relative to the rest point plus the radius. With
			// suspension and radius 0.03, a hit 0.05 below gives −0.02 and the wheel drops. A hit
			// 0.01 below gives +0.02, which is clamped to 0 because the wheel is never raised
			// above rest.
			m_fTargetDistance	+= m_radius;
			
			// Collision depth
			if ( m_fTargetDistance > 0.0f )
			{
				m_fTargetDistance	= 0.0f;
			}
		}
		else if ( Vector3.Dot( playerRenderObject.transform.up, player.GetGravity() ) < 0.0f )
		{
			// Stretch to minimum gap
			m_fTargetDistance	= -m_suspensionLength;
		}
		else
		{
			// No gravity so shorten the wheel
			m_fTargetDistance	= 0.0f;
		}


		if ( m_physicsWheel.IsOnGround() )
		{
			// Grounded spin follows the body's speed; for example, speed 3 with a factor of 10
			// gives 30 degrees per rendered frame.
			m_fCurrentRotationSpeed	= m_physicsWheel.GetVelocity().magnitude * m_rotationSpeed;
		}
		else
		{
			if ( Mathf.Abs( m_fCurrentRotationSpeed ) < 0.01f )
			{
				m_fCurrentRotationSpeed	= 0.0f;
			}
			else
			{
				// Airborne spin decays geometrically; at 0.99 it is about 37% of its start after
				// 100 fixed steps, then snaps to zero below 0.01.
				m_fCurrentRotationSpeed	*= m_momentum;
			}
		}
	}

}
