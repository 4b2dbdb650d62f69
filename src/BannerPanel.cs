using System;
using UnityEngine;

public delegate void BannerPanelDelegate();

/// <summary>
/// Banner shown through DMUIManager. It can hide itself after duration and runs callback once
/// hidden.
/// </summary>
public class BannerPanel : DMUIPanel
{
	public bool isLoadingSplashScreen = false;
	public bool clickable = true;
	public bool pausesTime = false;
	
	/// <summary>
	/// Measured in real seconds; zero or less keeps the banner up until it is hidden.
	/// </summary>
	public float duration;
	public bool tweenOutOnly;
	public UIFont japaneseFont;
	
	/// <summary>
	/// Real time when the banner started; zero stops the automatic hide in Update.
	/// </summary>
	protected float _showTime;

	protected string _stringID;
	protected bool _addedStringTableDelegate;
	
	private AudioSet _swipeInSound;
	private float    _swipeInDelay;
	private AudioSet _swipeOutSound;
	private float    _swipeOutDelay;
	
	private Texture2D _warningTexture;
	
	
	#region Events
	public BannerPanelDelegate callback { get; protected set; }
	
	#endregion
	
	#region Accessors
	public float ShowTime
	{
		// This is elapsed seconds, not the start time.
		get { return Time.realtimeSinceStartup - _showTime;}
	}

	/// <summary>
	/// Shows the banner.
	/// </summary>
	/// <returns>The banner.</returns>
	/// <param name="prefab">Prefab.</param>
	public static BannerPanel ShowBanner(GameObject prefab, BannerPanelDelegate callback)
	{
		return ShowBanner(prefab, null, callback);
	}
	
	/// <summary>
	/// Shows the banner.
	/// </summary>
	/// <returns>The banner.</returns>
	/// <param name="prefab">Prefab.</param>
	public static BannerPanel ShowHealthWarningBanner(GameObject prefab, BannerPanelDelegate callback)
	{
		BannerPanel panel = (BannerPanel) 
			DMUIManager.instance.ShowPanel(prefab);

		string dir = "";
		// The system language is used here, not the string table's language.
		SystemLanguage curLanguage = Application.systemLanguage;
		string curLanguageStr = curLanguage.ToString();
		string resourcePathLocal = string.Format("Warning/{0}/{0} Health Warning {1}", dir, curLanguageStr);
		panel._warningTexture = Resources.Load(resourcePathLocal, typeof(Texture2D)) as Texture2D;
		
		// Falls back to the English texture. If that is missing too, the method returns null.
		if (panel._warningTexture == null)
		{
			DMDebug.Log("Can't load Health Warning banner texture for language {0}: {1}, trying default instead", curLanguageStr, resourcePathLocal);
			curLanguage = SystemLanguage.English;
			curLanguageStr = curLanguage.ToString();
			resourcePathLocal = string.Format("Warning/{0}/{0} Health Warning {1}", dir, curLanguageStr);
			panel._warningTexture = Resources.Load(resourcePathLocal, typeof(Texture2D)) as Texture2D;
			
			if (panel._warningTexture == null)
			{
				DMDebug.Log("Can't load Health Warning banner texture for English: {1}", curLanguageStr, resourcePathLocal);
				panel.callback = callback;
				panel.Hide();
				return null;
			}
		}
		
		var rend = panel.GetComponentInChildren<Renderer>();
		// Reading material gives this renderer its own material instance.
		rend.material.mainTexture = panel._warningTexture;

		panel.callback = callback;
		panel.StartBanner();
		return panel;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The texture is unloaded and the language handler removed so StringTable does not call
		// into a destroyed panel.
		UnloadHealthWarningTexture();
		if (StringTable.Instance != null)
		{
			StringTable.Instance.OnLanguageChanged -= OnStringTableChange;
		}
	}

	public void UnloadHealthWarningTexture()
	{
		if (_warningTexture != null)
		{
			Resources.UnloadAsset(_warningTexture);
			_warningTexture = null;
		}
	}
	
	/// <summary>
	/// Shows the banner with text looked up in the string table.
	/// </summary>
	/// <param name="textID">Text ID.</param>
	public static BannerPanel ShowBannerWithLocalizedText(GameObject prefab, string textID, BannerPanelDelegate callback)
	{
		string message = string.Empty;
		// With no loaded table the banner starts with an empty label; the text is filled in on a
		// language change.
		if (IsStringTableLoaded())
		{
			Debug.Log("ShowBannerWithLocalizedText: String table initialized for " + textID);
			message = StringTable.GetEntry(textID);
		}
		else
		{
			Debug.Log("ShowBannerWithLocalizedText: String table not loaded for " + textID);
		}

		BannerPanel panel = ShowBanner(prefab, message, callback);
        // The stored ID is what allows the label to be rebuilt when the language changes.
        panel._stringID = textID;
		panel.CheckStringTableDelegate();
		panel.CheckJapaneseFont();
		return panel;
	}
	
