/*
 * Keeps leaderboard rows keyed by their order number in a SortedList, together with a set of the
 * display names seen. It also stores the server's total score count and max rank as reported.
 */
using System;
using System.Collections.Generic;

public class LeaderboardEntryCache
{
    public const string NO_USER_STRING = "???";

    public LeaderboardEntryCache()
    {

    }

    public LeaderboardEntry GetEntry(uint orderNum)
    {
        LeaderboardEntry leb;
        if (mCache.TryGetValue(orderNum, out leb))
        {
            return leb;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Each entry first replaces any row at the same order. If its name was already cached, the
    /// first row with that name is also removed, so a player who moved keeps only the new order.
    /// "???" placeholder rows are exempt from the name check and can repeat.
    /// </summary>
    public void AddEntries(List<LeaderboardEntry> entries)
    {
        if (entries == null || entries.Count == 0)
            return;

        for (int i = 0; i < entries.Count; ++i)
        {
            int itemExistsIndex;
            itemExistsIndex = mCache.IndexOfKey(entries[i].Order);
            if (itemExistsIndex != -1)
                mCache.RemoveAt(itemExistsIndex);

            if (!mPlayersInCache.Contains(entries[i].DisplayName))
            {
                mPlayersInCache.Add(entries[i].DisplayName);
                mCache.Add(entries[i].Order, entries[i]);
            }
            else
            {
                for (int j = 0; j < mCache.Count; ++j)
                {
                    if (entries[i].DisplayName != NO_USER_STRING && entries[i].DisplayName == mCache.Values[j].DisplayName)
                    { 
                        mCache.RemoveAt(j);  
                        break;
                    }
                }
                mCache.Add(entries[i].Order, entries[i]);
            }
            
        }
        // The early return on empty input keeps this index valid. If the highest-order row's rank
        // is at or above the stored max, the max becomes that rank.
        if (mCache.Values[mCache.Count - 1].Rank >= mServerMaxRank)
        {
            UpdateMaxRank(mCache.Values[mCache.Count - 1].Rank);
        }
    }

    public void UpdateScoreCount(int totalNumberOfScores)
    {
        mServerScoreCount = totalNumberOfScores;
    }

    public void UpdateMaxRank(int maximumRank)
    {
        mServerMaxRank = maximumRank;
    }

    public bool Empty()
    {
        // Stays true until UpdateScoreCount has been called with a value other than -1 and at
        // least one row is cached.
        return mServerScoreCount == -1 || mCache.Count == 0;
    }

    public void Expire()
    {
        mCache.Clear();
        // The name set is cleared together with the rows; otherwise a returning name would take
        // the name-match path against an empty cache.
        mPlayersInCache.Clear();
    }
    
    private SortedList<uint, LeaderboardEntry> mCache = new SortedList<uint,LeaderboardEntry>();
    private HashSet<string> mPlayersInCache = new HashSet<string>();
    private int mServerScoreCount = -1;
    private int mServerMaxRank = -1;
}
