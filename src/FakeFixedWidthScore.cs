using UnityEngine;

/// <summary>
/// Shows a number with one label per character, right aligned, so the digits keep fixed places
/// whatever the font's widths. Leading places are left blank.
/// </summary>
public class FakeFixedWidthScore : MonoBehaviour
{
	/// <summary>
	/// The character places, left to right.
	/// </summary>
	public UILabel[] characters = new UILabel[0];

	/// <summary>
	/// A text longer than the places keeps its last characters.
	/// </summary>
	public void SetText(string text)
	{
		int offset = text.Length - characters.Length;
		for (int i = 0; i < characters.Length; i++)
		{
			int index = i + offset;
			characters[i].text = index >= 0 ? text[index].ToString() : string.Empty;
		}
	}
}
