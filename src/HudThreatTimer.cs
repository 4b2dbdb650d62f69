/*
 * Drives a HUD widget that shows either a threat meter or a countdown timer, choosing each frame
 * in Update from the state of a LevelTimer and the player's ThreatMeter. References arrive two
 * ways: FindComponents, run on level start, looks up the tagged player's ThreatMeter and
 * LevelTimer.Instance, and the static TimerCreatedEvent hands over timers created while the
 * component is enabled. Update moves through level-complete, timer-finished, timer-active and
 * threat-meter branches, and the _registered flags make alerts and sounds fire once per
 * transition. With isDefconRenderTexThreat set, an instance skips singleton registration, audio
 * and alert labels and mainly mirrors the visuals.
 */
using System;
using UnityEngine;

public class HudThreatTimer : DMUIElement
{
	public const string StringIdTimerActivated = "LEVEL_TIMER_ACTIVATED";
	public const string StringIdTimerFinished = "LEVEL_TIMER_FINISHED";
	public const string StringIdThreatIncrease = "THREAT_LEVEL_INCREASED";
	public const string StringIdThreatDecrease = "THREAT_LEVEL_LOWERED";

	public static readonly float AssumedThreatMax = 6.0f;
	/// <summary>
	/// Makes FormattedThreatValue count down from the maximum: current 2.3 with max 6 gives
	/// CeilToInt(3.7) = 4 instead of FloorToInt(2.3) = 2.
	/// </summary>
	public static readonly bool ReverseDisplayedThreat = true;

	// -----------------------------------
	// Intra-Component References

	public GameObject threatRoot;
	public GameObject timerRoot;

	public UIFilledSprite[] threatMeters;
	public DMUIElement threatIncreaseIndicator;
	public UISprite threatIncreaseDigit;
	public DMUIElement countdownIndicator;
	public UILabel threatAlertLabel;
	public UILabel countdownAlertLabel;
	public UILabel threatEmptyAmmoLabel;
	public UILabel threatLowAmmoLabel;
	public DMUIElement threatWarnIndicator;
	public UILabel threatWarnLabel;

	public UITweener[] raisingThreatTweens;
	public UITweener[] highThreatTweens;
	public UITweener[] clockHandTweens;
	public UITweener[] eyeFlashingBackground;
	public UITweener[] flashingCircle;

	public UIFilledSprite pauseTimer;

	public GameObject lowAmmoIndicator;
	public GameObject emptyAmmoIndicator;

	public UILabel timerSecondsLabel;
	public UILabel timerMillisecondsLabel;

	public UISprite digit;
	public UISprite coloredCircle;

	public Color[] DefconLevelColors;

	/// <summary>
	/// Indexed by the integer threat minus one, clamped to 0..4, so threat 1 picks the first entry
	/// and threat 5 or more picks the last; the names run opposite to the integer threat.
	/// </summary>
	private readonly string[] threatSpriteNames = new string[] {
		"ThreatNumber_05",
		"ThreatNumber_04",
		"ThreatNumber_03",
		"ThreatNumber_02",
		"ThreatNumber_01"
	};
	// -----------------------------------

	private LevelTimer _levelTimer;
	private ThreatMeter _threatMeter;

	/// <summary>
	/// Threat value from the previous threat-meter frame; comparing it with the new value detects
	/// integer level changes and rising or falling threat. Start sets it to 1.
	/// </summary>
	private float _visibleThreatValue;
	private bool _showingRaisingThreat;
	private bool _showingHighThreat;
	/// <summary>
	/// Each _registered flag guards one-time setup for its timer transition, so alerts and sounds
	/// are not repeated every frame.
	/// </summary>
	private bool _registeredTimerActive;
	private bool _registeredTimerStarted;
	private bool _registeredTimerFinished;
	/// <summary>
	/// Holds the result of HelpEventsModel.Show at threat 5; once it is true, the countdown help
	/// event is only marked as shown when the timer starts.
	/// </summary>
	private bool _shownMaxDefconWarningThisLevel;
	/// <summary>
	/// Last delay state applied to the clock tweens, so tweens and sounds are toggled only when the
	/// delay state changes.
	/// </summary>
	private bool _clockHandsPaused;
	private bool _didFirstUpdate;
	private bool _playerRespawning;
	private bool levelEnded;

