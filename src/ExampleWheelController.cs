/*
 * Spins a rigidbody about its local x axis in response to the up and down arrow keys. The
 * resulting spin is fed into a motion amount on a material.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    // Start is called before the first frame update
    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // The angular velocity cap is raised to 100, the same value used as the divisor below.
        m_Rigidbody.maxAngularVelocity = 100.0f;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1.0f * acceleration, 0.0f, 0.0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1.0f * acceleration, 0.0f, 0.0f), ForceMode.Acceleration);
        }

        // The negated x spin divided by 100 gives the motion amount, which is clamped to ±0.25.
        // Any spin of 25 or more in either direction therefore saturates it.
        float vel = (-m_Rigidbody.angularVelocity.x) / 100.0f;

        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(vel, -0.25f, 0.25f));
        }
    }
}
