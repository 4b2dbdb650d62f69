/*
 * Capsule bounds along the object's local up axis. BoundsLength is the full tip-to-tip length
 * scaled by world y, and BoundsRadius is scaled by the larger of world x and z. GetCapsule builds
 * the shape from GetEndPointCenters. Every intersection test, the bounding box and the gizmo go
 * through it.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Bounds/Capsule")]
public class DMBoundsCapsule : DMBounds
{
    public float BoundsLength = 1.0f;
    public float BoundsRadius = 0.25f;

    public Color BoundsColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);

    /// <summary>
    /// A negative value means not cached, so the getters compute from the live transform instead.
    /// </summary>
    private float mCachedLength = -1.0f;
    private float mCachedRadiusScale = -1.0f;

    /// <summary>
    /// Caching here freezes length and radius scale, so scale changes after Awake are not
    /// reflected.
    /// </summary>
    private void Awake()
    {
        mCachedLength = GetLength();
        mCachedRadiusScale = GetRadiusScale();
    }

    public override bool IsIntersect(Vector3 point, out float distance)
    {
        return DMCapsule.IsIntersect(GetCapsule(), point, out distance);
    }

    public override bool IsIntersect(DMLine line, out Vector3 intersect, out float distance)
    {
        return DMCapsule.IsIntersect(GetCapsule(), line, out intersect, out distance);
    }

    public override bool IsIntersect(DMLineSegment segment, out Vector3 intersect, out float distance, out float tSegment)
    {
        return DMCapsule.IsIntersect(GetCapsule(), segment, out intersect, out distance, out tSegment);
    }

    public override float GetRadius()
    {
        float spherePart = BoundsRadius * GetRadiusScale();
        // A coarse radius: the larger of the scaled radius and the full scaled length.
        float capsulePart = BoundsLength * transform.lossyScale.y;
        return Mathf.Max(spherePart, capsulePart);
    }

    public override Bounds GetBoundingBox()
    {
        DMCapsule capsule = GetCapsule();
        Vector3 otherEnd = capsule.Segment.Origin + capsule.Segment.Direction;
        // The box spans both segment ends, grown by the radius on each axis.
        Vector3 start = Vector3.Min(capsule.Segment.Origin, otherEnd) - (Vector3.one * capsule.Radius);
        Vector3 end = Vector3.Max(capsule.Segment.Origin, otherEnd) + (Vector3.one * capsule.Radius);
        Vector3 center = (end + start) / 2.0f;
        Vector3 size = end - start;
        Bounds aabb = new Bounds(center, size);
        return aabb;
    }

    public float GetLength()
    {
        if (mCachedLength < 0.0f)
        {
            return BoundsLength * transform.lossyScale.y;
        }
        return mCachedLength;
    }

    public void GetEndPointCenters(out Vector3 end1, out Vector3 end2)
    {
        float radius = BoundsRadius * GetRadiusScale();
        float length = GetLength();

        // radius can be at most 1/2 length
        if (radius * 2.0f > length)
        {
            radius = length / 2.0f;
        }

        // The end centres sit one radius in from each tip. Example at unit scale: length 1 and
        // radius 0.25 leave 0.5 between centres, at the position ±0.25 along up. Radius 0.75 is
        // clamped to 0.5, and both centres meet at the position.
        length -= radius * 2.0f;

        // calculate halfdir along the local up axis
        Vector3 halfDir = Vector3.up * (length / 2.0f);
        // Rotated and scaled into world space so the axis follows the object.
        halfDir = transform.TransformDirection(halfDir);

        end1 = transform.position - halfDir;
        end2 = transform.position + halfDir;
    }

    public void OnDrawGizmosSelected()
    {
        DMCapsule capsule = GetCapsule();
        float radius = capsule.Radius;
        Vector3 end1 = capsule.Segment.Origin;
        Vector3 end2 = capsule.Segment.Origin + capsule.Segment.Direction;
        Gizmos.color = BoundsColor;
        DMGizmos.DrawWireCapsule(end1, end2, radius);
    }

    /// <summary>
    /// Largest absolute x or z world scale, e.g. scale (2,1,3) multiplies the radius by 3.
    /// </summary>
    private float GetRadiusScale()
    {
        if (mCachedRadiusScale < 0.0f)
        {
            return Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.z));
        }
        return mCachedRadiusScale;
    }
    
    private DMCapsule GetCapsule()
    {
        float radius = BoundsRadius * GetRadiusScale();
        Vector3 end1;
        Vector3 end2;
        GetEndPointCenters(out end1, out end2);
        return new DMCapsule(DMLineSegment.FromPoints(end1, end2), radius);
    }
}
