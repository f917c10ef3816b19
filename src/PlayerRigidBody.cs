/*
 * Relays this body's Unity collision enter, stay and exit callbacks to the Player found on this
 * object or a parent, so player code receives collisions of a child rigidbody.
 */
using UnityEngine;

public class PlayerRigidBody : MonoBehaviour {

	private	Player					m_player;
		
	private void Awake()
	{
		// The lookup runs once in Awake; the forwarding methods use m_player without a null check,
		// so a Player must exist in the parents.
		m_player = GetComponentInParent<Player>();		
	}

	// Use this for initialization
	private void Start()
	{
	
	}
	
	// Update is called once per frame
	private void Update()
	{
	
	}

	private void OnCollisionEnter(Collision collision)
	{
		m_player.OnCustomCollisionEnter(collision);
	}


	private void OnCollisionExit(Collision collision)
	{
		m_player.OnCustomCollisionExit(collision);
	}


	private void OnCollisionStay(Collision collision)
	{
		m_player.OnCustomCollisionStay(collision);
	}

}
