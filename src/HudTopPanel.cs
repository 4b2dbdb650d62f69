/*
 * Drives the top HUD bar: the running score, pausing, weapon selection and reload buttons, the
 * debug menu and a one-time "rival beaten" popup. Button handlers forward to HudController or open
 * panels through DMUIManager. Start registers for level start, where dependent panels are
 * preloaded and the rival check is armed. OnEnable and OnDisable track level end, which stops
 * score updates. Each frame UpdateScore feeds the tabulating label, and a rival-beaten crossing
 * triggers a popup built from coroutines and a delayed Invoke.
 */
using System.Collections;
using UnityEngine;

public class HudTopPanel : DMUIPanel
{
	private const string HudTopPanelPath = "Mission/HUD/HUDTopPanel";

	public GameObject chargesIndicator;
	public GameObject weaponIndicator;

	public TabulatingLabel scoreLabel;
	public UISprite scoreFlashBg;
	public UITexture scoreSlideFlash;
	public AudioSet RivalBeatenSound;

	protected TouchInput _touchInput;
	protected float _weaponPressedAt;

	public static readonly string WeaponPanelPath = "Mission/HUD/WeaponSelectorPanel";
	public float weaponSwitchHoldTime = 0.5f;
	/// <summary>
	/// Last total pushed to the score label; the label is only retargeted when the total differs
	/// from this.
	/// </summary>
	protected int cachedScore;

	private readonly string PauseDialogPath = "Mission/HUD/PauseDialog";
	private readonly string RivalPopupPath = "Mission/HUD/RivalPopup";
	private PlayerController _player;
	private Character _character;
	private Inventory _inventory;

	/// <summary>
	/// Rival score captured at level start, when CheckRivalScore is armed.
	/// </summary>
	private int RivalScore;
	/// <summary>
	/// True only while the player is still below the rival. Once set, it is cleared the first time
	/// the score passes the rival, so the popup shows at most once per arming.
	/// </summary>
	private bool CheckRivalScore = false;
	/// <summary>
	/// Set by the level-end event and cleared at level start; while true, UpdateScore is skipped.
	/// </summary>
	private bool LevelEnded = false;

