using UnityEngine;

/// <summary>
/// The briefing between a mission's results and the menus: after the tutorial it raises the
/// post-tutorial narrative, after a mission that completed a launch document that document's
/// narrative (the documents are completed in turn, so it is the last one held). Each narrative
/// shows once and goes on to the next menu at its end; Continue goes on there too.
/// </summary>
public class MissionBriefingMenuPanel : FrontendPanel
{
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		HelpEventsModel.Show(GetNarrativeEvent());
	}

	private static HelpEvents GetNarrativeEvent()
	{
		LevelDef previous = LevelFlow.Instance.PreviousLevel;
		if (previous != null && previous.LevelType == LevelDef.LevelTypes.Tutorial)
		{
			if (Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
			{
				return HelpEvents.NarrativePostTutorialMobile01A;
			}
			return HelpEvents.NarrativePostTutorial01A;
		}
		int document = Mathf.Clamp(GameStateManager.playerInventoryModel.GetPossessedLaunchPlanDocumentCount(), 1, 5);
		return HelpEvents.NarrativeLaunchDataSet01A + (document - 1);
	}

	private void OnContinuePressed(GameObject button)
	{
		NarrativeDialog.ShowNextMenu();
	}
}
