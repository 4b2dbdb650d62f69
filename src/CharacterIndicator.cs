/*
 * Keeps an on-screen marker for one character: it picks which icon shows for the current
 * CharacterIndicatorState, fills a health meter, points an arrow at the target, and fades the
 * whole panel in and out. Setting State or calling MakeVisibleAfterTakingDamage restarts a fade
 * timer and refreshes the icons, colours and visibility. LateUpdate runs the same refresh every
 * frame. UpdateVisibility does the costly checks only once every ten frames, but it steps the
 * panel alpha on every call. When the alpha reaches zero the indicator asks DMUIManager to hide
 * it, and Dispose destroys the object once that hide has finished.
 */
using System;
using System.Text;
using UnityEngine;

public class CharacterIndicator : DMUISpatial
{
	private const int _indicatorBucketCount = 10;

	/// <summary>
	/// Counts every indicator ever created, so each new one gets the next visibility bucket in
	/// Awake.
	/// </summary>
	private static int _indicatorCounter;

	private CharacterIndicatorState mState;

	public Vector3 detectionBounds = new Vector3(17f, 3f, 20f);

	public float showDuration = 1f;

	public float updateTimeout = 1f;

	public float deadTimeout = 1f;

	public float viewportFadeBorder = 0.9f;

	public Transform orientedTransform;

	public Transform stateScaling;

	public GameObject idlingObject;

	public GameObject facingArrowObject;

	public GameObject alertedObject;

	public GameObject alertObject;

	public GameObject firingObject;

	public GameObject radioObject;

	public GameObject deadObject;

	public FrontendLayout.LayoutColor DangerColor = FrontendLayout.LayoutColor.Primary2;

	public FrontendLayout.LayoutColor IdleColor = FrontendLayout.LayoutColor.Secondary2;

	public UIFilledSprite healthMeter;

	public UISprite backgroundBorder;

	public GameObject arrow;

	/// <summary>
	/// Both arrays are indexed by the state's integer value and hold six entries, so that value
	/// must lie between 0 and 5.
	/// </summary>
	private readonly float[] IndicatorStateZOffset = new float[6] { 20f, 20f, 20f, 20f, 20f, 19f };

	private readonly float[] StateScaling = new float[6] { 1f, 1f, 1f, 1f, 1f, 1.3f };

	private float _orientedTransformDirection;

	private UIPanel _panel;

	private DMUIElement _idlingElement;

	private DMUIElement _facingArrowElement;

	private DMUIElement _alertedElement;

	private DMUIElement _alertElement;

	private DMUIElement _firingElement;

	private DMUIElement _radioElement;

	private DMUIElement _deadElement;

	private UITweener _radioTween;

	private UITweener _backgroundBorderTween;

	private GameObject _ownerObject;

	private Health _health;

	private CharacterViewportBounds _viewportBounds;

	private bool _hiding;

	private bool _disposing;

	private float _arrowRadius;

	private UISprite _arrowSprite;

	private PlayerController _player;

	private SenseEventBounds _playerSenseEventBounds;

	private CSStealthKill _stealthState;

	private float _lastSightDistance;

	private Vector3 _lastViewportPosition;

	private int _visibilityUpdatedAt;

	private float _updatedAt;

	private float _updateAlpha = 1f;

	private float _targetAlpha;

	private float _deadAt;

	private bool _wantsToShowFacingArrow;

	private int _indicatorVisBucket;

