/*
 * Fills the profile panel's name label with the account's upper-cased username and its display
 * name, but only in builds with the debug menu enabled and a non-empty username; otherwise the
 * label is cleared.
 */
using UnityEngine;

public class ProfileMenuPanel : FrontendPanel
{
	public UILabel nameLabel;

	public override void	OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		string username = SingletonHttpConnection<CounterSpyApiManager>.instance.username;
		if (Configuration.IsEnabled(Configuration.Features.DebugMenu) && !string.IsNullOrEmpty(username))
		{
			nameLabel.text = "USERNAME: " + CallsignFormatter.Format(username, CallsignFormat.UpperCase) + "\n" +
			                 "DISPLAY NAME: " + SingletonHttpConnection<CounterSpyApiManager>.instance.displayName;
		}
		else
		{
			nameLabel.text = string.Empty;
		}
	}

	private void	OnTrophiesPressed(GameObject button)
	{
	}

	private void	OnFriendsPressed(GameObject button)
	{
		SocialManager.Friend[] onlineFriends = SingletonMonoBehaviour<SocialManager>.instance.GetFriends();
	}
}