	public bool isDefconRenderTexThreat;

	public bool timerActive {
		get {return _levelTimer != null && _levelTimer.IsActive;}
	}

	public bool timerDelayed {
		get {return _levelTimer != null && _levelTimer.IsDelayed;}
	}

	public bool timerFinished {
		get {return _levelTimer != null && _levelTimer.IsFinished;}
	}

	public float timerDelayProgress {
		get {return _levelTimer != null ? _levelTimer.DelayProgress : 0;}
	}

	public bool threatMeterActive {
		// The threat meter drives the display only while no timer is running.
		get {return !timerActive && _threatMeter != null;}
	}

	public static HudThreatTimer Instance {
		get; private set;
	}

	protected override void Awake ()
	{
		base.Awake();
		
		// Only the main instance becomes Instance and swaps in Japanese labels; render-texture
		// copies keep their serialized labels.
		if(!isDefconRenderTexThreat)
		{
			Instance = this;
			
			if (StringTable.Instance.Language == SystemLanguage.Japanese) 
			{
				ReplaceWithJapaneseLabel(ref threatAlertLabel, threatIncreaseIndicator);
				ReplaceWithJapaneseLabel(ref countdownAlertLabel, countdownIndicator);
				ReplaceWithJapaneseLabel(ref threatWarnLabel, threatWarnIndicator);
				ReplaceWithJapaneseLabel(ref threatEmptyAmmoLabel);
				ReplaceWithJapaneseLabel(ref threatLowAmmoLabel);
			}
		}
	}

	/// <summary>
	/// Hides the given label and looks for a sibling named after it with "_JAP" appended under the
	/// same parent. If one is found, it is activated and assigned back through ref, so later text
	/// writes go to it; the owner's show and hide tweens are redirected to it too. If none is
	/// found, the original stays hidden and the field still points at it.
	/// </summary>
	private void ReplaceWithJapaneseLabel(ref UILabel label, DMUIElement ownerElement = null)
	{
		if(label != null)
		{
			UILabel originalLabel = label;
			label.gameObject.SetActive(false);
			Transform japLabelTransform = label.transform.parent.Find(label.name + "_JAP");
			if(japLabelTransform != null)
			{
				label = japLabelTransform.GetComponent<UILabel>();
				label.gameObject.SetActive(true);
				
				if(ownerElement != null)
				{
					ReplaceTweens(ownerElement.showTweens, originalLabel, label);
					ReplaceTweens(ownerElement.hideTweens, originalLabel, label);
				}
			}
		}
	}

