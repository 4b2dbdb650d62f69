/*
 * Base bounds component. Its virtual intersection tests report no hit, and GetRadius reports zero,
 * so subclasses override only what they support. The non-virtual overloads call the virtual ones
 * and drop the extra outputs. Static helpers merge several boxes and carry a local box through a
 * matrix.
 */
using UnityEngine;

public class DMBounds : MonoBehaviour
{
    public virtual bool IsIntersect(Vector3 point, out float distance)
    {
        distance = float.MaxValue;
        return false;
    }

    public bool IsIntersect(Vector3 point)
    {
        float distance = 0.0f;
        return IsIntersect(point, out distance);
    }

    public virtual bool IsIntersect(DMLine line, out Vector3 intersect, out float distance)
    {
        intersect = Vector3.zero;
        distance = float.MaxValue;
        return false;
    }

    public bool IsIntersect(DMLine line)
    {
        Vector3 intersect = Vector3.zero;
        float distance = 0.0f;
        return IsIntersect(line, out intersect, out distance);
    }

    /// <summary>
    /// Unlike the other defaults, distance here comes back as 0 rather than MaxValue.
    /// </summary>
    public virtual bool IsIntersect(DMLineSegment segment, out Vector3 intersect, out float distance, out float tSegment)
    {
        intersect = Vector3.zero;
        distance = 0.0f;
        tSegment = 0.0f;
        return false;
    }

    public bool IsIntersect(DMLineSegment segment)
    {
        Vector3 intersect = Vector3.zero;
        float distance = 0.0f;
        float tSegment = 0.0f;
        return IsIntersect(segment, out intersect, out distance, out tSegment);
    }

    public virtual float GetRadius()
    {
        return 0.0f;
    }

    public virtual Bounds GetBoundingBox()
    {
        // The default box is centred on the position with size equal to the world scale, so a
        // unit-scaled object gives a 1x1x1 box.
        return new Bounds(transform.position, transform.lossyScale);
    }

    public static Bounds GetCombinedBounds(DMBounds[] bounds)
    {
        // The first non-null entry seeds the result so the origin is not folded in. With no such
        // entry, a zero-size box at the origin is returned.
        bool hasStarted = true;
        Bounds result = new Bounds(Vector3.zero, Vector3.zero);
        if (bounds != null)
        {
            foreach (DMBounds area in bounds)
            {
                if (area != null)
                {
                    if (hasStarted)
                    {
                        result = area.GetBoundingBox();
                        hasStarted = false;
                    }
                    else
                    {
                        result.Encapsulate(area.GetBoundingBox());
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Transforms an axis-aligned box: the new centre is the translation plus the matrix times the
    /// old centre, and the new extents are the absolute matrix entries times the old extents.
    /// Example: scale (2,1,1) with translation (5,0,0) maps centre (1,0,0) and extents (1,1,1) to
    /// centre (7,0,0) and size (4,2,2).
    /// </summary>
    public static Bounds TransformBounds(Bounds localBounds, Matrix4x4 m)
    {
        Vector3 center = m.GetColumn(3);
        Vector3 extents = Vector3.zero;

        for (int row = 0; row < 3; ++row)
        {
            for (int col = 0; col < 3; ++col)
            {
                center[row] += m[row, col] * localBounds.center[col];
                extents[row] += Mathf.Abs(m[row, col]) * localBounds.extents[col];
            }
        }

        return new Bounds(center, extents * 2.0f);
    }
}
