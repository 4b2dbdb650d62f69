using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Allows you to add a HUD to your scene. This manages all panels which are added to the
/// HUD.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Hud/Hud Controller")]
public class HudController : MonoBehaviour
{
	/// <summary>
	/// This is the root of the game's UI. Anything which should be rendered as part of the HUD
	/// should be a descendant of this.
	/// </summary>
	public UIRoot		root;

	/// <summary>
	/// The prefab for the loading panel. This is what will be activated when we display the loading
	/// panel on the HUD.
	/// </summary>
	public GameObject	LoadingPanelPrefab;

	/// <summary>
	/// A set of prefabs for hud panel objects.
	/// </summary>
	public GameObject[]	HudPanelPrefabs;

	/// <summary>
	/// The prefab for a large message box. This is the message box used to display things
	/// like pause menus and alert messages.
	/// </summary>
	public GameObject	LargeMessageBoxPrefab;

	/// <summary>
	/// The prefab for a basic message box. This is a generic message box with common
	/// responses such as Yes/No, OK, Play, Don't Play, etc.
	/// </summary>
	public GameObject	BasicMessageBoxPrefab;

	/// <summary>
	/// The audio set containing the audio clips to be used in the HUD.
	/// </summary>
	public HudAudioSets	AudioSets;
	
	public int			AudioSourceCount	= 2;

	/// <summary>
	/// Prefabs that should be preloaded when we initialize this level.
	/// </summary>
	public GameObject[] PreloadPrefabs;

	public const string StringIdCampaignStart = "LEVEL_START_MENU_CAMPAIGN_START";
	public const string StringIdLevelStart = "LEVEL_START_MENU_LEVEL_START";	

	/// <summary>
	/// Gets a reference to the HudController singleton instance.
	/// </summary>
	/// <value>The HudController singleton instance.</value>
	public static HudController Instance { get; private set; }

	/// <summary>
	/// Gets the Mission Start banner(if you want to customize it). Also make sure the HudController exists in
	/// scene.
	/// </summary>
	/// <value>The Mission Start banner.</value>
	public BannerPanel MissionStartBanner { get; private set; }

	private PlayerController	mPlayer		= null;
	private Inventory			mInventory	= null;
	private BasicDialogCallback	mBasicDialogCallback = null;

	public delegate void BasicDialogCallback(bool result);

	/// <summary>
	/// Displays a basic dialog.
	/// </summary>
	/// <returns><c>true</c> if the dialog was shown; otherwise, <c>false</c>.</returns>
	/// <param name="messageText">The message to display in the dialog.</param>
	/// <param name="okText">The text for the OK button.</param>
	/// <param name="callback">Delegate to be called when user responds to dialog.</param>
	public bool ShowBasicDialog(string messageText, string okText, BasicDialogCallback callback)
	{
		// With the Ok-only layout the callback can only ever receive true.
		MessageBox.ShowMessageBox(
			BasicMessageBoxPrefab, 
			MessageBox.Options.Ok, 
			messageText, 
			okText, new MessageBox.Delegate(OnBasicBoxOk), 
			null, null, null, null);

		// Only one callback is held. Showing another basic dialog before this one is answered
		// replaces it, so the earlier caller is never notified.
		mBasicDialogCallback = callback;
		return true;
	}

	/// <summary>
	/// Displays a basic dialog.
	/// </summary>
	/// <returns><c>true</c> if the dialog was shown; otherwise, <c>false</c>.</returns>
	/// <param name="messageText">The message to display in the dialog.</param>
	/// <param name="okText">The text for the OK button.</param>
	/// <param name="cancelText">The text for the cancel button.</param>
	/// <param name="callback">Delegate to be called when user responds to dialog.</param>
	public bool ShowBasicDialog(string messageText, string okText, string cancelText, BasicDialogCallback callback)
	{
		MessageBox.ShowMessageBox(BasicMessageBoxPrefab, 
		                          MessageBox.Options.OkCancel, 
		                          messageText, 
		                          okText, new MessageBox.Delegate(OnBasicBoxOk), 
		                          cancelText, new MessageBox.Delegate(OnBasicBoxCancel), 
		                          null, null);
		
		mBasicDialogCallback = callback;
		return true;
	}

