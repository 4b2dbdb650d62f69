/*
 * Drives a timed-hit menu: a progress bar fills as outside code sets ProgressRatio, and a target
 * marker sits over the window between a start ratio and an end ratio. Display resets the ratio,
 * the hit flag and the target colour, and shows ControlGroup. SetStartEndRatios places the target,
 * and each Update copies ProgressRatio to the bar and colours the target by whether the ratio is
 * inside the window and whether IsHit has been set. Hide restores the initial colour, stops any
 * loop sound instance it holds and hides the controls. The menu adds itself to
 * InteractableMenu.MenuDict when it wakes and removes itself when destroyed.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/Hand To Hand Progress")]
public class HandToHandProgress : InteractableMenu
{
	public GameObject ControlGroup;

	public UISlider ProgressBar;

	public GameObject TargetGroup;

	public UISprite TargetSprite;

	public Color TargetInitialColor = Color.grey;

	public Color TargetActiveColor = Color.yellow;

	public Color TargetHitColor = Color.red;

	public Color TargetMissColor = Color.grey;

	public AudioSet ActiveLoopSound;

	public AudioSet HitSound;

	public AudioSet MissSound;

	public float SoundVolume = 1f;

	private float mStartRatio;

	private float mEndRatio;

	private AudioSetInstance mLoopAudioSetInstance;

	private AudioSetInstance mFinalAudioSetInstance;

	public float ProgressRatio
	{
		get;
		set;
	}

	public bool IsHit
	{
		get;
		set;
	}

	public override void Display()
	{
		this.ProgressRatio = 0f;
		this.IsHit = false;
		if (this.ProgressBar != null)
		{
			this.ProgressBar.sliderValue = this.ProgressRatio;
		}
		if (this.TargetSprite != null)
		{
			this.TargetSprite.color = this.TargetInitialColor;
		}
		this.SetActive(true);
		this.mFinalAudioSetInstance = null;
		base.Display();
	}

	/// <summary>
	/// Update compares ProgressRatio against these two ratios. The target is centred at their
	/// midpoint in the bar's local space: with bar x 0, width 200, start 0.4 and end 0.6, it moves
	/// to x = 0 + 200 * 1.0 / 2 = 100.
	/// </summary>
	public void SetStartEndRatios(float startRatio, float endRatio)
	{
		this.mStartRatio = startRatio;
		this.mEndRatio = endRatio;
		// Without a bar, width 1 and x 0 leave the target at the raw midpoint ratio.
		float barX = 0f;
		float barWidth = 1f;
		if (this.ProgressBar != null)
		{
			barWidth = this.ProgressBar.fullSize.x;
			barX = this.ProgressBar.transform.localPosition.x;
		}
		if (this.TargetGroup != null)
		{
			Vector3 localPosition = this.TargetGroup.transform.localPosition;
			localPosition.x = barX + barWidth * (startRatio + endRatio) / 2f;
			this.TargetGroup.transform.localPosition = localPosition;
		}
	}

	public override void Hide()
	{
		base.Hide();
		if (this.TargetSprite != null)
		{
			this.TargetSprite.color = this.TargetInitialColor;
		}
		// Stops a loop sound that is still playing if the menu is hidden before a hit.
		if (this.ActiveLoopSound != null && this.mLoopAudioSetInstance != null)
		{
			this.ActiveLoopSound.Stop(this.mLoopAudioSetInstance);
		}
		this.SetActive(false);
	}

	public override void OnAwoken()
	{
		base.OnAwoken();
		InteractableMenu.MenuDict.Add<HandToHandProgress>(this);
		DMDebug.ValidateObject(this.ControlGroup, "HandToHandProgress: Missing ControlGroup.", new object[0]);
		DMDebug.ValidateObject(this.ProgressBar, "HandToHandProgress: Missing progress bar.", new object[0]);
		DMDebug.ValidateObject(this.TargetGroup, "HandToHandProgress: Missing target group.", new object[0]);
		DMDebug.ValidateObject(this.TargetSprite, "HandToHandProgress: Missing target sprite.", new object[0]);
	}

	public override void OnStarted()
	{
		base.OnStarted();
		// The controls start hidden until Display is called.
		this.SetActive(false);
	}

	public override void OnDestroyed()
	{
		InteractableMenu.MenuDict.Remove(this);
		base.OnDestroyed();
	}

	public void Update()
	{
		// Nothing updates while the menu is hidden or has no bar, so the target keeps its last
		// colour.
		if (this.IsDisplayed && this.ProgressBar != null)
		{
			this.ProgressBar.sliderValue = this.ProgressRatio;
			if (this.TargetSprite != null)
			{
				// After a hit, the loop sound stops and the target shows the hit colour if
				// ProgressRatio is inside the window, otherwise the miss colour.
				if (this.IsHit)
				{
					if (this.ActiveLoopSound != null && this.mLoopAudioSetInstance != null)
					{
						this.ActiveLoopSound.Stop(this.mLoopAudioSetInstance);
						this.mLoopAudioSetInstance = null;
					}
					if (this.ProgressRatio >= this.mStartRatio && this.ProgressRatio <= this.mEndRatio)
					{
						this.TargetSprite.color = this.TargetHitColor;
					}
					else
					{
						this.TargetSprite.color = this.TargetMissColor;
					}
				}
				else if (this.ProgressRatio >= this.mStartRatio && this.ProgressRatio <= this.mEndRatio)
				{
					this.TargetSprite.color = this.TargetActiveColor;
				}
				else
				{
					this.TargetSprite.color = this.TargetInitialColor;
				}
			}
		}
	}

	private void SetActive(bool active)
	{
		if (this.ControlGroup != null)
		{
			this.ControlGroup.SetActive(active);
		}
	}

	private Color GetSliderColor(UISlider slider)
	{
		if (slider != null && slider.foreground != null)
		{
			UISlicedSprite component = slider.foreground.GetComponent<UISlicedSprite>();
			if (component != null)
			{
				return component.color;
			}
		}
		return Color.white;
	}

	private void SetSliderColor(UISlider slider, Color color)
	{
		if (slider != null && slider.foreground != null)
		{
			UISlicedSprite component = slider.foreground.GetComponent<UISlicedSprite>();
			if (component != null)
			{
				component.color = color;
			}
		}
	}
}
