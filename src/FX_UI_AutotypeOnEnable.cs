/*
 * On each enable, captures the label's processed text, clears it and reveals it one character per
 * 1/charsPerSecond seconds.
 */
using UnityEngine;
using System.Collections;

public class FX_UI_AutotypeOnEnable : MonoBehaviour
{
	public int charsPerSecond = 40;

	UILabel mLabel;
	string mText;
	int mOffset;

	void Awake()
	{
		mLabel = GetComponent<UILabel>();
	}

	void OnEnable()
	{
		mOffset = 0;
		mText = mLabel.processedText;
		mLabel.text = string.Empty;
	
		StopAllCoroutines();
		StartCoroutine(CR_Autotype());
	}

	IEnumerator CR_Autotype()
	{
		float charDuration = 1.0f / charsPerSecond;
		while (mOffset < mText.Length)
		{
			mLabel.text = mText.Substring(0, ++mOffset);
			if (mOffset < mText.Length)
			{
				char curChar = mText[mOffset];
				// The character before a newline gets no pause, so the break appears at once with
				// it.
				if (curChar != '\n')
				{
					yield return new WaitForSeconds(charDuration);
				}
			}
		}
	}
}
