// Stand-in for Unity's MeshRenderer (UnityEngine): renders the mesh of the object's MeshFilter (state only).
namespace UnityEngine
{
	public sealed class MeshRenderer : Renderer
	{
	}
}