    private string GetPauseControlsDialogPath()
    {
        if (Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
        {
            return "Mission/HUD/PauseControlsDialogMobile";
        }

        return "Mission/HUD/PauseControlsDialog";
    }

	/// <summary>
	/// Searches for the "Player" tag on each access until a PlayerController is found, then keeps
	/// returning the cached one.
	/// </summary>
	public PlayerController player
	{
		get
		{
			if (_player == null)
			{
				var playerObject = GameObject.FindGameObjectWithTag("Player");
				if (playerObject != null)
				{
					this._player = playerObject.GetComponent<PlayerController>();
				}
			}
			return _player;
		}
	}

	/// <summary>
	/// Only cached once the player exists; until then each access returns null.
	/// </summary>
	public Character character
	{
		get
		{
			if(_character == null && player != null)
			{
				this._character = player.GetComponent<Character>();
			}
			return _character;
		}
	}

	public Inventory inventory
	{
		get
		{
			if(_inventory == null && player != null)
			{
				this._inventory = player.GetComponent<Inventory>();
			}
			return _inventory;
		}
	}

	/// <summary>
	/// Looks the panel up only when the UI manager is initialized and this panel's reference is
	/// already set up. Otherwise it returns null.
	/// </summary>
	public static HudTopPanel FindInstance()
	{
		if (DMUIManager.initialized && DMUIManager.instance.IsReferenceInitialized(HudTopPanelPath))
		{
			return DMUIManager.instance.GetPanel(HudTopPanelPath) as HudTopPanel;
		}

		return null;
	}

	void OnWeaponSwitchPressed(GameObject button)
    {
        HudController.Instance.OnWeaponSwitchPressed(-1);
    }

    void OnReloadPressed(GameObject button)
    {
        HudController.Instance.OnReloadPressed();
    }

    /// <summary>
    /// Triggers a reload before opening the weapon selector panel.
    /// </summary>
    void OnWeaponPressed(GameObject button)
    {
        Reload();

        // Enter weapon selection mode
        ShowWeaponSelector();
    }

    void OnWeaponReleased(GameObject button)
    {
    }

	void ShowWeaponSelector()
	{
		DMUIManager.instance.ShowPanel(WeaponPanelPath);
	}

	/// <summary>
	/// The direction's enum value is used as the weapon slot index. The selector is opened only if
	/// that slot holds an equipped weapon, and it is told to select that slot and hide.
	/// </summary>
	void ShowWeaponSelector(DirectionPad.ButtonDirection direction)
	{
        var playerInventory = GameStateManager.playerInventoryModel;
        var equippedWeapon = playerInventory.GetEquippedInSlot(InventorySlot.Weapon, (int)direction);
        if(equippedWeapon != null)
        {
            var selector = DMUIManager.instance.ShowPanel(WeaponPanelPath) as WeaponSelectorPanel;
            selector.SelectWeaponAndHide(direction);
        }
	}

    bool CanSwitchWeapon
    {
        get { return player != null && player.CanSwitchWeapon; }
    }

    void OnWeaponUpPressed(GameObject button)
    {
        if (CanSwitchWeapon)
        {
            ShowWeaponSelector(DirectionPad.ButtonDirection.Up);
        }
    }

    void OnWeaponRightPressed(GameObject button)
    {
        if (CanSwitchWeapon)
        {
            ShowWeaponSelector(DirectionPad.ButtonDirection.Right);
        }
    }

    void OnWeaponDownPressed(GameObject button)
    {
        if (CanSwitchWeapon)
        {
            ShowWeaponSelector(DirectionPad.ButtonDirection.Down);
        }
    }

    void OnWeaponLeftPressed(GameObject button)
    {
        if (CanSwitchWeapon)
        {
            ShowWeaponSelector(DirectionPad.ButtonDirection.Left);
        }
    }

    void Reload()
    {
        OnReloadPressed(null);
    }

	/// <summary>
	/// Being paused means the pause dialog is showing.
	/// </summary>
	bool IsPaused()
    {
        return DMUIManager.instance.IsShowing(PauseDialogPath);
    }

	/// <summary>
	/// Pausing is refused once the current level is complete or while a level cutscene is active.
	/// </summary>
	private bool CanPause()
    {
		if(LevelFlow.Instance != null && LevelFlow.Instance.IsCurrentLevelComplete)
		{
			return false;
		}

		if (LevelCutscene.ActiveCutscene != null)
		{
			return false;
		}

        return true;
    }

    void OnPausePressed(GameObject button)
    {
        TogglePause();
    }

    // The pause dialog's controls button: its platform's controls dialog over it.
    void OnPauseControlsPressed(GameObject button)
    {
        DMUIManager.instance.PushPanel(GetPauseControlsDialogPath());
    }

	public void Pause()
    {
		// Check current state first
		if(IsPaused() || !CanPause())
		{
			return;
		}

		System.GC.Collect();
		DMUIManager.instance.ShowPanel(PauseDialogPath);
    }

    public void TogglePause()
    {
        if(IsPaused())
        {
            DMUIManager.instance.HidePanel(PauseDialogPath);

            System.GC.Collect();
        }
        else
		{
			// Will validate if pausable
			if(CanPause())
			{
				System.GC.Collect();
				DMUIManager.instance.ShowPanel(PauseDialogPath);
			}
        }
    }

    public void RefreshLabels()
    {
    }

    // Called after the panel's Show has completed.
    public override void OnPanelShown(bool reset)
    {
        base.OnPanelShown(reset);

        chargesIndicator.SetActive(false);
        weaponIndicator.SetActive(true);
        // The "Debug" child is visible only when the debug menu feature is enabled.
        SetChildVisible("Debug", Configuration.IsEnabled(Configuration.Features.DebugMenu));

		// Sets the label from campaign plus level score when the panel is shown; later changes go
		// through UpdateScore and targetValue instead.
		int score = GameStateManager.scoreModel.CurrentCampaignScore + GameStateManager.scoreModel.CurrentLevelScore;
		scoreLabel.SetValue(score);
    }

    /// <summary>
    /// Real-time stamp of the last accepted debug button press, used as a 1 second debounce.
    /// </summary>
    float LastDebugMenuTime = 0;
    void OnDebugMenuPressed(GameObject button)
    {
        // The press toggles the debug popup: an open popup is hidden, otherwise the debug menu is
        // shown. Presses within 1 s of the last accepted one are ignored.
        if (Configuration.IsEnabled(Configuration.Features.DebugMenu) && Time.realtimeSinceStartup - LastDebugMenuTime > 1) // This was causing multiple debug menus to spawn on misfires ATM 
        {
            if(DMUIManager.instance.currentPopup != null)
            {
                DMUIManager.instance.HidePopup();
            }
            else
            {
                System.GC.Collect();
                DMUIManager.instance.ShowPopup("Debug/DebugMenu");
            }

            LastDebugMenuTime = Time.realtimeSinceStartup;
        }
    }

    void OnEnable()
    {
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.LevelEndEvent += OnLevelEnd;
    }

    void OnDisable()
    {
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.LevelEndEvent -= OnLevelEnd;
    }

    protected override void Start()
    {
        base.Start();
        _touchInput = TouchInput.Instance;
        // Registered once on Start; OnDestroy deregisters it.
        LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStart);
    }

