using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cube collision volume.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Bounds/Cube")]
public class DMBoundsCube : DMBounds
{
	public Vector3 BoundsSize=Vector3.one;
	public Color BoundsColor=new Color(0,0,1,0.5f);
	/// <summary>
	/// Reused by GetScreenSpaceBoundingPoly so the eight corners are not allocated on every call;
	/// capacity 8 is one slot per cube corner.
	/// </summary>
	private List<Vector3> mCubePointList=new List<Vector3>(8);

	/// <summary>
	/// Only containment is reported; distance is always 0, inside or not.
	/// </summary>
	public override bool IsIntersect(Vector3 point,out float distance)
	{
		distance=0;
		return DMCube.IsIntersect(GetCube(),point);
	}

	/// <summary>
	/// intersect and distance are always zero here; only the boolean comes from the cube test.
	/// </summary>
	public override bool IsIntersect(DMLine line,out Vector3 intersect,out float distance)
	{
		distance=0;
		intersect=Vector3.zero;
		return DMCube.IsIntersect(GetCube(),line);
	}

	public override bool IsIntersect(DMLineSegment segment,out Vector3 intersect,out float distance,out float tSegment)
	{
		distance=0;
		intersect=Vector3.zero;
		tSegment=0;
		bool intersects=DMCube.IsIntersect(GetCube(),segment);

		// Find closest point and distance.
		Vector3 cubeOrigin=transform.position;
		Vector3 dir=segment.Direction.normalized;

		float originToPoint=Vector3.Distance(segment.Origin,cubeOrigin);
		// This is the straight-line distance to the cube's position divided by the segment length,
		// so it exceeds 1 when that position lies past the end; e.g. distance 5 over length 2
		// gives 2.5. A zero-length segment yields infinity or NaN.
		tSegment=originToPoint/segment.Length;

		if(intersects)
		{
			distance=0;
		}
		else
		{
			// fudge a short vertical line at the transform position
			DMLineSegment cubeLine=new DMLineSegment(cubeOrigin,0.01f*Vector3.up);

			// distance from the segment's line to the cube's origin.
			distance=DMLineSegment.Distance(cubeLine,new DMLine(segment.Origin,dir));
		}

		// The reported point lies along the segment direction at the same distance as the cube's
		// position, not on the cube's surface.
		intersect=segment.Origin+originToPoint*dir;

		return intersects;
	}

	/// <summary>
	/// Returns the circum-radius of this volume.
	/// </summary>
	public override float GetRadius()
	{
		// Half-sizes (1,2,2) at unit scale give a radius of 3.
		Vector3 s=Vector3.Scale(BoundsSize,transform.lossyScale);
		Vector3 det=new Vector3(Mathf.Abs(s.x),Mathf.Abs(s.y),Mathf.Abs(s.z));
		float radius=det.magnitude;
		return radius;
	}

	/// <summary>
	/// Returns the bounding box associated with this volume.
	/// </summary>
	public override Bounds GetBoundingBox()
	{
		// Bounds takes a full size, so the box edge is twice the radius; a radius of 3 spans 3
		// either side of the position.
		Bounds bounds=new Bounds(transform.position,Vector3.one*(2.0f*GetRadius()));
		return bounds;
	}

// - IMPLEMENTATION -

	int PointSortComparer(Vector3 a,Vector3 b)
	{
		// Orders by x, then y, which is the presorted order chainHull_2D requires; screen depth is
		// ignored.
		int result=a.x.CompareTo(b.x);
		return result==0?a.y.CompareTo(b.y):result;
	}

	/// <summary>
	/// Fills the given list with as few points as possible to define a convex polygon that contains this volume.
	/// </summary>
	public void GetScreenSpaceBoundingPoly(List<Vector3> polyPoints,GameObject camObj,Matrix4x4 camProj)
	{
		DMCube cube=GetCube();
		Vector3 center=cube.Center;
		Vector3 extents=cube.Extents;
		Quaternion r=cube.Rotation;

		// Corners start in local cube space and are rotated and offset by the center before
		// projection.
		mCubePointList.Clear();

		mCubePointList.Add(new Vector3(+extents.x,+extents.y,+extents.z));
		mCubePointList.Add(new Vector3(+extents.x,+extents.y,-extents.z));
		mCubePointList.Add(new Vector3(+extents.x,-extents.y,+extents.z));
		mCubePointList.Add(new Vector3(+extents.x,-extents.y,-extents.z));
		mCubePointList.Add(new Vector3(-extents.x,+extents.y,+extents.z));
		mCubePointList.Add(new Vector3(-extents.x,+extents.y,-extents.z));
		mCubePointList.Add(new Vector3(-extents.x,-extents.y,+extents.z));
		mCubePointList.Add(new Vector3(-extents.x,-extents.y,-extents.z));

		// translate points from world-space to screen-space
		for(int i=0;i<mCubePointList.Count;++i)
		{
			mCubePointList[i]=CameraProperties.WorldToScreenPoint(camObj,center+r*mCubePointList[i],camProj);
		}

		// performs chainhull
		mCubePointList.Sort(PointSortComparer);
		// polyPoints is appended to and never cleared, so callers pass an empty list to get only
		// this hull.
		chainHull_2D(mCubePointList,polyPoints);
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.color=BoundsColor;

		// localToWorldMatrix already carries position, rotation and scale, so the cube is drawn at
		// the local origin.
		Gizmos.matrix=transform.localToWorldMatrix;
		// BoundsSize holds half-extents, so the drawn cube is twice each component.
		Vector3 size=new Vector3(BoundsSize.x*2.0f,BoundsSize.y*2.0f,BoundsSize.z*2.0f);

		Gizmos.DrawWireCube(Vector3.zero,size);
		// Reset so gizmos drawn afterwards are not transformed by this object.
		Gizmos.matrix=Matrix4x4.identity;
	}

