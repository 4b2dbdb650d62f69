using UnityEngine;

/// <summary>
/// The online account: shows the player's callsign and the verification code that links this
/// device's saves to the account from elsewhere, and offers to unlink (the saves then go back to
/// this device's own state). Left when the server goes offline (FrontendManager pops it).
/// </summary>
public class AccountMenuPanel : FrontendPanel
{
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		UpdateLabels();
	}

	private void UpdateLabels()
	{
		CounterSpyApiManager api = CounterSpyApiManager.instance;
		SetLabel("Callsign Label", api.displayName);
		SetLabel("Code Label", string.IsNullOrEmpty(api.verificationCode) ? string.Empty : api.verificationCode);
	}

	private void OnUnlinkPressed(GameObject button)
	{
		SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog(
			DMUIElement.GetUpperString("MENU_ACCOUNT_UNLINK"),
			DMUIElement.GetUpperString("ACCOUNT_UNLINK_MESSAGE"),
			OnUnlinkConfirmed,
			OnUnlinkCancelled);
	}

	private void OnUnlinkConfirmed(ConfirmDialog dialog, GameObject button)
	{
		SingletonMonoBehaviour<FrontendManager>.instance.HideDialog();
		GameStateManager.Instance.UnlinkClient(OnUnlinked);
	}

	private void OnUnlinkCancelled(ConfirmDialog dialog, GameObject button)
	{
		SingletonMonoBehaviour<FrontendManager>.instance.HideDialog();
	}

	private void OnUnlinked(HttpResponse response)
	{
		if (response.success)
		{
			UpdateLabels();
		}
		else
		{
			SingletonMonoBehaviour<FrontendManager>.instance.ShowDialog(
				DMUIElement.GetUpperString("MENU_ACCOUNT_UNLINK"),
				DMUIElement.GetUpperString("ACCOUNT_UNLINK_FAILED_MESSAGE"),
				null);
		}
	}
}
