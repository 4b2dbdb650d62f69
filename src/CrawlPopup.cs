/*
 * Types a message into a label character by character at charactersPerSecond, playing a sound
 * whenever the visible length grows, then hides itself holdTime seconds after the full text
 * appears. ShowPopup loads the Japanese or default prefab by language and calls Show, which resets
 * the timing state that Update relies on.
 */
using UnityEngine;

public class CrawlPopup : DMUIElement
{
	private const string PREFAB_PATH = "Mission/HUD/CrawlPopup";
	private const string PREFAB_PATH_JAP = "Mission/HUD/CrawlPopup_JAP";

	private UILabel _label;
	private string _message;
	private float _startedAt;
	private float _finishedAt;
	private int _previousLength;
	public AudioSet characterTypedSound;
	
	public static CrawlPopup ShowPopup(string message)
	{
		CrawlPopup popup = SingletonMonoBehaviour<DMUIManager>.instance.Show(StringTable.Instance.Language == SystemLanguage.Japanese ? PREFAB_PATH_JAP : PREFAB_PATH) as CrawlPopup;
		popup.Show(message);
		return popup;
	}

	protected override void Awake()
	{
		base.Awake();

		_label			= GetLabel();
	}
	
	public float charactersPerSecond	= 8.0f;
	public float holdTime				= 1.0f;

	public void Show(string message)
	{
		_message			= message;
		_startedAt			= Time.time;
		_finishedAt			= 0.0f;
		_label.text			= string.Empty;
		_previousLength		= 0;

		_label.font.Request(message);
	}

	void Update()
	{
		if(!showing)
		{
			return;
		}

		// A _finishedAt of zero means typing is still in progress; example: at 8 chars per second
		// after 0.6 s, FloorToInt(4.8) gives 4 visible characters.
		if(_finishedAt == 0)
		{
			float delta		= Time.time - _startedAt;

			int length		= Mathf.Min(_message.Length, Mathf.FloorToInt(charactersPerSecond * delta));
			_label.text		= _message.Substring(0, length);

			// A frame that reveals several characters still plays the sound only once.
			if(length != _previousLength)
			{
				if(characterTypedSound != null)
				{
					SingletonMonoBehaviour<DMUIManager>.instance.Play(characterTypedSound);
				}

				_previousLength	= length;
			}

			if(length >= _message.Length)
			{
				_finishedAt		= Time.time;
			}
		}
		else
		{
			float delay		= Time.time - _finishedAt;
			if(delay >= holdTime)
			{
				SingletonMonoBehaviour<DMUIManager>.instance.Hide (this);
			}
		}
	}
}
