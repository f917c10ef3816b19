/*
 * Cycles the MeshRenderer's material through a list. Each entry is held for its time in seconds,
 * and after the last entry the cycle returns to the first.
 */
using UnityEngine;

public class CycleMaterials : MonoBehaviour
{
    [System.Serializable]
    public struct CycleListItem
    {
        public Material material;
        public float time;
    }

    [SerializeField]
    CycleListItem[] m_cycleList;

    int m_nCurrentItem = 0;
    float m_fTime = 0.0f;

    MeshRenderer m_renderer;

    // Use this for initialization
    void Start ()
    {
        m_renderer = GetComponent<MeshRenderer>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (m_renderer == null)
        {
            return;
        }

        if (m_cycleList.Length < 1)
        {
            return;
        }

        m_fTime += Time.deltaTime;

        if (m_fTime > m_cycleList[m_nCurrentItem].time)
        {
            // Subtracting the entry time carries the leftover time into the next entry, so frame
            // timing does not drift the cycle. At most one entry advances per frame.
            m_fTime -= m_cycleList[m_nCurrentItem].time;

            m_nCurrentItem++;
            if (m_nCurrentItem >= m_cycleList.Length)
            {
                m_nCurrentItem = 0;
            }

            // An entry without a material keeps the previous material showing for its duration.
            if (m_cycleList[m_nCurrentItem].material)
            {
                m_renderer.material = m_cycleList[m_nCurrentItem].material;
            }
        }
	}
}
