/*
 * Drives the player's health HUD each frame from the Health component on the object tagged
 * "Player". It toggles the low-health label and plays or stops the death and low-health sounds,
 * remembering a death across frames so that the death sound starts only once. When all three
 * sliders are assigned, it shows a layered bar: a trailing hit bar that drains after a delay, a
 * heal bar that jumps up at once, and a current bar that climbs to meet it. When only the current
 * slider is assigned, it builds one fill sprite per health bar on first use and fills them from
 * the count of full bars plus the fractional remainder.
 */
using UnityEngine;

public class HealthIndicator : MonoBehaviour
{
    private const float lowHealthSoundDuration = 5f;
    public UISlider currentHealthSlider;
    
    public UISlider hitSlider;
    public UISlider healthUpSlider;
    
    public float hitDelayTime = 0.5f;
    public float hitDecaySpeed = 1f;
    public float healthUpSpeed = 1.5f;
    public float healthUpDelayTime;
    
    public UnityEngine.GameObject lowHealthLabel;
    public AmmoAnimation[] lowHealthAnims;
    public UITweener[] healthFullAnim;
    public UnityEngine.GameObject alarmIcon;

    [Range(0.0f, 1.0f)]
    public float lowHealthPercent = 0.4f;

    private float mHitValue;
    private float mHitAt;
    private float mHealAt;

    private UITweener[] _alarmTweens;
    private bool _dead = false;
    
    public GameObject healthBarPrefab;

    private bool mInitialized = false;
    private UIFilledSprite[] mHealthBarFills = null;

    private Health mPlayerHealth;

