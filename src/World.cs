/*
 * Holds per-world state. Start tells the WorldMesh about the world, applies the serialized
 * WorldInfo, and sets up the wind particle emitter that Game provides. SetWorldInfo rebuilds the
 * pool of object instances (one per spawn entry, placed far away), sets the first player prefab at
 * the main respawn, starts the world's music, and notifies the HUD and the mesh. Wind is stepped
 * in FixedUpdate: a random horizontal target is chosen every 60 to 120 seconds, the current wind
 * drifts toward it, and the result is rotated to the camera's position around the x axis.
 * GetWindVelocity gives other code the same wind, scaled by Game's wind power.
 */
using UnityEngine;

public class World : MonoBehaviour
{
	[SerializeField]
	private WorldInfo m_worldInfo;
	[SerializeField]
	private WorldMesh m_worldMesh;
	[SerializeField]
	private Transform m_mainRespawn;

	private ParticleSystem m_windEmitter;
	/// <summary>
	/// Kept as a module handle, so later writes to x, y and z reach the emitter.
	/// </summary>
	private ParticleSystem.VelocityOverLifetimeModule m_windVelocityOverLife;
	private float m_fWindTimer = 0;
	/// <summary>
	/// m_v3Wind is the current horizontal wind, m_v3DesiredWind is the target it drifts toward, and
	/// m_v3WindTransformed is the current wind rotated into the emitter's frame.
	/// </summary>
	private Vector3 m_v3Wind = Vector3.zero;
	private Vector3 m_v3WindTransformed = Vector3.zero;
	private Vector3 m_v3DesiredWind = Vector3.zero;

	private GameObject[] m_objectInstances;

	// Use this for initialization
	void Start ()
	{
		if (m_worldMesh)
		{
			m_worldMesh.OnChangeWorld(this);
		}
		if (m_worldInfo)
		{
			SetWorldInfo(m_worldInfo);
		}

		m_windEmitter = Game.GetInstance().GetWindEmitter();
		if(m_windEmitter != null)
		{
			m_windVelocityOverLife = m_windEmitter.velocityOverLifetime;
			m_windVelocityOverLife.enabled = true;
			m_windVelocityOverLife.space = ParticleSystemSimulationSpace.World;
		}
	}

	// Update is called once per frame
	void Update ()
	{
    }

	void FixedUpdate()
	{
		UpdateWind(Time.fixedDeltaTime);
	}

	/// <summary>
	/// Only reached from UpdateWind after its null check on the emitter. A target shorter than 0.1
	/// turns the particles off; for example, (0.05, 0, 0.05) has a squared length of 0.005, which
	/// is below 0.01.
	/// </summary>
	private void ChangeWind(Vector3 v3Wind)
	{
		m_v3DesiredWind = v3Wind;

		if (m_v3DesiredWind.sqrMagnitude < 0.1f * 0.1f)
		{
			m_windEmitter.enableEmission = false;
		}
		else
		{
			m_windEmitter.enableEmission = true;
		}
	}