	/// <summary>
	/// Called when Ok button is clicked for basic dialog box.
	/// </summary>
	public void OnBasicBoxOk()
	{
		// The callback is not cleared after it runs. It stays in place until the next
		// ShowBasicDialog replaces it.
		if (mBasicDialogCallback != null)
		{
			mBasicDialogCallback(true);
		}
	}
	
	/// <summary>
	/// Called when cancel button is clicked for basic dialog box.
	/// </summary>
	public void OnBasicBoxCancel()
	{
		if (mBasicDialogCallback != null)
		{
			mBasicDialogCallback(false);
		}
	}

	/// <summary>
	/// Action to be executed when a weapon switch event is received.
	/// </summary>
	/// <param name="index">The numeric index of the weapon being switched to.</param>
	public void OnWeaponSwitchPressed(int index)
	{
		// Looked up lazily so a weapon switch still works if it arrives before OnLevelStart has
		// cached the player.
		if (mPlayer == null)
			FindPlayerObjects();

		// With no "Player"-tagged object carrying a PlayerController, the request is silently
		// dropped.
		if (mPlayer != null)
		{
			// This only records the request. Acting on the flag and index is left to the player
			// controller.
			mPlayer.ChangeWeaponRequested = true;
			mPlayer.ChangeWeaponRequestedIndex = index;
		}
	}

	public void OnReloadPressed()
	{
		InputMap.SimulateButton(InputVirtualButtons.Reload);
	}

	/// <summary>
	/// Displays level goals on HUD.
	/// </summary>
	public void DisplayLevelGoals()
	{
		if (LevelGoalManager.Instance != null)
		{
			// LevelIndex 0 is shown as day 1.
			int missionDayIndex = LevelFlow.Instance.LevelIndex + 1;
			string message = DMUIElement.GetUpperString("MISSION_DAY", new Hashtable() { { "day", missionDayIndex.ToString() } });
			
			// If LevelFlow.Instance.PreviousLevel == null, it's a campaign start
			string ID = (LevelFlow.Instance.PreviousLevel == null) 
				? DMUIElement.GetUpperString(StringIdCampaignStart) 
				: message;

			// The banner is kept so OnDestroy can remove it and so other code can customize it.
			MissionStartBanner = BannerPanel.ShowBanner("Mission/MissionStartPanel", ID, null);
		}
	}

	public void ShowLoadingPanel() 
	{
		SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(LoadingPanelPrefab);
	}
	
	public void HideLoadingPanel() 
	{
		SingletonMonoBehaviour<DMUIManager>.instance.HidePanel(LoadingPanelPrefab);
	}

	/// <summary>
	/// Player references are refreshed at every level start because the cached ones may belong to a
	/// previous level. The loading panel is hidden before the HUD panels are shown.
	/// </summary>
	protected void OnLevelStart(object sender, LevelFlowEventArgs e)
	{
		HideLoadingPanel();
		FindPlayerObjects();
		ShowHUD();
		DisplayLevelGoals();
	}

	protected void OnLevelEnd(object sender, LevelFlowEventArgs e)
	{
		HideHUD();
	}

