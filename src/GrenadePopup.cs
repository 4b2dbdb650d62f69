/*
 * Drives a timed grenade prompt from a normalized time value passed on each ShowPopup call. The
 * time is split into three 0..1 phases, ramp-up to windowLower, the sweet spot between windowLower
 * and windowUpper, and ramp-down to 1, and each phase samples its own tween group. Entering the
 * window fades in the action icon once, and ramp-down fills the timer meter. Awake hides the panel
 * through DMUIManager and configures the button and gesture icons found among the children, which
 * the lazy properties cache.
 */
using UnityEngine;

public class GrenadePopup : DMUIPanel
{
	public float buttonFadeInDuration = 0.25f;
	
	public InputPS3Buttons button;
	public InputMobileGestures gesture;

	public UITweener[] rampUpTweens;
	public UITweener[] sweetSpotTweens;
	public UITweener[] rampDownTweens;
	
	public UIFilledSprite timerMeter;
	public GameObject actionIcon;

	private bool _actionShowing				= false;
	
	private PS3Button _ps3Button;
	private MobileGestureIcon _mobileGesture;
	private TweenAlpha _actionIconTween;
	
	public PS3Button ps3Button
	{
		get
		{
			if(_ps3Button == null)
				_ps3Button = GetComponentInChildren<PS3Button>();
			
			return _ps3Button;
		}
	}
	
	public MobileGestureIcon mobileGesture
	{
		get
		{
			if(_mobileGesture == null)
				_mobileGesture = GetComponentInChildren<MobileGestureIcon>();
			
			return _mobileGesture;
		}
	}

	public TweenAlpha actionIconTween
	{
		get
		{
			// Created on first use, fading 0 to 1 over buttonFadeInDuration; later changes to that
			// field do not reach an existing tween.
			if(_actionIconTween == null && actionIcon != null)
			{
				_actionIconTween = actionIcon.GetOrAddComponent<TweenAlpha>();
				_actionIconTween.tweenOnStart = false;
				_actionIconTween.from = 0.0f;
				_actionIconTween.to = 1.0f;
				_actionIconTween.duration = buttonFadeInDuration;
			}
			
			return _actionIconTween;
		}
	}

	protected override void Awake ()
	{
		base.Awake();
		
		SingletonMonoBehaviour<DMUIManager>.instance.Hide (this, false);
		SetupButton(button);
		SetupGesture(gesture);
	}

	public void ShowPopup(float time, float windowLower, float windowUpper)
	{
		// Only the first call after hiding shows the panel and resets the action icon; later calls
		// just resample the tweens.
		bool doShow			= !showing;
		if (doShow)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Show(this);

			if(actionIcon != null)
			{
				HideAction();
			}
		}
		
		// Example: windowLower 0.4, windowUpper 0.7 and time 0.55 give rampUp 1, inWindow 0.5 and
		// rampDown 0.
		float rampUp		= Mathf.Clamp01(time / windowLower);
		float inWindow		= Mathf.Clamp01((time - windowLower) / (windowUpper - windowLower));
		float rampDown		= Mathf.Clamp01((time - windowUpper) / (1.0f - windowUpper));

		// Phases that have not started are sampled at 0 so their tweens show the start state
		// rather than values left from an earlier popup.
		if(Mathf.Approximately(rampDown,0.0f)) {
			foreach (UITweener tween in rampDownTweens) {
				tween.Sample(0.0f, false);
			}
		}

		if(Mathf.Approximately(inWindow,0.0f)) {
			foreach (UITweener tween in sweetSpotTweens) {
				tween.Sample(0.0f, false);
			}
		}

		foreach(UITweener tween in rampUpTweens)
		{
			tween.Sample(rampUp, false);
		}

		if(inWindow > 0.0f)
		{
			foreach(UITweener tween in sweetSpotTweens)
			{
				tween.Sample(inWindow, false);
			}
			ShowAction();
		}
		
		if(rampDown > 0.0f)
		{
			foreach(UITweener tween in rampDownTweens)
			{
				tween.Sample(rampDown, false);
			}
			SetTimer(rampDown);
		}
		else
		{
			SetTimer(0.0f);
		}
	}
	
	public void HidePopupImmediately()
	{
		if(SingletonMonoBehaviour<DMUIManager>.instance != null && showing)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Hide (this, false);
		}
	}
	
	public void HidePopup()
	{
		if(SingletonMonoBehaviour<DMUIManager>.instance != null && showing)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Hide (this);
		}
	}
	
	public void SetTimer(float value)
	{
		if(timerMeter)
		{
			timerMeter.fillAmount = value;
		}
	}
	
	private void SetupButton(InputPS3Buttons buttonType)
	{
		if(ps3Button)
		{
			ps3Button.SetButton(buttonType);
		}
	}
	
	private void SetupGesture(InputMobileGestures gesture)
	{
		if(mobileGesture)
		{
			mobileGesture.SetGesture(gesture);
		}
	}
	
	private void ShowAction()
	{
		// _actionShowing keeps the fade-in from restarting on every call while time stays in the
		// window.
		if(actionIconTween && !_actionShowing)
		{
			_actionShowing = true;
			actionIconTween.Play(true, true);
		}
	}

	private void HideAction()
	{
		_actionShowing = false;
		if(actionIconTween)
		{
			actionIconTween.Sample (0.0f,true);
		}
	}
}
