/*
 * Spins this object about a local axis by an angle proportional to the player's current speed,
 * read every frame from the player fetched once at Start.
 */
using UnityEngine;

public class RotateWithSpeed : MonoBehaviour {

	[ SerializeField ] private float	m_rotateSpeed	= 1.0f;
	[ SerializeField ] private Vector3	m_rotateAxis	= Vector3.right;

	private Player						m_player;

	
	private Vector3						m_v3RotateAmount	= Vector3.zero;

	// Use this for initialization
	private void Start()
	{
		m_player	= Game.GetInstance().GetPlayer();
	}
	
	// Update is called once per frame
	private void Update()
	{
		if( m_player == null )
		{
			return;
		}

		float	fSpeed	= m_player.GetVelocity().magnitude * m_rotateSpeed;

		m_v3RotateAmount.x	= m_rotateAxis.x * fSpeed;
		m_v3RotateAmount.y	= m_rotateAxis.y * fSpeed;
		m_v3RotateAmount.z	= m_rotateAxis.z * fSpeed;

		// The angle is applied per frame, not per second: speed 5 with factor 1 about the right
		// axis adds 5 degrees around x each frame.
		transform.Rotate( m_v3RotateAmount, Space.Self );
	}
}
