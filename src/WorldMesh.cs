using UnityEngine;

/**
 * WorldMesh 
 * A generated mesh for the terrain of the game world.
 * Keeps track of other objectives/gameobjects/hazards, deactivating/activating them as they leave/enter the world.
 */
public class WorldMesh : MonoBehaviour
{
    public static int k_nMaxObjects = 200;  // Hard cap on how many objects the world can spawn before it stops

    struct SectorInfo
    {
        public Vector3 v3BaseNormal;   // Two normals are for when we deform the terrain
        public Vector3 v3TransformedNormal;
        public float fFrequencyX;
        public float fFrequencyY;
        public float fPathX;
    }

    [SerializeField]
    private int m_nSegmentCount = 20;   // Amount of sections around the tube

    [SerializeField]
    private int m_nHorizontalResolution = 20;   // Notated Resolution, we add an extra vert to close the row

    private int m_nHorizontalVertResolution = 20;   // How many verts we actually generate

    [SerializeField]
    private float m_fRadius = 10.0f;    // Radius of the world tube

    [SerializeField]
    private float m_fWidth = 50.0f;     // Width of the world tube

    private float m_fScaledWidth = 50.0f;   // Scaled width of the world tube

    [SerializeField]
    private float m_fSpeed = 1.0f;      // Speed of the world tube

    // Data about the mesh itself
    private Mesh m_mesh;
    private MeshFilter m_filter;
    private MeshRenderer m_renderer;
    private Material m_materialToApply;

    // Colours
    [SerializeField]
    private Color32 m_colourDefault;    // Default colour of the mesh

    // Gameobject counts
    private int m_nCollisionObjectCount;   // Holds the amount of collision objects that has been spawned (will reset on every game restart)
    private int m_nDecorationObjectCount;   // Holds the amount of decoration objects that has been spawned
    private int m_nSkyObjectCount;   // Holds the amount of sky objects that has been spawned
    WorldObject[] m_objectList;             // Holds a list of all worldobjects within this mesh
    // Colours
    private Color32 m_colourClear;          // A clear colour 
    private Color32[] m_colours;            // The current colour for each vertex of the mesh
    // Vertex data
    private Vector3[] m_verts;              // The vertices of the mesh
    private Vector3[] m_baseVerts;          // The base vertices of the mesh, not deformed
    private Vector3[] m_normals;            // The normals of the mesh
    private int m_nVertCount;               // Amount of vertices in the mesh
    // Triangle data
    private int[] m_triangles;              // The triangles in the mesh
    private int m_nTriangleCount;           // Number of triangles
    // Base/Internal to final mapping
    private int[,] m_pnBaseToRenderVerts;
    // Collider
    private MeshCollider m_collider;    // The mesh collider
    // World/Worldinfo pointers
    private WorldInfo m_worldInfo;
    private World m_world;

    private Vector3 m_v3Temp;   // Might need to make thread safe, should be used thread safely

    private SectorInfo[] m_sectorInfo;  // Holds individual info for the sectors, used to create a wavy effect

    private Vector3 m_v3PlayerPosition = Vector3.zero;
    private float m_fTimeSincePlayerDodged = 1000.0f;

    enum State
    {
        Uninitialised,
        Initialising,
        Ready,
    }

    private State m_eState;      // Current state of the worldmesh

    private static int UPDATE_FLAG_NONE = 0x00;
    private static int UPDATE_FLAG_COLOURS = 0x01;
    private static int UPDATE_FLAG_VERTS = 0x02;
    private static int UPDATE_FLAG_FORCE = 0x04;
    private static int UPDATE_FLAG_NORMALS = 0x08;
    private int m_nUpdateFlags = UPDATE_FLAG_NONE;

    // Evolution time tracking
    private float m_fEvolveTime;

    // Internal Pathway tracking
    private float m_fPathMove; // How far we've gone in a direction
    private float m_fPathDirection; // Which way we're moving
    private float m_fPathTime; // When to change direction

    private float m_fObjectSpawnTime;
    private float m_fDecorationSpawnTime;
    private float m_fSkySpawnTime;
    private int m_nCurrentObject;

    int nLastSectorUpdated = -1;

