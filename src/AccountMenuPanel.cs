using UnityEngine;

/// <summary>
/// The online account: shows the player's callsign and the verification code that links this
/// device's saves to the account from elsewhere, and offers to unlink (the saves then go back to
/// this device's own state). Left when the server goes offline (FrontendManager pops it). Once
/// unlinked, the new session's details show when they come.
/// </summary>
public class AccountMenuPanel : FrontendPanel
{
	private string mShownCode;

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		UpdateLabels();
	}

	protected override void Update()
	{
		base.Update();
		if (CounterSpyApiManager.instance.verificationCode != mShownCode)
		{
			UpdateLabels();
		}
	}

	private void UpdateLabels()
	{
		CounterSpyApiManager api = CounterSpyApiManager.instance;
		mShownCode = api.verificationCode;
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
