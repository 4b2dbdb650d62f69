/*
 * Models an infinite 3D line as an origin plus a unit direction and answers closest-approach
 * queries against another line or a point. Each Distance overload takes the square root of the
 * matching SqrDistance. Overloads without out parameters throw away the line parameters. Because
 * the Direction setter normalizes its input, every returned parameter measures world units along a
 * line from its origin.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public struct DMLine
{
	private Vector3 mOrigin;
	private Vector3 mDirection;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DMLine(Vector3 origin, Vector3 direction)
	{
		// Both values go through the properties, so the Direction setter normalizes the direction
		// passed in.
		Origin = origin;
		Direction = direction;
	}

	public Vector3 Origin
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mOrigin;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set
		{
			mOrigin = value;
		}
	}

	public Vector3 Direction
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mDirection;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set
		{
			// Unity's normalized returns a zero vector for inputs too short to normalize, so a
			// zero direction is stored as zero.
			mDirection = value.normalized;
		}
	}

	// Static functions for line creation.
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DMLine FromOriginDirection(Vector3 origin, Vector3 direction)
	{
		return new DMLine(origin, direction);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DMLine FromPoints(Vector3 p1, Vector3 p2)
	{
		// The span p2 - p1 is normalized here, so the distance between the two points is not kept.
		return new DMLine(p1, p2 - p1);
	}
	
	/// <summary>
	/// Finds the parameters of the closest points on both lines by solving a two-by-two system
	/// built from dot products. For example, line1 from the origin along x and line2 from (2,-3,1)
	/// along y give d = -2 and e = 3. That yields tLine1 = 2 and tLine2 = 3, closest points (2,0,0)
	/// and (2,0,1), and a squared distance of 1.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLine line1, DMLine line2, out float tLine1, out float tLine2)
	{
		Vector3 p1p0 = line1.mOrigin - line2.mOrigin;
		float a = Vector3.Dot(line1.mDirection, line1.mDirection);
		float b = Vector3.Dot(line1.mDirection, line2.mDirection);
		float c = Vector3.Dot(line2.mDirection, line2.mDirection);
		float d = Vector3.Dot(line1.mDirection, p1p0);
		float e = Vector3.Dot(line2.mDirection, p1p0);
		// a*c - b*b is near zero when the directions are parallel, and then the system has no
		// unique solution.
		float denominator = a * c - b * b;

		if(Mathf.Approximately(denominator, 0.0f))
		{
			// Parallel lines are the same distance apart everywhere, so line1's origin is used and
			// projected onto line2 to get tLine2.
			tLine1 = 0.0f;
			tLine2 = e / c;
			Vector3 vector = p1p0 - tLine2 * line2.mDirection;
			return Vector3.Dot(vector, vector);
		}
		else
		{
			tLine1 = (b * e - c * d) / denominator;
			tLine2 = (a * e - b * d) / denominator;
			// This is the vector between the two closest points, (origin1 + tLine1*dir1) -
			// (origin2 + tLine2*dir2).
			Vector3 vector = p1p0 + tLine1 * line1.mDirection - tLine2 * line2.mDirection;
			return Vector3.Dot(vector, vector);
		}
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLine line1, DMLine line2)
	{
		float t1 = 0.0f;
		float t2 = 0.0f;
		return SqrDistance(line1, line2, out t1, out t2);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLine line1, DMLine line2, out float tLine1, out float tLine2)
	{
		return Mathf.Sqrt(SqrDistance(line1, line2, out tLine1, out tLine2));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLine line1, DMLine line2)
	{
		float t1 = 0.0f;
		float t2 = 0.0f;
		return Distance(line1, line2, out t1, out t2);
	}
	
	/// <summary>
	/// Projects the point onto the line with tLine = b / a. By Pythagoras the squared distance is
	/// then |p0p1|^2 - tLine*b. For example, a line from the origin along x and the point (3,4,0)
	/// give tLine = 3 and 25 - 9 = 16.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLine line, Vector3 point, out float tLine)
	{
		Vector3 p0p1 = point - line.mOrigin;
		float a = Vector3.Dot(line.mDirection, line.mDirection);
		float b = Vector3.Dot(p0p1, line.mDirection);
		tLine = b / a;
		return Vector3.Dot(p0p1, p0p1) - tLine * b; // More efficient than using line.
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLine line, Vector3 point)
	{
		float tLine = 0.0f;
		return SqrDistance(line, point, out tLine);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLine line, Vector3 point, out float tLine)
	{
		return Mathf.Sqrt(SqrDistance(line, point, out tLine));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLine line, Vector3 point)
	{
		float tLine = 0.0f;
		return Distance(line, point, out tLine);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector3 ClosestPoint(DMLine line, Vector3 point)
	{
		Vector3 p0p1 = point - line.mOrigin;
		float a = Vector3.Dot(line.mDirection, line.mDirection);
		float b = Vector3.Dot(p0p1, line.mDirection);
		// Same projection as SqrDistance, but it returns the foot point instead of a distance.
		return line.mOrigin + (b / a) * line.mDirection;
	}

}
