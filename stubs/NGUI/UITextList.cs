// Stand-in for NGUI's UITextList: a scrolling list of paragraphs shown by the label on its object.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	// Oldest paragraphs are dropped beyond this count.
	public int maxEntries = 50;

	readonly List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text ?? string.Empty);
		while (mParagraphs.Count > maxEntries && mParagraphs.Count > 0)
		{
			mParagraphs.RemoveAt(0);
		}
		Show();
	}

	public void Clear()
	{
		mParagraphs.Clear();
		Show();
	}

	void Show()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null)
		{
			label.text = string.Join("\n", mParagraphs);
		}
	}
}
