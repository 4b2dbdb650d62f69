using UnityEngine;

/// <summary>
/// Gizmo shapes beside Gizmos.
/// </summary>
public static class DMGizmos
{
	/// <summary>
	/// Outlines the capsule around the segment from p1 to p2: a sphere at each end joined by four
	/// lines along the sides.
	/// </summary>
	public static void DrawWireCapsule(Vector3 p1, Vector3 p2, float radius)
	{
		Gizmos.DrawWireSphere(p1, radius);
		Gizmos.DrawWireSphere(p2, radius);

		Vector3 axis = p2 - p1;
		if (axis.sqrMagnitude < 1e-12f)
		{
			return;
		}
		Vector3 side = Vector3.Cross(axis, Vector3.up);
		if (side.sqrMagnitude < 1e-6f)
		{
			side = Vector3.Cross(axis, Vector3.right);
		}
		side = side.normalized * radius;
		Vector3 otherSide = Vector3.Cross(axis.normalized, side);
		Gizmos.DrawLine(p1 + side, p2 + side);
		Gizmos.DrawLine(p1 - side, p2 - side);
		Gizmos.DrawLine(p1 + otherSide, p2 + otherSide);
		Gizmos.DrawLine(p1 - otherSide, p2 - otherSide);
	}
}
