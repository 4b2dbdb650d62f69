// Stand-in for NGUI's UIFont: a font labels print with; nothing is rasterised.
public class UIFont : UnityEngine.MonoBehaviour
{
	// Asks the font to have the glyphs of this text ready; glyphs need no preparing here.
	public void Request(string text)
	{
	}
}