	private DMCube GetCube()
	{
		// BoundsSize is scaled so the cube follows the transform's world scale.
		return new DMCube(transform.position,transform.rotation,Vector3.Scale(BoundsSize,transform.lossyScale));
	}

	//Tests if P2 is Left|On|Right of the line through P0 and P1.
	private float isLeft(Vector3 P0,Vector3 P1,Vector3 P2)
	{
	    // Positive when P2 is left of P0->P1, zero when collinear, negative when right; P0 (0,0),
	    // P1 (1,0), P2 (0,1) gives 1.
	    return(P1.x-P0.x)*(P2.y-P0.y)-(P2.x-P0.x)*(P1.y-P0.y);
	}

	// chainHull_2D(): Andrew's monotone chain 2D convex hull algorithm
	//     Input:  P[] = an array of 2D points
	//                  presorted by increasing x- and y-coordinates
	//     Output: H[] = an array of the convex hull vertices
	//     Return: the number of points in H[]
	private int chainHull_2D(List<Vector3> P,List<Vector3> H)
{
	    // the output array H[] will be used as the stack
	    int bot=0;   // index for bottom of the upper stack

		int n=P.Count;

	    int i=0;            // array scan index

	    // Get the indices of points with min x-coord and min|max y-coord
	    int minmin=0,minmax;
	    // Needs at least one point; an empty list throws here.
	    float xmin=P[0].x;
	    for(i=1;i<n;i++)
	    {
	        if(P[i].x!=xmin)
			{
				break;
			}
	    }
		
	    // minmax is the last index that shares the minimum x.
	    minmax=i-1;
	    if(minmax==n-1)
		{
			// degenerate case: all x-coords == xmin
	        H.Add(P[minmin]);
	        if(P[minmax].y!=P[minmin].y)
			{
				// a nontrivial segment
	            H.Add(P[minmax]);
			}
	        H.Add(P[minmin]);   // add polygon endpoint
	        return H.Count;
	    }

		// Get the indices of points with max x-coord and min|max y-coord
		int maxmin,maxmax=n-1;
		float xmax=P[n-1].x;
		for(i=n-2;i>=0;i--)
			if(P[i].x!=xmax)
				break;

		// maxmin is the first index that shares the maximum x.
		maxmin=i+1;
		
	    // Compute the lower hull on the stack H
		// push minmin point onto stack
	    H.Add(P[minmin]);
	    i=minmax;
		while(++i<=maxmin)
		{
	        // the lower line joins P[minmin] with P[maxmin]
	        if(isLeft(P[minmin],P[maxmin],P[i])>=0 && i<maxmin)
			{
				// ignore P[i] above or on the lower line
				continue;
			}

	        while(H.Count>1)       // there are at least 2 points on the stack
	        {
	            // test if P[i] is left of the line at the stack top
	            if(isLeft(H[H.Count-2],H[H.Count-1],P[i])>0)
				{
				    // P[i] is a new hull vertex
				    break;
				}
				// Pop top point off H
			    H.RemoveAt(H.Count-1);
	        }
	        H.Add(P[i]);    // IMPORTANT: this P[i] pushes onto stack
	    }
		
	    // push maxmax point onto stack
	    if(maxmax!=maxmin)
		{
			H.Add(P[maxmax]);
		}

	    // Next, compute the upper hull on the stack H above the bottom hull
	    bot=H.Count-1;   // the bottom point of the upper hull stack

	    i=maxmin;
	    // Walks back from maxmin toward minmax to build the upper hull.
	    while(--i>=minmax)
	    {
	        // the upper line joins P[maxmax] with P[minmax]
	        if(isLeft(P[maxmax],P[minmax],P[i])>=0 && i>minmax)
			{
				continue; // ignore P[i] below or on the upper line
			}

	        while(H.Count-1>bot)    // at least 2 points on the upper stack
	        {
	            // test if P[i] is left of the line at the stack top
	            if(isLeft(H[H.Count-2],H[H.Count-1],P[i])>0)
				{
				    // P[i] is a new hull vertex
				    break;   
				}
				// Pop top point off stack
			    H.RemoveAt(H.Count-1);
	        }

			// push P[i] onto stack
			H.Add(P[i]);
	    }
	    if(minmax!=minmin)
		{
			// push joining endpoint onto stack
			H.Add(P[minmin]);
		}

	    // The first vertex is repeated to close the polygon, so a square returns 5.
	    return H.Count;
	}
}
