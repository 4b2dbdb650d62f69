/*
 * Cone bounds running from the object's position along its local forward axis, for BoundsLength
 * scaled by world z. Its end radii are scaled by the larger of world x and y. GetCone builds the
 * shape, and the tests, box and gizmo delegate to DMCone.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Bounds/Cone")]
public class DMBoundsCone : DMBounds
{
	public float BoundsLength = 1.0f;
	public float BoundsSmallRadius = 0.25f;
	public float BoundsLargeRadius = 0.5f;
	
	public Color BoundsColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);

	public override bool IsIntersect(Vector3 point, out float distance)
	{
		// The cone test's parameter output is discarded.
		float t = 0.0f;
		return DMCone.IsIntersect(GetCone(), point, out distance, out t);
	}
	
	public override bool IsIntersect(DMLine line, out Vector3 intersect, out float distance)
	{
		return DMCone.IsIntersect(GetCone(), line, out intersect, out distance);
	}
	
	public override bool IsIntersect(DMLineSegment segment, out Vector3 intersect, out float distance, out float tSegment)
	{
		// No segment parameter comes back from the cone test, so it is reported as 0.
		tSegment = 0.0f;
		return DMCone.IsIntersect(GetCone(), segment, out intersect, out distance);
	}
	
	public override float GetRadius()
	{
        float combinedRadius = (BoundsSmallRadius + BoundsLargeRadius) * GetRadiusScale();
        float length = BoundsLength * transform.lossyScale.z;
		// A loose reach: both radii plus the length, e.g. 0.25 + 0.5 + 1 = 1.75 at unit scale.
		return combinedRadius + length;
	}

    public float GetLength()
    {
        return BoundsLength * transform.lossyScale.z;
    }

    public override Bounds GetBoundingBox()
    {
        DMCone cone = GetCone();
        Vector3 otherEnd = cone.Segment.Origin + cone.Segment.Direction;
        // Padded by the large radius on every axis, which covers both ends.
        Vector3 start = Vector3.Min(cone.Segment.Origin, otherEnd) - (Vector3.one * cone.LargeRadius);
        Vector3 end = Vector3.Max(cone.Segment.Origin, otherEnd) + (Vector3.one * cone.LargeRadius);
        Vector3 center = (end + start) / 2.0f;
        Vector3 size = end - start;
        Bounds aabb = new Bounds(center, size);
        return aabb;
    }

	public void OnDrawGizmosSelected()
	{
		Gizmos.color = BoundsColor;
		DMCone.DrawGizmo(GetCone());
	}

    /// <summary>
    /// Largest absolute x or y world scale, the two axes across the forward axis.
    /// </summary>
    private float GetRadiusScale()
    {
        return Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
    }

	private DMCone GetCone()
	{
		float smallRadius = BoundsSmallRadius * GetRadiusScale();
		float largeRadius = BoundsLargeRadius * GetRadiusScale();
		float length = BoundsLength * transform.lossyScale.z;
		
		// The full scaled length along forward; the segment starts at the position.
		Vector3 halfDir = Vector3.forward * length;
		halfDir = transform.TransformDirection(halfDir);

		return new DMCone(DMLineSegment.FromPoints(transform.position, transform.position + halfDir), smallRadius, largeRadius);
	}
}
