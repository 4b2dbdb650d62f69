/*
 * Represents a sphere by center and radius and tests it against a DMLine, a DMLineSegment or a
 * point, reusing their distance routines. Overloads with out parameters report the gap to the
 * surface on a miss, and a point where the line crosses into the sphere on a line or segment hit.
 * Overloads without them compare squared values only and take no square roots. The radius is
 * stored as given, with no checks.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public struct DMSphere
{
	private Vector3 mCenter;
	private float mRadius;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DMSphere(Vector3 center, float radius)
	{
		mCenter = center;
		mRadius = radius;
	}

	public Vector3 Center
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mCenter;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set
		{
			mCenter = value;
		}
	}

	public float Radius
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mRadius;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set
		{
			mRadius = value;
		}
	}

	/// <summary>
	/// Gets the foot of the perpendicular from DMLine.SqrDistance, then moves back along the unit
	/// direction by the half chord to the first crossing. For example, center (5,0,0), radius 3 and
	/// a line from the origin along x give t = 5, halfChord = 3 and intersect (2,0,0). That point
	/// may lie behind the line origin, since the line is unbounded.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, DMLine line, out Vector3 intersect, out float distance)
	{		
		float t = 0.0f;
		float distanceSqr = DMLine.SqrDistance(line, sphere.Center, out t);
		float distanceFromLine = Mathf.Sqrt(distanceSqr);
		if(distanceFromLine > sphere.Radius)
		{
			//If outside of the sphere, remove radius from distance between line and center;
			intersect = sphere.Center;
			distance = distanceFromLine - sphere.Radius;
			return false;
		}
		
		//Otherwise find the collision point (removed radius) and return success code
		float halfChord = Mathf.Sqrt(sphere.Radius * sphere.Radius - distanceSqr);

		intersect = line.Origin + line.Direction * t;
		intersect = intersect - line.Direction * halfChord;
		distance = 0.0f;
		return true;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, DMLine line)
	{
		Vector3 p0p1 = sphere.mCenter - line.Origin;
		float a = Vector3.Dot(p0p1, p0p1);
		float b = Vector3.Dot(p0p1, line.Direction);
		float c = sphere.mRadius * sphere.mRadius;
		float d = Vector3.Dot(line.Direction, line.Direction);
		// Compares the squared perpendicular distance |p0p1|^2 - b^2/d with the squared radius.
		// Both sides are multiplied by d to avoid a division, so the test holds for any nonzero
		// direction length.
		return (d * a - b * b) <= d * c;
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, DMLineSegment segment, out Vector3 intersect, out float distance, out float tSegment)
	{
	
		// tSegment is a fraction of the segment in [0,1], not a world distance, so below it scales
		// the raw direction.
		float distSqr = DMLineSegment.SqrDistance(segment, sphere.mCenter, out tSegment);
		float dist = Mathf.Sqrt(distSqr);

		if(dist > sphere.Radius)
		{
			//If outside of the sphere, remove radius from distance between line and center;
			intersect = sphere.Center;
			distance = dist - sphere.Radius;
			return false;
		}

		// halfChord is in world units, so it is applied along the unit direction rather than the
		// raw segment direction.
		Vector3 lineDir = segment.Direction.normalized;
		float halfChord = Mathf.Sqrt(sphere.Radius * sphere.Radius - distSqr);
		intersect = segment.Origin + segment.Direction * tSegment;
		intersect = intersect - lineDir * halfChord;
		distance = 0.0f;
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, DMLineSegment segment)
	{
		float distSqr = DMLineSegment.SqrDistance(segment, sphere.mCenter);
		// Touching the surface counts as intersecting because the test uses <=.
		return (distSqr <= sphere.mRadius * sphere.mRadius);
	}

	/// <summary>
	/// For example, center at zero, radius 2 and point (3,4,0) give distSqr 25 &gt; 4. So distance
	/// = 5 - 2 = 3 and the result is false.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, Vector3 point, out float distance)
	{
		float radSqr = sphere.mRadius * sphere.mRadius;
		Vector3 vDist = point - sphere.mCenter;
		float distSqr = vDist.sqrMagnitude;

		// Points on or inside the surface report a distance of zero.
		if(distSqr <= radSqr)
		{
			distance = 0.0f;
			return true;
		}

		distance = Mathf.Sqrt(distSqr) - sphere.Radius;

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsIntersect(DMSphere sphere, Vector3 point)
	{
		float radSqr = sphere.mRadius * sphere.mRadius;
		Vector3 vDist = point - sphere.mCenter;
		float distSqr = vDist.sqrMagnitude;
		if(distSqr <= radSqr)
		{
			return true;
		}
		return false;
	}
}
