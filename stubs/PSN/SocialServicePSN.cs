// Stand-in for the PlayStation Network sign-in service (SocialServicePSN): a local user who is signed in; fakeSignInState is the debug toggle that fakes a sign-out.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The console's network account as the game sees it: the local user (onlineId, signed in
/// unless fakeSignInState is set), the user's friends, trophies, and the ranking scores posted.
/// Nothing leaves this machine; trophies and scores are only kept (a trophy unlocked is logged).
/// </summary>
public class SocialServicePSN : MonoBehaviour
{
	private static SocialServicePSN sInstance;

	/// <summary>
	/// The local user's online id, which is also the id the network knows the user by.
	/// </summary>
	public string onlineId = "LocalPlayer";

	/// <summary>
	/// Online ids of the user's friends.
	/// </summary>
	public List<string> friends = new List<string>();

	/// <summary>
	/// Debug toggle: true makes the service report the user as signed out.
	/// </summary>
	public bool fakeSignInState;

	private readonly HashSet<string> mTrophies = new HashSet<string>();
	private readonly Dictionary<string, long> mRankings = new Dictionary<string, long>();

	/// <summary>
	/// The service, started on first use; it lasts across scene loads.
	/// </summary>
	public static SocialServicePSN instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = (SocialServicePSN)Object.FindObjectOfType(typeof(SocialServicePSN));
				if (sInstance == null)
				{
					GameObject serviceObject = new GameObject("SocialServicePSN");
					sInstance = serviceObject.AddComponent<SocialServicePSN>();
				}
			}
			return sInstance;
		}
	}

	public static bool initialized
	{
		get { return sInstance != null; }
	}

	public bool signedIn
	{
		get { return !fakeSignInState; }
	}

	/// <summary>
	/// Posted ranking scores by board: the best of those posted.
	/// </summary>
	public IDictionary<string, long> rankings
	{
		get { return mRankings; }
	}

	private void Awake()
	{
		if (sInstance == null)
		{
			sInstance = this;
		}
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		if (sInstance == this)
		{
			sInstance = null;
		}
	}

	public void UnlockTrophy(string trophyId)
	{
		if (mTrophies.Add(trophyId))
		{
			Debug.Log("PSN: trophy unlocked: " + trophyId);
		}
	}

	public bool IsTrophyUnlocked(string trophyId)
	{
		return mTrophies.Contains(trophyId);
	}

	public void PostRankingScore(string boardId, long score)
	{
		long best;
		if (!mRankings.TryGetValue(boardId, out best) || score > best)
		{
			mRankings[boardId] = score;
		}
	}
}
