/*
 * Shows one context-sensitive interaction prompt at a time, picking among competing requests by
 * per-type priority and by frame. ShowPrompt turns on the matching PromptElement and turns off the
 * rest. It also sets that element's controller button and touch gesture, re-anchors the prompt to
 * a screen corner chosen by gesture, and drives the timer and window meters. When the type changes
 * or the prompt is newly shown, and actionIcon is assigned, the gesture icon's sprite is hidden
 * and revealed after buttonDelay seconds, unless the element shows it immediately. HidePrompt
 * resets the type to None, whose priority 0 lets any later request through.
 */
using UnityEngine;
using System;

public class InteractPrompt : DMUIElement
{
	/// <summary>
	/// Found lazily among the children, and searched for again on every access while it is still
	/// null.
	/// </summary>
	public PS3Button ps3Button
	{
		get
		{
			if(_ps3Button == null)
			{
				_ps3Button = GetComponentInChildren<PS3Button>();
			}
			return _ps3Button;
		}
	}
	public MobileGestureIcon mobileGesture
	{
		get
		{
			if(_mobileGesture == null)
			{
				_mobileGesture = GetComponentInChildren<MobileGestureIcon>();
			}
			return _mobileGesture;
		}
	}

	public PromptElement[] elements;

	public UISprite border;
	public UIFilledSprite timerMeter;
	public UIFilledSprite windowMeter;

	public GameObject actionIcon;
	public float buttonDelay = 2;
	public float buttonFadeInDuration = 0.25f;

	public enum PromptType
	{
		None,
		Search,
		Cover,
		Melee,
		Grenade,
		Door,
		Locked,
		Ladder,
		LadderDown,
		Sabotage,
		Safe,
		Health,
	}

	public PromptType promptType { get; protected set; }

	protected override void Awake ()
	{
		base.Awake();

		HideAction();

		// Only the size of the Scale child's x offset is kept; ShowPrompt reapplies it with a sign
		// chosen by gesture.
		_scaleTransform = GetChild("Scale").transform;
		_offsetXMagnitude = Mathf.Abs(_scaleTransform.localPosition.x);
	}

	private Transform _scaleTransform;
	private float _offsetXMagnitude;
	private PS3Button _ps3Button;
	private MobileGestureIcon _mobileGesture;
	private int _lastShownFrame = 0;
	private int _lastHiddenFrame = 0;

	/// <summary>
	/// Indexed by the PromptType ordinal, so it needs one entry per enum value, in declaration
	/// order; Melee outranks every other type and None ranks lowest.
	/// </summary>
	private int[] TypePriority = new int[] 
	{
		0,
		5,
		5,
		10,
		5,
		5,
		5,
		5,
		5,
		5,
		5,
		5,
	};

	public void ShowPrompt(Transform target, PromptType newType)
	{
		ShowPrompt(target, newType, 0, 0, 0);
	}

	public void ShowPrompt(Transform target, PromptType newType, float time, float windowLower, float windowUpper)
	{
		// Example: with Melee showing (10), a Search request (5) gives -5 and is dropped until the
		// prompt is hidden.
		int priorityDiff = TypePriority[(int)newType] - TypePriority[(int)promptType];

		// Lower priority events, get cancelled
		if(priorityDiff < 0)
		{
			return;
		}

		// Equal priority events, get last shown
		if(priorityDiff == 0)
		{
			// Among equal-priority requests in one frame only the first is taken; a
			// higher-priority request in the same frame still replaces it.
			if(Time.frameCount <= _lastShownFrame)
			{
				return;
			}
		}

		_lastShownFrame = Time.frameCount;

		bool showRequired = !showing;
		if(showRequired)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Show(this);
		}

		bool promptTypeChanged = !(promptType == newType);
		promptType = newType;

		PromptElement currentElement = null;

