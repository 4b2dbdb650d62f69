using UnityEngine;

/// <summary>
/// Vector helpers beside Vector3.
/// </summary>
public static class DMVector3
{
	/// <summary>
	/// The plane the game is played on (x right, y up), seen from behind: its normal points
	/// back toward the camera.
	/// </summary>
	public static readonly Plane BackPlane = new Plane(Vector3.back, 0f);

	/// <summary>
	/// The signed angle in degrees from one direction to another, both projected onto plane.
	/// It is positive when Cross(from, to) points along the plane's normal: on BackPlane a turn
	/// from right to up is -90.
	/// </summary>
	public static float PlanarAngle(Vector3 from, Vector3 to, Plane plane)
	{
		Vector3 normal = plane.normal;
		Vector3 fromOnPlane = from - normal * Vector3.Dot(from, normal);
		Vector3 toOnPlane = to - normal * Vector3.Dot(to, normal);
		float angle = Vector3.Angle(fromOnPlane, toOnPlane);
		return Vector3.Dot(Vector3.Cross(fromOnPlane, toOnPlane), normal) < 0f ? -angle : angle;
	}

	/// <summary>
	/// The signed angle in degrees from one 2D direction to another, counter-clockwise positive
	/// (as a rotation about z).
	/// </summary>
	public static float PlanarAngle(Vector2 from, Vector2 to)
	{
		float cross = from.x * to.y - from.y * to.x;
		float dot = from.x * to.x + from.y * to.y;
		return Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;
	}
}
