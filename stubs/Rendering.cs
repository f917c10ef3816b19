// Plain stand-in for Unity's rendering, text mesh, audio and particle components: data only, they
// keep what is set on them. Nothing is drawn and no sound is played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

		/// <summary>
		/// A shader the host registered under that name, else null.
		/// </summary>
		public static Shader Find(string name)
		{
			return Resources.Load(name, typeof(Shader)) as Shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_ids.TryGetValue(name, out id))
			{
				id = s_ids.Count + 1;
				s_ids[name] = id;
			}
			return id;
		}
	}

	public class Material : Object
	{
		[NonSerialized] readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public void SetFloat(int nameID, float value) { m_floats[nameID] = value; }

		public float GetFloat(int nameID)
		{
			float value;
			return m_floats.TryGetValue(nameID, out value) ? value : 0.0f;
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		internal override Object Clone() { return new Texture2D(width, height) { name = name }; }
	}

	public class Font : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class Renderer : Component
	{
		public Material material { get; set; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Light : Behaviour
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1.0f;
		public float pitch { get; set; } = 1.0f;
		public bool loop { get; set; }
		public int timeSamples { get; set; }
		public bool isPlaying { get; private set; }

		/// <summary>
		/// Play sets isPlaying only when a clip is assigned, and it then stays true until Stop
		/// because no sound plays here; in Unity, isPlaying also turns false by itself when a clip
		/// that does not loop ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
	}

	public enum ParticleSystemSimulationSpace
	{
		Local,
		World,
	}

	public class ParticleSystem : Component
	{
		bool m_bEmission = true;
		bool m_bVelocityEnabled;
		ParticleSystemSimulationSpace m_velocitySpace;
		Vector3 m_v3Velocity;

		public bool isPlaying { get; private set; }
		public bool enableEmission { get { return m_bEmission; } set { m_bEmission = value; } }

		public void Play() { isPlaying = true; }

		public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

		/// <summary>
		/// A view on the system: its setters write through to the system.
		/// </summary>
		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem m_system;

			internal VelocityOverLifetimeModule(ParticleSystem system) { m_system = system; }

			public bool enabled { get { return m_system.m_bVelocityEnabled; } set { m_system.m_bVelocityEnabled = value; } }
			public ParticleSystemSimulationSpace space { get { return m_system.m_velocitySpace; } set { m_system.m_velocitySpace = value; } }
			public float x { get { return m_system.m_v3Velocity.x; } set { m_system.m_v3Velocity.x = value; } }
			public float y { get { return m_system.m_v3Velocity.y; } set { m_system.m_v3Velocity.y = value; } }
			public float z { get { return m_system.m_v3Velocity.z; } set { m_system.m_v3Velocity.z = value; } }
		}
	}
}