	public CharacterIndicatorState State
	{
		get
		{
			return mState;
		}
		set
		{
			if (mState != value)
			{
				// Only real changes get this far. Clearing _visibilityUpdatedAt lets
				// UpdateVisibility recompute in this same frame, and both tweens are stopped so
				// that only Radio restarts them below.
				CharacterIndicatorState previousState = mState;
				mState = value;
				forceScreenZ = IndicatorStateZOffset[(int)mState];
				float scale = StateScaling[(int)mState];
				stateScaling.localScale = new Vector3(scale, scale, scale);
				_visibilityUpdatedAt = 0;
				_radioTween.enabled = false;
				_backgroundBorderTween.enabled = false;
				switch (mState)
				{
				case CharacterIndicatorState.None:
					Hide();
					break;
				case CharacterIndicatorState.Idle:
					UpdateIndicator();
					break;
				case CharacterIndicatorState.Dead:
					// Stamping death time and update time together makes UpdateVisibility hold
					// _updateAlpha for deadTimeout seconds and then drop to zero.
					_deadAt = Time.time;
					_updatedAt = Time.time;
					_updateAlpha = 1f;
					UpdateIndicator();
					break;
				case CharacterIndicatorState.Alert:
					if (previousState != CharacterIndicatorState.Alert)
					{
						_updatedAt = Time.time;
						_updateAlpha = 1f;
					}
					UpdateIndicator();
					break;
				case CharacterIndicatorState.Attacking:
					UpdateIndicator();
					break;
				case CharacterIndicatorState.Radio:
					_radioTween.Play(true, true);
					_backgroundBorderTween.Play(true, true);
					UpdateIndicator();
					break;
				}
			}
		}
	}

	public bool updatedRecently
	{
		get
		{
			// For example, with updateTimeout 1 and _updatedAt 10, this is true until Time.time
			// reaches 11.
			return Time.time - _updatedAt < updateTimeout;
		}
	}

	public float life
	{
		get
		{
			// Returns 0 without a Health component. Otherwise it is the health fraction, for
			// example 30/120 gives 0.25, clamped to 0–1.
			return (!(_health != null)) ? 0f : Mathf.Clamp01(_health.CurrentHealth / _health.MaxHealth);
		}
	}

	public PlayerController player
	{
		get
		{
			// The lookup repeats on each access until a Player-tagged object with a
			// PlayerController is found, and it caches that object's SenseEventBounds at the same
			// time.
			if (_player == null)
			{
				GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
				_player = ((!(playerObject != null)) ? null : playerObject.GetComponent<PlayerController>());
				_playerSenseEventBounds = ((!(playerObject != null)) ? null : playerObject.GetComponent<SenseEventBounds>());
			}
			return _player;
		}
	}

	public void MakeVisibleAfterTakingDamage()
	{
		_updatedAt = Time.time;
		_updateAlpha = 1f;
		UpdateIndicator();
	}

	public void OnTargetDespawned()
	{
		Hide();
	}

	public void Hide()
	{
		// _hiding stops repeat calls from queuing more hides, and Show clears it and cancels any
		// pending HideInternal. The delay test runs after _updatedAt is set to zero, so
		// updatedRecently here compares Time.time itself with updateTimeout.
		if (showing && !_hiding)
		{
			_updatedAt = 0f;
			_hiding = true;
			if (updatedRecently && mState != CharacterIndicatorState.Dead)
			{
				CancelInvoke("HideInternal");
				Invoke("HideInternal", updateTimeout);
			}
			else
			{
				HideInternal();
			}
		}
	}

	private void HideInternal()
	{
		if ((bool)DMUIManager.instance)
		{
			DMUIManager.instance.Hide(this);
		}
	}

	public void Dispose()
	{
		// A showing object is destroyed in ElementHidden once the manager finishes hiding it.
		_disposing = true;
		if (!showing)
		{
			Destroy(gameObject);
			return;
		}
		Hide();
	}

