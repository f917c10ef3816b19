/*
 * Wraps one object placed on the tube terrain: it holds a GameObject, reads per-id spawn settings
 * from the current world info, and snaps the object onto the terrain by raycasting inward along
 * its radial direction. WorldMesh drives it in a fixed order: SetWorldInfoId, Activate,
 * SetPositionDir, SetSector, SetObject, then UpdatePosition. SetWorldInfoId and SetObject each
 * call SetScale. SetScale adds a random amount to the current local scale, so each call grows the
 * object a little more.
 */
using UnityEngine;

/**
 * Holds information about a single object placed on the world mesh
 */
public class WorldObject
{
    private int m_nSector;
    private bool m_bActive = false;
    private GameObject m_gameObject;
    private int m_nWorldInfoId;
    private Vector3 m_v3PositionDir = Vector3.up;
    private Vector3 m_v3RayCastPos = Vector3.up * 1000;
    private float m_fAdditionalHeight = 0.0f;
    private bool m_bAlignToTerrain = true;
    private bool m_bRandomRotation = true;
    private float m_fRotationMax = 360.0f;
    /// <summary>
    /// When managed, this object makes its own clone of the given GameObject and destroys it later;
    /// when unmanaged, it stores the given object as is and never scales or destroys it.
    /// </summary>
    private bool m_bManaged = true;
    private float m_fSpawnPositionScale = 1.0f;

    /// <summary>
    /// Destroys the managed clone. WorldMesh calls it from OnDestroy, on the main thread: a
    /// finalizer runs on the garbage collector's thread, where the Unity Object API is not allowed.
    /// </summary>
    public void Destroy()
    {
        // The implicit bool of a UnityEngine.Object is false both for null and for an object that
        // is already destroyed.
        if ( m_gameObject && m_bManaged )
        {
            UnityEngine.Object.Destroy( m_gameObject );
        }
    }

    public void SetManaged( bool bSet )
    {
        m_bManaged = bSet;
    }

    /**
     * Replaces old gameObject with new game Object
     */
    public void SetObject(GameObject gameObject)
    {
        // The old clone is destroyed before the new one is made; passing null only clears the
        // object.
        if ( m_bManaged )
        {
            if (m_gameObject)
            {
                UnityEngine.Object.Destroy(m_gameObject);
                m_gameObject = null;
            }

            if (gameObject)
            {
                m_gameObject = GameObject.Instantiate(gameObject);
            }
        }
        else
        {
            m_gameObject = gameObject;
        }

        SetScale();
    }

    public void SetPositionDir(Vector3 v3PosDir)
    {
        // The x part is dropped before normalising, so the direction points from the tube's axis
        // out to the spawn point. For example, (3, 0, -10) with scale 0.5 gives the direction (0,
        // 0, -1) and the ray origin (1.5, 0, -4000).
        m_v3PositionDir = v3PosDir;
        m_v3PositionDir.x = 0.0f;
        m_v3PositionDir.Normalize();
        m_v3RayCastPos = m_v3PositionDir;
        m_v3RayCastPos *= 4000.0f;
        m_v3RayCastPos.x = v3PosDir.x * m_fSpawnPositionScale;
    }

    public void Activate()
    {
        m_bActive = true;
    }

    public void Deactivate()
    {
        m_bActive = false;
    }

    public bool IsActive()
    {
        return m_bActive;
    }

    public void UpdatePosition()
    {
        if ( !IsActive() )
        {
            return;
        }

        RaycastHit rayCastHit;


        // A miss deactivates the object, so EvolveWorld skips it from then on.
        if ( Physics.Raycast(m_v3RayCastPos, -m_v3PositionDir, out rayCastHit, 10000.0f, Game.knLayerTerrainMask ) )
        {
            // Set the position of the game object
            m_gameObject.transform.position = rayCastHit.point + (m_v3PositionDir * m_fAdditionalHeight);
            // Future proofing in case one day the World/terrain doesnt alighn to the direction.
            Vector3 v3Forward = rayCastHit.point.normalized;
            // If forward matched the normal, the cross product below would be zero, so forward is
            // tilted along +x first.
            if ( v3Forward == rayCastHit.normal )
            {
                v3Forward = (rayCastHit.point + Vector3.right).normalized;
            }

            if ( m_bAlignToTerrain )
            {
                // Right is perpendicular to both forward and the surface normal. Looking toward it
                // with the normal as up stands the object on the surface.
                Vector3 v3Right = Vector3.Cross(v3Forward, rayCastHit.normal).normalized;
                m_gameObject.transform.LookAt(rayCastHit.point + v3Right, rayCastHit.normal);
            }
            else
            {
                // On worlds that are round etc, this wont work and might not generally work on spheres.
                v3Forward = m_gameObject.transform.position;
                // With x removed, up points straight out from the tube axis, whatever the slope of
                // the surface.
                v3Forward.x = 0.0f;
                v3Forward.Normalize();
                Vector3 v3Right = Vector3.Cross(Vector3.right, v3Forward).normalized;
                m_gameObject.transform.LookAt(m_gameObject.transform.position + v3Right, v3Forward);

                if ( m_bRandomRotation )
                {
                    m_gameObject.transform.Rotate(Vector3.up, Random.Range(-m_fRotationMax, m_fRotationMax), Space.Self);
                }
            }
        }
        else
        {
            Deactivate();
        }
    }

