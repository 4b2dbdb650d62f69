using System.Collections;
using UnityEngine;

/// <summary>
/// Types the text of the UILabel beside it out letter by letter. Init takes the label's text and
/// empties the label; CR_Type then writes it back one letter every charDuration seconds;
/// SkipAnimation shows the whole text at once.
/// </summary>
[RequireComponent(typeof(UILabel))]
public class AutoTypingLabel : MonoBehaviour
{
	private UILabel _label;
	private string _text = string.Empty;

	private UILabel label
	{
		get
		{
			if (_label == null)
			{
				_label = GetComponent<UILabel>();
			}
			return _label;
		}
	}

	public void Init()
	{
		StopAllCoroutines();
		_text = label.text ?? string.Empty;
		label.text = string.Empty;
	}

	public IEnumerator CR_Type(float charDuration)
	{
		for (int length = 1; length <= _text.Length; length++)
		{
			label.text = _text.Substring(0, length);
			yield return new WaitForSeconds(charDuration);
		}
	}

	public void SkipAnimation()
	{
		StopAllCoroutines();
		label.text = _text;
	}
}
