using UnityEngine;

/// <summary>
/// The main menu. Play continues a running campaign at the mission select, or starts the next
/// mission of a new one: the tutorial is loaded straight away, any other mission goes through the
/// mission select. The other entries (options, collectables, leaderboards, profile) are menu item
/// actions of the view. The entries that need a loaded save stay disabled until it has loaded.
/// A running campaign whose tutorial is still next (it was quit) starts it again, as a new one.
/// </summary>
public class MainMenuPanel : FrontendPanel
{
	public const string MISSION_SELECT_PANEL = "Frontend/MissionSelectMenuPanel";
	public const string MOBILE_MISSION_SELECT_PANEL = "Frontend/MobileMissionSelectMenuPanel";

	/// <summary>
	/// The entries that work on the save: disabled until it has loaded, or the player has chosen
	/// a way past a failed load (FrontendManager.EnableMainMenuOptions).
	/// </summary>
	public FrontendMenuItem[] saveMenuItems = new FrontendMenuItem[0];

	private bool _menuItemsEnabled = false;
	private bool _checkedForErrors = false;

	public static bool IsTutorialNext()
	{
		LevelDef next = LevelFlow.Instance.GetNextCampaignLevel();
		return next != null && next.LevelType == LevelDef.LevelTypes.Tutorial;
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		// The main menu has nothing of its own to save when it is left for a mission.
		shouldSaveOnPanelHidden = false;

		// Once the save has loaded (or the player chose a way past a failed load) the entries stay
		// on.
		if (GameStateManager.IsInitialized && GameStateManager.Instance.IsValidSaveStateLoad)
		{
			_menuItemsEnabled = true;
		}
		ApplyMenuItemsEnabled();
	}

	/// <summary>
	/// Once the menu is up, the errors of the load (a bad save, an unreachable backend, a save
	/// conflict) show their dialogs; from then on FrontendManager shows them as they come.
	/// </summary>
	private void LateUpdate()
	{
		if (!_checkedForErrors)
		{
			_checkedForErrors = true;
			FrontendManager.instance.CheckForErrors();
		}
	}

	public void EnableMenuItems(bool enable)
	{
		_menuItemsEnabled = enable;
		ApplyMenuItemsEnabled();
	}

	private void ApplyMenuItemsEnabled()
	{
		foreach (FrontendMenuItem item in saveMenuItems)
		{
			item.SetDisabled(!_menuItemsEnabled);
		}
	}

	/// <summary>
	/// Back to the campaign in progress: its mission select.
	/// </summary>
	public void ContinueCampaign()
	{
		PushFrontendPanel(GetMissionSelectPanel(), FrontendPanelTransition.Right);
	}

	/// <summary>
	/// The campaign's next mission: the tutorial loads at once; otherwise the mission select
	/// opens to choose it.
	/// </summary>
	public void MissionStart()
	{
		if (IsTutorialNext())
		{
			FrontendManager frontend = SingletonMonoBehaviour<FrontendManager>.instance;
			frontend.SetSelectedMission(LevelFlow.Instance.GetNextCampaignLevel());
			frontend.LoadSelectedMission();
		}
		else
		{
			PushFrontendPanel(GetMissionSelectPanel(), FrontendPanelTransition.Right);
		}
	}

	private void OnPlayPressed(GameObject button)
	{
		if (LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Active && !IsTutorialNext())
		{
			ContinueCampaign();
		}
		else
		{
			MissionStart();
		}
	}

	private static string GetMissionSelectPanel()
	{
		if (Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
		{
			return MOBILE_MISSION_SELECT_PANEL;
		}
		return MISSION_SELECT_PANEL;
	}
}
