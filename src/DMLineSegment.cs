/*
 * Models a finite 3D segment as a start point plus an unnormalized direction, so the end is origin
 * + direction. It computes distances and closest points to another segment, to a DMLine or to a
 * point. Segment parameters run from 0 at the start to 1 at the end and are clamped to that range,
 * while DMLine parameters stay unbounded. Distance overloads take the square root of the
 * SqrDistance results, and overloads without out parameters throw away the parameters.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public struct DMLineSegment
{
	private Vector3 mOrigin;
	private Vector3 mDirection;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DMLineSegment(Vector3 origin, Vector3 direction)
	{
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
			// Kept unnormalized, because its length is the segment length that Length and
			// SqrLength report.
			mDirection = value;
		}
	}

	public float Length
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mDirection.magnitude;
		}
	}

	public float SqrLength
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			return mDirection.sqrMagnitude;
		}
	}
	
	// Static functions for line creation.
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DMLineSegment FromOriginDirection(Vector3 origin, Vector3 direction)
	{
		return new DMLineSegment(origin, direction);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static DMLineSegment FromPoints(Vector3 p1, Vector3 p2)
	{
		return new DMLineSegment(p1, p2 - p1);
	}
	
	/// <summary>
	/// Solves for the closest points of the two infinite lines, keeping each parameter as a
	/// numerator s or t over sNumerator or tNumerator so the division can wait. It then clamps
	/// seg1's parameter to [0,1] and derives seg2's parameter from it. If seg2's parameter falls
	/// outside [0,1], it is clamped and seg1's parameter is recomputed from that fixed seg2 end.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment seg1, DMLineSegment seg2, out float tSeg1, out float tSeg2)
	{
		Vector3 p1p0 = seg1.mOrigin - seg2.mOrigin;
		float a = Vector3.Dot(seg1.mDirection, seg1.mDirection);
		float b = Vector3.Dot(seg1.mDirection, seg2.mDirection);
		float c = Vector3.Dot(seg2.mDirection, seg2.mDirection);
		float d = Vector3.Dot(seg1.mDirection, p1p0);
		float e = Vector3.Dot(seg2.mDirection, p1p0);
		
		float denominator = a * c - b * b;
		float s,  sNumerator, t, tNumerator;

		// In the parallel case seg1's start is projected onto seg2, which gives t = e over c.
		if(Mathf.Approximately(denominator, 0.0f))
		{
			tNumerator = sNumerator = c;
			s = 0.0f;
			t = e;
		}
		else
		{
			tNumerator = sNumerator = denominator;
			s = (b * e - c * d);
			t = (a * e - b * d);
			  
			// An s below zero or above the denominator means seg1's best point lies past its start
			// or end. That end is fixed, and t becomes the projection of that end onto seg2, with
			// c as its denominator.
			if(s < 0.0f)
			{
				s = 0.0f;
				t = e;
				tNumerator = c;
			}
			else if(s > sNumerator)
			{
				// For example, seg1 (0,0,0)-(1,0,0) and seg2 from (2,-1,1) with direction (0,2,0)
				// give a=1, b=0, c=4, d=-2 and e=2. Then s = 8 > 4, so s becomes 4 and t = 2 over
				// 4. The result is tSeg1 = 1, tSeg2 = 0.5 and a squared distance of 2.
				s = sNumerator;
				t = e + b;
				tNumerator = c;
			}
		}

		// A t outside [0, tNumerator] puts seg2's point beyond one of its ends, so tSeg2 is
		// clamped. seg1's parameter is then recomputed by projecting that seg2 end onto seg1 and
		// clamping to [0,1]: -d/a for seg2's start and (b - d)/a for its end.
		if(t < 0.0f)
		{
			tSeg2 = 0.0f;
			if(-d < 0.0f)
			{
				tSeg1 = 0.0f;
			}
			else if(-d > a)
			{
				tSeg1 = 1.0f;
			}
			else
			{
				tSeg1 = -d / a;
			}
		}
		else if(t > tNumerator)
		{
			tSeg2 = 1.0f;
			if(-d + b < 0.0f)
			{
				tSeg1 = 0.0f;
			}
			else if((-d + b) > a)
			{
				tSeg1 = 1.0f;
			}
			else
			{
				tSeg1 = (-d + b) / a;
			}
		}
		else
		{
			// Both parameters are already in range, so the postponed divisions are done now.
			tSeg2 = t / tNumerator;
			tSeg1 = s / sNumerator;
		}
		// The result is the squared length of the vector between the two chosen points.
		Vector3 vector = p1p0 + tSeg1 * seg1.mDirection - tSeg2 * seg2.mDirection;
		return Vector3.Dot(vector, vector);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment seg1, DMLineSegment seg2)
	{
		float t1 = 0.0f;
		float t2 = 0.0f;
		return SqrDistance(seg1, seg2, out t1, out t2);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment seg1, DMLineSegment seg2, out float tSeg1, out float tSeg2)
	{
		return Mathf.Sqrt(SqrDistance(seg1, seg2, out tSeg1, out tSeg2));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment seg1, DMLineSegment seg2)
	{
		float t1 = 0.0f;
		float t2 = 0.0f;
		return Distance(seg1, seg2, out t1, out t2);
	}

	/// <summary>
	/// Uses the same scheme, but the line is unbounded, so only the segment parameter is clamped.
	/// Here e uses the segment direction and d uses the line direction, the reverse of the
	/// segment-to-segment naming.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment segment, DMLine line, out float tSegment, out float tLine)
	{
		Vector3 segline = segment.mOrigin - line.Origin;
		float a = Vector3.Dot(segment.mDirection, segment.mDirection);
		float b = Vector3.Dot(segment.mDirection, line.Direction);
		float c = Vector3.Dot(line.Direction, line.Direction);
		float e = Vector3.Dot(segment.mDirection, segline);
		float d = Vector3.Dot(line.Direction, segline);
		float denominator = a * c - b * b;


		// In the parallel case the segment start is projected onto the line.
		if(Mathf.Approximately(denominator, 0.0f))
		{
			tSegment = 0.0f;
			tLine = d / c;
			Vector3 vector = segline - tLine * line.Direction;
			return Vector3.Dot(vector, vector);
		}
		else
		{
			// f is the segment parameter's numerator over denominator. Values outside [0,
			// denominator] pin the segment to its start or end, and the line parameter becomes
			// that endpoint's projection onto the line.
			float f = b * d - c * e;
			if(f < 0.0f)
			{
				tSegment = 0.0f;
				tLine = d / c;
			}
			else if(f > denominator)
			{
				tSegment = 1.0f;
				tLine = (d + b) / c;
			}
			else
			{
				tSegment = f / denominator;
				tLine = (a * d - b * e) / denominator;
			}
			Vector3 vector = segline + tSegment * segment.mDirection - tLine * line.Direction;
			return Vector3.Dot(vector, vector);
		}
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment segment, DMLine line)
	{
		float tSegment = 0.0f;
		float tLine = 0.0f;
		return SqrDistance(segment, line, out tSegment, out tLine);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment segment, DMLine line, out float tSegment, out float tLine)
	{
		return Mathf.Sqrt(SqrDistance(segment, line, out tSegment, out tLine));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment segment, DMLine line)
	{
		float tSegment = 0.0f;
		float tLine = 0.0f;
		return Mathf.Sqrt(SqrDistance(segment, line, out tSegment, out tLine));
	}

	/// <summary>
	/// Projects the point onto the segment using a = segpoint·direction, then clamps to the ends.
	/// For example, segment (0,0,0)-(2,0,0) and point (3,1,0) give a = 6 &gt;= 4. So tClosest = 1
	/// and the squared distance is 10 - 12 + 4 = 2.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment segment, Vector3 point, out float tClosest)
	{
		Vector3 segpoint = point - segment.mOrigin;
		float a = Vector3.Dot(segpoint, segment.mDirection);
		if(a <= 0.0f)
		{
			tClosest = 0.0f;
			return Vector3.Dot(segpoint, segpoint);
		}
		float denominator = Vector3.Dot(segment.mDirection, segment.mDirection);
		if(a >= denominator)
		{
			tClosest = 1.0f;
			// Past the end the closest point is origin + direction, and |segpoint - direction|^2
			// expands to |segpoint|^2 - 2a + |direction|^2.
			return Vector3.Dot(segpoint, segpoint) - 2.0f * a + denominator;
		}
		tClosest = a / denominator;
		// In the interior case the result is Pythagoras with the projected length, as in the
		// DMLine version.
		return Vector3.Dot(segpoint, segpoint) - tClosest * a;
	}


	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float SqrDistance(DMLineSegment segment, Vector3 point)
	{
		float tClosest = 0.0f;
		return SqrDistance(segment, point, out tClosest);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment segment, Vector3 point, out float tClosest)
	{
		return Mathf.Sqrt(SqrDistance(segment, point, out tClosest));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static float Distance(DMLineSegment segment, Vector3 point)
	{
		float tClosest = 0.0f;
		return Mathf.Sqrt(SqrDistance(segment, point, out tClosest));
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static Vector3 ClosestPoint(DMLineSegment segment, Vector3 point)
	{
	Vector3 segpoint = point - segment.mOrigin;
		float dp = Vector3.Dot(segpoint, segment.mDirection);
		
		//if point - origin 'points away from' direction, we are 'behind' origin. Closest point is origin
		//more efficient than computing dot of d
		if(dp <= 0.0f)
		{
			return segment.mOrigin;
		}

		float denominator = Vector3.Dot(segment.mDirection, segment.mDirection);
		if(dp >= denominator)
		{
			// The projection falls past the end, so the end point is closest.
			return segment.mOrigin + segment.mDirection;
		}

		return  segment.mOrigin + (dp / denominator) * segment.mDirection;
	}
}