	/// <summary>
	/// Cancels a delayed hide so that a fade-in during the grace period keeps the indicator up.
	/// </summary>
	private void Show()
	{
		if (_hiding)
		{
			CancelInvoke("HideInternal");
		}
		_hiding = false;
		if (!showing)
		{
			DMUIManager.instance.Show(this);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// For example, the 13th indicator gets bucket 12 % 10 = 2 and recomputes visibility on
		// frames 2, 12, 22 and so on. backgroundBorder and arrow must be assigned because they are
		// used without null checks.
		_indicatorVisBucket = _indicatorCounter++ % 10;
		_panel = GetComponent<UIPanel>();
		_backgroundBorderTween = backgroundBorder.GetComponent<UITweener>();
		_idlingElement = ((!idlingObject) ? null : idlingObject.GetComponent<DMUIElement>());
		_facingArrowElement = ((!facingArrowObject) ? null : facingArrowObject.GetComponent<DMUIElement>());
		_alertedElement = ((!alertedObject) ? null : alertedObject.GetComponent<DMUIElement>());
		_alertElement = ((!alertObject) ? null : alertObject.GetComponent<DMUIElement>());
		_firingElement = ((!firingObject) ? null : firingObject.GetComponent<DMUIElement>());
		_radioElement = ((!radioObject) ? null : radioObject.GetComponent<DMUIElement>());
		_radioTween = ((!radioObject) ? null : radioObject.FindComponentInChildren<UITweener>());
		_deadElement = ((!deadObject) ? null : deadObject.GetComponent<DMUIElement>());
		// The arrow's authored x offset becomes the radius at which LateUpdate orbits it around
		// the indicator.
		_arrowRadius = arrow.transform.localPosition.x;
		_arrowSprite = arrow.GetComponent<UISprite>();
	}

	protected override void Start()
	{
		base.Start();
		// Re-runs setup with the current target and owner after base.Start.
		InitTarget(target, _ownerObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.DeRegisterStartEvent(OnLevelStarted);
		}
		_ownerObject = null;
		_health = null;
		_player = null;
		_playerSenseEventBounds = null;
		_stealthState = null;
	}

	public void InitTarget(Transform targetTransform, GameObject ownerObj)
	{
		// If the owner is unchanged, the cached Health, bounds and idle sprite are kept. The reset
		// below runs on every call.
		GameObject previousOwner = _ownerObject;
		_ownerObject = ownerObj;
		target = targetTransform;
		if (_ownerObject == null)
		{
			_ownerObject = target.gameObject;
		}
		if (_ownerObject != null && _ownerObject != previousOwner)
		{
			_health = _ownerObject.GetComponent<Health>();
			if (_health == null)
			{
				Debug.LogWarning("Failed to find Health component on target of CharacterIndicator!");
			}
			healthMeter.fillAmount = life;
			_viewportBounds = _ownerObject.GetComponent<CharacterViewportBounds>();
			AIController aiController = _ownerObject.GetComponent<AIController>();
			if (aiController != null && aiController.IndicatorSprite.IsSpecified())
			{
				OverrideIdleSprite(aiController.IndicatorSprite);
			}
		}
		LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStarted, false);
		showing = false;
		// Placing the last update two timeouts in the past keeps updatedRecently false at start.
		// For example, with updateTimeout 1, _updatedAt becomes -2, and at time 0 the gap of 2 is
		// not below 1.
		_updatedAt = (0f - updateTimeout) * 2f;
		base.gameObject.SetActive(false);
		if ((bool)idlingObject)
		{
			idlingObject.SetActive(true);
		}
		if ((bool)facingArrowObject)
		{
			facingArrowObject.SetActive(true);
		}
		if ((bool)_idlingElement)
		{
			_idlingElement.showing = true;
		}
		if ((bool)_facingArrowElement)
		{
			_facingArrowElement.showing = true;
		}
		if ((bool)alertedObject)
		{
			alertedObject.SetActive(false);
		}
		if ((bool)_alertedElement)
		{
			_alertedElement.showing = false;
		}
		if ((bool)_alertElement)
		{
			_alertElement.showing = false;
		}
		if ((bool)firingObject)
		{
			firingObject.SetActive(false);
		}
		if ((bool)_firingElement)
		{
			_firingElement.showing = false;
		}
		if ((bool)radioObject)
		{
			radioObject.SetActive(false);
		}
		if ((bool)_radioElement)
		{
			_radioElement.showing = false;
		}
		if ((bool)deadObject)
		{
			deadObject.SetActive(false);
		}
		if ((bool)_deadElement)
		{
			_deadElement.showing = false;
		}
	}