    public Health PlayerHealth
    {
        get
        {
            if (mPlayerHealth == null)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                if (playerGO != null)
                {
                    mPlayerHealth = playerGO.GetComponent<Health>();
                }
            }
            return mPlayerHealth;
        }
    }

    void Awake()
    {
        if(alarmIcon)
        {
            // The alarm tweens are gathered once here; without an alarmIcon, _alarmTweens stays
            // null.
            _alarmTweens = alarmIcon.GetComponentsInChildren<UITweener>();
        }
    }

    void Start ()
    {
        // The label and the low-health animations are reset only when a label is assigned.
        if (lowHealthLabel != null)
        {
            lowHealthLabel.SetActive(false);
            if (lowHealthAnims != null)
            {
                SetLowHealthAnimations(lowHealthAnims, false);
            }
        }
	}

    void Update()
    {
        if (PlayerHealth != null)
        {
            // The death test is an exact comparison with zero, and lowHealth is also true while
            // dead, so the label stays visible at zero health.
            bool dead = PlayerHealth.CurrentHealthPercent == 0.0f;
            bool lowHealth = PlayerHealth.CurrentHealthPercent <= lowHealthPercent;

            if(lowHealthLabel != null && lowHealthLabel.activeSelf != lowHealth)
            {
                lowHealthLabel.SetActive(lowHealth);
            }

            // _dead carries over between frames; clearing it once health returns lets the next
            // death play its sound again.
            if(!dead && _dead)
            {
                _dead = false; // ding, prepare for 2nd round
            }
            else if(dead)
            {
                bool firstDeathFrame = !_dead;
                _dead = true;
                if(!firstDeathFrame)
                {
                    // sound already started for this death
                }
                else if((LevelFlow.Instance.Mode == LevelFlowModes.Level)
                    && (LevelFlow.Instance.State == LevelFlowStates.Complete))
                {
                    // if you finished the level, play level-complete themed sound instead of player death
                    DMUIManager.instance.Play(HudController.Instance.AudioSets.TimerFinishedSound);                    
                }
                else
                {
                    // otherwise, play player death sound
                    DMUIManager.instance.Play(HudController.Instance.AudioSets.PlayerDeathSound);
                }
                // The low-health sound is stopped on every dead frame, not only the first.
                DMUIManager.instance.Stop(HudController.Instance.AudioSets.HealthLowSound);
            }
            else if (lowHealth) // low health
            {
                // The low-health sound keeps playing only while damage was taken within the last
                // lowHealthSoundDuration (5) seconds; for example, at 30% health with the last hit
                // 6 s ago, it is stopped.
                if(Time.time - PlayerHealth.LastDamageTime < lowHealthSoundDuration)
                {
                    DMUIManager.instance.Play(HudController.Instance.AudioSets.HealthLowSound);
                }
                else
                {
                    // don't play low health sound, they're not taking damage
                    DMUIManager.instance.Stop(HudController.Instance.AudioSets.HealthLowSound);
                }
            }
            else // not dead or low health
            {
                DMUIManager.instance.Stop(HudController.Instance.AudioSets.HealthLowSound);
            }

            if (currentHealthSlider != null && hitSlider != null && healthUpSlider != null)
            {
                float totalHealthPercentage = mPlayerHealth.CurrentHealthPercent;

                // mHitValue trails behind health. When health is at or above it, it snaps to
                // health and the alarm stops. The first frame below it records mHitAt and starts
                // the alarm; later frames drain it at hitDecaySpeed per second once hitDelayTime
                // has passed. For example, a drop from 0.8 to 0.6 with a delay of 0.5 and speed 1
                // holds the hit bar at 0.8 for 0.5 s, then empties the gap over 0.2 s.
                if (totalHealthPercentage >= mHitValue)
                {
                    mHitValue = totalHealthPercentage;
                    mHitAt = 0;
                    DMUIManager.SetTweensActive(_alarmTweens, false, true);
                }
                else if (mHitAt > 0)
                {
                    if ((Time.time - mHitAt) > hitDelayTime)
                    {
                        mHitValue -= Time.deltaTime * hitDecaySpeed;
                    }
                }
                else
                {
                    mHitAt = Time.time;
                    mHealAt = 0;
                    DMUIManager.SetTweensActive(_alarmTweens, true, true);
                }

                // A heal moves the heal bar straight to the new health and restarts the delay
                // before the current bar starts to climb.
                if (mPlayerHealth.GainedHealth)
                {
                    healthUpSlider.sliderValue = mPlayerHealth.CurrentHealthPercent;
                    mHealAt = Time.time;
                }

                // The current bar rises at healthUpSpeed per second after healthUpDelayTime, and
                // snaps to the heal bar once it reaches total health; in every other case both
                // bars are set equal to total health.
                if (healthUpSlider.sliderValue > currentHealthSlider.sliderValue)
                {
                    if ((Time.time - mHealAt) > healthUpDelayTime)
                    {
                        currentHealthSlider.sliderValue += Time.deltaTime * healthUpSpeed;

                        if (currentHealthSlider.sliderValue >= totalHealthPercentage)
                        {
                            currentHealthSlider.sliderValue = healthUpSlider.sliderValue;
                            mHealAt = 0;
                        }
                    }
                }
                else
                {
                    currentHealthSlider.sliderValue = totalHealthPercentage;
                    healthUpSlider.sliderValue = totalHealthPercentage;
                }

                hitSlider.sliderValue = mHitValue;
            }
            else if (currentHealthSlider != null)
            {
                if (!mInitialized)
                {
                    // With 4 bars, each gets 323/4 = 80.75 units of space and a drawn width of
                    // 70.75, and bar i sits at x = i*80.75 - 393, so the row starts at -393 and
                    // steps to the right.
                    int healthBars = PlayerHealth.HealthBars;
                    if (healthBars > 0)
                    {
                        mInitialized = true;
                        mHealthBarFills = new UIFilledSprite[healthBars]; 
                        
                        // hardcoded layout values
                        float padY = -32f;
                        float rightPadX = 60f;
                        float healthBarWidth = 323f;
                        float singleBarPadX = 10f;

                        // draw those boxes innit
                        float singleBarSpaceX = healthBarWidth / healthBars; // we want it to be proportional
                        float singleBarActualWidth = singleBarSpaceX - singleBarPadX;
                        for (int i = 0; i < healthBars; ++i)
                        {
                            GameObject singleHealthBar = Instantiate(healthBarPrefab) as GameObject;
                            DMGameObject.AddChild(transform, singleHealthBar);
                            singleHealthBar.transform.localPosition = new Vector3(i * singleBarSpaceX - healthBarWidth - singleBarPadX - rightPadX, padY, 0.0f);
                            UIWidget[] widgets = singleHealthBar.GetComponentsInChildren<UIWidget>();
                            foreach(UIWidget widget in widgets)
                            {
                                widget.transform.localScale = new Vector3(singleBarActualWidth, widget.transform.localScale.y, 1.0f);
                            }
                            mHealthBarFills[i] = singleHealthBar.GetComponentInChildren<UIFilledSprite>();
                            mHealthBarFills[i].fillAmount = 1.0f;
                        }
                    }
                    else
                    {
                        // With zero bars, the whole indicator object is disabled and mInitialized
                        // stays false.
                        gameObject.SetActive(false);
                        return;
                    }
                }
                
                if (mInitialized)
                {
                    int healthBars = PlayerHealth.HealthBars;
                    int fullBars = mPlayerHealth.CurrentFullHealthBars;
                    float fractionalBarPercent = mPlayerHealth.CurrentHealthBarPercent;

                    for (int i = 0; i < healthBars; ++i )
                    {
                        // Bars below fullBars are full, the bar at index fullBars gets the
                        // fraction, and the rest are empty; for example, 3 full bars of 5 with
                        // 0.25 give 1, 1, 1, 0.25, 0.
                        mHealthBarFills[i].fillAmount = (i < fullBars) ? 1.0f : (i == fullBars) ? fractionalBarPercent : 0f;
                    }
                }
            }

            // The full-health tweens are started on every frame that FullHealthWhenSearched holds;
            // nothing in this method stops them.
            if(mPlayerHealth.FullHealthWhenSearched)
            {
                DMUIManager.SetTweensActive(healthFullAnim, true, true);
            }
        }
    }

    /// <summary>
    /// Sets Active on each animation; Start calls this only with false.
    /// </summary>
    private void SetLowHealthAnimations(AmmoAnimation[] animations, bool state)
    {
        foreach (AmmoAnimation anim in animations)
        {
            anim.Active = state;
        }
    }
}