		foreach(PromptElement element in elements)
		{
			bool newElement = (element.promptType == promptType);
			
			if(newElement)
			{
				currentElement = element;
			}

			// Elements are toggled only on a type change, so repeated calls for the same type just
			// refresh the meters.
			if(promptTypeChanged)
			{
				if(newElement)
				{
					element.element.SetActive(true);
					SetupButton(element.button);
					SetupGesture(element.gesture);
					
					float gestureScale = 1;

					switch(element.gesture)
					{
						case InputMobileGestures.Tap:
						case InputMobileGestures.DoubleTap:
							// With a stored offset size of 40, taps place Scale at x -40 on the
							// bottom-right anchor; other gestures place it at +40 on the
							// bottom-left.
							gestureScale = -1;
							anchorSide = DMUIElementAnchorSide.BottomRight;
							break;
						default:
							anchorSide = DMUIElementAnchorSide.BottomLeft;
							break;
					}

					transform.parent = SingletonMonoBehaviour<DMUIManager>.instance.GetAnchor(gameObject.layer, anchorSide, ignorePlatformBorders).transform;
					transform.localPosition = Vector3.zero;

					_scaleTransform.localPosition = new Vector3(_offsetXMagnitude * gestureScale, _scaleTransform.localPosition.y, _scaleTransform.localPosition.z);
				}
				else
				{
					element.element.SetActive(false);
				}
			}
		}

		bool animateElement = false;

		if(promptTypeChanged || animateElement || showRequired)
		{
			if(actionIcon != null)
			{
				// Cancels a reveal still pending from an earlier prompt so it cannot show this
				// prompt's icon early.
				CancelInvoke("ShowAction");

				if(currentElement.showActionImmediately)
				{
					ShowAction();
				}
				else
				{
					HideAction();
					if( (ps3Button != null && ps3Button.button != InputPS3Buttons.None) ||
						(mobileGesture != null && mobileGesture.gesture != InputMobileGestures.None))
					{
						// The delayed reveal runs only if a controller button or a touch gesture
						// is set.
						Invoke("ShowAction", buttonDelay);
					}
				}
			}
		}

		// time is used directly as the timer fill amount; a value of zero or less empties both
		// meters.
		if(time > 0)
		{
			SetTimer(time);
			SetWindow(windowLower, windowUpper);
		}
		else
		{
			SetTimer(0);
			windowMeter.fillAmount = 0;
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

	public void HidePrompt()
	{
		// A hide in a frame that already showed or hid the prompt is ignored, so a show and a hide
		// in the same frame leave the prompt showing.
		if(Time.frameCount <= _lastShownFrame || Time.frameCount <= _lastHiddenFrame)
		{
			return;
		}

		promptType = PromptType.None;

		_lastHiddenFrame = Time.frameCount;

		if(SingletonMonoBehaviour<DMUIManager>.instance != null)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.Hide(this);
		}
	}

	/// <summary>
	/// ShowAction and HideAction toggle the touch gesture icon's sprite; Invoke calls ShowAction by
	/// name, so renaming it breaks the delayed reveal.
	/// </summary>
	private void ShowAction()
	{
		mobileGesture.sprite.enabled = true;
	}

	private void HideAction()
	{
		mobileGesture.sprite.enabled = false;
	}

	public void SetTimer(float value)
	{
		if(timerMeter)
		{
			timerMeter.fillAmount = value;
		}
	}

	public void SetWindow(float windowLower, float windowUpper)
	{
		if(windowMeter)
		{
			// Example: a window from 0.25 to 0.5 rotates the meter by -90 degrees and fills 0.25,
			// giving a quarter arc that starts a quarter turn in.
			windowMeter.transform.localRotation = Quaternion.Euler(0,0,-360 * windowLower);
			windowMeter.fillAmount = windowUpper - windowLower;
		}
	}

	[Serializable]
	public class PromptElement
	{
		public PromptType promptType;
		public GameObject element;
		public bool showActionImmediately;
		
		public InputPS3Buttons button;
		public InputMobileGestures gesture;

		private UISprite _sprite;
		/// <summary>
		/// Caches the first UISprite under element, and searches again while none has been found.
		/// </summary>
		public UISprite sprite
		{
			get
			{
				if(_sprite == null)
				{
					_sprite = element.GetComponentInChildren<UISprite>();
				}
				return _sprite;
			}
		}
	}
}
