/*
 * Fetches leaderboard pages over HTTP and reports results to callers through callbacks. Each
 * request is enqueued in pendingRequests before its HTTP call. When a response arrives,
 * BuildEntriesList reads the front of the queue to decide whether to fill gaps, and
 * NotifyPendingRequest dequeues that same front request to invoke its callback. A response is
 * therefore matched to the oldest queued request. Overall results go into a LeaderboardEntryCache
 * read by EntryFromCache. Friends results are kept in a separate list that is valid for five
 * minutes.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class Leaderboard 
{
	/// <summary>
	/// When the count of entries added since the last expiry would pass 1024, the whole overall
	/// cache is cleared first.
	/// </summary>
	private const int MAX_CACHED_ENTRIES = 1024;
	
    public Leaderboard()
    {
		// Add cache object here.
		mOverallCache = new LeaderboardEntryCache();
    }
    
    public int TotalScoresCount
    {
		get { return mTotalScoresCount; }
	}
	
	public int PlayerOrdinal
	{
		get { return mPlayerOrdinal; }
	}
	
	public int FriendsScoreCount
	{
		get { return mFriendsScoreCount; }
	}

	/**
	 * Leaderboard data will eventually come in from the backend asynchronously,
	 * so that is why we are using the delegate pattern here.  Everyone passes
	 * in a method to handle entries coming in from the backend or
	 * cached offline settings.
	 */	
	public bool EntriesNearPlayer(EntriesReadyDeligate callback)
	{
		Debug.Log("Requesting player centered scores");
		// This request keeps StartRank at int.MaxValue and EndRank at int.MinValue, so the
		// gap-filling loop in BuildEntriesList runs zero times.
		pendingRequests.Enqueue(new PendingScoreRequest(callback));
        string leaderboardId = ScoreModel.GetLeaderboardIdForDifficulty(PLAYER_SCORE_PAGE);
        SingletonHttpConnection<CounterSpyApiManager>.instance.LoadScoresAroundPlayer(
            leaderboardId, SCORE_WINDOW, new HttpResponseDelegate(OnLeaderboardResponse));
        
        // Always returns false; results arrive only through the callback.
        return false;
	}

    public bool EntriesInRange(int start, int end, EntriesReadyDeligate callback)
    {
		// A negative start is moved to 0 while the window size is kept. For example, start -5 and
		// end 25 give a window of 30 and become 0 to 30.
		int windowSize = end - start;
		if(start < 0)
		{
			start = 0;
			end = start + windowSize;
		}
		Debug.Log(string.Format("making backend request for {0} to {1}", start, end));
		
		pendingRequests.Enqueue(new PendingScoreRequest(start, end, callback));
		requestRange(start, windowSize);

		return false;
	}

	public bool EntriesForFriends(EntriesReadyDeligate callback)
	{
		//Valid case to return friends score count from the cache
		if(mPreviousFriendsEntries != null && mPreviousFriendsEntries.Count != 0 && mFriendsExpiresAt > Time.realtimeSinceStartup)
		{
			// On a valid cache hit, the callback runs synchronously, true is returned, and nothing
			// is queued. The caller then reads rows through EntryForFriendFromCache.
			callback(true);
			return true;
		}
		
		Debug.LogWarning("Friends functionality has not been confirmed working on this platform!");
		
		pendingRequests.Enqueue(new PendingScoreRequest(ScoreRequestType.FriendsScores, callback));
		SingletonHttpConnection<CounterSpyApiManager>.instance.LoadFriendScores(
			ScoreModel.GetLeaderboardIdForDifficulty(PLAYER_SCORE_PAGE), 
			new HttpResponseDelegate(OnFriendsResponse));
		
		return false;
	}

	public LeaderboardEntry EntryForFriendFromCache(int index)
	{
		// An expired, null or empty friends list returns null for every index, as does an
		// out-of-range index.
		if(mFriendsExpiresAt < Time.realtimeSinceStartup 
           || mPreviousFriendsEntries == null 
           || mPreviousFriendsEntries.Count == 0)
		{
			return null;
		}

		if(index >= 0 && index < mPreviousFriendsEntries.Count)
			return mPreviousFriendsEntries[index];
		
		return null;
	}

	public LeaderboardEntry EntryFromCache(uint order)
	{
		return mOverallCache.GetEntry(order);
	}

    /// <summary>
    /// Converts a start and count into whole server pages of SCORE_WINDOW. For start 45 and count
    /// 30: startPage is 1, the page covers 30 to 59, and 60 &lt; 75 adds (75 - 60 + 29) / 30 = 1
    /// page, for 2 pages. Start 0 with count 30 needs 1 page.
    /// </summary>
    private void requestRange(int start, int numScoresRequested)
    {
        int startPage = start / SCORE_WINDOW;
        int startOffsetInPage = startPage*SCORE_WINDOW;
        int numberOfPages = (startOffsetInPage + SCORE_WINDOW < start +numScoresRequested) ? 1+
            (start+numScoresRequested-(startOffsetInPage + SCORE_WINDOW) + SCORE_WINDOW - 1) / SCORE_WINDOW : 1;
        string leaderboardId = ScoreModel.GetLeaderboardIdForDifficulty(PLAYER_SCORE_PAGE);
        SingletonHttpConnection<CounterSpyApiManager>.instance.LoadOverallScores(leaderboardId, startPage,SCORE_WINDOW, numberOfPages, new HttpResponseDelegate(OnLeaderboardResponse));
    }

	/// <summary>
	/// Callbacks of dropped requests never fire. Later responses then find an empty queue, so
	/// NotifyPendingRequest does nothing and BuildEntriesList returns null.
	/// </summary>
	public void clearPending()
	{
		pendingRequests.Clear();
	}

	public bool IsPlayerDisplayName(string displayName)
	{
		return displayName == SingletonMonoBehaviour<SocialManager>.instance.localName 
            || CallsignFormatter.DoCallsignsMatch(displayName, SingletonHttpConnection<CounterSpyApiManager>.instance.username);
	}

    /// <summary>
    /// Returns null for a failed response, a missing leaderboard table or missing scores. The
    /// cache's max rank and score count are updated even then, whenever those keys exist.
    /// </summary>
    public List<LeaderboardEntry> ParseLeaderboardResponse(HttpResponse response, bool friendsResponse = false)
    {
        List<LeaderboardEntry> scoreEntries = null;
        if(!response.success)
        {
            return scoreEntries;
        }
        
        DMHashtable leaderboard = response.data.properties.GetHashtable("leaderboard");
        if(leaderboard != null)
        {
            if(leaderboard.ContainsKey("max_rank"))
                mOverallCache.UpdateMaxRank(leaderboard.GetInt("max_rank"));
            
            if(leaderboard.ContainsKey("total_scores"))
            {
                mTotalScoresCount = leaderboard.GetInt("total_scores");
                mOverallCache.UpdateScoreCount(mTotalScoresCount);
            }
            
            if(leaderboard.ContainsKey("scores"))
            {
                scoreEntries = BuildEntriesList(leaderboard.GetList<DMHashtable>("scores"));
                
                // cache player score page position
                if(!friendsResponse && scoreEntries != null && 
                   scoreEntries.Count != 0 &&
                   mPlayerOrdinal == -1)
                {
                    for(int i = 0; i < scoreEntries.Count; ++i)
                    {
                        string displayName = scoreEntries[i].DisplayName;
                        if(IsPlayerDisplayName(displayName))
                            mPlayerOrdinal = (int)scoreEntries[i].Order;
                    }
                }
            }
        }
        
        return scoreEntries;
    }

	private void NotifyPendingRequest(HttpResponse response, List<LeaderboardEntry> entries)
	{
        // With nothing queued, the response is ignored. Null or empty entries count as a failure
        // for the front request.
        if (pendingRequests.Any())
        {
            if (response.success && entries != null && entries.Count > 0)
            {
                NotifyRequestSuccess(entries);
            }
            else
            {
                NotifyRequestFailure();
            }
        }
	}

	public void OnFriendsResponse(HttpResponse response)
	{
		List<LeaderboardEntry> scoreEntries = ParseLeaderboardResponse(response, true);
		NotifyPendingRequest(response, scoreEntries);
	}

    public void OnLeaderboardResponse(HttpResponse response)
    {
		List<LeaderboardEntry> scoreEntries = ParseLeaderboardResponse(response, false);
		
		// Push entries into cache.
		if(scoreEntries != null)
		{
			// For example, with 1000 seen and 30 new, 1030 > 1024, so the cache is expired and the
			// count restarts at 30 after adding.
			if(mTotalEntriesSeen + scoreEntries.Count > MAX_CACHED_ENTRIES)
			{
				mOverallCache.Expire();
				mTotalEntriesSeen = 0;
			}
			mOverallCache.AddEntries(scoreEntries);	
			mTotalEntriesSeen += scoreEntries.Count;	
		}
		
		NotifyPendingRequest(response, scoreEntries);
    }
	
    private void NotifyRequestFailure()
    {
		PendingScoreRequest sr = pendingRequests.Dequeue();
		sr.ClientCallback(false);
    }

	private void NotifyRequestSuccess(List<LeaderboardEntry> scoresReceived)
	{
		// Friends rows are rebuilt with rank i + 1 and order i from their response position,
		// replacing the old list. They expire 300 real-time seconds later.
		PendingScoreRequest sr = pendingRequests.Dequeue();
		if(sr.RequestType == ScoreRequestType.FriendsScores)
		{
			mFriendsScoreCount = scoresReceived.Count;
			List<LeaderboardEntry> previousEntries = new List<LeaderboardEntry>(mFriendsScoreCount);
			previousEntries.Sort();
			for(int i=0; i < mFriendsScoreCount; i++)
			{
				previousEntries.Add(new LeaderboardEntry(
					scoresReceived[i].DisplayName, 
					i + 1,
					scoresReceived[i].Score,
					(uint)i));					
			}
			mPreviousFriendsEntries = previousEntries;
			mFriendsExpiresAt = Time.realtimeSinceStartup + (60*5); // Valid for 5 minutes.
		}

		// Notify
		sr.ClientCallback(true);
	}

	// Responsible for taking in a dynamic hashtable from the welvidex API and linking previously viewed users together.
	// API doesn't curently have this logic.
	private List<LeaderboardEntry> BuildEntriesList(List<DMHashtable> scoreList)
	{
		// Without a pending request, there is nothing to read for the request type, so the scores
		// are dropped and null is returned.
		if(pendingRequests.Count <= 0)
			return null;

		List<LeaderboardEntry> infos = new List<LeaderboardEntry>(scoreList.Count);
		PendingScoreRequest sr = pendingRequests.Peek();
		
		for(int i=0; i < scoreList.Count; i++)
		{
			string displayName = scoreList[i].GetString("display_name");
			int rank = scoreList[i].GetInt("rank");
			int score = scoreList[i].GetInt("score");
			uint order = scoreList[i].GetUint("order");

			infos.Add(new LeaderboardEntry(displayName, rank, score, order));
		}

		if(sr.RequestType == ScoreRequestType.FriendsScores)
		{
			//Nothing to do here. Handle filling holes earlier.
			return infos;
		}
		
		// Handle filling holes.
		int adjStart = sr.StartRank - 1;
		if(adjStart < 0)
			adjStart = 0;

		for(int i = adjStart; i < (long)sr.EndRank - 1; i++)
		{
			bool found = false;

			// Find entry in list, and skip accordingly.
			for(int j=0; j<infos.Count; j++)
			{
				if((long)infos[j].Order == i)
				{
					found = true;
					break;
				}
			}
			
			// An order missing from both the response and the cache becomes a "???" row with rank
			// i + 1 and score 0. An order already cached adds nothing here.
			if(!found)
			{
				// We didn't find it on a list, so go to local cache.
				if(mOverallCache == null || 
                   mOverallCache.GetEntry((uint)i) == null)
				{
					infos.Add(new LeaderboardEntry("???", i + 1, 0, (uint)i));
				}
			}
		}
		
		return infos;
	}

	// Created for filling in missing gaps from the scoreboard, and formatting the
	// user's returns after a scoreboard query.
	private class PendingScoreRequest
	{
		/// <summary>
		/// Used for player-centred and friends requests; the extreme rank bounds disable gap
		/// filling.
		/// </summary>
		public PendingScoreRequest (EntriesReadyDeligate callback)
		{
			StartRank = int.MaxValue;
			EndRank = int.MinValue;
			ClientCallback = callback;
			CenterOnPlayer = true;
			RequestType = ScoreRequestType.OverallScores;
		}
		
		public PendingScoreRequest(ScoreRequestType t, EntriesReadyDeligate callback)
		{
			StartRank = int.MaxValue;
			EndRank = int.MinValue;
			ClientCallback = callback;
			CenterOnPlayer = true;
			RequestType = t;
		}
		
		/// <summary>
		/// Explicit range requests are the only ones whose StartRank and EndRank drive gap filling.
		/// </summary>
		public PendingScoreRequest(int start, int end, EntriesReadyDeligate callback)
		{
			ClientCallback = callback;
			StartRank = start;
			EndRank = end;
			CenterOnPlayer = false;
			RequestType = ScoreRequestType.OverallScores;
		}

		public int StartRank { get; set; }
		public int EndRank { get; set; }
		public EntriesReadyDeligate ClientCallback { get; private set; }
		public bool CenterOnPlayer { get; private set; }
		public ScoreRequestType RequestType { get; set; }
	}
	
	enum ScoreRequestType
	{
		Unknown,
		FriendsScores,
		OverallScores
	};

	/// <summary>
	/// Number of scores per server page and per player-centred window.
	/// </summary>
	private const int SCORE_WINDOW = 30;
	private const int PLAYER_SCORE_PAGE = 0;
	
	private Queue<PendingScoreRequest> pendingRequests = new Queue<PendingScoreRequest>();
	
	// Used for caching leaderboard data.
	private List<LeaderboardEntry> mPreviousFriendsEntries = new List<LeaderboardEntry>();
	private LeaderboardEntryCache mOverallCache;
	
	// Globals.
	private int mPlayerOrdinal = -1;
	private int mFriendsScoreCount = -1;
	/// <summary>
	/// Compared against Time.realtimeSinceStartup. It starts at 0, so the friends cache begins as
	/// expired.
	/// </summary>
	private float mFriendsExpiresAt;
	private int mTotalScoresCount;
	/// <summary>
	/// Running count of entries added to mOverallCache since it was last expired.
	/// </summary>
	private int mTotalEntriesSeen;
}