	/// <summary>
	/// Shows the banner.
	/// </summary>
	/// <returns>The banner.</returns>
	/// <param name="prefab">Prefab.</param>
	/// <param name="message">Message.</param>
	public static BannerPanel ShowBanner(GameObject prefab, string message, BannerPanelDelegate callback)
	{
		BannerPanel panel = (BannerPanel) 
			DMUIManager.instance.ShowPanel(prefab);

		panel.callback = callback;
		panel.SetLabel(message);

		panel.StartBanner();
		return panel;
	}
	
	/// <summary>
	/// Shows the banner.
	/// </summary>
	/// <returns>The banner.</returns>
	/// <param name="path">Prefab path.</param>
	public static BannerPanel ShowBanner(string path, BannerPanelDelegate callback)
	{
		return ShowBanner(path, null, callback);
	}
	
	/// <summary>
	/// Shows the banner.
	/// </summary>
	/// <returns>The banner.</returns>
	/// <param name="path">Prefab path.</param>
	/// <param name="message">Message.</param>
	public static BannerPanel ShowBanner(string path, string message, BannerPanelDelegate callback)
	{
		BannerPanel panel = (BannerPanel) 
			DMUIManager.instance.ShowPanel(path);

		panel.callback = callback;
		panel.SetLabel(message);
		
		panel.StartBanner();
		return panel;
	}
	
	#endregion
	
	
	#region MonoBehaviour
	
