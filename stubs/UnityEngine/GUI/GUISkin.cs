// Stand-in for Unity's GUISkin (UnityEngine): the styles and font IMGUI controls use (the font is kept).
namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject
	{
		public Font font { get; set; }
	}
}
