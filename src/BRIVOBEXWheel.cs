/*
 * Simulates one raycast wheel on a parent rigidbody during each physics step. The owner calls
 * SetParent, SetGroundLayerMask with a non-zero mask and, if needed, SetGroundDirection.
 * FixedUpdate then casts from just above the wheel along the ground direction, changes the
 * parent's velocity at the wheel to damp motion along the contact axis, and stores ground normal,
 * forward and collision depth for the getters. Wheels flagged Front also cast along the direction
 * of travel and push the body up when something is close ahead. A tick counter that resets on each
 * hit drives IsOnGround.
 */
using UnityEngine;

public class BRIVOBEXWheel : MonoBehaviour
{
	// ------------------------------------------
	// Public instance methods

	public Vector3	GetGroundNormal()
	{
		return m_v3GroundNormal;
	}

	public Vector3	GetGroundForward()
	{
		return m_v3GroundForward;
	}

	public void		SetGroundDirection( Vector3 v3ToGround )
	{
		m_v3RaycastDirection	= v3ToGround;
	}

	public void		SetGroundLayerMask( int nMask )
	{
		m_nGroundLayerMask	= nMask;
	}

	public bool		IsDriving()
	{
		return m_bDriving;
	}

	public bool		IsSteering()
	{
		return m_bSteering;
	}

	public int		TicksSinceOnGround()
	{
		return m_nTicksSinceOnGround;
	}

	public bool		IsOnGround()
	{
		// Counts fixed steps rather than time, so a wheel still reads as grounded for up to five
		// steps after its last hit; at 0.02 s per step that is about 0.1 s.
		return ( m_nTicksSinceOnGround < 6 );
	}


	/// <summary>
	/// Bit flags: a combined value such as FrontLeft (4 | 8 = 12) keeps the Front bit, so
	/// FixedUpdate's Front test matches FrontLeft, FrontCenter and FrontRight.
	/// </summary>
	public enum Position
	{ 
		Back		= 1 << 0
	,	Center		= 1 << 1
	,	Front		= 1 << 2

	,	Left		= 1 << 3
	,	Right		= 1 << 4

	,	BackLeft	= Back		| Left
	,	BackCenter	= Back		| Center
	,	BackRight	= Back		| Right

	,	FrontLeft	= Front		| Left
	,	FrontCenter	= Front		| Center
	,	FrontRight	= Front		| Right
	};


	public Position		GetPosition()
	{
		return m_position;
	}


	/// <summary>
	/// Must be called before any force is applied or GetVelocity is used; FixedUpdate skips all
	/// force code while the rigidbody is null.
	/// </summary>
	public void		SetParent( Rigidbody rigidBody, Player player )
	{
		m_parentRigidBody	= rigidBody;
		m_player = player;
	}


	public float		GetGroundCollisionDepth()
	{
		return m_fCollisionDepth;
	}


	public Player GetPlayer()
	{
		return m_player;
	}


	public Vector3	GetVelocity()
	{
		// Returns the whole parent body's velocity, not the wheel's point velocity, and needs
		// SetParent to have run first.
		return m_parentRigidBody.velocity;
	}


	// ------------------------------------------
	// Inheritance

	private void Start()
	{
		// Instantiate emitters
		int		nEmitterCount	= m_emitterPrefabList.Length;
		m_emitterObjectList		= new GameObject[ nEmitterCount ];
		for( int nIndex = 0; nIndex < nEmitterCount; nIndex++ )
		{
			// Loads an asset from Resources by the prefab's name rather than instantiating the
			// referenced prefab, so each name must match an asset in a Resources folder.
			m_emitterObjectList[ nIndex ] = Instantiate( Resources.Load(m_emitterPrefabList[ nIndex ].name, typeof(GameObject)) ) as GameObject;
			if ( m_emitterObjectList[ nIndex ] != null )
			{
				// Passing false keeps the emitter's local offsets, so it sits relative to the
				// wheel instead of keeping its world position.
				m_emitterObjectList[ nIndex ].transform.SetParent( transform, false );
			}

		}
	}

	private void Update()
	{
	}


