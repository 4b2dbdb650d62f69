/*
 * A truncated cone around an axis segment, whose radius grows linearly from SmallRadius at Origin
 * to LargeRadius at Origin + Direction. DrawGizmo draws it as a wireframe made of two rings, side
 * lines and spokes. The point tests project the point onto the axis, take the radius at that
 * parameter and compare it with the point's distance from the axis.
 */
using UnityEngine;
using System;

public struct DMCone
{
    /// <summary>
    /// Number of steps around each ring; each step advances the angle by 2π/16.
    /// </summary>
    public const int GizmoLines = 16;

    // PRIVATE MEMBER VARIABLES
    private DMLineSegment mSegment;
    private float mSmallRadius;
    private float mLargeRadius;

    // CONSTRUCTION  AND DESTRUCTION //

    public DMCone(DMLineSegment segment, float smallRadius, float largeRadius)
    {
        mSegment = segment;
        mSmallRadius = smallRadius;
        mLargeRadius = largeRadius;
    }

    // PROPERTY //

    public DMLineSegment Segment
    {
        get { return mSegment; }
        set { mSegment = value; }
    }

    public float SmallRadius
    {
        get { return mSmallRadius; }
        set { mSmallRadius = value; }
    }

    public float LargeRadius
    {
        get { return mLargeRadius; }
        set { mLargeRadius = value; }
    }

    // IMPLEMENTATION //

    public static void DrawGizmo(DMCone cone)
    {
        Vector3 axis = cone.Segment.Direction.normalized;
        // u and v must be perpendicular to the axis. The cross with up is near zero when the axis
        // is close to vertical, within 0.01 as DMMathf.Approximately judges it, so forward is used
        // then.
        Vector3 u = Vector3.Cross(axis, Vector3.up);
        if( DMMathf.Approximately(u.sqrMagnitude, 0, 0.01f))
        {
            u = Vector3.Cross(axis, Vector3.forward);
        }
        Vector3 v = Vector3.Cross(axis, u);
        u.Normalize();
        v.Normalize();

        Vector3 prevSmall = Vector3.zero, prevLarge = Vector3.zero;
        Vector3 firstSmall = Vector3.zero, firstLarge = Vector3.zero;

        Vector3 small = cone.Segment.Origin;
        Vector3 large = cone.Segment.Origin + cone.Segment.Direction;

        for (var t = 0f; t < Mathf.PI * 2f; t += Mathf.PI * 2f / (float)GizmoLines)
        {
            float sin = Mathf.Sin(t);
            float cos = Mathf.Cos(t);

            Vector3 toSmall = small + u * (sin * cone.SmallRadius) + v * (cos * cone.SmallRadius);
            Vector3 toLarge = large + u * (sin * cone.LargeRadius) + v * (cos * cone.LargeRadius);

            Gizmos.DrawLine(toSmall, toLarge);
            Gizmos.DrawLine(toSmall, small);
            Gizmos.DrawLine(toLarge, large);

            if(t > 0f)
            {
                Gizmos.DrawLine(prevSmall, toSmall);
                Gizmos.DrawLine(prevLarge, toLarge);
            }
            else
            {
                firstSmall = toSmall;
                firstLarge = toLarge;
            }

            prevSmall = toSmall;
            prevLarge = toLarge;
        }
        Gizmos.DrawLine(prevSmall, firstSmall);
        Gizmos.DrawLine(prevLarge, firstLarge);
    }

    // OBJECTS GEOMETRIC QUERY FUNCTOR //

    public static bool IsIntersect(DMCone cone, DMLine line, out Vector3 intersect, out float distance)
    {
        intersect = Vector3.zero;
        distance = 0.0f;
        return false;
    }

    public static bool IsIntersect(DMCone cone, DMLine line)
    {

        return false;
    }
    public static bool IsIntersect(DMCone cone, DMLineSegment segment, out Vector3 intersect, out float distance)
    {
        intersect = Vector3.zero;
        distance = 0.0f;
        return false;
    }
    public static bool IsIntersect(DMCone cone, DMLineSegment segment)
    {
        return false;
    }

    public static bool IsIntersect(DMCone cone, Vector3 point, out float distance, out float tCone)
    {
        //Calculate t PER PERPENDICULAR projection OF POINT ARGUMENT
        float sqrDist = DMLineSegment.SqrDistance(cone.mSegment, point, out tCone);
        // Only points whose projection lies strictly between the two ends can be inside; t at 0 or
        // 1 or beyond is treated as outside.
        if (tCone > 0f && tCone < 1f)
        {
            // Radius at the projected parameter. With SmallRadius 1, LargeRadius 3 and t 0.5, this
            // gives 2.
            float radius = GetRadius(cone, tCone);
            if (sqrDist <= radius * radius)
            {
                distance = 0f;
                return true;
            }
        }

        // Past either end, distance is the full distance to the axis and is not reduced by a
        // radius.
        if(tCone <= 0f || tCone >= 1f)
        {
            //calculate distance using center of circle
            distance = Mathf.Sqrt(sqrDist);
        }
        else
        {
            float radius = GetRadius(cone, tCone);
            // Within the axis range but outside the surface, the distance is measured to the
            // surface.
            distance = Mathf.Sqrt(sqrDist) - radius;
        }


        //Outside!
        return false;
    }

    public static bool IsIntersect(DMCone cone, Vector3 point)
    {
        float tCone;
        float sqrDist = DMLineSegment.SqrDistance(cone.mSegment, point, out tCone);
        if (tCone > 0f && tCone < 1f)
        {
            float radius = GetRadius(cone, tCone);
            if (sqrDist <= radius * radius)
            {
                return true;
            }
        }

        return false;
    }

    private static float GetRadius(DMCone cone, float t)
    {
        // Linear interpolation; t = 0 gives SmallRadius and t = 1 gives LargeRadius. Values
        // outside 0..1 extrapolate.
        float radius = cone.SmallRadius + (cone.LargeRadius - cone.SmallRadius) * t;
        return radius;
    }
}
