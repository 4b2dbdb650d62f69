using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks whether a character shows on the live camera. The character counts as a box Width wide
/// and Height tall standing on its position; IsOnScreen is true while any of it is in view, and
/// DistOffScreen is how far (in world units, at the character's depth) it is past the screen edge.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Viewport Bounds")]
public class CharacterViewportBounds : MonoBehaviour
{
	public float Width = 0.8f;
	public float Height = 1.8f;

	static List<CharacterViewportBounds> sAllInstances = new List<CharacterViewportBounds>();

	/// <summary>
	/// Every enabled instance.
	/// </summary>
	public static List<CharacterViewportBounds> AllInstances
	{
		get { return sAllInstances; }
	}

	public bool IsOnScreen { get; private set; }
	public float DistOffScreen { get; private set; }

	void OnEnable()
	{
		sAllInstances.Add(this);
	}

	void OnDisable()
	{
		sAllInstances.Remove(this);
		IsOnScreen = false;
	}

	void LateUpdate()
	{
		Camera cam = CameraManager.LiveCamera;
		if (cam == null)
		{
			IsOnScreen = false;
			DistOffScreen = float.MaxValue;
			return;
		}

		Vector3 center = transform.position + Vector3.up * (Height * 0.5f);
		Vector3 viewport = cam.WorldToViewportPoint(center);
		if (viewport.z <= 0f)
		{
			IsOnScreen = false;
			DistOffScreen = float.MaxValue;
			return;
		}

		// The size of the whole view at the character's depth.
		float viewHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * viewport.z * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float viewWidth = viewHeight * cam.aspect;

		float outX = Mathf.Max(0f, Mathf.Max(-viewport.x, viewport.x - 1f)) * viewWidth - Width * 0.5f;
		float outY = Mathf.Max(0f, Mathf.Max(-viewport.y, viewport.y - 1f)) * viewHeight - Height * 0.5f;
		DistOffScreen = Mathf.Max(0f, Mathf.Max(outX, outY));
		IsOnScreen = DistOffScreen <= 0f;
	}
}