    int nPathWidth = 5;
    int nPathStart = 5;
    int nPathEnd = 10;

    //=================================================
    // Unity Functions
    //=================================================
    // Start is called before the first frame update
    void Start()
    {
        m_nHorizontalVertResolution = m_nHorizontalResolution+1;    // Horizontal verts = horizontal resolution +1

        m_v3Temp = new Vector3();
        m_colourClear = new Color32(0,0,0,0);
        // Each section holds m_nHorizontalResolution+1 base verts, so with the defaults of 20
        // segments and resolution 20 this is 20 * 21 = 420 base verts.
        m_nVertCount = (m_nSegmentCount * (m_nHorizontalResolution + 1));
        m_nTriangleCount = (m_nSegmentCount * m_nHorizontalResolution * 2);
        m_baseVerts = new Vector3[m_nVertCount];
        // Render verts are not shared: every triangle owns three verts so that each face can take
        // a flat normal. With the defaults that is 800 triangles * 3 = 2400 verts.
        m_verts = new Vector3[m_nTriangleCount * 3];
        m_normals = new Vector3[m_nTriangleCount * 3];
        m_triangles = new int[m_nTriangleCount * 3];
        m_colours = new Color32[m_nVertCount];

        // Each base vert can feed up to 8 render verts, and -1 marks an empty slot. An interior
        // vert is used by 6 corners in practice, so 8 leaves headroom.
        m_pnBaseToRenderVerts = new int[m_nVertCount, 8];
        for ( int nIndex = 0; nIndex < m_nVertCount; nIndex++ )
        {
            for (int nInnerIndex = 0; nInnerIndex < 8; ++nInnerIndex )
            {
                m_pnBaseToRenderVerts[nIndex, nInnerIndex] = -1;
            }
        }

        m_sectorInfo = new SectorInfo[m_nSegmentCount];

        // object list
        m_objectList = new WorldObject[k_nMaxObjects];
        for (int nIndex = 0; nIndex < k_nMaxObjects; ++nIndex )
        {
            m_objectList[nIndex] = new WorldObject();
        }

        m_eState = State.Initialising;
        // Initialise returns at once while the state is Uninitialised, so the state must be set to
        // Initialising before this call or no geometry is built.
        Initialise();   // Second stage initialisation

        //-------------------------------------------------
        // Generate the mesh
        m_renderer = GetComponent<MeshRenderer>();
        m_filter = GetComponent<MeshFilter>();
        m_collider = GetComponent<MeshCollider>();
        m_mesh = new Mesh();
        m_mesh.MarkDynamic();
        // The mesh is assigned only after Initialise has filled m_verts and m_triangles. Assigning
        // the triangles first would index into verts that have not been uploaded yet.
        m_mesh.vertices = m_verts;
        m_mesh.triangles = m_triangles;
        m_mesh.UploadMeshData(false);
        m_filter.mesh = m_mesh;
        m_collider.sharedMesh = m_mesh; // Update collider
    }

    /// <summary>
    /// When this is called before Start, there is no renderer yet, so the material is stored and
    /// Update applies it on the first Ready frame.
    /// </summary>
    public void OnChangeWorldInfo(WorldInfo info)
    {
        m_worldInfo = info;

        if (m_worldInfo != null)
        {
            if (m_renderer != null)
            {
                m_renderer.material = m_worldInfo.m_material;
            }
            else
            {
                m_materialToApply = m_worldInfo.m_material;
            }
        }

        Initialise();
    }

    // Assigns world an reference they need, so it can check worlds evolve object, provide gameobjects etc
    public void OnChangeWorld( World world )
    {
        m_world = world;
    }

    // Function for retrieving the world width after scale transform
    public float GetWidth()
    {
        return m_fScaledWidth;
    }


    // AssociateVertWithBase
    // Assigns vertex associations to base vertices
    private void AssociateVertWithBase( int nBaseVert, int nAssociate )
    {
        for ( int nIndex = 0; nIndex < 8; ++nIndex)
        {
            if (m_pnBaseToRenderVerts[nBaseVert, nIndex] == -1 )
            {
                m_pnBaseToRenderVerts[nBaseVert, nIndex] = nAssociate;
                return;
            }
        }
    }

