// Stand-in for Unity's MeshFilter (UnityEngine): holds the mesh a MeshRenderer shows.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		// The first time, the shared mesh is replaced by a copy of its own for this filter (an empty mesh when there is
		// none), as Unity does; later reads, also of sharedMesh, return that copy.
		public Mesh mesh
		{
			get
			{
				Mesh shared = sharedMesh;
				if (shared == null || !ReferenceEquals(shared.owner, this))
				{
					Mesh copy = shared != null ? new Mesh(shared) : new Mesh();
					copy.name = (shared != null ? shared.name : string.Empty) + " Instance";
					copy.owner = this;
					sharedMesh = copy;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
