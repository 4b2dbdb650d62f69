/*
 * A capsule, stored as an axis segment plus a radius, with static intersection tests against
 * lines, segments and points. Each test compares a squared distance, taken from the DMLine and
 * DMLineSegment helpers, against the squared radius, so no square root is needed for a plain yes
 * or no. The overloads with out parameters also return an entry point on a hit, or on a miss the
 * capsule midpoint and the gap between the capsule surface and the other shape.
 */
using UnityEngine;

/// <summary>
/// The segment runs from Origin to Origin + Direction, so Direction carries the full axis length
/// and is not a unit vector.
/// </summary>
public struct DMCapsule
{
    // PRIVATE MEMBER VARIABLES
    private DMLineSegment mSegment;
    private float mRadius;

    // CONSTRUCTION  AND DESTRUCTION //

    public DMCapsule(DMLineSegment segment, float radius)
    {
        mSegment = segment;
        mRadius = radius;
    }

    // PROPERTY //

    public DMLineSegment Segment
    {
        get { return mSegment; }
        set { mSegment = value; }
    }

    public float Radius
    {
        get { return mRadius; }
        set { mRadius = value; }
    }

    // GEOMETRIC QUERY FUNCTION //

    public static bool IsIntersect(DMCapsule capsule, DMLine line, out Vector3 intersect, out float distance)
    {
        //Distance between line and capsule segment
        float tOrigin;
        // Squared distance from the line to the start cap centre; tOrigin is where that nearest
        // point sits along the line.
        float sqrOriginDistance = DMLine.SqrDistance(line, capsule.Segment.Origin, out tOrigin);

        float tDest;
        // The end cap centre is Origin + Direction, the far end of the axis.
        float sqrDestDistance = DMLine.SqrDistance(line, capsule.Segment.Origin + capsule.Segment.Direction, out tDest);

        float sqrCapsuleRadius = capsule.Radius * capsule.Radius;

        float tCapsule;
        float tSegment;
        // Closest approach between the axis and the line: tCapsule is a parameter on the axis, and
        // tSegment is a parameter on the line (it is used with line.Direction further down).
        float sqrSegmentDistance = DMLineSegment.SqrDistance(capsule.mSegment, line, out tCapsule, out tSegment);

        //Intersection test to find t
        float sqrShortestPathDistance = float.MaxValue;
        float tInline = float.MaxValue;
        // Two of the three distances must fall inside the radius. Each branch keeps the one nearer
        // the line origin and takes sqrt(r² − d²), half the chord that a circle of radius r cuts
        // on a line d away. For example, r = 2 and d² = 3 give 1.
        if (sqrOriginDistance < sqrCapsuleRadius && sqrDestDistance < sqrCapsuleRadius)
        {
            if (tOrigin < tDest)
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrOriginDistance);
                tInline = tOrigin;
            }
            else
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrDestDistance);
                tInline = tDest;
            }
        }
        else if (sqrOriginDistance < sqrCapsuleRadius && sqrSegmentDistance < sqrCapsuleRadius)
        {
            if (tOrigin < tSegment)
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrOriginDistance);
                tInline = tOrigin;
            }
            else
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrSegmentDistance);
                tInline = tSegment;
            }
        }
        else if (sqrDestDistance < sqrCapsuleRadius && sqrSegmentDistance < sqrCapsuleRadius)
        {
            if (tDest < tSegment)
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrDestDistance);
                tInline = tDest;
            }
            else
            {
                sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrSegmentDistance);
                tInline = tSegment;
            }
        }
        else if (sqrSegmentDistance < sqrCapsuleRadius)
        {
            sqrShortestPathDistance = Mathf.Sqrt(sqrCapsuleRadius - sqrSegmentDistance);
            tInline = tSegment;
        }
        else
        {
            // On a miss the point is the capsule midpoint, and distance is the axis-to-line gap
            // minus the radius. A gap of 5 with radius 2 gives 3.
            intersect = capsule.Segment.Origin + capsule.Segment.Direction / 2f;
            distance = Mathf.Sqrt(sqrSegmentDistance) - capsule.Radius;
            return false;
        }

        // If the chosen parameter is the closest-approach one, the point is pushed out from the
        // axis instead of stepped back along the line.
        if (tInline == tSegment)
        {
            Vector3 inCapsulePoint = capsule.Segment.Origin + tCapsule * capsule.Segment.Direction;
            Vector3 farthestPoint = line.Origin + tSegment * line.Direction;
            // Unit direction from the nearest axis point out to the nearest line point. It is zero
            // if the line passes through the axis.
            Vector3 outNormalizedDir = (farthestPoint - inCapsulePoint).normalized;

            Debug.DrawLine(inCapsulePoint, inCapsulePoint + outNormalizedDir);

            distance = Mathf.Sqrt(sqrSegmentDistance);
            float epsilon = capsule.Radius - distance;

            // Moves the nearest line point outward by radius minus gap, onto the surface. A gap of
            // 0.5 with radius 2 moves it 1.5, leaving it 2 from the axis.
            Vector3 p1 = farthestPoint + outNormalizedDir * epsilon;
            // Calculate the position of intersecting point
            // Avoid from being hit by the adjacent
            Vector3 s = Vector3.Project(line.Direction, capsule.Segment.Direction) * Vector3.Dot(line.Direction,outNormalizedDir);
            intersect = p1 + s;

            intersect = p1;
        }
        else
        {
            // Steps back from the chosen line point by the half-chord along line.Direction, toward
            // the line origin. With tInline 4, offset 1 and a unit direction, the result sits at t
            // = 3.
            intersect = line.Origin + line.Direction * tInline;
            intersect -= line.Direction * sqrShortestPathDistance;
        }

        distance = 0f;
        return true;
    }

    /// <summary>
    /// Touching counts as a hit, because the comparison is ≤.
    /// </summary>
    public static bool IsIntersect(DMCapsule capsule, DMLine line)
    {
        float sqrDistance = DMLineSegment.SqrDistance(capsule.mSegment, line);
        float sqrRadius = capsule.mRadius * capsule.mRadius;
        return sqrDistance <= sqrRadius;
    }

    public static bool IsIntersect(DMCapsule capsule, DMLineSegment segment, out Vector3 intersect, out float distance, out float tSegment)
    {
        float tCapsule;
        float sqrDistance = DMLineSegment.SqrDistance(capsule.mSegment, segment, out tCapsule, out tSegment);
        float dist = Mathf.Sqrt(sqrDistance);
        // Exactly equal to the radius still counts as a hit.
        if (dist > capsule.Radius)
        {
            intersect = capsule.Segment.Origin + capsule.Segment.Direction / 2f;
            distance = dist - capsule.Radius;
            return false;
        }

        // Half-chord length. It is then applied along the segment's unit direction, so the
        // segment's own length does not scale it.
        float sqrShortestPathDistance = Mathf.Sqrt(capsule.Radius * capsule.Radius - sqrDistance);
        Vector3 normalized = segment.Direction.normalized;
        // Starts from the segment's closest point at tSegment, which is also returned to the
        // caller.
        intersect = segment.Origin + segment.Direction * tSegment;
        intersect -= normalized * sqrShortestPathDistance;
        distance = 0f;
        return true;
    }

    public static bool IsIntersect(DMCapsule capsule, DMLineSegment segment)
    {
        float sqrDistance = DMLineSegment.SqrDistance(capsule.mSegment, segment);
        float sqrRadius = capsule.mRadius * capsule.mRadius;
        return sqrDistance <= sqrRadius;
    }

    public static bool IsIntersect(DMCapsule capsule, Vector3 point, out float distance)
    {
        float sqrDistance = DMLineSegment.SqrDistance(capsule.mSegment, point);
        float sqrRadius = capsule.mRadius * capsule.mRadius;
        if (sqrDistance <= sqrRadius)
        {
            distance = 0f;
            return true;
        }
        // Outside the capsule, distance is the gap from the point to the axis minus the radius.
        distance = Mathf.Sqrt(sqrDistance) - capsule.Radius;
        return false;
    }

    public static bool IsIntersect(DMCapsule capsule, Vector3 point)
    {
        float sqrDistance = DMLineSegment.SqrDistance(capsule.mSegment, point);
        float sqrRadius = capsule.mRadius * capsule.mRadius;
        return sqrDistance <= sqrRadius;
    }
}