    public void SetSector( int nSector )
    {
        m_nSector = nSector;
    }

    public int GetSector()
    {
        return m_nSector;
    }

    // SetWorldInfoId
    // Sets and applies world info parameters for this object.
    public void SetWorldInfoId(int id)
    {
        m_nWorldInfoId = id;

        WorldInfo worldInfo = Game.GetInstance().GetWorld().GetWorldInfo();

        // A null list or an id out of range keeps the settings from the previous id.
        if (worldInfo.m_objectsToSpawn != null && id >= 0 && id < worldInfo.m_objectsToSpawn.Length)
        {
            m_fAdditionalHeight = worldInfo.m_objectsToSpawn[id].baseHeight + Random.RandomRange(-worldInfo.m_objectsToSpawn[id].heightRandomisation, worldInfo.m_objectsToSpawn[id].heightRandomisation);
            m_bAlignToTerrain = !worldInfo.m_objectsToSpawn[id].disableTerrainAlignment;
            m_bRandomRotation = !worldInfo.m_objectsToSpawn[id].disableRandomRotation;
            // A reduction of 0.25 gives 0.75. Any result outside 0 to 1 falls back to 1; for
            // example, -0.5 gives 1.5, which becomes 1.
            m_fSpawnPositionScale = 1.0f - worldInfo.m_objectsToSpawn[id].spawnPositionReduction;
            if ( m_fSpawnPositionScale > 1.0f || m_fSpawnPositionScale < 0.0f )
            {
                m_fSpawnPositionScale = 1.0f;
            }

            if (m_bRandomRotation)
            {
                m_fRotationMax = worldInfo.m_objectsToSpawn[id].randomRotationMax;
                // Zero, negative or above-180 values become 180; the value is used as a
                // plus-or-minus range at the rotate call.
                if (m_fRotationMax <= 0.0f || m_fRotationMax > 180.0f )
                {
                    m_fRotationMax = 180.0f;
                }
            }
            else
            {
                m_fRotationMax = 180.0f;
            }
        }
        worldInfo = null;

        SetScale(); // Update game object
    }

    // SetScale
    // Set the scale of the game object
    private void SetScale()
    {
        if (m_gameObject == null)
        {
            return;
        }

        if ( !m_bManaged )
        {
            return;
        }

        float fScale = 0.0f;

        WorldInfo worldInfo = Game.GetInstance().GetWorld().GetWorldInfo();

        if (worldInfo.m_objectsToSpawn != null&& m_nWorldInfoId >= 0 && m_nWorldInfoId < worldInfo.m_objectsToSpawn.Length)
        {
            fScale = worldInfo.m_objectsToSpawn[m_nWorldInfoId].scaleRandomisation;
            // The amount is random from 0 up to the id's scaleRandomisation, and 0 when the id has
            // no entry.
            fScale = Random.Range(0, fScale);
        }
        worldInfo = null;

        Vector3 v3CurrentScale = m_gameObject.transform.localScale;
        v3CurrentScale.x += fScale;
        v3CurrentScale.y += fScale;
        v3CurrentScale.z += fScale;

        m_gameObject.transform.localScale = v3CurrentScale;
    }
    
    public void SetLayer( int nLayer, bool bForce )
    {
        if ( m_gameObject == null )
        {
            return;
        }

        // Unless forced, only an object still on the default layer 0 is moved.
        if (bForce || m_gameObject.layer == 0 )
        {
            m_gameObject.layer = nLayer;


            // Also go through the children and set them to the same layer
            Transform transforms = m_gameObject.GetComponentInChildren<Transform>();
            // GetComponentInChildren returns this object's own Transform, and a foreach over a
            // Transform visits only its direct children.
            foreach (Transform childTransform in transforms)
            {
                childTransform.gameObject.layer = nLayer;
            }
        }
    }
}
