// Stand-in for Unity's GUIStyle (UnityEngine): the look of an IMGUI control (nothing is drawn).
namespace UnityEngine
{
	public sealed class GUIStyle
	{
	}
}
