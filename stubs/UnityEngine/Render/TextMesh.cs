// Stand-in for Unity's TextMesh (UnityEngine): 3D text whose string is kept (nothing is drawn).
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
	}
}
