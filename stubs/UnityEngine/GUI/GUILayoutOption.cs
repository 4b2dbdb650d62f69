// Stand-in for Unity's GUILayoutOption (UnityEngine): a size option for a GUILayout control (kept, not laid out).
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}
}
