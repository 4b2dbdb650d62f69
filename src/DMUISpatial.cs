using UnityEngine;

/// <summary>
/// A UI element that stands over a point of the 3D world: each frame it takes its target's
/// position (plus an offset), projects it through the world camera and places itself there on the
/// UI camera. It can be kept on screen, pinned to the border when its target is off screen.
/// </summary>
public class DMUISpatial : DMUIElement
{
	/// <summary>
	/// The world camera the target is seen through, with the UI camera the element is drawn by.
	/// </summary>
	public class SpatialCamera
	{
		public Camera camera;
		public Camera uiCamera;

		public Transform transform
		{
			get { return camera.transform; }
		}

		/// <summary>
		/// Where a world point appears on the UI camera's plane, in the UI's world space.
		/// </summary>
		public Vector3 WorldToUIPoint(Vector3 worldPosition)
		{
			Vector3 screenPoint = camera.WorldToScreenPoint(worldPosition);
			screenPoint.z = 0f;
			return uiCamera.ScreenToWorldPoint(screenPoint);
		}

		public static implicit operator bool(SpatialCamera spatialCamera)
		{
			return spatialCamera != null && spatialCamera.camera != null && spatialCamera.uiCamera != null;
		}
	}

	public Transform target;
	public Vector3 worldPositionOffset;

	/// <summary>
	/// When set, an element whose point is off screen (or behind the camera) is pinned to the
	/// screen's border, inset by screenBorder pixels.
	/// </summary>
	public bool keepOnScreen = false;
	public float screenBorder = 0f;

	/// <summary>
	/// Whether the element follows its target; cleared to leave it where it is.
	/// </summary>
	public bool positions = true;

	/// <summary>
	/// The element's local z, which orders overlapping elements.
	/// </summary>
	public float forceScreenZ = 0f;

	/// <summary>
	/// True while the element is pinned to the border rather than over its point.
	/// </summary>
	public bool forcedOnScreen { get; private set; }

	/// <summary>
	/// The element's place on screen in pixels; z is forceScreenZ.
	/// </summary>
	public Vector3 screenPosition { get; private set; }

	private SpatialCamera _camera3d;

	/// <summary>
	/// The main camera and the UI camera of the element's layer; null until both exist.
	/// </summary>
	public SpatialCamera camera3d
	{
		get
		{
			if (!_camera3d)
			{
				Camera worldCamera = Camera.main;
				Camera uiCamera = DMUIManager.instance.GetCamera(gameObject.layer);
				if (worldCamera != null && uiCamera != null)
				{
					_camera3d = new SpatialCamera();
					_camera3d.camera = worldCamera;
					_camera3d.uiCamera = uiCamera;
				}
			}
			return _camera3d;
		}
	}

	protected virtual void LateUpdate()
	{
		if (positions && target != null)
		{
			SetPosition(target.position + worldPositionOffset);
		}
	}

	/// <summary>
	/// Places the element over a world position.
	/// </summary>
	public void SetPosition(Vector3 worldPosition)
	{
		SpatialCamera cameras = camera3d;
		if (!cameras)
		{
			return;
		}

		Vector3 point = cameras.camera.WorldToScreenPoint(worldPosition);
		bool behind = point.z < 0f;
		if (behind)
		{
			// A point behind the camera projects mirrored through the screen centre.
			point = new Vector3(Screen.width - point.x, Screen.height - point.y, point.z);
		}

		forcedOnScreen = false;
		if (keepOnScreen)
		{
			float minX = screenBorder;
			float maxX = Screen.width - screenBorder;
			float minY = screenBorder;
			float maxY = Screen.height - screenBorder;
			if (behind || point.x < minX || point.x > maxX || point.y < minY || point.y > maxY)
			{
				forcedOnScreen = true;
				point.x = Mathf.Clamp(point.x, minX, maxX);
				point.y = Mathf.Clamp(point.y, minY, maxY);
				if (behind)
				{
					// Behind the camera the element goes to the bottom edge, on the side the point is.
					point.y = minY;
				}
			}
		}

		screenPosition = new Vector3(point.x, point.y, forceScreenZ);

		Vector3 uiPosition = cameras.uiCamera.ScreenToWorldPoint(new Vector3(point.x, point.y, 0f));
		Quaternion rotation = target != null ? target.rotation : Quaternion.identity;
		UpdateOrientation(uiPosition, rotation);
	}

	/// <summary>
	/// Puts the element at its UI position, keeping forceScreenZ as its local z. Subclasses turn
	/// it to the target's rotation as they need.
	/// </summary>
	protected virtual void UpdateOrientation(Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		Vector3 local = transform.localPosition;
		local.z = forceScreenZ;
		transform.localPosition = local;
	}
}
