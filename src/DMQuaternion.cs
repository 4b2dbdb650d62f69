using UnityEngine;

/// <summary>
/// Quaternion helpers beside Quaternion.
/// </summary>
public static class DMQuaternion
{
	/// <summary>
	/// q scaled to unit length; a zero quaternion gives identity.
	/// </summary>
	public static Quaternion Normalize(Quaternion q)
	{
		float length = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
		if (length < 1e-8f)
		{
			return Quaternion.identity;
		}
		return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
	}

	/// <summary>
	/// The direction q turns Vector3.forward to.
	/// </summary>
	public static Vector3 GetForward(Quaternion q)
	{
		return q * Vector3.forward;
	}

	/// <summary>
	/// The rotation as an angle in degrees (0 to 360) about a unit axis. Works on rotations that
	/// are not exactly unit length; a rotation of (almost) nothing gives angle 0 about
	/// Vector3.up instead of an undefined axis.
	/// </summary>
	public static void ToAngleAxisSafe(Quaternion q, out float angle, out Vector3 axis)
	{
		q = Normalize(q);
		float w = Mathf.Clamp(q.w, -1f, 1f);
		float sine = Mathf.Sqrt(1f - w * w);
		if (sine < 1e-5f)
		{
			angle = 0f;
			axis = Vector3.up;
			return;
		}
		angle = 2f * Mathf.Acos(w) * Mathf.Rad2Deg;
		axis = new Vector3(q.x / sine, q.y / sine, q.z / sine);
	}
}