	/// <summary>
	/// Each tween sitting on the original label's GameObject is replaced in place by the component
	/// of the same runtime type on the new label; entries without a matching component are left
	/// unchanged.
	/// </summary>
	private void ReplaceTweens(UITweener[] tweenArray, UILabel originalLabel, UILabel newLabel)
	{
		if(tweenArray != null && originalLabel != null && newLabel != null)
		{
			for(int i = 0; i < tweenArray.Length; i++)
			{
				UITweener tween = tweenArray[i];
				if(tween != null && tween.gameObject == originalLabel.gameObject)
				 {
					Type type = tween.GetType();
					UITweener japanizedTween = newLabel.GetComponent(type) as UITweener;
					if(japanizedTween != null)
						tweenArray[i] = japanizedTween;
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		// Clears the singleton only when it points here, so destroying another copy does not wipe
		// the live instance.
		if (Instance == this)
		{
			Instance = null;
		}
		_levelTimer = null;
		_threatMeter = null;

		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.DeRegisterStartEvent(new LevelFlowEventHandler(OnLevelStarted));
		}
	}

	/// <summary>
	/// Registers for level start, resets the per-level flags and the visible threat, shows the
	/// threat view with both threat tween sets off, and hides the alert indicators on the main
	/// instance.
	/// </summary>
	protected override void Start ()
	{
		LevelFlow.Instance.RegisterStartEvent(new LevelFlowEventHandler(OnLevelStarted));

		_didFirstUpdate = false;
		_visibleThreatValue = 1;
		_registeredTimerActive = false;
		_registeredTimerStarted = false;
		_registeredTimerFinished = false;
		_shownMaxDefconWarningThisLevel = false;
		ShowThreat();
		ActivateRaisingThreat(false);
		ActivateHighThreat(false);

		if(!isDefconRenderTexThreat)
		{
			DMUIManager.instance.Hide(threatIncreaseIndicator, false);
			DMUIManager.instance.Hide(countdownIndicator, false);
			DMUIManager.instance.Hide(threatWarnIndicator, false);
			if (lowAmmoIndicator != null && emptyAmmoIndicator != null)
			{
				lowAmmoIndicator.SetActive(false);
				emptyAmmoIndicator.SetActive(false);
			}
		}
		levelEnded = false;
		base.Start();
	}

	private void OnEnable()
	{
		// The subscription follows the enabled state, so a disabled HUD does not pick up timers
		// created meanwhile.
		LevelTimer.TimerCreatedEvent += OnLevelTimerCreated;
	}

	private void OnDisable()
	{
		LevelTimer.TimerCreatedEvent -= OnLevelTimerCreated;

		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		// Cancels the delayed calls scheduled by ShowIncreaseAlert and the first threat-meter
		// frame, so they cannot fire on a disabled HUD.
		CancelInvoke("ShowCountdownWarning");
		CancelInvoke("HideCountdownWarning");
		CancelInvoke("ShowDecreaseAlert");
	}

	private void OnLevelStarted(object sender, LevelFlowEventArgs e)
	{
		FindComponents();
		
		if(!isDefconRenderTexThreat)
		{
			countdownAlertLabel.enabled = false;
		}
	}

	/// <summary>
	/// Fills only the references that are still missing. If the player has no ThreatMeter, the
	/// component disables itself and Update stops. If no tagged player exists, _threatMeter stays
	/// null and the threat branch never runs.
	/// </summary>
	private void FindComponents()
	{
		if (_threatMeter == null)
		{
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if (player != null)
			{
				_threatMeter = player.GetComponent<ThreatMeter>();
				if (_threatMeter == null)
				{
					DMDebug.LogWarning("HudThreatTimer: failed to find threat meter on player {0}.", player.name);
					this.enabled = false;
				}
			}
		}
		if (_levelTimer == null)
		{
			_levelTimer = LevelTimer.Instance;
		}
	}

	/// <summary>
	/// Runs every frame after level completion and fills all meters with the fractional part of the
	/// end-level value: 3.5 gives 0.5. Below 0.02 the meters are disabled instead, so 4.01 shows
	/// none. Without a meter the fallback 1.0 has remainder 0, which disables them.
	/// </summary>
	private void Update_LevelEnd()
	{
		float endLevelThreatValue = _threatMeter != null ? _threatMeter.EndLevelThreatValue : 1.0f;

		int threatInt = Mathf.FloorToInt(endLevelThreatValue);
		float threatRemainder = endLevelThreatValue - threatInt;

		for (int i = 0; i < threatMeters.Length; i++)
		{
			UIFilledSprite meter = threatMeters[i];

			if (threatRemainder < 0.02f)
			{
				meter.enabled = false;
			}
			else
			{
				meter.fillAmount = threatRemainder;
			}
		}
	}

	private void Update()
	{
		if(levelEnded)
		{
			Update_LevelEnd();
			return;
		}

		// Runs once at completion: it restores the threat view and plays the finish sound if
		// needed, then levelEnded sends later frames to Update_LevelEnd.
		if(LevelFlow.Instance.IsCurrentLevelComplete)
		{
			HideThreatTimer();
			if(timerFinished)
			{
				HandleTimerFinished();
			}
			levelEnded = true;
			return;
		}
		else if (timerFinished)
		{
			HandleTimerFinished();
		}
		else if (timerActive)
		{
			// First frame of an active timer: shows the activation alert, clears the penalty
			// warning and switches to the timer view.
			if (!_registeredTimerActive)
			{
				_registeredTimerActive = true;
				ShowIncreaseAlert();
				HidePenaltyWarning();

				if(!isDefconRenderTexThreat)
				{
					// If the max-defcon help already appeared this level, the countdown help is
					// only marked as shown, so the two are not stacked.
					if(_shownMaxDefconWarningThisLevel)
					{
						if(HelpEventsModel.Instance != null)
							HelpEventsModel.Instance.SetAsShown(HelpEvents.DefconStartsLauchCountDown);
					}
					else
						HelpEventsModel.Show(HelpEvents.DefconStartsLauchCountDown);
				}
				
				ShowTimer();
				if (_registeredTimerStarted)
				{
					if(!isDefconRenderTexThreat)
					{
					// If the timer has been started before, that means we're reactivating
					// it from being paused. Play the Re-Activated audio.
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerReactivatedSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerRunningSound);
					}
				}
				else
				{
					// First activation ever: the rising-threat loop is stopped and the max-threat
					// and activation sounds start.
					_registeredTimerStarted = true;
					if(!isDefconRenderTexThreat)
					{
						DMUIManager.instance.Stop(HudController.Instance.AudioSets.ThreatIncreaseSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevelIncreaseMaxSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerActivatedSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerRunningSound);
					}
				}
			}
			timerSecondsLabel.text = FormattedTimerSeconds();
			timerMillisecondsLabel.text = FormattedTimerHundredths();
			if(!isDefconRenderTexThreat)
			{
				bool isPaused = _levelTimer.IsDelayed;
				// While the timer is delayed, clock, eye and circle tweens stop and the running
				// sounds switch to the deactivated sound; they resume when the delay ends.
				if (isPaused != _clockHandsPaused)
				{
					DMUIManager.SetTweensActive(clockHandTweens, !isPaused, false);
					DMUIManager.SetTweensActive(eyeFlashingBackground, !isPaused, false);
					DMUIManager.SetTweensActive(flashingCircle, !isPaused, false);
					_clockHandsPaused = isPaused;
					if(_clockHandsPaused)
					{
						DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerRunningSound);
						DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerActivatedSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerDeactivatedSound);
						// The child sprite named "Base" under timerRoot is forced fully opaque
						// while paused.
						UISprite baseGraphic = DMGameObject.FindChildComponentByName<UISprite>(timerRoot, "Base");
						baseGraphic.alpha = 1;
					}
					else
					{
						DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerDeactivatedSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerReactivatedSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerRunningSound);
					}
				}
			}
			if (pauseTimer != null)
			{
				float timeRemaining = _levelTimer.TimeRemaining;
				if (_threatMeter != null)
				{
					float progress = 1.0f - (timeRemaining / _threatMeter.FullThreatTimerDuration);
					pauseTimer.fillAmount = progress;
				}

				// While delayed, the sprite shows the remaining delay: delay progress 0.25 gives
				// fill 0.75. Otherwise the sprite is hidden.
				if (timerDelayed)
				{
					pauseTimer.enabled = true;
					pauseTimer.fillAmount = 1.0f - timerDelayProgress;
				}
				else
				{
					pauseTimer.enabled = false;
				}
			}
		}
		else if (threatMeterActive)
		{
			// The integer part of the threat is its level and the fractional part fills the
			// meters.
			float threatValue = _threatMeter.CurrentThreatValue;

			int threatInt = Mathf.FloorToInt(threatValue);
			float threatRemainder = threatValue - threatInt;

			int visibleThreatInt = Mathf.FloorToInt(_visibleThreatValue);

			// Threat within one of the maximum counts as maxed: with max 6, any value from 5.0
			// upward.
			bool threatMaxed = threatValue >= _threatMeter.MaxThreatValue-1;

			// Threat Value Change
			if (_didFirstUpdate)
			{
				if (threatInt > visibleThreatInt)
				{
					ShowIncreaseAlert();
				}
				else if (threatInt < visibleThreatInt)
				{
					ShowDecreaseAlert();
				}
			}
			else if (threatValue < LevelFlow.Instance.CurrentInitialThreatLevel)
			{
				Invoke("ShowDecreaseAlert", 1.0f);
			}
			
			// These compare full floats, so any small change counts, unlike the alerts above,
			// which need an integer change.
			bool increasing = (_visibleThreatValue < threatValue);
			bool decreasing = (_visibleThreatValue > threatValue);
			_visibleThreatValue = threatValue;

			if(digit)
			{
				// Threat 3.7 gives threatInt 3, index 2 and "ThreatNumber_03"; values below 1
				// clamp to index 0.
				var spriteIndex = Mathf.Clamp(threatInt - 1 ,0, threatSpriteNames.Length-1);
				digit.spriteName = threatSpriteNames[spriteIndex];
				digit.MakePixelPerfect();
				digit.enabled = true;
			}

			if(coloredCircle)
			{
				// Uses the integer of the value from before this frame's update, counted down from
				// the maximum: max 6 and visible 2 give index 3, clamped to the colour array.
				var colorIndex = (int)_threatMeter.MaxThreatValue - visibleThreatInt - 1;
				coloredCircle.color = DefconLevelColors[Mathf.Clamp(colorIndex, 0, DefconLevelColors.Length-1)];
			}
			
			ActivateRaisingThreat(increasing);
			ActivateHighThreat(threatMaxed);

			if(!isDefconRenderTexThreat)
			{
				// Threat Audio
				if (increasing)
				{
					DMUIManager.instance.Stop(HudController.Instance.AudioSets.ThreatDecreaseSound);
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatIncreaseSound);
				}
				else
				{
					// When the threat stops rising, a still-playing increase loop is swapped for
					// the stop sound, so the stop sound plays once at the end of each rise.
					if (HudController.Instance.AudioSets.ThreatIncreaseSound != null && HudController.Instance.AudioSets.ThreatIncreaseSound.IsPlaying)
					{
						DMUIManager.instance.Stop(HudController.Instance.AudioSets.ThreatIncreaseSound);
						DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatStopSound);
					}
				}
				if (decreasing)
				{
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatDecreaseSound);
				}
			}

			for (int i = 0; i < threatMeters.Length; i++)
			{
				UIFilledSprite meter = threatMeters[i];
				meter.fillAmount = threatRemainder;
			}
		}

		// Reached on every frame that is not level-end, so _didFirstUpdate becomes true after the
		// first regular frame.
		UpdateFailsafeCountdownMusic();
		_didFirstUpdate = true;
	}

	private void UpdateFailsafeCountdownMusic()
	{
		// This is a failsafe in the case where some edge cases have occurred where the
		// UI elements are still showing and animating, but the countdown sound has stopped
		// playing. These edge cases point to an AudioClip reference that wasn't able to be
		// preserved throughout some scene transition or level restart.
		//
		// The ultimate purpose of this is to have an audio source where no matter what,
		// if the UI or game state are showing the countdown, then the timer sound is running
		if (!isDefconRenderTexThreat && Time.deltaTime > 0 && Time.frameCount % 10 == 0 &&
			this.timerActive && 
			!this.timerDelayed && 
			!this._playerRespawning && 
			LevelCutscene.ActiveCutscene == null && 
			!this.levelEnded && 
			HudController.Instance != null && 
			HudController.Instance.AudioSets.TimerActivatedSound != null && 
			!HudController.Instance.AudioSets.TimerActivatedSound.IsPlaying)
		{
			// Checked only every tenth frame while game time advances, and skipped during delays,
			// respawns, cutscenes and after level end, so intentional silences are not overridden.
			Debug.LogWarning("Failsafe Countdown Music Trigger");
			DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerActivatedSound);
		}
	}

	/// <summary>
	/// One-shot: swaps all timer loops for the finish sound the first time the finished state is
	/// seen.
	/// </summary>
	private void HandleTimerFinished()
	{
		if (!_registeredTimerFinished)
		{
			_registeredTimerFinished = true;
			if(!isDefconRenderTexThreat)
			{
				DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerRunningSound);
				DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerActivatedSound);
				DMUIManager.instance.Stop(HudController.Instance.AudioSets.TimerReactivatedSound);
				DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerFinishedSound);
			}
		}
	}

	private void ShowThreat()
	{
		threatRoot.SetActive(true);
		timerRoot.SetActive(false);
	}

	private void ShowTimer()
	{
		threatRoot.SetActive(false);
		timerRoot.SetActive(true);

		ActivateRaisingThreat(false);
		ActivateHighThreat(false);
	}

	/// <summary>
	/// Identical to ShowThreat; used when the level completes so the timer view is removed.
	/// </summary>
	private void HideThreatTimer()
	{
		threatRoot.SetActive(true);
		timerRoot.SetActive(false);
	}

	private void ShowCountdownWarning()
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		countdownAlertLabel.enabled = true;
	}

	private void HideCountdownWarning()
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		countdownAlertLabel.enabled = false;
	}

	/// <summary>
	/// Builds the sprite name from the reversed value: current 2.3 with max 6 gives
	/// "ThreatNumber_04". It is skipped while the timer runs.
	/// </summary>
	private void ShowThreatChangeDigit()
	{
		if (threatIncreaseDigit && !timerActive)
		{
			threatIncreaseDigit.spriteName = "ThreatNumber_0" + FormattedThreatValue(_threatMeter);
			threatIncreaseDigit.MakePixelPerfect();
			threatIncreaseDigit.enabled = true;
		}
	}

	/// <summary>
	/// Picks the message by state. An active timer shows the activation text, shows the countdown
	/// label after 4 s and hides it at 23 s. A finished timer shows the finish text. Otherwise a
	/// level-specific sound plays for levels 2 to 5, and level 5 also tries the max-defcon help.
	/// </summary>
	private void ShowIncreaseAlert()
	{
		ShowThreatChangeDigit();
		
		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		string message = null;
		if (timerActive)
		{
			message = GetUpperString(StringIdTimerActivated);
			Invoke("ShowCountdownWarning", 4.0f);
			Invoke("HideCountdownWarning", 23.0f);
		}
		else
		{
			countdownAlertLabel.enabled = false;
			if (timerFinished)
			{
				message = GetUpperString(StringIdTimerFinished);
			}
			else
			{
				DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevelIncreaseSound);
				DMUIManager.instance.Stop(HudController.Instance.AudioSets.PlayerDeathSound);

				int threatInt = Mathf.FloorToInt(_threatMeter.CurrentThreatValue);
				switch (threatInt)
				{
				case 2:
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevel2Sound);
					break;
				case 3:
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevel3Sound);
					break;
				case 4:
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevel4Sound);
					break;
				case 5:
					DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatLevel5Sound);
					_shownMaxDefconWarningThisLevel = HelpEventsModel.Show(HelpEvents.DefconReachesMax);
					break;
				default:
					break;
				}

				message = GetUpperString(StringIdThreatIncrease);
			}
		}
		
		// A missing localized string leaves the label empty rather than null.
		threatAlertLabel.text = (string.IsNullOrEmpty(message)) ? string.Empty : message;
		
		DMUIManager.instance.Show(threatIncreaseIndicator);
		DMUIManager.instance.Show(countdownIndicator);
	}

	private void ShowDecreaseAlert()
	{
		ShowThreatChangeDigit();

		if(isDefconRenderTexThreat)
		{
			return;
		}

		DMUIManager.instance.Play(HudController.Instance.AudioSets.ThreatDecreaseSound);
		threatAlertLabel.text = GetUpperString(StringIdThreatDecrease);
		DMUIManager.instance.Show(threatIncreaseIndicator);
		DMUIManager.instance.Show(countdownIndicator);
	}

	/// <summary>
	/// The count text is always refreshed, even when showing the indicator is deferred.
	/// </summary>
	public void ShowPenaltyWarning(int count)
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		UpdatePenaltyWarningCount(count);

		// Don't show the alert until all the other alerts have passed.
		if (!timerActive)
		{
			DMUIManager.instance.Show(threatWarnIndicator);
		}
	}

	public void UpdatePenaltyWarningCount(int count)
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}

		string value = GetUpperString("STAT_SCORE_UNDETECTED_FAIL");

		// Fills the count into the localized template's placeholder.
		value = value.Replace("{{NUMALERTENEMIES}}", count.ToString());
		threatWarnLabel.text = value;
	}

	public void HidePenaltyWarning()
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}
		
		// Hides only when showing, avoiding a redundant hide transition.
		if (threatWarnIndicator.showing)
		{
			DMUIManager.instance.Hide(threatWarnIndicator);
		}
	}

	/// <summary>
	/// Tweens are touched only when the requested state differs from the current one; this also
	/// applies to ActivateHighThreat.
	/// </summary>
	private void ActivateRaisingThreat(bool active)
	{
		if (_showingRaisingThreat != active)
		{
			_showingRaisingThreat = active;
			DMUIManager.SetTweensActive(raisingThreatTweens, active);
		}
	}

	private void ActivateHighThreat(bool active)
	{
		if (_showingHighThreat != active)
		{
			_showingHighThreat = active;
			DMUIManager.SetTweensActive(highThreatTweens, active);
		}
	}

	private void OnLevelTimerCreated(object sender, LevelTimerEventArgs e)
	{
		// Replaces any earlier reference, so the most recently created timer wins.
		_levelTimer = (LevelTimer)sender;
	}

	public static string FormattedThreatValue(ThreatMeter threatMeter)
	{
		return HudThreatTimer.FormattedThreatValue(threatMeter.CurrentThreatValue, threatMeter.MaxThreatValue);
	}

	/// <summary>
	/// Reversed: current 2.3 with max 6 gives "4", and current 6 gives "0". Unreversed, 2.3 gives
	/// "2".
	/// </summary>
	public static string FormattedThreatValue(float currentThreat, float maxThreat)
	{
		int threatInt = 0;
		if (ReverseDisplayedThreat)
		{
			threatInt = Mathf.CeilToInt(maxThreat - currentThreat);
		}
		else
		{
			threatInt = Mathf.FloorToInt(currentThreat);
		}
		
		return threatInt.ToString();
	}

	private string FormattedTimerSeconds()
	{
		// 12.347 s gives "12"; the hundredths come from FormattedTimerHundredths.
		float seconds = _levelTimer.TimeRemaining;
		return Mathf.FloorToInt(seconds).ToString();
	}

	/// <summary>
	/// Two digits of hundredths. 12.347 s shows "34" next to "12".
	/// </summary>
	private string FormattedTimerHundredths()
	{
		float seconds = _levelTimer.TimeRemaining;
		int secondsInt = Mathf.FloorToInt(seconds);
		return Mathf.FloorToInt(100.0f * (seconds - secondsInt)).ToString("D2");
	}

	public void OnPlayerWillRespawn()
	{
		// this may help with the issue of the audio cutting out due to the UI trying to animate out
		if(!isDefconRenderTexThreat)
		{
			// Suppresses the countdown failsafe until OnPlayerRespawn clears it.
			_playerRespawning = true;
		}
	}

	public void OnPlayerRespawn()
	{
		if(isDefconRenderTexThreat)
		{
			return;
		}

		_playerRespawning = false;
		DMUIManager.instance.Play(HudController.Instance.AudioSets.ContinueAfterDeathSound);
		// An active timer's loops are restarted after respawn, and the death sound is stopped.
		if (timerActive)
		{
			DMUIManager.instance.Stop(HudController.Instance.AudioSets.PlayerDeathSound);
			DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerActivatedSound);
			DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerRunningSound);
		}
	}
}
