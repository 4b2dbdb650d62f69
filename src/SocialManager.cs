using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's front for the platform's network services (sign-in, friends, trophies, rankings).
/// The platform here is the PlayStation Network service. Identities are written
/// "platform:userId" when they are sent to the backend.
/// </summary>
public class SocialManager : SingletonMonoBehaviour<SocialManager>
{
	/// <summary>
	/// Who the player is on one platform service.
	/// </summary>
	public class SocialIdentity
	{
		public string UserId;
		public string Platform;
		public string DisplayName;
	}

	/// <summary>
	/// A friend of the player on a platform service.
	/// </summary>
	public class Friend
	{
		public string UserId;
		public string Platform;
		public string DisplayName;
	}

	private const string PLATFORM_PSN = "psn";

	/// <summary>
	/// Achievement progress reported this run, 0 to 1, by achievement id.
	/// </summary>
	private Dictionary<string, float> mAchievementProgress = new Dictionary<string, float>();

	/// <summary>
	/// True once the platform services have started.
	/// </summary>
	public bool servicesInitialized { get; private set; }

	/// <summary>
	/// The signed-in player's name on the platform, or null when signed out.
	/// </summary>
	public string localName
	{
		get { return SignedIn() ? SocialServicePSN.instance.onlineId : null; }
	}

	protected override bool persistent
	{
		get { return true; }
	}

	/// <summary>
	/// The platform signs its user in when the console starts, before the game asks.
	/// </summary>
	public bool SignedIn()
	{
		return SocialServicePSN.instance.signedIn;
	}

	/// <summary>
	/// Calls back once the services have started: at once with the sign-in state, or, with
	/// waitForSignIn, only when the player is signed in. The first request starts the services,
	/// so the frontend's save load, which waits for them, finishes after its sign-in is answered.
	/// </summary>
	public void WaitUntilSignedIn(Action<bool> callback, bool waitForSignIn = false)
	{
		servicesInitialized = SocialServicePSN.instance != null;
		StartCoroutine(WaitForSignIn(callback, waitForSignIn));
	}

	private IEnumerator WaitForSignIn(Action<bool> callback, bool waitForSignIn)
	{
		while (!servicesInitialized || (waitForSignIn && !SignedIn()))
		{
			yield return null;
		}
		callback(SignedIn());
	}

	/// <summary>
	/// The player's identities on the signed-in services; empty when signed out.
	/// </summary>
	public List<SocialIdentity> CollectIdentities()
	{
		List<SocialIdentity> identities = new List<SocialIdentity>();
		if (SignedIn())
		{
			SocialIdentity identity = new SocialIdentity();
			identity.Platform = PLATFORM_PSN;
			identity.UserId = SocialServicePSN.instance.onlineId;
			identity.DisplayName = SocialServicePSN.instance.onlineId;
			identities.Add(identity);
		}
		return identities;
	}

	/// <summary>
	/// The player's identities as "platform:userId", comma separated; empty when signed out.
	/// </summary>
	public string CollectSocialIds()
	{
		List<string> ids = new List<string>();
		foreach (SocialIdentity identity in CollectIdentities())
		{
			ids.Add(identity.Platform + ":" + identity.UserId);
		}
		return string.Join(",", ids.ToArray());
	}

	/// <summary>
	/// The friends' identities as "platform:userId", comma separated; empty when signed out.
	/// </summary>
	public string CollectFriendSocialIds()
	{
		List<string> ids = new List<string>();
		foreach (Friend friend in GetFriends())
		{
			ids.Add(friend.Platform + ":" + friend.UserId);
		}
		return string.Join(",", ids.ToArray());
	}

	public Friend[] GetFriends()
	{
		List<Friend> friends = new List<Friend>();
		if (SignedIn())
		{
			foreach (string onlineId in SocialServicePSN.instance.friends)
			{
				Friend friend = new Friend();
				friend.Platform = PLATFORM_PSN;
				friend.UserId = onlineId;
				friend.DisplayName = onlineId;
				friends.Add(friend);
			}
		}
		return friends.ToArray();
	}

	/// <summary>
	/// Posts the score to the platform's ranking board of the same id.
	/// </summary>
	public void ReportScore(string leaderboardId, long score)
	{
		if (SignedIn())
		{
			SocialServicePSN.instance.PostRankingScore(leaderboardId, score);
		}
	}

	public bool IsAchievementComplete(string achievementId)
	{
		return GetAchievementProgress(achievementId) >= 1.0f;
	}

	/// <summary>
	/// 1 for an unlocked trophy, otherwise the progress reported so far.
	/// </summary>
	public float GetAchievementProgress(string achievementId)
	{
		if (SignedIn() && SocialServicePSN.instance.IsTrophyUnlocked(achievementId))
		{
			return 1.0f;
		}
		float progress;
		return mAchievementProgress.TryGetValue(achievementId, out progress) ? progress : 0.0f;
	}

	/// <summary>
	/// Progress only rises; at 1 the trophy is unlocked.
	/// </summary>
	public void ReportAchievementProgress(string achievementId, float progress)
	{
		progress = Mathf.Clamp01(progress);
		if (progress > GetAchievementProgress(achievementId))
		{
			mAchievementProgress[achievementId] = progress;
		}
		if (progress >= 1.0f && SignedIn())
		{
			SocialServicePSN.instance.UnlockTrophy(achievementId);
		}
	}
}