	private void FixedUpdate()
	{
		// Runs every step and is reset to zero only on a ground hit, so it measures steps since
		// the last contact.
		m_nTicksSinceOnGround++;

		m_fCollisionDepth	= 0.0f;


		// With the default mask of 0 the wheel does no casting and applies no force; only the tick
		// counter advances.
		if ( m_nGroundLayerMask != 0 )
		{
			// Scale the raycast by how 'flat' to the ground we are

			float	fUpright	= 1.0f - Mathf.Abs( Vector3.Dot( transform.right, m_v3RaycastDirection ) );

			// The cast shortens as the wheel's right axis lines up with the ray: with a dot of 0.5
			// and radius 1 the cast is 0.5 long, and when fully aligned it is 0. The clamp below
			// only matters if the direction is not a unit vector.
			float	fWheelRadius	= m_fRadius * fUpright;
			if ( fWheelRadius < 0.0f )
			{
				fWheelRadius	= 0.0f;
			}

			// The offset is local, so it is rotated into world space to start the ray just above
			// the wheel whatever its orientation.
			Vector3	v3Offset	= transform.rotation * m_v3RaycastOffset;
				
			bool	bDidIntersect	= Physics.Raycast(
										transform.position + v3Offset
									,	m_v3RaycastDirection
									,	out m_groundHitInfo
									,	fWheelRadius   
									,	m_nGroundLayerMask
									);
				
			Debug.DrawLine( transform.position + v3Offset, transform.position + v3Offset + m_v3RaycastDirection * fWheelRadius, Color.yellow );

			if ( bDidIntersect && m_groundHitInfo.distance < m_fRadius )
			{
				m_nTicksSinceOnGround = 0;

				if ( m_parentRigidBody )
				{
					// Apply a force in the ground normal direction - anywhere between 0-1 meters in length - depending on
					// how close we currently are to the ground ( i.e. how depressed the spring is )

					Vector3	v3WheelPos			= transform.position + v3Offset;
					Vector3	v3ToGround			= v3WheelPos - m_groundHitInfo.point;
					float	fStretchPercentage	= m_fRadius - m_groundHitInfo.distance;
					
					v3ToGround *= fStretchPercentage * 0.005f;
					
					// Oppose the spring force by using the different in current ground velocity projected onto the ground normal

					float		fForce		= Vector3.Dot( m_parentRigidBody.velocity, v3ToGround.normalized );

					// The result is a velocity change opposing motion along the contact axis.
					// Example: radius 1, hit distance 0.5 and velocity 2 toward the ground give
					// 0.5 × (0.5 × 0.005) = 0.00125, times 2 = 0.0025 away from the ground. At
					// zero velocity along the axis nothing is applied.
					v3ToGround *= -fForce;

					
					// VelocityChange ignores the body's mass, and applying it at the wheel
					// position also adds torque.
					m_parentRigidBody.AddForceAtPosition( v3ToGround, v3WheelPos, ForceMode.VelocityChange );

					
					m_fCollisionDepth	= m_groundHitInfo.distance;
				}

				m_v3GroundNormal	= m_groundHitInfo.normal;
				// Uses world right rather than the wheel's right, so forward is only meaningful
				// for a vehicle aligned with the world x axis.
				m_v3GroundForward	= Vector3.Cross( Vector3.right, m_v3GroundNormal ).normalized;
			}
			else if ( !IsOnGround() )
			{
				// Reached only after six missed steps; until then the last hit's normal and
				// forward are kept. The normal then points from the world origin to the wheel.
				m_v3GroundNormal	= transform.position.normalized;
				m_v3GroundForward	= Vector3.zero;
			}

			Debug.DrawLine( transform.position, transform.position + m_v3GroundForward, Color.magenta );


			// Apply 'anti-roll' force
			if ( m_parentRigidBody )
			{
				// A speed-squared threshold of 0.1 (about 0.32 units per second) keeps a near-zero
				// velocity from being normalised into a noisy direction.
				if ( m_parentRigidBody.velocity.sqrMagnitude > 0.1f && ( m_position & Position.Front ) != 0 )
				{
					Vector3		v3PlayerForce	= m_parentRigidBody.velocity.normalized;
					
					// Tilts the look-ahead ray against the pitch rate about the wheel's right
					// axis, so a nose that is rotating changes where the ray points.
					float		fRotAmount	= Vector3.Dot( m_parentRigidBody.angularVelocity, transform.right ) * 0.3f;
					v3PlayerForce		+= transform.up * -fRotAmount;

					v3PlayerForce.Normalize();

					RaycastHit	rayHit;

					bDidIntersect	= Physics.Raycast(
										transform.position + v3Offset
									,	v3PlayerForce         
									,	out rayHit
									,	m_fRadius * 2
									,	m_nGroundLayerMask
									);
						
					Debug.DrawLine( transform.position + v3Offset, transform.position + v3Offset + v3PlayerForce * m_fRadius * 2, Color.red );
					
					if ( bDidIntersect && rayHit.distance < m_fRadius * 2 )
					{
						Vector3	v3WheelPos			= transform.position + v3Offset;
						Vector3	v3ToGround			= transform.up;
						float	fStretchPercentage	= m_fRadius * 2 - rayHit.distance;
						
						// Pushes up harder the nearer the hit: with radius 1 and a hit at 0.5, the
						// upward velocity change is 2 − 0.5 = 1.5.
						v3ToGround	*= fStretchPercentage;
					
						m_parentRigidBody.AddForceAtPosition( v3ToGround, v3WheelPos, ForceMode.VelocityChange );
					}
				}
			}
		}
	}

	// ------------------------------------------
	// Private Data

	[ SerializeField ] private bool			m_bDriving		= false;
	[ SerializeField ] private bool			m_bSteering		= false;
	
	// How far out our collider extends
	[ SerializeField ] private float		m_fRadius		= 1.0f;

	private Vector3							m_v3RaycastOffset			= Vector3.up * 0.02f;
	private Vector3							m_v3RaycastDirection		= Vector3.down;

	[ SerializeField ] Position				m_position		= Position.Center;

	// Raycast layer(s) we recognise as ground
	private int								m_nGroundLayerMask	= 0;

	private	int								m_nTicksSinceOnGround;
	
	private Vector3							m_v3GroundNormal		= Vector3.zero;
	private Vector3							m_v3GroundForward		= Vector3.zero;

	private	RaycastHit						m_groundHitInfo;

	private Rigidbody						m_parentRigidBody;

	private Player							m_player;

	private float							m_fCollisionDepth		= 0.0f;

	[ SerializeField] GameObject[ ]			m_emitterPrefabList;
	private GameObject[ ]					m_emitterObjectList;
}