	public void ShowHUD()
	{
		// HudPanelPrefabs must not be null, or the foreach throws. An empty array shows nothing.
		foreach (GameObject panel_prefab in HudPanelPrefabs)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.ShowPanel(panel_prefab);
		}
	}
	
	public void HideHUD()
	{
		foreach (GameObject panel_prefab in HudPanelPrefabs)
		{
			SingletonMonoBehaviour<DMUIManager>.instance.HidePanel(panel_prefab);
		}
	}

	/// <summary>
	/// Awake is called when the script instance is being loaded.
	/// </summary>
	public void Awake()
	{
		// The first instance wins. Any later one only logs an error and does not set the layout
		// root or show the loading panel.
		if (HudController.Instance == null)
		{
			HudController.Instance = this;
			FrontendLayout.instance.SetRoot(root);	// Shouldn't do this here; There may be multiple FrontendLayout objects in scene
			// The loading panel stays up until OnLevelStart hides it.
			ShowLoadingPanel();
		}
		else
		{
			Debug.LogError("HudController: Multiple HudControllers in scene.");
			return;
		}
	}

	// Add/Remove level control events...
	private void OnEnable()
	{
		// Unlike OnDisable, this does not check LevelFlow.Instance for null, so LevelFlow must
		// exist before this component is enabled.
		LevelFlow.Instance.LevelStartEvent += OnLevelStart;
		LevelFlow.Instance.LevelEndEvent += OnLevelEnd;
	}

	private void OnDisable()
	{
		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelStartEvent -= OnLevelStart;
			LevelFlow.Instance.LevelEndEvent -= OnLevelEnd;
		}
	}
	
	/// <summary>
	/// Called when this object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		if (HudController.Instance == this)
		{
			HudController.Instance = null;
		}

		mPlayer = null;
		mInventory = null;
		GameObject.DestroyImmediate(MissionStartBanner);
		MissionStartBanner = null;
	}

	private string GetStatsString()
	{
		// 200 is only the initial capacity. The builder grows as needed.
		StringBuilder builder = new StringBuilder(200);

		// Print level goal
		if (LevelGoalManager.Instance != null)
			builder.Append(LevelGoalManager.Instance.GetLevelGoalDescription());

		// Print collectables
		if (mInventory != null && CollectablePickup.CollectableMaxCounts != null)
		{
			builder.AppendLine(StringTable.GetEntry("COLLECTABLES_DESCRIPTION"));
			
			foreach (string label in CollectablePickup.CollectableMaxCounts.Keys)
			{
				int max_count = CollectablePickup.CollectableMaxCounts[label];
				int obtained_count = CollectablePickup.InventoryCount(mInventory, label);
				// Each line reads like " - label: 2/5", obtained over maximum.
				builder.AppendFormat(" - {0}: {1}/{2}\n", label, obtained_count, max_count);
			}
		}

		return builder.ToString();
	}

	/// <summary>
	/// Called to grab references to some common player objects.
	/// </summary>
	private void FindPlayerObjects()
	{
		// PlayerController and Inventory must sit on the same object tagged "Player".
		GameObject player_object = GameObject.FindGameObjectWithTag("Player");
		mPlayer = (player_object != null) ? player_object.GetComponent<PlayerController>() : null;

		if (mPlayer != null)
			mInventory = mPlayer.GetComponent<Inventory>();
	}

	/// <summary>
	/// A container for all the audio sets that can be set in the HudController prefab.
	/// </summary>
	[System.Serializable]
	public class HudAudioSets
	{
		public AudioSet ThreatIncreaseSound;	
		public AudioSet ThreatLevel2Sound;
		public AudioSet ThreatLevel3Sound;
		public AudioSet ThreatLevel4Sound;
		public AudioSet ThreatLevel5Sound;
		public AudioSet ThreatStopSound;
		public AudioSet ThreatDecreaseSound;
		public AudioSet ThreatLevelIncreaseSound;
		public AudioSet ThreatLevelIncreaseMaxSound;
		public AudioSet TimerActivatedSound;
		public AudioSet TimerRunningSound;
		public AudioSet TimerDeactivatedSound;
		public AudioSet TimerReactivatedSound;
		public AudioSet TimerFinishedSound;
		public AudioSet HealthLowSound;
		public AudioSet PlayerDeathSound;
		public AudioSet ContinueAfterDeathSound;
		public AudioSet MissionSuccessSound;
		public AudioSet MissionFailureSound;
		public AudioSet ItemCollectedSound;
		public AudioSet DossierCollectedSound;
		public AudioSet DossierCompletedSound;
		public AudioSet BlueprintCollectedSound;
		public AudioSet BlueprintCompletedSound;
		public AudioSet FormulaCollectedSound;
		public AudioSet FormulaCompletedSound;
		public AudioSet LaunchPlanCollected;
		public AudioSet LaunchPlanCompleted;
		public AudioSet MoneyCollectedSound;
		public AudioSet HealthCollectedSound;
		public AudioSet AmmoCollectedSound;
		public AudioSet PassportCollected;
		public AudioSet SabotageSound;
		public AudioSet Combat_StealthyInCover;
		public AudioSet Combat_WonMediumFight;
		public AudioSet Combat_StartLargeFight;
		public AudioSet BannerSwipeIn;
		public AudioSet BannerSwipeOut;

		public AudioSet ErrorHealthFull;
		public AudioSet ErrorAmmoFull;

		public AudioSet GainHealth;

		public AudioSet StealthComboIncrease;
		public AudioSet StealthComboFail;

		public AudioSet StreakCombo_02;
		public AudioSet StreakCombo_03;
		public AudioSet StreakCombo_04;
		public AudioSet StreakComboFail;

		public AudioSet iOSLevelStartMusic;
	}
}
