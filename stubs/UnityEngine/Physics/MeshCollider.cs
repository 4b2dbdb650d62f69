// Stand-in for Unity's MeshCollider (UnityEngine): tested as the box round its mesh, else round the object's renderer.
namespace UnityEngine
{
	public sealed class MeshCollider : Collider
	{
		private Mesh mSharedMesh;

		public Mesh sharedMesh
		{
			get { return mSharedMesh; }
			set { mSharedMesh = value; }
		}

		// The local box round the mesh's vertices; false when there is no mesh with vertices.
		private bool GetMeshBox(out Vector3 boxCenter, out Vector3 boxSize)
		{
			boxCenter = Vector3.zero;
			boxSize = Vector3.one;
			Vector3[] vertices = mSharedMesh != null ? mSharedMesh.vertices : null;
			if (vertices == null || vertices.Length == 0)
			{
				return false;
			}
			Bounds box = new Bounds(vertices[0], Vector3.zero);
			for (int i = 1; i < vertices.Length; i++)
			{
				box.Encapsulate(vertices[i]);
			}
			boxCenter = box.center;
			boxSize = box.size;
			return true;
		}

		// Without a mesh: the world box of the object's renderer, or a unit box when it has none.
		private bool GetRendererBounds(out Bounds box)
		{
			Renderer view = GetComponent<Renderer>();
			if (view != null)
			{
				box = view.bounds;
				return true;
			}
			box = new Bounds();
			return false;
		}

		internal override void GetLocalBox(out Vector3 boxCenter, out Vector3 boxSize)
		{
			GetMeshBox(out boxCenter, out boxSize);
		}

		internal override Bounds WorldBounds()
		{
			Vector3 c;
			Vector3 s;
			Bounds box;
			if (!GetMeshBox(out c, out s) && GetRendererBounds(out box))
			{
				return box;
			}
			return base.WorldBounds();
		}

		internal override bool RayShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			Vector3 c;
			Vector3 s;
			Bounds box;
			if (!GetMeshBox(out c, out s) && GetRendererBounds(out box))
			{
				return RayAabb(box, origin, dir, out distance, out normal);
			}
			return base.RayShape(origin, dir, out distance, out normal);
		}

		internal override Vector3 ClosestPointShape(Vector3 p)
		{
			Vector3 c;
			Vector3 s;
			Bounds box;
			if (!GetMeshBox(out c, out s) && GetRendererBounds(out box))
			{
				return box.ClosestPoint(p);
			}
			return base.ClosestPointShape(p);
		}
	}
}