    void OnLevelStart(object sender, LevelFlowEventArgs args)
    {
        // Preloads the pause, controls and weapon selector panels at level start.
        DMUIManager.instance.InitReference(PauseDialogPath);
        DMUIManager.instance.InitReference(GetPauseControlsDialogPath());
        DMUIManager.instance.InitReference(WeaponPanelPath);

        var ScoreModel = GameStateManager.scoreModel;
        // The rival check is armed only when a rival exists, the rival's corpse is not in the next
        // level, and the campaign score is still below the rival's. The popup prefab is preloaded
        // in the same case.
        if (ScoreModel != null && ScoreModel.HasRival
            && !ScoreModel.RivalCorpseInNextLevel())
        {
            var Score = ScoreModel.CurrentCampaignScore;
            if (Score < ScoreModel.Rival.score)
            {
                DMUIManager.instance.InitReference(RivalPopupPath);
                CheckRivalScore = true;
                RivalScore = ScoreModel.Rival.score;
            }
        }
        LevelEnded = false;
    }

    void OnLevelEnd(object sender, LevelFlowEventArgs e)
    {
        LevelEnded = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops any pending ShowScorePopups call scheduled by ShowRivalPopup.
        CancelInvoke();

        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
        }

        this._player = null;

        this._character = null;

        this._inventory = null;

