using UnityEngine;

/// <summary>
/// Ballistics for thrown objects (no drag).
/// </summary>
public static class ProjectileMath
{
	/// <summary>
	/// The velocity that carries a projectile from start to end under gravity g (a positive
	/// magnitude, pulling along -y), launched angle radians above the horizontal. When the target
	/// is too high to reach at that angle, the launch is steepened to halfway between the line to
	/// the target and straight up. A target straight above or below is thrown straight up, just
	/// hard enough to reach its height.
	/// </summary>
	public static Vector3 CalculateLaunchVelocity(Vector3 start, Vector3 end, float angle, float g)
	{
		Vector3 toEnd = end - start;
		float height = toEnd.y;
		Vector3 horizontal = new Vector3(toEnd.x, 0f, toEnd.z);
		float distance = horizontal.magnitude;

		if (distance < 0.0001f)
		{
			return Vector3.up * Mathf.Sqrt(2f * g * Mathf.Max(height, 0f));
		}

		// Range equation solved for speed: h = d tan(a) - g d^2 / (2 v^2 cos^2(a)).
		if (distance * Mathf.Tan(angle) - height <= 0.0001f)
		{
			float sightAngle = Mathf.Atan2(height, distance);
			angle = sightAngle + (Mathf.PI * 0.5f - sightAngle) * 0.5f;
		}

		float cos = Mathf.Cos(angle);
		float speed = Mathf.Sqrt(g * distance * distance / (2f * cos * cos * (distance * Mathf.Tan(angle) - height)));
		Vector3 direction = horizontal / distance;
		return direction * (speed * cos) + Vector3.up * (speed * Mathf.Sin(angle));
	}
}
