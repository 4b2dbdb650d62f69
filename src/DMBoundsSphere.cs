using UnityEngine;

/// <summary>
/// A spherical collision volume.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Bounds/Sphere")]
public class DMBoundsSphere : DMBounds
{
	public float BoundsRadius=1;
	public Color BoundsColor=new Color(0,0,1,0.5f);

	public override bool IsIntersect(Vector3 point,out float distance)
	{
		return DMSphere.IsIntersect(GetSphere(),point,out distance);
	}

	public override bool IsIntersect(DMLine line,out Vector3 intersect,out float distance)
	{
		return DMSphere.IsIntersect(GetSphere(),line,out intersect,out distance);
	}

	public override bool IsIntersect(DMLineSegment segment,out Vector3 intersect,out float distance,out float tSegment)
	{
		return DMSphere.IsIntersect(GetSphere(),segment,out intersect,out distance,out tSegment);
	}

	/// <summary>
	/// Returns the radius of this volume.
	/// </summary>
	public override float GetRadius()
	{
		// The radius grows with the largest absolute axis scale; radius 1 at scale (2,2,2) gives 2.
		return BoundsRadius*GetUnifiedScale();
	}

	/// <summary>
	/// Returns the bounding box associated with this volume.
	/// </summary>
	public override Bounds GetBoundingBox()
	{
		// The box size is the scaled sphere diameter on every axis.
		Bounds bounds=new Bounds(transform.position,Vector3.one*(GetRadius()*2));
		return bounds;
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.color=BoundsColor;
		Gizmos.DrawWireSphere(transform.position,GetRadius());
	}

	private float GetUnifiedScale()
	{
		// Largest absolute world-scale axis, so the sphere always contains the scaled volume.
		return Mathf.Max(Mathf.Abs(transform.lossyScale.x),Mathf.Abs(transform.lossyScale.y),Mathf.Abs(transform.lossyScale.z));
	}

	private DMSphere GetSphere()
	{
		// Rebuilt from the current transform on every call, so moving the object needs no refresh.
		return new DMSphere(transform.position,GetRadius());
	}
}
