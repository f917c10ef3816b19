/*
 * Swings this object's local rotation away from its starting rotation in proportion to the
 * player's sideways (x) velocity, easing toward the target each frame.
 */
using UnityEngine;

public class SwingWithTurn : MonoBehaviour {

	[ SerializeField ] private float	m_swingAmount	= 1.0f;
	[ SerializeField ] private float	m_swingSpeed	= 0.6f;
			
	private	Player						m_player;
	private Quaternion					m_baseRotation	= Quaternion.identity;
	
	// Use this for initialization
	private void Start()
	{
		m_player		= Game.GetInstance().GetPlayer();
		
		m_baseRotation	= transform.localRotation;
	}
	
	// Update is called once per frame
	private void Update()
	{
		if( m_player == null )
		{
			return;
		}

		Quaternion	newRotation	= m_baseRotation;

		// Adds the offset straight to the quaternion's y component instead of building a rotation
		// from an angle, so the size of the swing is not a fixed number of degrees.
		newRotation.y	+= m_player.GetVelocity().x * m_swingAmount;

		// Moves at most m_swingSpeed degrees per frame, so the swing lags quick changes in
		// velocity.
		transform.localRotation	= Quaternion.RotateTowards( transform.localRotation, newRotation, m_swingSpeed );
	}
}
