using System;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
	//we set these values in the editor
	//m_bFollowX - we used to have the option to set whether we wanted follow the player in the X direction
	//but do so a lot of the shenanagins with camera distance and view isn't needed
	//m_worldTransfrom
	//used for the player's camera to try to center on the world - so that the scatterers match up at either side
	//m_target - any game object who's position we're tracking
	//m_fLockOffset - how close to the world edge we should constrain the camera to - normally we include the 
	//width of one scattering section here.
	//m_bHideEdges - whether we use the cheaper constrain (by value) or the more expensive constrain by distance to the edge
	//m_transformListIntro - the control points used for the camera flyin animation

	[SerializeField] private bool m_bFollowX;
	[SerializeField] private Vector3 m_v3AdditionalOffset = Vector3.zero;
	[SerializeField] private Vector3 m_v3AdditionalRotation = Vector3.zero;
	

	[SerializeField] private Transform m_worldTransform;
	[SerializeField] private Rigidbody m_target;
    [SerializeField] private Transform m_lookatTarget;
	[SerializeField] private float m_fFlyInTime = 3.0f;
	[SerializeField] private float m_fLockOffset;
	[SerializeField] private bool m_bHideEdges = false;
	[SerializeField] private Transform[] m_transformListIntro;

	private Vector3 m_v3Offset = Vector3.zero;
	private Vector3[] m_frustumCornersFar = new Vector3[4];
	private Vector3[] m_frustumCornersNear = new Vector3[4];
	private Vector3 m_v3WorldLeft = Vector3.zero;
	private Vector3 m_v3WorldRight = Vector3.zero;
	private Vector3 m_v3LeftNormalBase;
	private Vector3 m_v3RightNormalBase;
	private Vector3 m_v3LeftNormal;
	private Vector3 m_v3RightNormal;
	private float m_fCutoff;


	const int knFrustumBottomLeft = 0;
	const int knFrustumTopLeft = 1;
	const int knFrustumTopRight = 2;
	const int knFrustumBottomRight = 3;

	public const int Flag_None = 0;
	public const int Flag_LockedLeft = 1;
	public const int Flag_LockedRight = 2;
	private int m_nFlags;
	private bool m_bInitialised = false;

	private Mode m_eMode;
	private float m_fStateTime;
	private float m_fMaxVisibleOffset;


    //return whether we're in the intro animation or battling it on
    public Mode GetMode()
    {
        return m_eMode;
    }

    void Start ()
	{
		// The offset is stored in the target's local space so it can be re-rotated around the
		// curved ground each step.
		m_v3Offset = transform.position - m_target.transform.position;
		transform.LookAt(m_target.transform, m_target.transform.forward);
		m_v3Offset += m_v3AdditionalOffset.x * Vector3.right + m_v3AdditionalOffset.y * transform.forward + m_v3AdditionalOffset.z * transform.up;
		m_v3Offset = Quaternion.Inverse(m_target.transform.rotation) * m_v3Offset;
		// With no intro points the camera starts in game mode, but m_bInitialised stays false
		// until OnScreenResize runs.
		if (m_transformListIntro == null || m_transformListIntro.Length == 0)
		{
			m_eMode = Mode.Game;
		}
		else
		{
			transform.position = m_transformListIntro[0].position;
			transform.rotation = m_transformListIntro[0].rotation;
		}
		OnWorldMeshChanged();
	}

    void Update()
	{
    }

	public float GetFlyInTimeRemaining()
	{
		if (m_eMode == Mode.FlyIn)
		{
			return m_fFlyInTime - m_fStateTime;
		}
		return 0.0f;
	}

	public Vector3 GetLastFlyInPosition()
	{
		// The fly-in reads indices 0 to 2, so it needs at least three intro transforms.
		if(m_transformListIntro.Length < 3)
			return Vector3.zero;
		return m_transformListIntro[2].position;
	}


    //Camera intro here - using a base curve
    //However, the last part of the camera's motion has a perturbation
    //which ensures that player always starts off in a good position - even when the screen resizes
    void FixedUpdate ()
	{
		// Nothing moves until OnScreenResize has computed the frustum normals and cutoff.
		if (m_target == null || m_worldTransform == null || !m_bInitialised)
		{
			return;
		}

		if(m_eMode == Mode.FlyIn)
		{
			m_fStateTime += Time.fixedDeltaTime;
			if(m_fStateTime > m_fFlyInTime)
			{
				m_eMode = Mode.Game;
				// The view normals and cutoff are recomputed from the final camera pose before
				// following starts.
				OnScreenResize();
                Game gameInstance = Game.GetInstance();
                if ( gameInstance != null )
                {
                    gameInstance.OnFlyInComplete();
                }
				return;
			}

			//this computes how the camera should move - this perturbation around the main base curve ensures
			//that the player always starts in the good position

			float fLerp = Mathf.Sin((m_fStateTime / m_fFlyInTime) * Mathf.PI * 0.5f);

			Vector3 v3DirectionA = (m_transformListIntro[2].position - m_transformListIntro[0].position);
			Vector3 v3DirectionB = (m_transformListIntro[0].position - m_transformListIntro[1].position);
			Vector3 v3KeyPoint = m_transformListIntro[0].position;

			transform.position = v3KeyPoint + v3DirectionA * fLerp;
			Vector3 right = Vector3.Cross(v3DirectionB.normalized, v3DirectionA.normalized).normalized;
			right = Vector3.Cross(v3DirectionA.normalized, right).normalized;			
			// The sideways bend is sin(fLerp·π), which is zero at both ends, so the path starts at
			// point 0 and ends exactly at point 2.
			transform.position -= Vector3.Dot(v3DirectionB, right) * Mathf.Sin(fLerp * Mathf.PI) * right;
			transform.LookAt(new Vector3(0.0f, 0.0f, 0.0f));
			return;
		}

		m_v3LeftNormal = Camera.main.transform.TransformVector(m_v3LeftNormalBase);
		m_v3RightNormal = Camera.main.transform.TransformVector(m_v3RightNormalBase);

		int nPrevFlags = m_nFlags;
		m_nFlags = Flag_None;
		// The ground normal points from the world's x axis to the target, so the world is treated
		// as a cylinder along x.
		Vector3 groundNormal = m_target.transform.position;
		groundNormal.x = 0.0f;
		groundNormal.Normalize();
		Vector3 forward = Vector3.Cross(groundNormal, Vector3.right).normalized;		
		Quaternion rotation;
		rotation = new Quaternion();
        rotation.SetLookRotation(-forward, groundNormal);
		Vector3 v3Target = m_target.transform.position + rotation * m_v3Offset;
		if (m_bFollowX)
		{
			v3Target.x = m_target.position.x + m_v3AdditionalOffset.x;
		}
		// If the target is on the far side of the cylinder, the camera jumps there rather than
		// easing through the world.
		if (Vector3.Dot(v3Target.normalized, transform.position.normalized) <= 0.0f)
		{//on opposite sides
			transform.position = v3Target;
		}
		else
		{
			Vector3 v3Step = v3Target - transform.position;
			// The easing fraction grows with the squared distance and is capped at 0.1, so far
			// targets close 10 percent of the gap per step.
			float fReachDistance = Mathf.Clamp(v3Step.sqrMagnitude * 0.1f, 0.0f, 0.1f);
			if (m_bHideEdges)
			{
				transform.position = ConstrainToVisiblePlayArea(transform.position + v3Step * fReachDistance);
			}
			else
			{
				Vector3 v3NewPos = transform.position + v3Step * fReachDistance;
				if (v3NewPos.x < -m_fCutoff)
				{
					v3NewPos.x = -m_fCutoff;
				}
				else if (v3NewPos.x > m_fCutoff)
				{
					v3NewPos.x = m_fCutoff;
				}
				transform.position = v3NewPos;
			}
		}

		if (m_lookatTarget != null)
		{
			transform.LookAt(m_lookatTarget, groundNormal);
			transform.Rotate(m_v3AdditionalRotation);
		}
		else
		{
			Vector3 groundNormalPoint = transform.position * 0.5f;
			groundNormalPoint.x = transform.position.x;

			Vector3 up = Vector3.Cross(Vector3.right, transform.position.normalized);
			transform.LookAt(groundNormalPoint, up);
			transform.Rotate(m_v3AdditionalRotation);
		}
	}

	public int GetFlags()
	{
		return m_nFlags;
	}

	public void SetFollowX(bool bFollow)
	{
		m_bFollowX = bFollow;
	}

	public void SetTarget(Rigidbody target)
	{
		m_target = target;
	}

	public bool IsLeftOfScreen(Vector3 v3Point)
	{
		v3Point = v3Point - m_v3WorldLeft;
		bool bIsBehind = Vector3.Dot(m_v3LeftNormal, v3Point) < 0.0f;
		return bIsBehind;
	}

	public bool IsRightOfScreen(Vector3 v3Point)
	{
		v3Point = v3Point - m_v3WorldRight;
		bool bIsBehind = Vector3.Dot(m_v3RightNormal, v3Point) < 0.0f;
		return bIsBehind;
	}

	public bool IsLeftOfMaxVisible(Vector3 v3Point)
	{
		if(v3Point.x < m_v3WorldLeft.x + m_fMaxVisibleOffset)
		{
			return true;
		}
		return false;
	}

	public bool IsRightOfMaxVisible(Vector3 v3Point)
	{
		if (v3Point.x > m_v3WorldRight.x - m_fMaxVisibleOffset)
		{
			return true;
		}
		return false;
	}

	public Vector3 ConstrainToVisiblePlayArea(Vector3 v3Point)
	{
		Vector3 v3diff = v3Point - m_v3WorldLeft;
		Vector3 v3diffr = v3Point - m_v3WorldRight;
		float fLeftResult = Vector3.Dot(m_v3LeftNormal, v3diff);
		float fRightResult = Vector3.Dot(m_v3RightNormal, v3diffr);
		if (fLeftResult < 0.0f && fRightResult < 0.0f)
		{
			v3Point.x = 0.0f;
			return v3Point;
		}

		if (fLeftResult < 0.0f)
		{
			v3Point = v3Point + (m_v3LeftNormal * -fLeftResult);
			v3diffr = v3Point - m_v3WorldRight;
			fRightResult = Vector3.Dot(m_v3RightNormal, v3diffr);
			if (fRightResult < 0.0f)
			{//point is outside the world area
				v3Point.x = 0.0f;
			}
		}
		else if (fRightResult < 0.0f)
		{
			v3Point = v3Point + (m_v3RightNormal * -fRightResult);
			v3diff = v3Point - m_v3WorldLeft;
			fLeftResult = Vector3.Dot(m_v3LeftNormal, v3diff);
			if (fLeftResult < 0.0f)
			{//point is outside the world area
				v3Point.x = 0.0f;
			}
		}
		return v3Point;
	}

	//Specifically to keep the player locked to a distance from the edges
	public Vector3 ConstrainToMaxVisiblePlayArea(Vector3 v3Point)
	{
		if (v3Point.x > m_v3WorldRight.x - m_fMaxVisibleOffset)
		{
			v3Point.x = m_v3WorldRight.x - m_fMaxVisibleOffset;
		}
		else if (v3Point.x < m_v3WorldLeft.x + m_fMaxVisibleOffset)
		{
			v3Point.x = m_v3WorldLeft.x + m_fMaxVisibleOffset;
		}
		return v3Point;
	}

    //after the screen resizes, and when we enter gameplay we calculate the normals of the screen view
    public void OnScreenResize()
    {
        float farClip = Camera.main.farClipPlane;
        float nearClip = Camera.main.nearClipPlane;
        Camera.main.CalculateFrustumCorners(new Rect(0.0f, 0.0f, 1.0f, 1.0f), farClip, Camera.MonoOrStereoscopicEye.Mono, m_frustumCornersFar);
        Camera.main.CalculateFrustumCorners(new Rect(0.0f, 0.0f, 1.0f, 1.0f), nearClip, Camera.MonoOrStereoscopicEye.Mono, m_frustumCornersNear);

        Vector3 v3BaseDirection = (m_frustumCornersFar[knFrustumBottomLeft] - m_frustumCornersNear[knFrustumBottomLeft]).normalized;
        Vector3 v3AdditionalDirection = (m_frustumCornersNear[knFrustumBottomRight] - m_frustumCornersNear[knFrustumBottomLeft]).normalized;

        // The double cross product gives a normal lying in the frustum's left plane-edge
        // direction, pointing inward; the right side mirrors it.
        m_v3LeftNormalBase = Vector3.Cross(v3BaseDirection, v3AdditionalDirection);
        m_v3LeftNormalBase.Normalize();
        m_v3LeftNormalBase = Vector3.Cross(m_v3LeftNormalBase, v3BaseDirection);
        m_v3LeftNormalBase.Normalize();

        v3BaseDirection = (m_frustumCornersFar[knFrustumBottomRight] - m_frustumCornersNear[knFrustumBottomRight]).normalized;
        v3AdditionalDirection = (m_frustumCornersNear[knFrustumBottomLeft] - m_frustumCornersNear[knFrustumBottomRight]).normalized;

        m_v3RightNormalBase = Vector3.Cross(v3BaseDirection, v3AdditionalDirection);
        m_v3RightNormalBase.Normalize();
        m_v3RightNormalBase = Vector3.Cross(m_v3RightNormalBase, v3BaseDirection);
        m_v3RightNormalBase.Normalize();


        m_v3LeftNormal = Camera.main.transform.TransformVector(m_v3LeftNormalBase);
        m_v3RightNormal = Camera.main.transform.TransformVector(m_v3RightNormalBase);

        float aspectRatio = (float)(Screen.width) / (float)(Screen.height);
        // Wide screens above 1.7:1 use a fixed 0.1 margin; narrower screens use 0.2 times the
        // aspect, e.g. 1.5 gives 0.3, capped at 0.4.
        if (aspectRatio > 1.7f)
        {
            m_fMaxVisibleOffset = 0.1f;
        }
        else
        {
            m_fMaxVisibleOffset = Mathf.Clamp(0.2f * aspectRatio, 0.0f, 0.4f);
        }

        //use the major axis of the board to figure out where the cutoff of the GameWorld - so we never render
        //behind the world.
        Vector3 v3Projected = transform.position;
        v3Projected.x = 0.0f;
        v3Projected.Normalize();
        // The point at radius 7 with x = 10 is pushed back inside the view, and its x becomes the
        // cheap clamp used when m_bHideEdges is off.
        v3Projected *= 7.0f;
        v3Projected.x = 10.0f;

        //find a point on the projected line which the user can see.
        v3Projected = ConstrainToVisiblePlayArea(v3Projected);
        m_fCutoff = v3Projected.x;
        m_bInitialised = true;
    }

	public void OnWorldMeshChanged()
	{
		// The world's edges sit half the mesh width from the centre, moved inward by the lock
		// offset, and are symmetric about x = 0.
		m_v3WorldLeft = new Vector3(-Game.GetInstance().GetWorldMesh().GetWidth() * 0.5f + m_fLockOffset, 0.0f, 0.0f);
		m_v3WorldRight = -m_v3WorldLeft;
	}


	public float GetLockingOffset()
	{
		return m_fLockOffset;
	}

    public enum Mode
    {
        FlyIn,
        Game,
        CameraLocked
    }
}