	/// <summary>
	/// Raises the banner clicked event.
	/// </summary>
	public void OnSkipButtonPressed()
	{
		if(clickable == true)
		{
			// The first hide tween must have a TweenAlpha. It is shortened to 0.2 s so a skipped
			// banner closes quickly.
			TweenAlpha tween = hideTweens[0].GetComponent<TweenAlpha>();
			tween.duration = 0.2f;
			Hide();

			if(isLoadingSplashScreen)
			{
				SplashScreens splashController = DMGameObject.FindComponent<SplashScreens>();
				splashController.SkipToEnd();
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();


		if(clickable)
		{
		}
	}

	protected override void Start()
	{
		base.Start();
		// Also retried in every Update until StringTable exists; the flag keeps the handler to a
		// single subscription.
		CheckStringTableDelegate();
		InitSwipeAudio();
	}

	private bool InitSwipeAudio()
	{
		bool initAudio = false;
		// Sounds come from the frontend when it is initialized, otherwise from the HUD. With
		// neither, they stay unset.
		if (FrontendManager.initialized)
		{
			_swipeInSound = FrontendManager.instance.audioSets.bannerSwipeIn;
			_swipeOutSound = FrontendManager.instance.audioSets.bannerSwipeOut;
		}
		else if (HudController.Instance != null)
		{
			_swipeInSound = HudController.Instance.AudioSets.BannerSwipeIn;
			_swipeOutSound = HudController.Instance.AudioSets.BannerSwipeOut;
		}
		
		// Each swipe sound is delayed to match its TweenPosition delay.
		_swipeInDelay = GetTweenDelay(showTweens);
		_swipeOutDelay = GetTweenDelay(hideTweens);
		
		return initAudio;
	}
	
	private float GetTweenDelay(UITweener[] tweenList)
	{
		// A TweenPosition on this object takes precedence over the list, so show and hide then
		// share one delay. Otherwise the first TweenPosition in the list is used, or 0 if there is
		// none.
		TweenPosition tween = base.GetComponent<TweenPosition>();
		if(tween == null)
		{
			// Find this component in the tween list.
			for(int i = 0; i < tweenList.Length; i++)
			{
				if (tweenList[i] != null)
				{
					tween = tweenList[i] as TweenPosition;
					if(tween != null )
					{
						break;
					}
				}
			}
		}
		
		if(tween != null)
		{		
			return tween.delay;
		}
		
		return 0f;
	}

	/// <summary>
	/// Subscribes to language changes once the string table exists.
	/// </summary>
	/// <returns></returns>
	protected bool CheckStringTableDelegate()
	{
		if(_addedStringTableDelegate == false && StringTable.Instance != null)
		{
			Debug.Log("CheckStringTableDelegate: Added delegate for " + ((_stringID!=null) ? _stringID : name));
			_addedStringTableDelegate = true;
			StringTable.Instance.OnLanguageChanged += OnStringTableChange;
		}
		return _addedStringTableDelegate;
	}

	private void OnStringTableChange(SystemLanguage language)
	{
		if(_stringID!=null)
		{
			string entry = StringTable.GetEntry(_stringID);
			Debug.Log("OnStringTableChange: SetLabel for " + _stringID);
			Debug.Log("OnStringTableChange: Message: " + entry);
			
			SetLabel(entry);
			CheckJapaneseFont();
			// A language change restarts the duration timer.
			StartBanner();
		}
	}
	
	protected void CheckJapaneseFont()
	{
		// The object must have a label named "Label"; "Label Warning" is optional. Switching to
		// another language does not restore the previous font.
		if(IsStringTableLoaded() && japaneseFont!=null && StringTable.Instance.Language == SystemLanguage.Japanese)
		{
			UILabel lbl = GetLabel("Label");
			lbl.font = japaneseFont;
			lbl.color = Color.white;
			UILabel warning = GetLabel("Label Warning");
			if(warning != null)
			{
				warning.font = japaneseFont;
				warning.color = Color.white;
			}
			
			UIPanel panel = base.GetComponent<UIPanel>();
			// Geometry is rebuilt and the panel refreshed so the new font appears at once.
			lbl.UpdateGeometry(panel,true);
			if(warning != null)
			{
				warning.UpdateGeometry(panel, true);
			}
			panel.Refresh();
			Debug.Log("CheckJapaneseFont: Set japanese font for " + name);
		}
		else
		{
			Debug.Log("CheckJapaneseFont: Did not set japanese font for " + name);
		}
	}
	
	protected static bool IsStringTableLoaded()
	{
		if(StringTable.Instance != null && StringTable.Instance.IsLoaded)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Starts the banner.
	/// </summary>
	protected void StartBanner()
	{
		// realtimeSinceStartup ignores Time.timeScale.
		_showTime = Time.realtimeSinceStartup;
	}
	
	#endregion
	
	#region DMUIPanel Implementation

	/// <summary>
	/// Raises the panel shown event. base of this function is also called.
	/// </summary>
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown (reset);

		if(clickable)
		{
			forceSelection = gameObject;
		}
		
		// Must stay paired with the Unpause in OnPanelHidden.
		if(pausesTime)
		{
			DramaTime.instance.Pause();
		}
	}

	/// <summary>
	/// Raises the panel hidden event. base of this function is also called.
	/// </summary>
	/// <param name="forward">If set to <c>true</c> forward.</param>
	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);
		
		if(pausesTime)
		{
			DramaTime.instance.Unpause();
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	protected override void Update ()
	{
		base.Update ();
		
		CheckStringTableDelegate();
		// Hide zeroes _showTime, so a timed-out banner calls Hide only once.
		if (duration > 0f && _showTime > 0f)
		{
			float dt = Time.realtimeSinceStartup - _showTime;
			if (dt > duration)
			{
				Hide();
			}
		}
	}

	/// <summary>
	/// Raises the clicked event.
	/// </summary>
	private void OnClicked()
	{
		Hide();
	}

	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide()
	{
		_showTime = 0;
		
		DMUIManager.instance.HidePanel(this);
	}
	
	/// <summary>
	/// Should only be called on the top element (i.e. not if it's a subelement.) base of this function is also called.
	/// </summary>
	public override void ElementTransitioned()
	{
		// With tweenOutOnly, hiding skips the base transition and goes straight to ElementHidden,
		// which runs the callback.
		if (!showing && tweenOutOnly)
		{
			ElementHidden();
		}
		else
			base.ElementTransitioned();
	}

	/// <summary>
	/// Raises the element hidden event. callback is executed base of this function is also called.
	/// </summary>
	protected override void ElementHidden()
	{
		base.ElementHidden();
		
		if (callback != null)
		{
			// Runs after the base hidden handling has finished.
			callback();
		}
	}

	/// <summary>
	/// Raises the element showing event.
	/// </summary>
	public override void ElementShowing()
	{
		base.ElementShowing();

		if (_swipeInDelay > 0f)
		{
			// Invoke looks the method up by name, so renaming PlaySwipeInAudio breaks this call.
			Invoke("PlaySwipeInAudio", _swipeInDelay);
		}
		else
		{
			PlaySwipeInAudio();
		}
	}

	/// <summary>
	/// Raises the element hiding event. base of this function is also called.
	/// </summary>
	public override void ElementHiding()
	{
		base.ElementHiding();
		if (_swipeOutDelay > 0f)
		{
			Invoke("PlaySwipeOutAudio", _swipeOutDelay);
		}
		else
		{
			PlaySwipeOutAudio();
		}
	}

	private void PlaySwipeInAudio()
	{
		DMUIManager.instance.Play(_swipeInSound);
	}
	
	private void PlaySwipeOutAudio()
	{
		DMUIManager.instance.Play(_swipeOutSound);
	}

	#endregion

	/// <summary>
	/// Phases of this panel.
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// Hidden.
		/// </summary>
		Hidden,
			
		/// <summary>
		/// Showing.
		/// </summary>
		Showing,
			
		/// <summary>
		/// Shown.
		/// </summary>
		Shown,
			
		/// <summary>
		/// Hiding
		/// </summary>
		Hiding
	}
}
