/*
 * Moves the object from its fixed starting pose to a place in front of the main camera as the
 * camera's fly-in ends. It stays pinned at its start pose until the fly-in has 1.1 seconds or less
 * left. It then eases its local z toward the camera's distance from the origin, ignoring x, minus
 * m_distanceFromOrigin. After the fly-in it tracks that depth every frame and sets local x to
 * minus the camera's x. Without a GameCamera on the main camera, it starts directly in that
 * tracking state.
 */
using UnityEngine;

public class Cabinet : MonoBehaviour
{
    enum State
    {
        Stable,
        Camera,
        Transition
    }

    State m_eState;
    GameCamera m_gameCamera;
    Vector3 m_v3StartWorldPos;
    Vector3 m_v3StartLocalPos;
    Quaternion m_qStartWorldRotation;
    float m_fTimer;
    [SerializeField]
    float m_distanceFromOrigin = 2.0f;

    // Use this for initialization
    void Start ()
    {
        m_v3StartWorldPos = transform.position;
        m_v3StartLocalPos = transform.localPosition;
        m_qStartWorldRotation = transform.rotation;
        m_gameCamera = Camera.main.GetComponent<GameCamera>();

        if (m_gameCamera == null)
        {
            m_eState = State.Camera;
        }
        else
        {
            m_eState = State.Stable;
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
		if (m_eState == State.Stable)
        {
            transform.position = m_v3StartWorldPos;
            transform.rotation = m_qStartWorldRotation;

            if (m_gameCamera.GetFlyInTimeRemaining() <= 1.1f)
            {
                m_eState = State.Transition;
            }
        }
        else if (m_eState == State.Transition)
        {
            // The timer is 1 minus the remaining fly-in time, so it reaches 1.0 when the remaining
            // time reaches 0.
            m_fTimer = 1.0f - m_gameCamera.GetFlyInTimeRemaining();
            if (m_fTimer < 1.0f)
            {
                // The pose is reset every frame, so the lerp below always starts from the start
                // pose and never compounds across frames. The last frame keeps the pose reached.
                transform.position = m_v3StartWorldPos;
                transform.rotation = m_qStartWorldRotation;

                Vector3 v3CameraNoX = Camera.main.transform.position;
                // Zeroing x makes the distance use only y and z. A camera at (5, 3, 4) gives a
                // distance of 5.
                v3CameraNoX.x = 0.0f;

                float fDist = v3CameraNoX.magnitude;

                Vector3 v3TargetLocalPos = transform.localPosition;

                v3TargetLocalPos.z = fDist - m_distanceFromOrigin;
                v3TargetLocalPos.x = 0.0f;

                // The lerp stays 0 until the timer reaches 0.9, then ramps to 1 over the next 1/15
                // second. For example, a timer of 0.95 gives 0.75.
                float fLerp = (m_fTimer - 0.9f) * 15.0f;
                if (fLerp < 0.0f)
                {
                    fLerp = 0.0f;
                }
                if(fLerp > 1.0f)
                {
                    fLerp = 1.0f;
                }

                transform.localPosition = transform.localPosition + (v3TargetLocalPos - transform.localPosition) * fLerp;
            }
            else
            {
                m_eState = State.Camera;
            }
        }
        else
        {
            Vector3 v3CameraNoX = Camera.main.transform.position;
            v3CameraNoX.x = 0.0f;

            float fDist = v3CameraNoX.magnitude;

            Vector3 v3TargetLocalPos = transform.localPosition;

            v3TargetLocalPos.z = fDist - m_distanceFromOrigin;
            v3TargetLocalPos.x = -Camera.main.transform.position.x;

            transform.localPosition = v3TargetLocalPos;
        }
	}
}
