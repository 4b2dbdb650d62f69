// Stand-in for Unity's legacy GUIElement (UnityEngine): the base of screen-space GUIText and GUITexture.
namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
	}
}
