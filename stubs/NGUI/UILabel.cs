// Stand-in for NGUI's UILabel: a text widget; keeps its text and font, sized by an estimate of the printed text.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] UIFont mFont;
	[SerializeField] string mText = string.Empty;

	public UIFont font
	{
		get { return mFont; }
		set
		{
			if (mFont != value)
			{
				mFont = value;
				MarkChanged();
			}
		}
	}

	public string text
	{
		get { return mText; }
		set
		{
			string newText = value ?? string.Empty;
			if (mText != newText)
			{
				mText = newText;
				MarkChanged();
			}
		}
	}

	// The text as it is printed: colour codes are kept, nothing is wrapped.
	public string processedText
	{
		get { return mText; }
	}

	// Printed size in lines: each character (colour codes left out) counts half a line height wide.
	internal override Vector2 relativeSize
	{
		get
		{
			string[] lines = NGUITools.StripColorCodes(mText).Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				if (line.Length > longest)
				{
					longest = line.Length;
				}
			}
			return new Vector2(longest * 0.5f, lines.Length);
		}
	}
}
