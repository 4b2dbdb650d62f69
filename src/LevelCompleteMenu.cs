using UnityEngine;

/// <summary>
/// Controls the level complete HUD menu.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Level Complete Menu")]
internal class LevelCompleteMenu : MonoBehaviour
{
	/// <summary>
	/// The amount of time after the end of the level to wait before displaying the menu.
	/// </summary>
	public float	DisplayDelay	= 1.0f;

	/// <summary>
	/// The amount of time to display the level completed menu in a successfull level.
	/// </summary>
	public float	DisplayDuration	= 2.0f;

	/// <summary>
	/// Gets a static reference to the level complete menu.
	/// </summary>
	/// <value>A reference to the level complete controlling the menu, or <c>null</c> if the
	/// menu is not initialized.</value>
	public static LevelCompleteMenu Instance { get; private set; }

	/// <summary>
	/// Gets a value that indicates whether this menu is active.
	/// </summary>
	/// <value><c>true</c> if this menu is active; otherwise, <c>false</c>.</value>
	public bool IsActive			{ get { return mIsHidden == false; } }

	/// <summary>
	/// Gets a value that indicates whether this menu's corresponding level is complete.
	/// </summary>
	/// <value><c>true</c> if this menu's corresponding level is complete; otherwise, <c>false</c>.</value>
	public bool IsComplete			{ get { return mIsComplete; } }

	private Vector3					mInactivePosition;
	private bool					mIsComplete			= false;
	private bool					mIsSuccess			= false;
	private float					mCompleteTime		= 0.0f;
	private bool					mIsHidden			= false;
	private bool					mIsBlocked			= false;
	private BannerPanel				mMissionComplete	= null;

	/// <summary>
	/// Turns the menu on as if the player had lost the level.
	/// </summary>
	public void LevelLose()
	{
		mIsComplete = true;
		mIsSuccess = false;
		// For example, a call at Time.time 10 with DisplayDelay 1 shows the menu on the first
		// Update after 11.
		mCompleteTime = Time.time + DisplayDelay;
	}

	/// <summary>
	/// Turns the menu on as if the player had won the level.
	/// </summary>
	public void LevelWin()
	{
		mIsComplete = true;
		mIsSuccess = true;
		mCompleteTime = Time.time + DisplayDelay;
	}

	/// <summary>
	/// Turns the menu off.
	/// </summary>
	public void Reset()
	{
		// Checked because Reset also runs from Start and OnDisable, when DramaTime may not be
		// initialized.
		if (DramaTime.initialized)
			DramaTime.instance.Unpause();

		mIsComplete = false;
		mCompleteTime = 0.0f;
		// Hidden plus complete is the state in which Update may show the menu.
		mIsHidden = true;
	}

	// Awake is called when the object is created
	public void Awake()
	{
		// The last instance to wake becomes Instance.
		Instance = this;
	}

	// Start is called before the first frame update
	public void Start()
	{
		Reset();
	}

	private void OnEnable()
	{
		// Subscribes only if LevelFlow already exists when this is enabled. There is no later
		// retry.
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelSuccessEvent += LevelFlowEventHandler;
			LevelFlow.Instance.LevelFailEvent += LevelFlowEventHandler;
		}
	}

	private void OnDisable()
	{
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelSuccessEvent -= LevelFlowEventHandler;
			LevelFlow.Instance.LevelFailEvent -= LevelFlowEventHandler;
		}

		// Disabling also clears the completion state and unpauses drama time.
		Reset();
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}

		GameObject.DestroyImmediate(mMissionComplete);
		mMissionComplete = null;
	}

	// Update is called once per frame
	public void Update()
	{
		// This runs once per completion because mIsHidden is cleared inside. It waits for the
		// delay and for no cutscene on the previous frame.
		if (mIsHidden && mIsComplete && mCompleteTime < Time.time && !mIsBlocked)
		{
			DramaTime.instance.Pause();
			mIsHidden = false;
			
			if (mIsSuccess)
				DMUIManager.instance.Play(HudController.Instance.AudioSets.MissionSuccessSound);
			else
				DMUIManager.instance.Play(HudController.Instance.AudioSets.MissionFailureSound);
			
			// The banner is shown, or the level ended, only when no cutscene is active.
			if (LevelCutscene.ActiveCutscene == null)
			{
				if (mIsSuccess)
				{
					var countdown = LevelTimer.Instance;
					string failMessage = null;
					if (countdown != null && countdown.WasActiveAtLevelFinish)
					{
						failMessage = DMUIElement.GetUpperString("LEVEL_COMPLETE_MENU_COUNTDOWN_ABORTED");
					}

					var banner = BannerPanel.ShowBanner("Mission/MissionCompletePanel", failMessage, OnBannerEnded);
					// With a countdown message, "Title" and "Label" are shown. Without one, only
					// "Title_Alone" is shown.
					bool useOtherPanel = (failMessage != null);
					banner.SetChildVisible("Title", useOtherPanel);
					banner.SetChildVisible("Label", useOtherPanel);
					banner.SetChildVisible("Title_Alone", !useOtherPanel);

					mMissionComplete = banner;
				}
				else
				{
					// On failure the level ends immediately, with no banner.
					LevelFlow.Instance.EndLevel();
				}
			}
		}
		
		// Note: Must be separate var because both initialized in OnAwake()
		//		and CutsceneBase assumes non-null if assigned in Awake().
		mIsBlocked = LevelCutscene.ActiveCutscene != null;
	}

	public void OnBannerEnded()
	{
		if (mMissionComplete != null)
		{
			// Marked before EndLevel is called.
			mMissionComplete.showing = true;
		}

		LevelFlow.Instance.EndLevel();
	}

	// Event handler to trigger level win state on Success
	// and level losing state on failure.
	private void LevelFlowEventHandler(object sender, LevelFlowEventArgs e)
	{
		switch (e.CompleteType)
		{
			case LevelCompleteType.Success:
				LevelWin();
				break;
				
			// Every complete type other than Success counts as a loss.
			default:
				LevelLose();
				break;
		}
	}
}