        this._touchInput = null;
    }

    protected override void Update()
    {
        base.Update();

        if (!LevelEnded)
        {
            UpdateScore();
        }

        // A local that is false, so each frame hides the charges indicator and shows the weapon
        // indicator.
        bool useRadiation = false;

        chargesIndicator.SetActive(useRadiation);
        weaponIndicator.SetActive(!useRadiation);

        if(Configuration.IsEnabled(Configuration.Features.DebugMenu))
        {
        }
    }

    protected void UpdateScore()
    {
        if (GameStateManager.scoreModel != null)
        {
            int score = GameStateManager.scoreModel.CurrentCampaignScore + GameStateManager.scoreModel.CurrentLevelScore;
            if (cachedScore != score)
            {
                this.cachedScore = score;
                this.scoreLabel.targetValue = score;
                // The comparison is strict. With a rival at 5000, a total of 5000 does not trigger
                // the popup, but 5001 does.
                if (CheckRivalScore)
                {
                    if (score > RivalScore)
                    {
                        CheckRivalScore = false;
                        ShowRivalPopup();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pause shows the pause dialog when the application is suspended or loses focus. It returns
    /// early if the dialog is already up or pausing is not allowed.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (paused)
            this.Pause();
    }

    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
            this.Pause();
    }

    /// <summary>
    /// Score popups are hidden for the rival banner's whole life. The banner shows its score layout
    /// first, and after 0.75 s the coroutine swaps to the callout layout while the top bar flashes.
    /// ShowScorePopups returns 0.5 s after the banner's duration. Both labels get the same text so
    /// either layout reads correctly.
    /// </summary>
    private void ShowRivalPopup()
    {
        HideScorePopups();
        var ShownBanner = DMUIManager.instance.Show(RivalPopupPath);   // Show base
        var duration = (ShownBanner as TimedElement).duration;  // Should really cast to TimedElementPanel

        ShownBanner.SetChildVisible("Layout Base", true);  // Count (score) branch
        ShownBanner.SetChildVisible("Layout Complete", false);    // Rank  (callout) branch
        var displayName = (GameStateManager.scoreModel != null && GameStateManager.scoreModel.HasRival) ? GameStateManager.scoreModel.Rival.displayName : string.Empty;
        var str = DMUIElement.GetUpperString("RIVAL_NOTIFICATION_BEAT_RIVAL_IN_GAME") + "\n" + displayName;
        ShownBanner.SetLabel("Label", str); // Count (base)
        ShownBanner.SetLabel("C Label", str);    // Rank  (callout)

        const float flashDelay = 0.75f;

        StartCoroutine(CR_FlashRivalPopup(ShownBanner, flashDelay));            // Rank  (callout)
        StartCoroutine(CR_FlashScore(scoreFlashBg, duration, flashDelay));      // Score (top bar)
        // Clears any earlier pending Invoke so only this ShowScorePopups call is scheduled.
        CancelInvoke();
        Invoke("ShowScorePopups", duration + 0.5f);
    }

    private void HideScorePopups()
    {
        ScorePopupManager.Hide();
    }

    private void ShowScorePopups()
    {
        ScorePopupManager.Show();
    }

    private void BumpScorePopupsDown()
    {
        ScorePopupManager.BumpDown();
    }

    private void ResetScorePopupsUp()
    {
        ScorePopupManager.BumpUp();
    }

    /// <summary>
    /// Timeline from the call: wait delay, tint from white to the sprite's own color over 0.3 s,
    /// hold for duration minus delay, then fade alpha to 0 over 0.2 s. With a 3 s duration and 0.75
    /// s delay, the fade runs from 3.3 s to 3.5 s, the moment ShowScorePopups is invoked.
    /// </summary>
    private IEnumerator CR_FlashScore(UISprite sprite, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);

        sprite.gameObject.SetActive(true);
        sprite.alpha = 1f;
        var to = sprite.color;
        var from = Color.white;
        var t = 0f;
        while (t < 0.3f)
        {
            sprite.color = Color.Lerp(from, to, t/0.3f);
            t += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact end values, since the loop stops on the last frame's t, which can
        // fall short of 0.3.
        sprite.color = to;

        yield return new WaitForSeconds(duration - delay);

        // Fade out
        t = 0f;
        while (t < 0.2f)
        {
            sprite.alpha = Mathf.Lerp(1f, 0f, t/0.2f);
            t += Time.deltaTime;
            yield return null;
        }
        sprite.alpha = 0f;
    }

    private IEnumerator CR_FlashRivalPopup(DMUIElement banner, float delay)
    {
        // Wait for counted score to catch up
        yield return new WaitForSeconds(delay);

        banner.SetChildVisible("Layout Base", false);  // Count (score) branch
        banner.SetChildVisible("Layout Complete", true); // Rank  (callout) branch

        // Plays the callout's "C Flash" tween and starts sliding flashes on both the banner and
        // the top bar's score, then refreshes the banner panel and plays the rival-beaten sound.
        var callout = banner.GetChild("C Flash").GetComponent<UITweener>();
        callout.Play(true, true); //This should play a tween that briefly flashes the popup's position (to indicate a change in data) 

        var slidingFlash = banner.GetWidget("C SlideFlash") as UITexture;
        StartCoroutine(CR_SlidingFlash(slidingFlash, 1.8f, -1.8f, 0.6f, 0.75f));    // Rank  (callout)
        StartCoroutine(CR_SlidingFlash(scoreSlideFlash, 1.8f, -1.8f, 0.6f, 0.75f)); // Score (top bar)

        banner.GetComponent<UIPanel>().Refresh();
        DMUIManager.instance.Play(RivalBeatenSound, true);
    }

    /// <summary>
    /// Sweeps the texture's horizontal offset from `from` to `to` twice after the given delay. Each
    /// pass takes duration/2 of scaled Time.time; with 0.6 s that is two 0.3 s sweeps from 1.8 to
    /// -1.8. The object is then deactivated at the end offset.
    /// </summary>
    private IEnumerator CR_SlidingFlash(UITexture uiTex, float from, float to, float duration, float delay)
    {
        uiTex.gameObject.SetActive(true);
        var offset = uiTex.material.GetTextureOffset("_MainTex");
        offset.x = from;
        uiTex.material.SetTextureOffset("_MainTex", offset);
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < 2; ++i)
        {
            var timeAtStart = Time.time;
            // t starts at the pass's start time, so the first step of each pass sets the offset
            // exactly to `from`.
            var t = timeAtStart;
            var timeAtEnd = timeAtStart + duration / 2;
            while (t < timeAtEnd)
            {
                offset.x = Mathf.Lerp(from, to, (t - timeAtStart) / (timeAtEnd - timeAtStart));
                uiTex.material.SetTextureOffset("_MainTex", offset);
                t = Time.time;
                yield return new WaitForEndOfFrame();
            }
        }
        offset.x = to;
        uiTex.material.SetTextureOffset("_MainTex", offset);
        uiTex.gameObject.SetActive(false);
    }
}