    public bool IsInitialised()
    {
        return m_eState != State.Uninitialised;
    }

    /// <summary>
    /// This rebuilds the tube geometry and clears every object slot. It does nothing until Start
    /// has moved the state away from Uninitialised.
    /// </summary>
    public void Initialise()
    {
        if ( m_eState == State.Uninitialised )
        {
            return;
        }

        m_eState = State.Initialising;

        int nCurrentVert = 0;
        Color32 colour = m_colourDefault;
        m_fScaledWidth = m_fWidth * transform.localScale.x;

        // Easy access to bounds
        float fWidthHalf = m_fWidth * 0.5f;
        float fBoundsMin = -fWidthHalf;
        // This is the spacing between verts across the width. For example, a width of 50 at
        // resolution 20 gives 2.5 units per column, starting at x = -25.
        float fIndent = m_fWidth * 1.0f / m_nHorizontalResolution;

        float fOffset = 0.0f;

        // Generate sections of the tube
        float fEdgeHeight = 1.0f;
        for (int nSection = 0; nSection < m_nSegmentCount; ++nSection )
        {
            // Calculate information about this section
            // Radian angle
            float fRadians = ((Mathf.PI * 2.0f) * ((float)nSection / (float)m_nSegmentCount));
            // Calculate section end verts
            float fHeight = Mathf.Cos(fRadians) * m_fRadius;
            float fDepth = Mathf.Sin(fRadians) * m_fRadius;
            // Work out normals
            m_sectorInfo[nSection].v3BaseNormal = new Vector3(0.0f, fHeight, fDepth).normalized;
            m_sectorInfo[nSection].v3TransformedNormal = new Vector3(0.0f, fHeight, fDepth).normalized;
            // Random frequency and weights for terrain generation
            m_sectorInfo[nSection].fFrequencyX = Random.RandomRange(0.1f, 1.0f);
            m_sectorInfo[nSection].fFrequencyY = Random.RandomRange(0.1f, 1.0f);
            m_sectorInfo[nSection].fPathX = 0.0f;

            // For each vertex
            for (int nSectionVert = 0; nSectionVert < m_nHorizontalVertResolution; nSectionVert++)
            {
                m_colours[nCurrentVert] = colour;
                // The first and last columns take fOffset and the edge height, and the two columns
                // next to them take only the edge height. With fOffset 0 and fEdgeHeight 1, all
                // columns currently end up on the same ring.
                if (nSectionVert == 0)
                {
                    m_baseVerts[nCurrentVert] = new Vector3(fBoundsMin - fOffset, fHeight * fEdgeHeight, fDepth * fEdgeHeight);
                }
                else if (nSectionVert == m_nHorizontalVertResolution-1 )
                {
                    m_baseVerts[nCurrentVert] = new Vector3(fBoundsMin + (nSectionVert) * fIndent + fOffset, fHeight* fEdgeHeight, fDepth * fEdgeHeight);
                }
                else if (nSectionVert == 1 || nSectionVert == m_nHorizontalVertResolution-2 )
                {
                    m_baseVerts[nCurrentVert] = new Vector3(fBoundsMin + (nSectionVert) * fIndent, fHeight* fEdgeHeight, fDepth * fEdgeHeight);
                }
                else
                {
                    m_baseVerts[nCurrentVert] = new Vector3(fBoundsMin + (nSectionVert) * fIndent, fHeight, fDepth);
                }
                    

                nCurrentVert++;
            }
        }


        // Generate the mesh
        // For each section
        for (int nSection = 0; nSection < m_nSegmentCount; ++nSection)
        {
            // Calculate vertex indexes for this section
            int nSectionStart = nSection * (m_nHorizontalVertResolution);
            // The modulo wraps the last section back to section 0, which closes the tube.
            int nSectionEnd = ((nSection + 1) % m_nSegmentCount) * (m_nHorizontalVertResolution);
            // For each tile
            for (int nTile = 0; nTile < m_nHorizontalResolution; ++nTile)
            {
                // Each tile owns 6 consecutive render verts, and UpdateTileTriangles computes the
                // same start index, so the two formulas must stay in step.
                nCurrentVert = nSection * m_nHorizontalResolution * 6 + nTile * 6;
                // Set triangle association with base verts
                AssociateVertWithBase(nSectionStart + nTile, nCurrentVert);
                // Set mesh verts
                m_verts[nCurrentVert++] = m_baseVerts[nSectionStart + nTile];       // 0.0
                AssociateVertWithBase(nSectionEnd + nTile, nCurrentVert);
                m_verts[nCurrentVert++] = m_baseVerts[nSectionEnd + nTile];         // 1,0
                AssociateVertWithBase(nSectionEnd + nTile + 1, nCurrentVert);
                m_verts[nCurrentVert++] = m_baseVerts[nSectionEnd + nTile + 1];     // 1,1
                AssociateVertWithBase(nSectionStart + nTile, nCurrentVert);
                m_verts[nCurrentVert++] = m_baseVerts[nSectionStart + nTile];       // 0,0
                AssociateVertWithBase(nSectionEnd + nTile + 1, nCurrentVert);
                m_verts[nCurrentVert++] = m_baseVerts[nSectionEnd + nTile + 1];     // 1,1
                AssociateVertWithBase(nSectionStart + nTile + 1, nCurrentVert);
                m_verts[nCurrentVert++] = m_baseVerts[nSectionStart + nTile + 1];   // 0,1

                // Triangle indices are simply the identity over render verts, so this only has to
                // follow the vert layout above.
                UpdateTileTriangles(nSection, nTile);
            }
        }

        for ( int nIndex = 0; nIndex < k_nMaxObjects; nIndex++ )
        {
            // SetObject(null) on a managed slot destroys the previous instance, so restarting the
            // world clears every spawned object.
            m_objectList[nIndex].SetObject( null );
            m_objectList[nIndex].Deactivate();
        }

        m_nCurrentObject = 0;
        m_fObjectSpawnTime = 0.0f;
        m_fDecorationSpawnTime = 0.0f;
        m_fSkySpawnTime = 0.0f;
        m_nCollisionObjectCount = 0;
        m_nDecorationObjectCount = 0;
        m_nSkyObjectCount = 0;

        m_eState = State.Ready;

        // The state is Ready before this notification, so listeners can query the mesh
        // immediately.
        Game.GetInstance().OnWorldMeshChanged();
    }

