using UnityEngine;
using System.Collections;

/// <summary>
/// Reveals the label's processed text a few characters per frame, then sends endCallback to
/// targetCallback.
/// </summary>
public class FX_UI_Autotype : MonoBehaviour {

	public GameObject targetCallback;
	public string endCallback;

	public bool ignoreTimeScale = true;
	public int charsPerFrame = 4;
	
	private UILabel mLabel;
	private string mText;
	private int mLength;
	private int mLineBreaks;
	
	void Awake ()
	{
		mLabel = GetComponent<UILabel>();
	}
	
	public void StartAutotyping()
	{
		mLength	= 0;
		mText = mLabel.processedText;
		mLineBreaks	= 0;
		for (int i = 0; i < mText.Length; i++)
		{
			if (mText[i] == '\n')
			   mLineBreaks++;
		}
		mLabel.text = string.Empty;
		StopAllCoroutines();
		StartCoroutine(CR_Autotype());
	}	
	
	IEnumerator CR_Autotype()
	{
		int charCount	= 0;
		float realtime	= Time.realtimeSinceStartup;
		int actualCharsPerFrame	= charsPerFrame;
		
		char prevChar	= 'a'; //First char is stored here - used for line breaking purpouses.
		while (mLength < mText.Length-1)
		{
			mLength++;
			mLength = Mathf.Clamp(mLength, 0, mText.Length-1);
			
			char curChar = mText[mLength];
			
			// add characters only after one frame has passed, to avoid flickering
			if(curChar != '\n' && charCount >= actualCharsPerFrame)
			{
				charCount = 0;
				yield return null;
				
				// we add characters to the text only after one frame has passed (it avoids flickering of the last line).
				// if there was too long last frame, it might have done overloading, so we want to compensate.
				float dt = Time.realtimeSinceStartup - realtime;
				if (dt > 0.06667f) dt = 0.033333333f; 
				// Scales the per-frame budget against a 60 fps frame. A dt over 0.06667 s is
				// counted as 0.0333 s, which gives 2 × charsPerFrame (8 with the default 4).
				actualCharsPerFrame = Mathf.RoundToInt((dt / 0.016667f) * charsPerFrame);
			}
			
			// Bracketed and parenthesised runs are skipped whole, so markup never shows
			// half-typed. Each '[' or '(' needs a matching closer later in the text.
			if(curChar == '[')
			{
				while(curChar != ']')
				{
					mLength += 1;
					curChar = mText[mLength];
				}
				mLength += 1;
			}
			if(curChar == '(')
			{
				while(curChar != ')')
				{
					mLength += 1;
					curChar = mText[mLength];
				}
				mLength += 1;
			}
			
			mLength = Mathf.Clamp(mLength, 0, mText.Length-1);
			mLabel.text = mText.Substring(0, mLength);
			if (prevChar == '\n')
				mLineBreaks--;
			// Pads the shown text with one newline per line break not yet typed, so the label
			// keeps its final line count while typing.
			string lineBreaks = string.Empty;
			for (int i = 0; i < mLineBreaks; i++)
				lineBreaks += '\n';
			mLabel.text = mLabel.text + lineBreaks;
			
			charCount++;
			prevChar = curChar; // To compensate line breaks
			
		}
		// The loop shows at most Length-1 characters, so this sets the complete text before the
		// callback.
		mLabel.text = mText;
		if (targetCallback != null && !string.IsNullOrEmpty(endCallback))
			targetCallback.SendMessage(endCallback);
		yield break;
	}

}