	private void UpdateWind(float fDt)
	{
		if(m_windEmitter == null)
		{
			return;
		}
		// Periodically change wind direction
		if (m_fWindTimer <= 0)
		{
			ChangeWind(new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f)));
			m_fWindTimer = Random.Range(60f, 120f);
		}
		else
		{
			m_fWindTimer -= fDt;
		}

		// Lerp towards new direction
		float fSpeed = 0.2f * fDt;
		if (Mathf.Abs(m_v3Wind.x - m_v3DesiredWind.x) <= fSpeed)
			m_v3Wind.x = m_v3DesiredWind.x;
		else if (m_v3Wind.x < m_v3DesiredWind.x)
			m_v3Wind.x += fSpeed;
		else
			m_v3Wind.x -= fSpeed;

		if (Mathf.Abs(m_v3Wind.z - m_v3DesiredWind.z) <= fSpeed)
			m_v3Wind.z = m_v3DesiredWind.z;
		else if (m_v3Wind.z < m_v3DesiredWind.z)
			m_v3Wind.z += fSpeed;
		else
			m_v3Wind.z -= fSpeed;

        // Rotate to face up
        Vector3 v3Forward = Camera.main.transform.position;
        v3Forward.x = 0;
        v3Forward.Normalize();
        Vector3 v3Up = Vector3.Cross(Vector3.right, v3Forward).normalized;
        m_windEmitter.transform.localPosition = v3Forward * 1.45f;
        Quaternion rotation = new Quaternion();
        rotation.SetLookRotation(v3Up, v3Forward);
        m_windEmitter.transform.rotation = rotation;
        m_v3WindTransformed = rotation * m_v3Wind;
        m_windVelocityOverLife.x = m_v3WindTransformed.x;
        m_windVelocityOverLife.y = m_v3WindTransformed.y;
        m_windVelocityOverLife.z = m_v3WindTransformed.z;
    }

	public Vector3 GetWindVelocity(Vector3 v3Forward, Vector3 v3Up)
	{
		Quaternion rotation = new Quaternion();
		rotation.SetLookRotation(v3Forward, v3Up);
		// Uses the untransformed current wind, so callers pick the frame through the forward and
		// up vectors they pass in.
		Vector3 v3TransformedWind = rotation * m_v3Wind;

		// Get the speed it should be multiplied by
		Vector3 v3WindPower = Game.GetInstance().GetWindPower();
		v3TransformedWind.x *= v3WindPower.x;
		v3TransformedWind.y *= v3WindPower.z;
		v3TransformedWind.z *= v3WindPower.z;

        return v3TransformedWind;
	}

	public WorldInfo GetWorldInfo()
	{
		return m_worldInfo;
	}

	public WorldMesh GetWorldMesh()
	{
		return m_worldMesh;
	}

	public Transform GetRespawnTransform()
	{
		return m_mainRespawn;
	}

	public void SetWorldInfo(WorldInfo info)
	{
		m_worldInfo = info;
		if (m_worldInfo != null)
		{
			if (m_objectInstances != null)
			{
				// Earlier instances are destroyed first, so changing worlds does not leave old
				// objects behind.
				for (int i = 0; i < m_objectInstances.Length; i++)
				{
					Destroy(m_objectInstances[i]);
					m_objectInstances[i] = null;
				}
			}
			m_objectInstances = null;
			m_objectInstances = new GameObject[m_worldInfo.m_objectsToSpawn.Length];
			for (int i = 0; i < m_objectInstances.Length; i++)
			{
				// Loaded from Resources by the prefab's name, so each prefab must be found there
				// under that name. Slot i matches spawn entry i, which is the id GetObjectInstance
				// expects.
				m_objectInstances[i] = Instantiate(Resources.Load(m_worldInfo.m_objectsToSpawn[i].objectPrefab.name, typeof(GameObject))) as GameObject;
				m_objectInstances[i].transform.position = Vector3.one * 100000.0f;
			}

			// Only the first player entry is used, so the array needs at least one entry.
			Game.GetInstance().SetPlayer(m_worldInfo.m_playersToSpawn[0].playerPrefab.name, m_mainRespawn);

			Game.GetInstance().PlayMusic(m_worldInfo.GetMainMusicTrack());
		}

		// The HUD and the mesh are notified even when info is null.
		GameHud hud = GameHud.GetInstance();
		if (hud != null)
		{
			hud.OnChangeWorldInfo();
		}

		if (m_worldMesh != null)
		{
			m_worldMesh.OnChangeWorldInfo(info);
		}
	}

	public GameObject GetRandomObjectInstance()
	{
		if (m_worldInfo == null)
		{
			return null;
		}
		return GetObjectInstance(m_worldInfo.GetRandomObjectId());
	}

	public GameObject GetObjectInstance(int id)
	{
		// Ids outside the pool return null.
		if (id < 0 || id >= m_objectInstances.Length)
		{
			return null;
		}
		return m_objectInstances[id];
	}
}
