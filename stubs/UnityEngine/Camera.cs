// Stand-in for Unity's Camera (UnityEngine): view settings and the exact point and ray conversions between world,
// viewport and screen. Nothing is drawn. The camera looks down its local +Z; its view fills the whole screen
// (Screen.width x Screen.height), and the object's scale plays no part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		private float mFieldOfView = 60f;
		private float mNearClipPlane = 0.3f;
		private float mFarClipPlane = 1000f;
		private bool mOrthographic;
		private float mOrthographicSize = 5f;
		private float mDepth;
		private int mCullingMask = -1;
		private CameraClearFlags mClearFlags = CameraClearFlags.Skybox;
		private Color mBackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		private TransparencySortMode mTransparencySortMode = TransparencySortMode.Default;

		// The first enabled camera tagged "MainCamera" on an active object.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		// The camera being rendered, inside rendering messages only (null otherwise).
		public static Camera current { get; internal set; }

		// The enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> result = new List<Camera>();
				foreach (Object found in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = found as Camera;
					if (camera != null && camera.enabled)
					{
						result.Add(camera);
					}
				}
				return result.ToArray();
			}
		}

		// Vertical, in degrees.
		public float fieldOfView
		{
			get { return mFieldOfView; }
			set { mFieldOfView = value; }
		}

		public float nearClipPlane
		{
			get { return mNearClipPlane; }
			set { mNearClipPlane = value; }
		}

		public float farClipPlane
		{
			get { return mFarClipPlane; }
			set { mFarClipPlane = value; }
		}

		// Whether orthographicSize rather than fieldOfView frames the view (set on orthographic cameras in scenes).
		public bool orthographic
		{
			get { return mOrthographic; }
			set { mOrthographic = value; }
		}

		// Half the view's height in world units, for an orthographic camera.
		public float orthographicSize
		{
			get { return mOrthographicSize; }
			set { mOrthographicSize = value; }
		}

		public float depth
		{
			get { return mDepth; }
			set { mDepth = value; }
		}

		public int cullingMask
		{
			get { return mCullingMask; }
			set { mCullingMask = value; }
		}

		public CameraClearFlags clearFlags
		{
			get { return mClearFlags; }
			set { mClearFlags = value; }
		}

		public Color backgroundColor
		{
			get { return mBackgroundColor; }
			set { mBackgroundColor = value; }
		}

		public TransparencySortMode transparencySortMode
		{
			get { return mTransparencySortMode; }
			set { mTransparencySortMode = value; }
		}

		// Width over height of the view.
		public float aspect
		{
			get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; }
		}

		// World to camera space, where the camera looks down -Z (OpenGL's convention).
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (mOrthographic)
				{
					float halfWidth = mOrthographicSize * aspect;
					return Matrix4x4.Ortho(-halfWidth, halfWidth, -mOrthographicSize, mOrthographicSize, mNearClipPlane, mFarClipPlane);
				}
				return Matrix4x4.Perspective(mFieldOfView, aspect, mNearClipPlane, mFarClipPlane);
			}
		}

		// Takes the other camera's settings, position, rotation and layer.
		public void CopyFrom(Camera other)
		{
			mFieldOfView = other.mFieldOfView;
			mNearClipPlane = other.mNearClipPlane;
			mFarClipPlane = other.mFarClipPlane;
			mOrthographic = other.mOrthographic;
			mOrthographicSize = other.mOrthographicSize;
			mDepth = other.mDepth;
			mCullingMask = other.mCullingMask;
			mClearFlags = other.mClearFlags;
			mBackgroundColor = other.mBackgroundColor;
			mTransparencySortMode = other.mTransparencySortMode;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		// Viewport: (0,0) bottom left to (1,1) top right; z is the depth in front of the camera in world units.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight;
			float halfWidth;
			if (mOrthographic)
			{
				halfHeight = mOrthographicSize;
				halfWidth = halfHeight * aspect;
			}
			else
			{
				// The half extents at the point's depth; behind the camera they turn negative, as the
				// projection's division by depth does in Unity.
				halfHeight = local.z * (float)Math.Tan(mFieldOfView * 0.5f * Mathf.Deg2Rad);
				halfWidth = halfHeight * aspect;
			}
			return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * PixelWidth, viewport.y * PixelHeight, viewport.z);
		}

		// The point at the viewport position, position.z world units in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = mOrthographic ? mOrthographicSize : position.z * (float)Math.Tan(mFieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);
		}

		// From the near clip plane, away from the camera (along its forward when orthographic).
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, mNearClipPlane));
			Vector3 direction = mOrthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		private float PixelWidth
		{
			get { return Screen.width; }
		}

		private float PixelHeight
		{
			get { return Screen.height; }
		}
	}
}
