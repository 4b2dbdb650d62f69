// Stand-in for Unity's SkinnedMeshRenderer (UnityEngine): a mesh bound to bones (state only).
namespace UnityEngine
{
	public sealed class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform rootBone { get; set; }

		internal override Mesh RenderedMesh()
		{
			return sharedMesh;
		}
	}
}
