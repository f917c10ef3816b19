/*
 * Keeps a light's rotation fixed relative to a target's position around the world x axis. Start
 * stores the offset between the light and a helper object that looks from the flattened target
 * position toward the origin. Update reapplies that offset as the target moves.
 */
using UnityEngine;

public class WorldDirectionalLight : MonoBehaviour
{
	[SerializeField]
	private Transform m_target;

	private GameObject m_tempObject;
	private Quaternion m_rotationOffset = Quaternion.identity;

	// Use this for initialization
	void Start()
	{
		m_tempObject = new GameObject();
		if (m_target != null)
		{
			Vector3 v3 = m_target.position;
			v3.x = 0;
			m_tempObject.transform.position = v3;
			m_tempObject.transform.LookAt(Vector3.zero, v3.normalized);
			// Offset such that helper rotation times offset gives the light's starting rotation.
			m_rotationOffset = Quaternion.Inverse(m_tempObject.transform.rotation) * transform.rotation;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (m_target == null)
		{
			return;
		}
		Vector3 v3 = m_target.position;
		v3.x = 0;
		m_tempObject.transform.position = v3;
		m_tempObject.transform.LookAt(Vector3.zero, v3.normalized);
		transform.rotation = m_tempObject.transform.rotation * m_rotationOffset;
	}

	public void SetTarget(Transform target)
	{
		m_target = target;
	}
}