	private void OnLevelStarted(object sender, LevelFlowEventArgs args)
	{
		// Caches the player's stealth-kill state, and UpdateVisibility suppresses the indicator
		// while that state is active.
		Character character = player.GetComponent<Character>();
		if ((bool)character)
		{
			_stealthState = character.State<CSStealthKill>();
		}
	}

	private void UpdateIndicator()
	{
		if (mState == CharacterIndicatorState.Dead)
		{
			positions = false;
		}
		else
		{
			positions = true;
		}
		UpdateIndicatorElementsEnabled();
		UpdateIndicatorColorAndFill();
		UpdateVisibility();
	}

	private void UpdateIndicatorColorAndFill()
	{
		// Border, arrow and fill all use DangerColor except the fill in Idle. The border keeps its
		// tweened colour while the Radio tween runs, and the arrow colour is set only when a
		// border exists.
		Color fillColor = FrontendLayout.instance.GetColor(DangerColor);
		Color borderColor = fillColor;
		Color arrowColor = fillColor;
		CharacterIndicatorState currentState = mState;
		if (currentState == CharacterIndicatorState.Idle)
		{
			fillColor = FrontendLayout.instance.GetColor(IdleColor);
		}
		if (backgroundBorder != null)
		{
			if (_backgroundBorderTween == null || !_backgroundBorderTween.enabled)
			{
				backgroundBorder.color = borderColor;
			}
			_arrowSprite.color = arrowColor;
		}
		if (healthMeter != null)
		{
			healthMeter.color = fillColor;
			healthMeter.alpha = 0.6f;
			healthMeter.fillAmount = life;
		}
	}

	private void UpdateIndicatorElementsEnabled()
	{
		bool showIdling = false;
		bool showFacingArrow = false;
		bool showAlerted = false;
		bool showAlert = false;
		bool showFiring = false;
		bool showRadio = false;
		bool showDead = false;
		// Maps each state to its icons. No state turns firing on, and None leaves every icon
		// hidden.
		switch (mState)
		{
		case CharacterIndicatorState.Idle:
			showIdling = true;
			showFacingArrow = true;
			break;
		case CharacterIndicatorState.Alert:
			showFacingArrow = true;
			showAlerted = true;
			break;
		case CharacterIndicatorState.Attacking:
			showAlert = true;
			showFacingArrow = true;
			break;
		case CharacterIndicatorState.Radio:
			showRadio = true;
			break;
		case CharacterIndicatorState.Dead:
			showDead = true;
			break;
		}
		if (player != null && player.IsInCover)
		{
			showFacingArrow = false;
		}
		// Remembered for LateUpdate, which also requires the target to face sideways before
		// showing the arrow.
		_wantsToShowFacingArrow = showFacingArrow;
		SetElementShowing(idlingObject, _idlingElement, showIdling);
		SetElementShowing(facingArrowObject, _facingArrowElement, showFacingArrow);
		SetElementShowing(alertedObject, _alertedElement, showAlerted);
		SetElementShowing(alertObject, _alertElement, showAlert);
		SetElementShowing(firingObject, _firingElement, showFiring);
		SetElementShowing(radioObject, _radioElement, showRadio);
		SetElementShowing(deadObject, _deadElement, showDead);
	}

	private void SetElementShowing(GameObject obj, DMUIElement element, bool showing)
	{
		if (showing)
		{
			ShowElement(obj, element);
		}
		else
		{
			HideElement(obj, element);
		}
	}

	private void ShowElement(GameObject obj, DMUIElement element)
	{
		// Elements that have a DMUIElement are shown through the manager. Plain objects are
		// switched on directly and their tweens restarted from the beginning.
		if ((bool)element)
		{
			if (!element.showing)
			{
				DMUIManager.instance.Show(element);
			}
		}
		else if ((bool)obj && !obj.activeSelf)
		{
			obj.SetActive(true);
			UITweener[] tweeners = obj.GetComponentsInChildren<UITweener>();
			foreach (UITweener tweener in tweeners)
			{
				tweener.Play(true, true);
			}
		}
	}

