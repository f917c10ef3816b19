/*
 * Configuration component for one world: store and leaderboard strings, music, material,
 * thumbnail, and the spawn tables with per-type caps and spawn-time ranges. Start sums the spawn
 * weights per SpawnType. The Has*Objects checks and the weighted pickers read those sums, so they
 * depend on Start having run. Each picker draws a value between 0 and its type's total, then walks
 * the whole array adding only entries of that type until the running sum exceeds the draw. It
 * returns an index into the full m_objectsToSpawn array.
 */
using UnityEngine;

public class WorldInfo : MonoBehaviour
{
	public enum SpawnType
	{
		Collision = 0,
		Decoration = 1,
		Sky = 2
	}

	[System.Serializable]
	public struct ObjectSpawnInfo
	{
		public SpawnType type;
		public GameObject objectPrefab;
		public float spawnWeight; // How common this object type is 
		public float baseHeight; // How high this object has to go to count as above the terrain mesh (approx)
		public float heightRandomisation; // How much the baseHeight can vary
		public float scaleRandomisation; // How much the scale can vary
		public bool disableTerrainAlignment; // This is normally an obstacle, but it actually needs to work by staying up in the sky
		public bool disableRandomRotation; // Don't do this on signs
		public float randomRotationMax; // Max rotation in 3 axis
		public float spawnPositionReduction; // Reduces the chance of the spawn position to be randomised
	};

	[System.Serializable]
	public struct PlayerSpawnInfo
	{
		public GameObject playerPrefab;
		public Texture2D thumbnail;
	};

	[SerializeField]
	private string m_IAP;
	[SerializeField]
	private string m_name;
	[SerializeField]
	private string m_leaderboardAndroid = string.Empty;
	[SerializeField]
	private string m_leaderboardIOS = string.Empty;
	[SerializeField]
	private AudioClip m_mainMusicTrack;
	public Material m_material;
	public Texture2D m_thumbnail;
	/// <summary>
	/// Indices into this array are the ids returned by the pickers and the slots World's instance
	/// pool uses.
	/// </summary>
	public ObjectSpawnInfo[] m_objectsToSpawn;
	/// <summary>
	/// World sets only the first entry as the player.
	/// </summary>
	public PlayerSpawnInfo[] m_playersToSpawn;
	[SerializeField]
	private int m_nMaxObjects = 100;

	[SerializeField]
	private int m_nMaxCollisionObjects = 70;
	[SerializeField]
	private float m_fObjectSpawnTimeMin = 0.1f;
	[SerializeField]
	private float m_fObjectSpawnTimeMax = 0.2f;

	[SerializeField]
	private int m_nMaxDecorationObjects = 20;
	[SerializeField]
	private float m_fDecorationSpawnTimeMin = 0.1f;
	[SerializeField]
	private float m_fDecorationSpawnTimeMax = 0.2f;

	[SerializeField]
	private int m_nMaxSkyObjects = 10;
	[SerializeField]
	private float m_fSkySpawnTimeMin = 1.0f;
	[SerializeField]
	private float m_fSkySpawnTimeMax = 5.0f;

	[SerializeField]
	private float m_fEvolveSpeed = 0.01f;

	/// <summary>
	/// These totals stay 0 until Start runs, so before then every Has*Objects check returns false.
	/// </summary>
	private float m_fTotalObjectSpawnWeight;
	private float m_fTotalDecorationSpawnWeight;
	private float m_fTotalSkySpawnWeight;
	/// <summary>
	/// Set from outside and only read back here.
	/// </summary>
	private int m_nId;

	public string GetIAP()
	{
		return m_IAP;
	}

	public string GetName()
	{
		return m_name;
	}

	public string GetLeaderboard()
	{
		return m_leaderboardAndroid;
	}

	public AudioClip GetMainMusicTrack()
	{
		return m_mainMusicTrack;
	}

	public void SetId(int nId)
	{
		m_nId = nId;
	}

	public int GetId()
	{
		return m_nId;
	}

