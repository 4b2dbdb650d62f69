/*
 * Stores recast navmesh settings on an object and copies them to a RecastGraph with CopyToGraph.
 * The forced bounds come either from custom bounds stored relative to the object's position or
 * from the bounds the caller passes in. SnapToBounds fills the custom bounds from combined
 * renderer bounds, and gizmos draw them.
 */
using UnityEngine;
using Pathfinding;
using Pathfinding.Serialization;

public class AssemblyNavGraphParams : MonoBehaviour
{
	public bool useRenderMesh = false;
	public bool useCustomBounds = false;

	[Range(0.01f, 2)]
	public float characterRadius = 0.3f;
	public float contourMaxError = 4f;
	[Range(0.01f, 2)]
	public float cellSize = 0.05f;
	[Range(0.01f, 2)]
	public float cellHeight = 0.1f;
	[Range(0.5f, 6)]
	public float walkableHeight = 2f;
	[Range(0, 1)]
	public float walkableClimb = 0.3f;
	[Range(0, 90)]
	public float maxSlope = 45f;
	public float maxEdgeLength = 20;
	public int regionMinSize = 3;
	public bool useCollisionMesh = true;
	public bool omitCeilingNodes = true;

	public Vector3 customBoundsCenter = new Vector3(0, 0, 0);
	public Vector3 customBoundsSize = new Vector3(0, 0, 0);

	public void CopyToGraph(RecastGraph graph, Bounds defaultBounds)
	{
		graph.characterRadius = characterRadius;
		graph.contourMaxError = contourMaxError;
		graph.cellSize = cellSize;
		graph.cellHeight = cellHeight;
		graph.walkableHeight = walkableHeight;
		graph.walkableClimb = walkableClimb;
		graph.maxSlope = maxSlope;
		graph.maxEdgeLength = maxEdgeLength;
		graph.regionMinSize = regionMinSize;
		graph.rasterizeColliders = useCollisionMesh;
		graph.rasterizeMeshes = useRenderMesh;
		graph.omitCeilingNodes = omitCeilingNodes;
		// -1 sets every layer bit in the mask.
		graph.mask = -1;

		Bounds bounds;
		if(useCustomBounds)
		{
			bounds = new Bounds(customBoundsCenter, customBoundsSize);
			// The custom center is stored as an offset, so only position is added here; rotation
			// and scale are not applied.
			bounds.center += this.transform.position;
		}
		else
		{
			bounds = defaultBounds;
		}

		graph.forcedBoundsCenter = bounds.center;
		graph.forcedBoundsSize = bounds.size;
		graph.includeOutOfBounds = false;
		graph.showMeshOutline = true;
	}

	public void SnapToBounds()
	{
		Bounds bounds = GetRendererBounds(gameObject);
		// Subtracts the position to turn world bounds into the offset form that CopyToGraph adds
		// back.
		bounds.center -= this.transform.position;
		customBoundsCenter = bounds.center;
		customBoundsSize = bounds.size;
	}

	public static Bounds GetRendererBounds(GameObject root)
	{
		// The first renderer seeds the bounds so that the default zero box at the origin is not
		// enclosed. With no renderers, that zero box is returned.
		bool first = true;
		Bounds bounds = new Bounds();
		Renderer[] childrenRenders = root.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in childrenRenders)
		{
			if (first)
			{
				bounds = renderer.bounds;
				first = false;
			}
			else
			{
				bounds.Encapsulate(renderer.bounds);
			}
		}

		return bounds;
	}

	private void OnDrawGizmos()
	{
		if(useCustomBounds)
		{
			Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(customBoundsCenter, customBoundsSize);
			// Resets the matrix so gizmos drawn later are not affected.
			Gizmos.matrix = Matrix4x4.identity;
		}
	}
}
