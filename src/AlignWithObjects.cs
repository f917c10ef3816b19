/*
 * Each physics step, places this object midway between two transforms and turns it. With no
 * reference, it faces the average forward of the two and uses their average up. With a reference,
 * it faces the reference's forward, and its up is perpendicular to that forward and to the line
 * from the first object to the second.
 */
using UnityEngine;

public class AlignWithObjects : MonoBehaviour
{
    [SerializeField]
    Transform m_transform1;
    [SerializeField]
    Transform m_transform2;
    [SerializeField]
    Transform m_transformReference;

    Vector3 m_v3Pos1;
    Vector3 m_v3Pos2;

    // Use this for initialization
    void Start ()
    {
        // Removing the component at start means FixedUpdate never reads a missing transform.
        if (m_transform1 == null || m_transform2 == null)
        {
            Destroy(this);
        }
	}
	
	// Update is called once per frame
	void FixedUpdate ()
    {
        m_v3Pos1 = m_transform1.position;
        m_v3Pos2 = m_transform2.position;

        transform.position = (m_v3Pos1 + m_v3Pos2) * 0.5f;

        if (m_transformReference == null)
        {
            transform.LookAt(transform.position + (m_transform1.forward + m_transform2.forward).normalized, (m_transform1.up + m_transform2.up).normalized);
        }
        else
        {
            Vector3 vForward = m_transformReference.forward;
            Vector3 vRight = (m_v3Pos2 - m_v3Pos1).normalized;
            Vector3 up = Vector3.Cross(vForward, vRight).normalized;
            transform.LookAt(transform.position + vForward, up);
        }
    }
}
