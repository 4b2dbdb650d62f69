// Stand-in for Unity's Font (UnityEngine): a font asset, only named.
namespace UnityEngine
{
	public sealed class Font : Object
	{
	}
}
