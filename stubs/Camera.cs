// Plain stand-in for Unity's Camera: which camera is the main one, its lens (vertical field of
// view, aspect from the screen, clip planes), the corners of its frustum in camera space and rays
// from screen pixels. Nothing is rendered. Written from how the game's scripts call it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public enum MonoOrStereoscopicEye
		{
			Left,
			Right,
			Mono,
		}

		// Every camera made, in creation order; the destroyed and the assets are dropped as they
		// are met.
		static readonly List<Camera> s_cameras = new List<Camera>();

		public Camera()
		{
			s_cameras.Add(this);
		}

		/// <summary>
		/// The first enabled camera on a live, active object tagged "MainCamera"; null when there is
		/// none.
		/// </summary>
		public static Camera main
		{
			get
			{
				s_cameras.RemoveAll(c => c.m_destroyed || (!ReferenceEquals(c.m_gameObject, null) && (c.m_gameObject.m_destroyed || c.m_gameObject.m_isAsset)));
				foreach (Camera camera in s_cameras)
				{
					if (!ReferenceEquals(camera.m_gameObject, null) && camera.enabled && camera.m_gameObject.activeInHierarchy && camera.m_gameObject.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Vertical, in degrees.
		/// </summary>
		public float fieldOfView { get; set; } = 60.0f;

		/// <summary>
		/// Width over height of the screen.
		/// </summary>
		public float aspect
		{
			get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1.0f; }
		}

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000.0f;

		// Half the height of the view at distance 1.
		float HalfHeight { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		/// <summary>
		/// The corners of the part of the view that the viewport rectangle (0 to 1 across the
		/// screen) covers, at distance z along the view, in camera space (x right, y up, z ahead):
		/// bottom-left, top-left, top-right, bottom-right. Every eye sees the same here.
		/// </summary>
		public void CalculateFrustumCorners(Rect viewport, float z, MonoOrStereoscopicEye eye, Vector3[] outCorners)
		{
			if (outCorners == null || outCorners.Length < 4)
			{
				throw new ArgumentException("outCorners must hold at least 4 corners.", "outCorners");
			}
			float fHalfHeight = z * HalfHeight;
			float fHalfWidth = fHalfHeight * aspect;
			float fLeft = (viewport.xMin * 2.0f - 1.0f) * fHalfWidth;
			float fRight = (viewport.xMax * 2.0f - 1.0f) * fHalfWidth;
			float fBottom = (viewport.yMin * 2.0f - 1.0f) * fHalfHeight;
			float fTop = (viewport.yMax * 2.0f - 1.0f) * fHalfHeight;
			outCorners[0] = new Vector3(fLeft, fBottom, z);
			outCorners[1] = new Vector3(fLeft, fTop, z);
			outCorners[2] = new Vector3(fRight, fTop, z);
			outCorners[3] = new Vector3(fRight, fBottom, z);
		}

		/// <summary>
		/// The ray through a pixel (0, 0 the bottom-left of the screen), from the near plane along
		/// the view, in the world.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float fWidth = Mathf.Max(Screen.width, 1);
			float fHeight = Mathf.Max(Screen.height, 1);
			float fHalfHeight = HalfHeight;
			Vector3 local = new Vector3(
				(pos.x / fWidth * 2.0f - 1.0f) * fHalfHeight * aspect,
				(pos.y / fHeight * 2.0f - 1.0f) * fHalfHeight,
				1.0f);
			Transform t = transform;
			Quaternion rotation = t.rotation;
			return new Ray(t.position + rotation * (local * nearClipPlane), rotation * local);
		}
	}
}
