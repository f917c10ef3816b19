// Plain stand-in for Unity's physics: Mesh (its data), Collider, BoxCollider, MeshCollider,
// Rigidbody, ForceMode, RaycastHit, Collision, ContactPoint and Physics (Raycast, IgnoreCollision
// and the fixed step). A body touches the world as one sphere; no gravity, drag, friction or
// bounce. Written from how the game's scripts call them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange,
	}

	/// <summary>
	/// Mesh data only: what is set is kept (as a copy, and read back as a copy); nothing is drawn.
	/// A MeshCollider reads its vertices and triangles.
	/// </summary>
	public class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		int[] m_triangles = new int[0];
		Vector3[] m_normals = new Vector3[0];

		// Counts changes to the shape, so a collider knows when to rebuild.
		internal int m_version;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				m_version++;
			}
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set
			{
				m_triangles = value == null ? new int[0] : (int[])value.Clone();
				m_version++;
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_normals.Clone(); }
			set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		internal Vector3[] RawVertices { get { return m_vertices; } }
		internal int[] RawTriangles { get { return m_triangles; } }

		/// <summary>
		/// A hint for the renderer that the mesh changes often; nothing to do here.
		/// </summary>
		public void MarkDynamic()
		{
		}

		/// <summary>
		/// Sends the data to the renderer; nothing to do here, and the data stays readable.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
		}
	}

	/// <summary>
	/// A shape in the scene that rays hit and bodies are kept out of. Not a Behaviour, but it can
	/// be enabled and disabled.
	/// </summary>
	public class Collider : Component
	{
		[SerializeField] bool m_enabled = true;

		public Collider()
		{
			Physics.s_colliders.Add(this);
		}

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		// Alive, in the scene (not an asset), enabled and on an active object.
		internal bool IsLive
		{
			get
			{
				return !m_destroyed && !ReferenceEquals(m_gameObject, null) && !m_gameObject.m_destroyed
					&& !m_gameObject.m_isAsset && m_enabled && m_gameObject.activeInHierarchy;
			}
		}

		internal bool IsGone
		{
			get { return m_destroyed || (!ReferenceEquals(m_gameObject, null) && (m_gameObject.m_destroyed || m_gameObject.m_isAsset)); }
		}

		/// <summary>
		/// The nearest hit of a ray (unit direction) no further than maxDistance.
		/// </summary>
		internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0.0f;
			normal = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Pushes a body's sphere out of this shape and tells the body of each touch.
		/// </summary>
		internal virtual void Touch(ref Vector3 centre, float radius, float skin, Rigidbody body)
		{
		}
	}

	/// <summary>
	/// A box in the local space of its transform: centre and size, turned and scaled with it.
	/// </summary>
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;

		public Vector3 size { get; set; } = Vector3.one;

		internal Vector3 WorldCentre { get { return transform.TransformPoint(center); } }

		/// <summary>
		/// Half the smallest side of the box in the world: the radius of a body's sphere.
		/// </summary>
		internal float SphereRadius
		{
			get
			{
				Vector3 half = HalfExtents(transform.lossyScale);
				return Mathf.Min(half.x, Mathf.Min(half.y, half.z));
			}
		}

		Vector3 HalfExtents(Vector3 scale)
		{
			Vector3 s = Vector3.Scale(size, scale);
			return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
		}

		void World(out Vector3 centre, out Quaternion rotation, out Vector3 half)
		{
			Transform t = transform;
			centre = t.TransformPoint(center);
			rotation = t.rotation;
			half = HalfExtents(t.lossyScale);
		}

		internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0.0f;
			normal = Vector3.zero;
			Vector3 centre;
			Quaternion rotation;
			Vector3 half;
			World(out centre, out rotation, out half);
			Quaternion inverse = Quaternion.Inverse(rotation);
			Vector3 o = inverse * (origin - centre);
			Vector3 d = inverse * direction;
			if (Mathf.Abs(o.x) < half.x && Mathf.Abs(o.y) < half.y && Mathf.Abs(o.z) < half.z)
			{
				// A ray that starts inside does not hit the box.
				return false;
			}
			float tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			int nAxis = -1;
			float fSide = 0.0f;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-12f)
				{
					if (Mathf.Abs(o[i]) > half[i])
					{
						return false;
					}
					continue;
				}
				// Going up the axis it enters by the lower face, going down by the upper one.
				float tLower = (-half[i] - o[i]) / d[i];
				float tUpper = (half[i] - o[i]) / d[i];
				float tIn = d[i] > 0.0f ? tLower : tUpper;
				float tOut = d[i] > 0.0f ? tUpper : tLower;
				if (tIn > tEnter)
				{
					tEnter = tIn;
					nAxis = i;
					fSide = d[i] > 0.0f ? -1.0f : 1.0f;
				}
				if (tOut < tExit)
				{
					tExit = tOut;
				}
				if (tEnter > tExit)
				{
					return false;
				}
			}
			if (nAxis < 0 || tEnter < 0.0f || tEnter > maxDistance)
			{
				return false;
			}
			Vector3 n = Vector3.zero;
			n[nAxis] = fSide;
			normal = rotation * n;
			distance = tEnter;
			return true;
		}

		internal override void Touch(ref Vector3 centre, float radius, float skin, Rigidbody body)
		{
			Vector3 boxCentre;
			Quaternion rotation;
			Vector3 half;
			World(out boxCentre, out rotation, out half);
			float reach = radius + skin;
			float bound = half.magnitude + reach;
			if ((centre - boxCentre).sqrMagnitude > bound * bound)
			{
				return;
			}
			Vector3 local = Quaternion.Inverse(rotation) * (centre - boxCentre);
			Vector3 closest = new Vector3(
				Mathf.Clamp(local.x, -half.x, half.x),
				Mathf.Clamp(local.y, -half.y, half.y),
				Mathf.Clamp(local.z, -half.z, half.z));
			Vector3 offset = local - closest;
			float fDistance = offset.magnitude;
			Vector3 n;
			float fDepth;
			if (fDistance > 1e-6f)
			{
				if (fDistance >= reach)
				{
					return;
				}
				n = offset / fDistance;
				fDepth = radius - fDistance;
			}
			else
			{
				// The centre is inside: out by the nearest face.
				int nAxis = 0;
				float fGap = float.PositiveInfinity;
				for (int i = 0; i < 3; i++)
				{
					float g = half[i] - Mathf.Abs(local[i]);
					if (g < fGap)
					{
						fGap = g;
						nAxis = i;
					}
				}
				float fSide = local[nAxis] >= 0.0f ? 1.0f : -1.0f;
				n = Vector3.zero;
				n[nAxis] = fSide;
				closest[nAxis] = fSide * half[nAxis];
				fDepth = fGap + radius;
			}
			body.Touched(this, ref centre, rotation * n, boxCentre + rotation * closest, fDepth);
		}
	}

	/// <summary>
	/// The triangles of a mesh, in the world through its transform. Only their front side (the
	/// side Cross(v1 − v0, v2 − v0) points to) is solid.
	/// </summary>
	public class MeshCollider : Collider
	{
		[SerializeField] Mesh m_sharedMesh;

		struct Triangle
		{
			public Vector3 v0;
			public Vector3 v1;
			public Vector3 v2;
			public Vector3 e1;
			public Vector3 e2;
			public Vector3 normal;
			public float d00;
			public float d01;
			public float d11;
			public float invDenom;
			public Vector3 middle;
			public float bound;
		}

		// The triangles in the world, rebuilt when the mesh, its data or the transform change.
		[NonSerialized] Triangle[] m_triangles = new Triangle[0];
		[NonSerialized] int m_nTriangles;
		[NonSerialized] bool m_bBuilt;
		[NonSerialized] Mesh m_builtMesh;
		[NonSerialized] int m_nBuiltVersion;
		[NonSerialized] Vector3 m_builtPosition;
		[NonSerialized] Quaternion m_builtRotation;
		[NonSerialized] Vector3 m_builtScale;
		[NonSerialized] Vector3 m_min;
		[NonSerialized] Vector3 m_max;

		public Mesh sharedMesh
		{
			get { return m_sharedMesh; }
			set
			{
				m_sharedMesh = value;
				m_bBuilt = false;
			}
		}

		static bool Same(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		static bool Same(Quaternion a, Quaternion b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
		}

		// Has the world triangles up to date; false when there is no mesh or no triangle.
		bool Prepare()
		{
			Mesh mesh = m_sharedMesh;
			if (!mesh)
			{
				return false;
			}
			Transform t = transform;
			Vector3 position = t.position;
			Quaternion rotation = t.rotation;
			Vector3 scale = t.lossyScale;
			if (!m_bBuilt || !ReferenceEquals(mesh, m_builtMesh) || mesh.m_version != m_nBuiltVersion
				|| !Same(position, m_builtPosition) || !Same(rotation, m_builtRotation) || !Same(scale, m_builtScale))
			{
				Build(mesh, t);
				m_bBuilt = true;
				m_builtMesh = mesh;
				m_nBuiltVersion = mesh.m_version;
				m_builtPosition = position;
				m_builtRotation = rotation;
				m_builtScale = scale;
			}
			return m_nTriangles > 0;
		}

		void Build(Mesh mesh, Transform t)
		{
			Vector3[] local = mesh.RawVertices;
			int[] indices = mesh.RawTriangles;
			Vector3[] world = new Vector3[local.Length];
			for (int i = 0; i < local.Length; i++)
			{
				world[i] = t.TransformPoint(local[i]);
			}
			int nMax = indices.Length / 3;
			if (m_triangles.Length < nMax)
			{
				m_triangles = new Triangle[nMax];
			}
			m_nTriangles = 0;
			m_min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			m_max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
			for (int i = 0; i + 2 < indices.Length; i += 3)
			{
				int a = indices[i];
				int b = indices[i + 1];
				int c = indices[i + 2];
				if (a < 0 || b < 0 || c < 0 || a >= world.Length || b >= world.Length || c >= world.Length)
				{
					continue;
				}
				Triangle tri = new Triangle();
				tri.v0 = world[a];
				tri.v1 = world[b];
				tri.v2 = world[c];
				tri.e1 = tri.v1 - tri.v0;
				tri.e2 = tri.v2 - tri.v0;
				Vector3 cross = Vector3.Cross(tri.e1, tri.e2);
				float fArea = cross.magnitude;
				tri.d00 = Vector3.Dot(tri.e1, tri.e1);
				tri.d01 = Vector3.Dot(tri.e1, tri.e2);
				tri.d11 = Vector3.Dot(tri.e2, tri.e2);
				float fDenom = tri.d00 * tri.d11 - tri.d01 * tri.d01;
				if (fArea < 1e-12f || fDenom <= 0.0f)
				{
					// A triangle with no area can neither be hit nor touched.
					continue;
				}
				tri.normal = cross / fArea;
				tri.invDenom = 1.0f / fDenom;
				tri.middle = (tri.v0 + tri.v1 + tri.v2) / 3.0f;
				tri.bound = Mathf.Sqrt(Mathf.Max((tri.v0 - tri.middle).sqrMagnitude,
					Mathf.Max((tri.v1 - tri.middle).sqrMagnitude, (tri.v2 - tri.middle).sqrMagnitude)));
				m_triangles[m_nTriangles++] = tri;
				Grow(tri.v0);
				Grow(tri.v1);
				Grow(tri.v2);
			}
		}

		void Grow(Vector3 v)
		{
			m_min = new Vector3(Mathf.Min(m_min.x, v.x), Mathf.Min(m_min.y, v.y), Mathf.Min(m_min.z, v.z));
			m_max = new Vector3(Mathf.Max(m_max.x, v.x), Mathf.Max(m_max.y, v.y), Mathf.Max(m_max.z, v.z));
		}

		// Whether a point in the triangle's plane lies in the triangle (its edges included).
		static bool Inside(ref Triangle tri, Vector3 p)
		{
			Vector3 v = p - tri.v0;
			float d20 = Vector3.Dot(v, tri.e1);
			float d21 = Vector3.Dot(v, tri.e2);
			float b1 = (tri.d11 * d20 - tri.d01 * d21) * tri.invDenom;
			float b2 = (tri.d00 * d21 - tri.d01 * d20) * tri.invDenom;
			const float k_fEdge = 1e-5f;
			return b1 >= -k_fEdge && b2 >= -k_fEdge && b1 + b2 <= 1.0f + k_fEdge;
		}

		static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float fLengthSquared = ab.sqrMagnitude;
			if (fLengthSquared < 1e-20f)
			{
				return a;
			}
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / fLengthSquared);
		}

		static Vector3 ClosestOnEdges(ref Triangle tri, Vector3 p)
		{
			Vector3 best = ClosestOnSegment(tri.v0, tri.v1, p);
			Vector3 other = ClosestOnSegment(tri.v1, tri.v2, p);
			if ((other - p).sqrMagnitude < (best - p).sqrMagnitude)
			{
				best = other;
			}
			other = ClosestOnSegment(tri.v2, tri.v0, p);
			if ((other - p).sqrMagnitude < (best - p).sqrMagnitude)
			{
				best = other;
			}
			return best;
		}

		// Whether the ray can reach the bounds of all the triangles at all.
		bool RayMeetsBounds(Vector3 origin, Vector3 direction, float maxDistance)
		{
			float tEnter = 0.0f;
			float tExit = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(direction[i]) < 1e-12f)
				{
					if (origin[i] < m_min[i] || origin[i] > m_max[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (m_min[i] - origin[i]) / direction[i];
				float t2 = (m_max[i] - origin[i]) / direction[i];
				tEnter = Mathf.Max(tEnter, Mathf.Min(t1, t2));
				tExit = Mathf.Min(tExit, Mathf.Max(t1, t2));
				if (tEnter > tExit)
				{
					return false;
				}
			}
			return true;
		}

		internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0.0f;
			normal = Vector3.zero;
			if (!Prepare() || !RayMeetsBounds(origin, direction, maxDistance))
			{
				return false;
			}
			bool bHit = false;
			float fBest = maxDistance;
			for (int i = 0; i < m_nTriangles; i++)
			{
				float fFacing = Vector3.Dot(direction, m_triangles[i].normal);
				if (fFacing > -1e-9f)
				{
					// From behind, or along the plane.
					continue;
				}
				float t = Vector3.Dot(m_triangles[i].v0 - origin, m_triangles[i].normal) / fFacing;
				if (t < 0.0f || t > fBest)
				{
					continue;
				}
				if (Inside(ref m_triangles[i], origin + direction * t))
				{
					bHit = true;
					fBest = t;
					normal = m_triangles[i].normal;
				}
			}
			distance = fBest;
			return bHit;
		}

		internal override void Touch(ref Vector3 centre, float radius, float skin, Rigidbody body)
		{
			if (!Prepare())
			{
				return;
			}
			float reach = radius + skin;
			if (centre.x < m_min.x - reach || centre.y < m_min.y - reach || centre.z < m_min.z - reach
				|| centre.x > m_max.x + reach || centre.y > m_max.y + reach || centre.z > m_max.z + reach)
			{
				return;
			}
			for (int i = 0; i < m_nTriangles; i++)
			{
				float fNear = m_triangles[i].bound + reach;
				if ((centre - m_triangles[i].middle).sqrMagnitude > fNear * fNear)
				{
					continue;
				}
				Vector3 n = m_triangles[i].normal;
				// Height of the centre over the front of the plane.
				float s = Vector3.Dot(centre - m_triangles[i].v0, n);
				if (s >= reach || s <= -radius)
				{
					continue;
				}
				Vector3 onPlane = centre - n * s;
				if (Inside(ref m_triangles[i], onPlane))
				{
					body.Touched(this, ref centre, n, onPlane, radius - s);
					continue;
				}
				if (s < 0.0f)
				{
					// Behind the plane and beside the triangle: not touching its front.
					continue;
				}
				// Beside the triangle: touching an edge, still pushed out along the face normal.
				Vector3 edge = ClosestOnEdges(ref m_triangles[i], onPlane);
				float fAside = (onPlane - edge).sqrMagnitude;
				if (fAside + s * s >= reach * reach)
				{
					continue;
				}
				float fHeight = Mathf.Sqrt(Mathf.Max(radius * radius - fAside, 0.0f));
				body.Touched(this, ref centre, n, edge, fHeight - s);
			}
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }

		/// <summary>
		/// Points from the other collider to the body.
		/// </summary>
		public Vector3 normal { get; internal set; }
	}

	/// <summary>
	/// A body's contact with another collider, as its behaviours are told of it.
	/// </summary>
	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return ReferenceEquals(collider, null) ? null : collider.m_gameObject; } }
		public ContactPoint[] contacts { get; internal set; }

		/// <summary>
		/// The change of velocity the contact gave the body in this step, times its mass.
		/// </summary>
		public Vector3 impulse { get; internal set; }
	}

	/// <summary>
	/// A body moved by its velocity and angular velocity each fixed step and kept out of other
	/// colliders as a sphere. Forces add up during the step and take effect in the physics step.
	/// </summary>
	public class Rigidbody : Component
	{
		[SerializeField] float m_mass = 1.0f;
		[SerializeField] float m_maxAngularVelocity = 7.0f;
		[NonSerialized] Vector3 m_addedVelocity;
		[NonSerialized] Vector3 m_addedAngularVelocity;

		sealed class Touch
		{
			public Vector3 point;
			public Vector3 normal;
			public float depth = float.NegativeInfinity;
			public Vector3 velocityChange;
		}

		// The contacts of this step and of the one before.
		[NonSerialized] Dictionary<Collider, Touch> m_touches = new Dictionary<Collider, Touch>(ReferenceEqualityComparer.Instance);
		[NonSerialized] Dictionary<Collider, Touch> m_lastTouches = new Dictionary<Collider, Touch>(ReferenceEqualityComparer.Instance);

		public Rigidbody()
		{
			Physics.s_bodies.Add(this);
		}

		public Vector3 velocity { get; set; } = Vector3.zero;

		/// <summary>
		/// Radians a second, in the world.
		/// </summary>
		public Vector3 angularVelocity { get; set; } = Vector3.zero;

		public float maxAngularVelocity
		{
			get { return m_maxAngularVelocity; }
			set { m_maxAngularVelocity = Mathf.Max(value, 0.0f); }
		}

		/// <summary>
		/// Local to the body's transform (turned with it, not scaled).
		/// </summary>
		public Vector3 centerOfMass { get; set; } = Vector3.zero;

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		internal Vector3 WorldCentreOfMass
		{
			get
			{
				Transform t = transform;
				return t.position + t.rotation * centerOfMass;
			}
		}

		Vector3 Change(Vector3 value, ForceMode mode, float fMass)
		{
			switch (mode)
			{
				case ForceMode.Force:
					return value * (Time.fixedDeltaTime / fMass);
				case ForceMode.Acceleration:
					return value * Time.fixedDeltaTime;
				case ForceMode.Impulse:
					return value / fMass;
				default:
					return value;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			m_addedVelocity += Change(force, mode, m_mass);
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			AddForce(transform.rotation * force, mode);
		}

		/// <summary>
		/// Unit inertia: a torque changes the angular velocity as a force of the same mode
		/// changes the velocity of a body of mass 1.
		/// </summary>
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			m_addedAngularVelocity += Change(torque, mode, 1.0f);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			AddTorque(transform.rotation * torque, mode);
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - WorldCentreOfMass, force), mode);
		}

		internal bool IsLive
		{
			get
			{
				return !m_destroyed && !ReferenceEquals(m_gameObject, null) && !m_gameObject.m_destroyed
					&& !m_gameObject.m_isAsset && m_gameObject.activeInHierarchy;
			}
		}

		internal bool IsGone
		{
			get { return m_destroyed || (!ReferenceEquals(m_gameObject, null) && (m_gameObject.m_destroyed || m_gameObject.m_isAsset)); }
		}

		// The sphere the body touches with: from its first enabled box collider.
		BoxCollider Shape()
		{
			foreach (Component c in m_gameObject.m_components)
			{
				if (c is Collider collider && !c.m_destroyed && collider.enabled)
				{
					return collider as BoxCollider;
				}
			}
			return null;
		}

		// Whether a collider is on this body's object or below it.
		bool Owns(Collider collider)
		{
			Transform own = transform;
			for (Transform t = collider.transform; !ReferenceEquals(t, null); t = t.m_parent)
			{
				if (ReferenceEquals(t, own))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// One physics step: the forces added since the last one, the move, the contacts.
		/// </summary>
		internal void Simulate(float dt, List<Collider> colliders, List<Physics.Message> messages)
		{
			velocity += m_addedVelocity;
			angularVelocity += m_addedAngularVelocity;
			m_addedVelocity = Vector3.zero;
			m_addedAngularVelocity = Vector3.zero;
			float fSpin = angularVelocity.magnitude;
			if (fSpin > m_maxAngularVelocity)
			{
				angularVelocity = fSpin > 0.0f ? angularVelocity * (m_maxAngularVelocity / fSpin) : Vector3.zero;
				fSpin = m_maxAngularVelocity;
			}

			Transform t = transform;
			BoxCollider shape = Shape();
			Vector3 startCentre = shape != null ? shape.WorldCentre : Vector3.zero;

			// The move: turned about the centre of mass, then carried by the velocity.
			if (fSpin > 1e-9f || velocity.sqrMagnitude > 0.0f)
			{
				Vector3 position = t.position;
				Quaternion rotation = t.rotation;
				if (fSpin > 1e-9f)
				{
					Vector3 centre = position + rotation * centerOfMass;
					Quaternion turn = Quaternion.AngleAxis(fSpin * dt * Mathf.Rad2Deg, angularVelocity / fSpin);
					rotation = (turn * rotation).Normalised();
					position = centre + turn * (position - centre);
				}
				t.position = position + velocity * dt;
				t.rotation = rotation;
			}

			Dictionary<Collider, Touch> swap = m_lastTouches;
			m_lastTouches = m_touches;
			m_touches = swap;
			m_touches.Clear();

			float fRadius = shape != null ? shape.SphereRadius : 0.0f;
			if (shape != null && fRadius > 1e-6f && !float.IsNaN(fRadius) && !float.IsInfinity(fRadius))
			{
				List<Collider> others = new List<Collider>();
				foreach (Collider other in colliders)
				{
					if (!Owns(other) && !Physics.Ignored(shape, other))
					{
						others.Add(other);
					}
				}
				if (others.Count > 0)
				{
					// Moved in sub-steps of at most half the radius, so the sphere cannot pass
					// through a thin surface.
					Vector3 path = shape.WorldCentre - startCentre;
					float fSkin = Physics.Skin(fRadius);
					int nSteps = Mathf.Clamp((int)Math.Ceiling(path.magnitude / (0.5f * fRadius)), 1, 128);
					Vector3 correction = Vector3.zero;
					for (int k = 1; k <= nSteps; k++)
					{
						Vector3 centre = startCentre + path * ((float)k / nSteps) + correction;
						Vector3 before = centre;
						foreach (Collider other in others)
						{
							other.Touch(ref centre, fRadius, fSkin, this);
						}
						correction += centre - before;
					}
					if (correction.sqrMagnitude > 0.0f)
					{
						t.position = t.position + correction;
					}
				}
			}

			foreach (KeyValuePair<Collider, Touch> pair in m_touches)
			{
				string name = m_lastTouches.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter";
				messages.Add(new Physics.Message(this, name, MakeCollision(pair.Key, pair.Value, pair.Value.velocityChange)));
			}
			foreach (KeyValuePair<Collider, Touch> pair in m_lastTouches)
			{
				if (!m_touches.ContainsKey(pair.Key))
				{
					messages.Add(new Physics.Message(this, "OnCollisionExit", MakeCollision(pair.Key, pair.Value, Vector3.zero)));
				}
			}
		}

		Collision MakeCollision(Collider other, Touch touch, Vector3 velocityChange)
		{
			Collision collision = new Collision();
			collision.collider = other;
			collision.contacts = new[] { new ContactPoint { point = touch.point, normal = touch.normal } };
			collision.impulse = velocityChange * m_mass;
			return collision;
		}

		/// <summary>
		/// A collider touched the sphere: the centre goes out along the normal by the depth (when
		/// positive), the velocity into the surface is taken away and the contact recorded.
		/// </summary>
		internal void Touched(Collider other, ref Vector3 centre, Vector3 normal, Vector3 point, float fDepth)
		{
			Touch touch;
			if (!m_touches.TryGetValue(other, out touch))
			{
				touch = new Touch();
				m_touches[other] = touch;
			}
			if (fDepth > 0.0f)
			{
				centre += normal * fDepth;
			}
			float fInto = Vector3.Dot(velocity, normal);
			if (fInto < 0.0f)
			{
				velocity -= normal * fInto;
				touch.velocityChange -= normal * fInto;
			}
			if (fDepth > touch.depth)
			{
				touch.depth = fDepth;
				touch.point = point;
				touch.normal = normal;
			}
		}

		// Forgets the contacts without a message, as when the body is inactive.
		internal void ForgetTouches()
		{
			m_touches.Clear();
			m_lastTouches.Clear();
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		// Every collider and body made, in creation order; the destroyed and the assets are dropped
		// as they are met.
		internal static readonly List<Collider> s_colliders = new List<Collider>();
		internal static readonly List<Rigidbody> s_bodies = new List<Rigidbody>();

		static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>(new PairComparer());

		sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
		{
			public bool Equals((Collider, Collider) a, (Collider, Collider) b)
			{
				return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
			}

			public int GetHashCode((Collider, Collider) pair)
			{
				return HashCode.Combine(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pair.Item1),
					System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pair.Item2));
			}
		}

		internal struct Message
		{
			public readonly Rigidbody body;
			public readonly string name;
			public readonly Collision collision;

			public Message(Rigidbody body, string name, Collision collision)
			{
				this.body = body;
				this.name = name;
				this.collision = collision;
			}
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			float fLength = direction.magnitude;
			if (fLength < 1e-12f || float.IsNaN(fLength) || !(maxDistance >= 0.0f))
			{
				return false;
			}
			Vector3 d = direction / fLength;
			Collider best = null;
			float fBest = maxDistance;
			Vector3 bestNormal = Vector3.zero;
			bool bGone = false;
			for (int i = 0; i < s_colliders.Count; i++)
			{
				Collider c = s_colliders[i];
				if (!c.IsLive)
				{
					bGone |= c.IsGone;
					continue;
				}
				if (((1 << c.m_gameObject.layer) & layerMask) == 0)
				{
					continue;
				}
				float fDistance;
				Vector3 normal;
				if (c.Raycast(origin, d, fBest, out fDistance, out normal) && (best == null || fDistance < fBest))
				{
					best = c;
					fBest = fDistance;
					bestNormal = normal;
				}
			}
			if (bGone)
			{
				s_colliders.RemoveAll(c => c.IsGone);
			}
			if (best == null)
			{
				return false;
			}
			hitInfo.point = origin + d * fBest;
			hitInfo.normal = bestNormal;
			hitInfo.distance = fBest;
			hitInfo.collider = best;
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		/// <summary>
		/// Turns the contacts between two colliders off (ignore) or back on.
		/// </summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null))
			{
				return;
			}
			if (ignore)
			{
				s_ignored.Add((collider1, collider2));
				s_ignored.Add((collider2, collider1));
			}
			else
			{
				s_ignored.Remove((collider1, collider2));
				s_ignored.Remove((collider2, collider1));
			}
		}

		internal static bool Ignored(Collider a, Collider b)
		{
			return s_ignored.Count > 0 && s_ignored.Contains((a, b));
		}

		// How far beyond its radius a sphere still counts as touching, so a body at rest on a
		// surface stays in contact.
		internal static float Skin(float radius)
		{
			return 0.01f * radius + 1e-4f;
		}

		/// <summary>
		/// After each fixed step's FixedUpdates: every live body on an active object moves and is
		/// kept out of the other colliders; then its behaviours hear of the contacts.
		/// </summary>
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			s_colliders.RemoveAll(c => c.IsGone);
			s_bodies.RemoveAll(b => b.IsGone);
			if (s_ignored.Count > 0)
			{
				s_ignored.RemoveWhere(p => p.Item1.IsGone || p.Item2.IsGone);
			}
			List<Collider> colliders = new List<Collider>();
			foreach (Collider c in s_colliders)
			{
				if (c.IsLive)
				{
					colliders.Add(c);
				}
			}
			List<Message> messages = new List<Message>();
			foreach (Rigidbody body in s_bodies.ToArray())
			{
				if (body.IsLive)
				{
					body.Simulate(dt, colliders, messages);
				}
				else
				{
					body.ForgetTouches();
				}
			}
			foreach (Message message in messages)
			{
				GameObject go = message.body.m_gameObject;
				if (go.m_destroyed)
				{
					continue;
				}
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour && c.m_awoken && !c.m_destroyed)
					{
						Engine.Send(c, message.name, message.collision);
					}
				}
			}
		}
	}
}