    void OnDestroy()
    {
        // The object clones are released here, on the main thread. Start makes the list.
        if ( m_objectList != null )
        {
            for ( int nIndex = 0; nIndex < k_nMaxObjects; nIndex++ )
            {
                m_objectList[nIndex].Destroy();
            }
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        if ( m_eState != State.Ready )
        {
            return;
        }

        if ( m_materialToApply != null && m_renderer != null )
        {
            m_renderer.material = m_materialToApply;
            m_materialToApply = null;
        }

        Player player = Game.GetInstance().GetPlayer();
        Vector3 v3LastPos = m_v3PlayerPosition;
        m_v3PlayerPosition = player.GetPosition();

        // Movement across the tube below 0.01 units per frame counts as standing still. The timer
        // below feeds the spawn logic that places hazards in the player's lane.
        if (Mathf.Abs(v3LastPos.x - m_v3PlayerPosition.x )< 0.01f )
        {
            m_fTimeSincePlayerDodged += Time.deltaTime;
        }
        else
        {
            m_fTimeSincePlayerDodged = 0.0f;
        }

        // Update the mesh
        EvolveWorld();
        if ( (m_nUpdateFlags & UPDATE_FLAG_VERTS) != 0)
        {
            m_mesh.vertices = m_verts;
        }
        if ((m_nUpdateFlags & UPDATE_FLAG_NORMALS) != 0)
        {
            m_mesh.normals = m_normals;
        }
        // Clearing sharedMesh first forces the MeshCollider to rebuild from the changed vertices;
        // reassigning the same mesh alone may not refresh it.
        if (m_nUpdateFlags != UPDATE_FLAG_NONE)
        {
            m_mesh.UploadMeshData(false);   // Set local mesh data
            m_collider.sharedMesh = null;
            m_collider.sharedMesh = m_mesh; // Update collider
        }
    }

    // Recalculate a flat normal for every triangle of the mesh
    private void UpdateMeshNormals()
    {
        Vector3 v3Edge1 = new Vector3();
        Vector3 v3Edge2 = new Vector3();
        Vector3 v3Normal = new Vector3();

        // This relies on the layout of three unshared verts per triangle in order. The winding of
        // verts 0, 1, 2 decides which way the normal faces.
        for (int nIndex = 0; nIndex < m_nTriangleCount; ++nIndex)
        {
            int nVertIndex = nIndex * 3;

            v3Edge1 = m_verts[nVertIndex+1] - m_verts[nVertIndex];
            v3Edge2 = m_verts[nVertIndex+2] - m_verts[nVertIndex];

            v3Normal = Vector3.Cross(v3Edge1, v3Edge2).normalized;

            m_normals[nVertIndex] = v3Normal;
            m_normals[nVertIndex + 1] = v3Normal;
            m_normals[nVertIndex + 2] = v3Normal;
        }

        m_nUpdateFlags |= UPDATE_FLAG_NORMALS;
    }

    // Function for retrieving Sector for a position on the track
    public int GetSectorForPosition( Vector3 v3Position )
    {
        // Only the direction around the tube matters, so x is dropped before the position is
        // compared with the sector normals.
        v3Position.x = 0.0f;
        v3Position.Normalize();
        int nSector = 0;
        // This starting value is below any possible dot product, so a sector is always chosen,
        // even for a zero-length position.
        float fLastDot = -10000;

        for (int nIndex = 0; nIndex < m_nSegmentCount; ++nIndex)
        {
            float fDot = Vector3.Dot(m_sectorInfo[nIndex].v3TransformedNormal, v3Position);

            if ( fDot > fLastDot)
            {
                fLastDot = fDot;
                nSector = nIndex;
            }
        }
        return nSector;
    }

    public float GetPathXForSector( int nSector )
    {
        return 0.0f;
    }

    // Function for retrieving radius
    public float GetRadius()
    {
        return m_fRadius;
    }
    //=================================================
    // Internal functions
    //=================================================


    private void EvolveWorld()
    {
        m_fEvolveTime -= Time.deltaTime;
        m_fPathTime -= Time.deltaTime;

        // Starting at -1 means a sector whose dot is exactly -1 never wins, and sector 0 is the
        // fallback.
        float fLastDot = -1.0f;
        int nSectorUpdate = 0;
        // The sector facing away from the camera, on the opposite side of the axis, is the one
        // that gets evolved.
        Vector3 v3PlayerNormal = -Camera.main.transform.position.normalized;
        for ( int nIndex = 0; nIndex < m_nSegmentCount; ++nIndex )
        {
            float fDot = Vector3.Dot(m_sectorInfo[nIndex].v3TransformedNormal, v3PlayerNormal);

            if ( fDot > fLastDot)
            {
                fLastDot = fDot;
                nSectorUpdate = nIndex;
            }
        }

        if ( nSectorUpdate == nLastSectorUpdated)
        {
            return;
        }
        float fMoveSpeed = m_worldInfo.GetEvolveSpeed();
        
        // Is there a max section spawn rate?
        // Is this sector free?
        int nMaxObjects = m_worldInfo.GetMaxObjects();
        // Is it time to spawn a new object (does not guarantee gameobject)
        if ( m_worldInfo.HasCollisionObjects() && m_nCollisionObjectCount < m_worldInfo.GetMaxCollisionObjects() )
        {
            // This timer steps down by fixedDeltaTime once per sector change, not by real elapsed
            // time.
            m_fObjectSpawnTime -= Time.fixedDeltaTime;
            // m_nCurrentObject is shared by all three kinds of object and only grows until
            // Initialise runs again. Once it reaches the world's maximum, nothing more spawns. The
            // world's maximum must also not exceed k_nMaxObjects, or the slot index runs past the
            // array.
            if (m_nCurrentObject < nMaxObjects)
            {
                if (m_fObjectSpawnTime <= 0.0f)
                {
                    int nWorldInfoId = m_worldInfo.GetRandomObjectId();
                    // Random object type
                    GameObject gameObject = m_world.GetObjectInstance( nWorldInfoId );
                    if (gameObject != null)
                    {
                        // Set the type
                        m_objectList[m_nCurrentObject].SetWorldInfoId( nWorldInfoId );
                        // Activate object so it updates along with the mesh
                        m_objectList[m_nCurrentObject].Activate();
                        Vector3 v3SpawnPosition = -Camera.main.transform.position;
                        // Now and then place the object in the player's path if they haven't moved for a while
                        if ((m_nCollisionObjectCount & 4) == 4 && m_fTimeSincePlayerDodged > 2.0f )
                        {
                            v3SpawnPosition.x = Random.RandomRange(m_v3PlayerPosition.x - 0.2f, m_v3PlayerPosition.x + 0.2f);
                        }
                        else
                        {
                            
                            v3SpawnPosition.x = Random.RandomRange(-m_fScaledWidth * 0.5f + 0.2f, m_fScaledWidth * 0.5f - 0.2f);
                        }
                        m_objectList[m_nCurrentObject].SetPositionDir(v3SpawnPosition);
                        m_objectList[m_nCurrentObject].SetSector(nSectorUpdate);
                        m_objectList[m_nCurrentObject].SetObject(gameObject);
                        m_objectList[m_nCurrentObject].UpdatePosition();
                        // An existing non-default layer is kept, because force is false.
                        m_objectList[m_nCurrentObject].SetLayer(Game.knLayerObjects, false);// Hazard Layer
                    }
                    // The counters and the slot index advance even when no instance came back, so
                    // a failed spawn still uses up a slot.
                    m_nCollisionObjectCount++;
                    m_nCurrentObject++;

                    m_fObjectSpawnTime = m_worldInfo.GetRandomObjectSpawnTime();
                }
            }
        }
        

        // Only evolve decoration objects/sky objects if VFX are on!
        if (Game.IsVFXOn())
        {
            // Is there a max section spawn rate?
            // Is this sector free?
            // Is it time to spawn a new object (does not guarantee gameobject)
            if (m_worldInfo.HasDecorationObjects() && m_nDecorationObjectCount < m_worldInfo.GetMaxDecorationObjects())
            {
                m_fDecorationSpawnTime -= Time.fixedDeltaTime;
                if (m_nCurrentObject < nMaxObjects)
                {
                    if (m_fDecorationSpawnTime <= 0.0f)
                    {
                        int nWorldInfoId = m_worldInfo.GetRandomDecorationId();
                        // Random object type
                        GameObject gameObject = m_world.GetObjectInstance(nWorldInfoId);
                        if (gameObject != null)
                        {
                            // Set the type
                            m_objectList[m_nCurrentObject].SetWorldInfoId(nWorldInfoId);
                            // Activate object so it updates along with the mesh
                            m_objectList[m_nCurrentObject].Activate();
                            Vector3 v3SpawnPosition = -Camera.main.transform.position;
                            v3SpawnPosition.x = Random.RandomRange(-m_fScaledWidth * 0.5f + 0.1f, m_fScaledWidth * 0.5f - 0.1f);
                            m_objectList[m_nCurrentObject].SetPositionDir(v3SpawnPosition);
                            m_objectList[m_nCurrentObject].SetSector(nSectorUpdate);
                            m_objectList[m_nCurrentObject].SetObject(gameObject);
                            m_objectList[m_nCurrentObject].UpdatePosition();

                        }
                        m_nDecorationObjectCount++;
                        m_nCurrentObject++;

                        m_fDecorationSpawnTime = m_worldInfo.GetRandomDecorationSpawnTime();
                    }
                }
            }


            if (m_worldInfo.HasSkyObjects() && m_nSkyObjectCount < m_worldInfo.GetMaxSkyObjects())
            {
                m_fSkySpawnTime -= Time.fixedDeltaTime;
                if (m_nCurrentObject < nMaxObjects)
                {
                    if (m_fSkySpawnTime <= 0.0f)
                    {
                        int nWorldInfoId = m_worldInfo.GetRandomSkyId();
                        // Random object type
                        GameObject gameObject = m_world.GetObjectInstance(nWorldInfoId);
                        if (gameObject != null)
                        {
                            // Set the type
                            m_objectList[m_nCurrentObject].SetWorldInfoId(nWorldInfoId);
                            // Activate object so it updates along with the mesh
                            m_objectList[m_nCurrentObject].Activate();
                            Vector3 v3SpawnPosition = -Camera.main.transform.position;
                            v3SpawnPosition.x = Random.RandomRange(-m_fScaledWidth * 0.5f + 0.1f, m_fScaledWidth * 0.5f - 0.1f);
                            m_objectList[m_nCurrentObject].SetPositionDir(v3SpawnPosition);
                            m_objectList[m_nCurrentObject].SetSector(nSectorUpdate);
                            m_objectList[m_nCurrentObject].SetObject(gameObject);
                            m_objectList[m_nCurrentObject].UpdatePosition();

                        }
                        m_nSkyObjectCount++;
                        m_nCurrentObject++;

                        m_fSkySpawnTime = m_worldInfo.GetRandomSkySpawnTime();
                    }
                }
            }
        }
        // Update as many objects as there are maxes
        for ( int nIndex = 0; nIndex < nMaxObjects; ++nIndex )
        {
            // Only objects in the sector just deformed are re-raycast onto the new surface.
            if ( m_objectList[nIndex].IsActive() && m_objectList[nIndex].GetSector() == nSectorUpdate)
            {
                m_objectList[nIndex].UpdatePosition();
            }
        }

        
        nLastSectorUpdated = nSectorUpdate;
        int nVertA = m_nHorizontalVertResolution * (nSectorUpdate); // Top left vert base
        // This is the first base vert of the next ring. For the last sector it wraps to ring 0.
        int nVertB = m_nHorizontalVertResolution * (nSectorUpdate + 1); // Bottom left vert base
        
        if (nSectorUpdate == (m_nSegmentCount - 1))// End loop
        {
            nVertB = 0;
        }

        int nSection = nSectorUpdate; // Section to update
        int nNextSection = ((nSectorUpdate + 1) % m_nSegmentCount); // Next section along

        // for each vert
        for (int nIndex = 0; nIndex < m_nHorizontalVertResolution; ++nIndex)
        {
            float fPos = nIndex + nVertA;

            // Both rings are pushed along this sector's normal by two sine terms keyed on the vert
            // index. The shared ring B therefore takes this sector's normal rather than its own.
            m_baseVerts[(nVertA + nIndex)] += m_sectorInfo[nSection].v3BaseNormal * Mathf.Sin((fPos) * (m_sectorInfo[nSection].fFrequencyX)) * fMoveSpeed;
            m_baseVerts[(nVertB + nIndex)] += m_sectorInfo[nSection].v3BaseNormal * Mathf.Sin((fPos) * (m_sectorInfo[nSection].fFrequencyX)) * fMoveSpeed;

            m_baseVerts[(nVertA + nIndex)] += m_sectorInfo[nSection].v3BaseNormal * Mathf.Sin((fPos) * (m_sectorInfo[nSection].fFrequencyY)) * fMoveSpeed;
            m_baseVerts[(nVertB + nIndex)] += m_sectorInfo[nSection].v3BaseNormal * Mathf.Sin((fPos) * (m_sectorInfo[nSection].fFrequencyY)) * fMoveSpeed;

            // Each moved base vert is copied to every render vert that was recorded for it, which
            // keeps the unshared triangles joined.
            for ( int nInnerIndex = 0; nInnerIndex < 8; ++nInnerIndex )
            {
                if ( m_pnBaseToRenderVerts[ (nVertA + nIndex), nInnerIndex] >= 0 )
                {
                    m_verts[m_pnBaseToRenderVerts[(nVertA + nIndex), nInnerIndex]] = m_baseVerts[(nVertA + nIndex)];
                }

                if (m_pnBaseToRenderVerts[(nVertB + nIndex), nInnerIndex] >= 0)
                {
                    m_verts[m_pnBaseToRenderVerts[(nVertB + nIndex), nInnerIndex]] = m_baseVerts[(nVertB + nIndex)];
                }
            }
        }

        // With a direction in [-5, 5], the path start can move at most one column per call. Any
        // excess stays in m_fPathMove.
        m_fPathMove += m_fPathDirection;
        if ( m_fPathMove >= 1.0f )
        {
            nPathStart += 1;
            m_fPathMove -= 1.0f;
        }
        if ( m_fPathMove <= -1.0f )
        {
            nPathStart -= 1;
            m_fPathMove += 1.0f;
        }

        // This keeps at least 3 columns between the path and each edge. For the defaults, 21 - 5 -
        // 3 = 13 is the highest start.
        if ( nPathStart < 3 )
        {
            nPathStart = 3;
        }

        if (nPathStart > m_nHorizontalVertResolution - nPathWidth-3 )
        {
            nPathStart = m_nHorizontalVertResolution - nPathWidth-3;
        }

        nPathEnd = nPathStart + nPathWidth;

        float fDiffHalf = m_fWidth * 0.5f;
        float fDiff = m_fWidth * 1.0f / m_nHorizontalResolution;
        // This is the x of the path centre. For example, start 5, end 10, width 50 and resolution
        // 20 gives -25 + 15 * 2.5 * 0.5 = -6.25.
        m_sectorInfo[nSection].fPathX = -fDiffHalf + ((nPathStart + nPathEnd) * fDiff * 0.5f);

        if ( m_fPathTime <= 0.0f )
        {
            m_fPathDirection = Random.RandomRange(-5.0f, 5.0f);
            m_fPathMove = 0.0f;
            m_fPathTime = Random.RandomRange(0.5f, 3.0f);
        }

        if ( m_fEvolveTime <= 0.0f )
        {
            // Set new random valud
            m_fEvolveTime = Random.RandomRange(5.0f, 20.0f);    // Reset time
            for (int nSections = 0; nSections < m_nSegmentCount; ++nSections)
            {
                m_sectorInfo[nSections].fFrequencyX = Random.RandomRange(0.1f, 1.0f);
                m_sectorInfo[nSections].fFrequencyY = Random.RandomRange(0.1f, 1.0f);
            }
            // The path narrows by one column each time the timer runs out, down to a minimum width
            // of 1.
            if (nPathWidth > 1)
            {
                nPathWidth--;
            }
            // Make the pathway narrower
        }

        // Update the mesh values later
        m_nUpdateFlags |= UPDATE_FLAG_VERTS;
        // The normals are recomputed for the whole mesh, even though only two rings moved.
        UpdateMeshNormals();
    }

    private struct TileIndexes
    {
        public int nVert1;
        public int nVert2;
        public int nVert3;
        public int nVert4;
    }

    private void UpdateTileTriangles( int nSegment, int nTile )
    {
        int index = nSegment * m_nHorizontalResolution * 6 + nTile * 6;
        
        // Base triangle data
        int nCurrentTri = index;

        // The post-increment makes each entry store its own index. The right-hand side is read
        // before the increment takes effect.
        m_triangles[nCurrentTri] = nCurrentTri++;
        m_triangles[nCurrentTri] = nCurrentTri++;
        m_triangles[nCurrentTri] = nCurrentTri++;

        m_triangles[nCurrentTri] = nCurrentTri++;
        m_triangles[nCurrentTri] = nCurrentTri++;
        m_triangles[nCurrentTri] = nCurrentTri++;
    }

    public Vector3 GetRandomTerrainPoint()
    {
        // The angle is measured from +z, not from +y as in Initialise. Both cover the full circle,
        // so the random distribution is the same.
        float fRadians = Random.Range(0, Mathf.PI * 2.0f);
        Vector3 v3Normal = new Vector3(0.0f, Mathf.Sin( fRadians ), Mathf.Cos(fRadians));
        Vector3 v3SpawnPos = v3Normal * GetRadius() * 2.0f;
        v3SpawnPos.x = Random.Range(-m_fScaledWidth*0.5f+0.2f, m_fScaledWidth*0.5f-0.2f);

        RaycastHit rayCastHit;

        // The ray starts at twice the radius and is cast inward over the same distance, so it can
        // reach the axis. The mask tests layer 8 only. If nothing is hit, the point in the air is
        // returned.
        if ( Physics.Raycast(v3SpawnPos, -v3Normal, out rayCastHit, GetRadius()*2, Game.knLayerTerrainMask) )
        {
            v3SpawnPos = rayCastHit.point;
        }

        return v3SpawnPos;
    }

    public int GetObjectCount()
    {
        return m_nCurrentObject;
    }
}