	// Use this for initialization
	void Start()
	{
		m_fTotalObjectSpawnWeight = 0.0f;
		m_fTotalDecorationSpawnWeight = 0.0f;
		m_fTotalSkySpawnWeight = 0.0f;
		// Each entry adds its weight to the total of its own type only.
		for (int i = 0; i < m_objectsToSpawn.Length; i++)
		{
			if(m_objectsToSpawn[i].type == SpawnType.Decoration)
			{
				m_fTotalDecorationSpawnWeight += m_objectsToSpawn[i].spawnWeight;
			}
			else if(m_objectsToSpawn[i].type == SpawnType.Collision)
			{
				m_fTotalObjectSpawnWeight += m_objectsToSpawn[i].spawnWeight;
			}
			else if (m_objectsToSpawn[i].type == SpawnType.Sky)
			{
				m_fTotalSkySpawnWeight += m_objectsToSpawn[i].spawnWeight;
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	public bool HasCollisionObjects()
	{
		return (m_fTotalObjectSpawnWeight > 0.0f);
	}

	public int GetMaxCollisionObjects()
	{
		return m_nMaxCollisionObjects;
	}

	public float GetRandomObjectSpawnTime()
	{
		// A delay drawn between the configured minimum and maximum.
		return Random.RandomRange(m_fObjectSpawnTimeMin, m_fObjectSpawnTimeMax);
	}

	public int GetRandomObjectId()
	{
		// Example: Collision entries at index 0 (weight 1) and index 2 (weight 3), with a
		// Decoration entry at index 1, give a total of 4. A draw of 2.5 reaches 1 at index 0,
		// skips index 1, and reaches 4 at index 2, so the result is 2.
		float fSpawnWeight = Random.Range(0.0f, m_fTotalObjectSpawnWeight);
		float fTotalWeight = 0.0f;
		for (int i = 0; i < m_objectsToSpawn.Length; i++)
		{
			if (m_objectsToSpawn[i].type == SpawnType.Collision)
			{
				fTotalWeight += m_objectsToSpawn[i].spawnWeight;
				if (fTotalWeight > fSpawnWeight)
				{
					return i;
				}
			}
		}
		// Fallback when the walk ends without passing the draw, for example when there are no
		// Collision entries. Index 0 is returned whatever its type.
		return 0;
	}

	public bool HasDecorationObjects()
	{
		return (m_fTotalDecorationSpawnWeight > 0.0f);
	}

	public int GetMaxDecorationObjects()
	{
		return m_nMaxDecorationObjects;
	}

	public float GetRandomDecorationSpawnTime()
	{
		return Random.RandomRange(m_fDecorationSpawnTimeMin, m_fDecorationSpawnTimeMax);
	}

	public int GetRandomDecorationId()
	{
		// Same weighting as GetRandomObjectId, but only over Decoration entries.
		float fSpawnWeight = Random.Range(0.0f, m_fTotalDecorationSpawnWeight);
		float fTotalWeight = 0.0f;
		for (int i = 0; i < m_objectsToSpawn.Length; i++)
		{
			if (m_objectsToSpawn[i].type == SpawnType.Decoration)
			{
				fTotalWeight += m_objectsToSpawn[i].spawnWeight;
				if(fTotalWeight > fSpawnWeight)
				{
					return i;
				}
			}
		}
		// Fallback index 0, which may be an entry of any type.
		return 0;
	}




	public bool HasSkyObjects()
	{
		return (m_fTotalSkySpawnWeight > 0.0f);
	}

	public int GetMaxSkyObjects()
	{
		return m_nMaxSkyObjects;
	}

	public float GetRandomSkySpawnTime()
	{
		return Random.RandomRange(m_fSkySpawnTimeMin, m_fSkySpawnTimeMax);
	}

	public int GetRandomSkyId()
	{
		// Same weighting, but only over Sky entries.
		float fSpawnWeight = Random.Range(0.0f, m_fTotalSkySpawnWeight);
		float fTotalWeight = 0.0f;
		for (int i = 0; i < m_objectsToSpawn.Length; i++)
		{
			if (m_objectsToSpawn[i].type == SpawnType.Sky)
			{
				fTotalWeight += m_objectsToSpawn[i].spawnWeight;
				if (fTotalWeight > fSpawnWeight)
				{
					return i;
				}
			}
		}
		// Same fallback to index 0 as the other pickers.
		return 0;
	}

	public float GetEvolveSpeed()
	{
		return m_fEvolveSpeed;
	}

	public int GetMaxObjects()
	{
		return m_nMaxObjects;
	}
}