	public void OverrideIdleSprite(string spriteName)
	{
		if (idlingObject != null)
		{
			UISprite sprite = idlingObject.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = spriteName;
			}
		}
	}

	private void HideElement(GameObject obj, DMUIElement element)
	{
		if ((bool)element)
		{
			if (element.showing)
			{
				DMUIManager.instance.Hide(element);
			}
		}
		else if ((bool)obj && obj.activeSelf)
		{
			obj.SetActive(false);
		}
	}

	protected override void ElementHidden()
	{
		base.ElementHidden();
		// Finishes a Dispose that had to wait for the hide transition.
		if (_disposing)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if ((bool)target)
		{
			UpdateVisibility();
			if (!showing)
			{
				return;
			}
			UpdateIndicatorElementsEnabled();
			UpdateIndicatorColorAndFill();
			if (mState == CharacterIndicatorState.Dead)
			{
				arrow.SetActive(false);
			}
			else
			{
				arrow.SetActive(true);
				Vector2 screenPoint = camera3d.camera.WorldToScreenPoint(target.position);
				Vector3 toTarget = target.position - camera3d.transform.position;
				// A point behind the camera projects mirrored, so subtracting it from the screen
				// size flips it back. For example, on a 1920×1080 screen (400, 300) becomes (1520,
				// 780).
				if (Vector3.Dot(toTarget, camera3d.transform.forward) < 0f)
				{
					screenPoint = new Vector2(Screen.width, Screen.height) - screenPoint;
				}
				Vector2 direction = screenPoint - (Vector2)screenPosition;
				arrow.transform.localPosition = direction.normalized * _arrowRadius;
				float angle = Mathf.Atan2(direction.y, direction.x);
				arrow.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * angle);
			}
			if (!orientedTransform)
			{
				return;
			}
			// The direction is updated only when the target faces clearly left or right,
			// |forward.x| > 0.6, or when none has been set. For example, forward.x of -0.8 sets
			// -1, and 0.3 keeps the previous sign.
			bool facingSideways = Mathf.Abs(target.forward.x) > 0.6f;
			if (_orientedTransformDirection == 0f || facingSideways)
			{
				_orientedTransformDirection = ((!(target.forward.x > 0f)) ? (-1) : 1);
			}
			if (facingArrowObject != null)
			{
				SetElementShowing(facingArrowObject, _facingArrowElement, _wantsToShowFacingArrow && facingSideways);
			}
			Vector3 localScale = orientedTransform.transform.localScale;
			localScale.x = Mathf.Abs(localScale.x) * _orientedTransformDirection;
			orientedTransform.transform.localScale = localScale;
		}
	}

	public void UpdateVisibility()
	{
		// Sight and viewport checks run only on this indicator's bucket frame. The same-frame
		// guard stops LateUpdate and UpdateIndicator from stepping the fade twice in one frame.
		int bucket = Time.frameCount % 10;
		bool isOwnBucket = bucket == _indicatorVisBucket;
		if (!target || !player || _visibilityUpdatedAt == Time.frameCount)
		{
			return;
		}
		if (isOwnBucket)
		{
			_visibilityUpdatedAt = Time.frameCount;
			_lastSightDistance = GetSightDistance();
			_lastViewportPosition = GetViewportPosition();
			float alpha = 0f;
			float baseAlpha;
			if (mState == CharacterIndicatorState.Alert)
			{
				baseAlpha = 1f;
			}
			else
			{
				baseAlpha = 0f;
			}
			bool stealthActive = _stealthState != null && _stealthState.IsActive();
			// Visible only when no procedural level is initialized or the player shares the
			// target's assembly, and never during a stealth kill.
			bool visibleToPlayer = (!SingletonMonoBehaviour<ProceduralLevelManager>.initialized || SingletonMonoBehaviour<ProceduralLevelManager>.instance.IsPlayerInAssemblyWith(target.gameObject)) && !stealthActive;
			if (visibleToPlayer)
			{
				// The viewport is mapped to -1..1, so any value of 1 or more means the target is
				// at or past the screen edge.
				float edgeDistance = Mathf.Max(Mathf.Abs(_lastViewportPosition.x), Mathf.Abs(_lastViewportPosition.y));
				if (mState == CharacterIndicatorState.Dead)
				{
					// Once the dead timeout passes, _updatedAt moves past _deadAt, and from then
					// on this branch leaves alpha at zero.
					if (_updatedAt <= _deadAt)
					{
						if (Time.time - _deadAt < deadTimeout)
						{
							alpha = _updateAlpha;
						}
						else
						{
							alpha = 0f;
							_updatedAt = Time.time;
						}
					}
				}
				else if (mState == CharacterIndicatorState.Radio)
				{
					alpha = 1f;
					_updatedAt = 0f;
				}
				else if (edgeDistance < viewportFadeBorder)
				{
					alpha = baseAlpha;
				}
				else if (mState == CharacterIndicatorState.Alert || mState == CharacterIndicatorState.Attacking)
				{
					alpha = 1f;
					_updatedAt = 0f;
				}
				else
				{
					if (_lastSightDistance < 1f)
					{
						alpha = 1f;
					}
					if (edgeDistance < 1f)
					{
						// This fades across the border band. For example, with a border of 0.9 and
						// an edge distance of 0.95, t is 0.5, so alpha lands halfway between
						// baseAlpha and the sight-based value.
						alpha = Mathf.Lerp(baseAlpha, alpha, (edgeDistance - viewportFadeBorder) / (1f - viewportFadeBorder));
					}
				}
				if (updatedRecently && mState != CharacterIndicatorState.Dead)
				{
					// Blends from _updateAlpha toward the computed alpha over updateTimeout. For
					// example, 0.25 s into a 1 s timeout with values 1 and 0 gives 0.75.
					float t = (Time.time - _updatedAt) / updateTimeout;
					alpha = Mathf.Lerp(_updateAlpha, alpha, t);
				}
			}
			_targetAlpha = alpha;
		}
		// Alpha closes a tenth of the remaining gap on each call, for example 0, 0.1, 0.19 toward
		// 1. It is snapped to zero below 0.001 so that Hide fires.
		float alphaStep = (_targetAlpha - _panel.alpha) / 10f;
		_panel.alpha += alphaStep;
		if (_panel.alpha <= 0.001f)
		{
			_panel.alpha = 0f;
		}
		if (_panel.alpha > 0f)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	private float GetSightDistance()
	{
		// The result is either 0 (seen) or float.MaxValue: 0 when the character's bounds report on
		// screen or the target lies inside the player's sense bounds.
		if (_viewportBounds != null && _viewportBounds.gameObject.activeInHierarchy && _viewportBounds.enabled && _viewportBounds.IsOnScreen)
		{
			return 0f;
		}
		if (player != null && _playerSenseEventBounds != null && _playerSenseEventBounds.BoundsObject != null && _playerSenseEventBounds.BoundsObject.IsIntersect(target.position))
		{
			return 0f;
		}
		return float.MaxValue;
	}

	private Vector3 GetViewportPosition()
	{
		if ((bool)camera3d)
		{
			Vector3 viewportPoint = camera3d.camera.WorldToViewportPoint(target.position);
			// Maps viewport 0..1 to -1..1 around the screen centre. For example, (0.95, 0.5)
			// becomes (0.9, 0).
			return viewportPoint * 2f - Vector3.one;
		}
		return Vector3.zero;
	}

	public void SetDebugDisplayText(StringBuilder stringBuilder)
	{
		stringBuilder.AppendFormat("State: {0}\n", State);
		stringBuilder.AppendFormat("Showing: {0}\n", showing);
		stringBuilder.AppendFormat("Hiding: {0}\n", _hiding);
	}
}
