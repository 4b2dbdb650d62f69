/*
 * Holds one leaderboard row with display name, rank, score and order; name, rank and order can be
 * changed after creation. Sorting compares only Order, and any entry sorts after null.
 */
using System;

public class LeaderboardEntry : IComparable<LeaderboardEntry>
{
    public LeaderboardEntry(string name, int rank, int score, uint order)
    {
        mDisplayName = name;
        mRank = rank;
        mScore = score;
        mOrder = order;
    }

    public string DisplayName
    {
        get { return mDisplayName;}
    }

    public int Rank
    {
        get { return mRank; }
    }

    public int Score
    {
        get { return mScore; }
    }

    public uint Order
    {
        get { return mOrder; }
    }

    public void SetName(string name)
    {
        mDisplayName = name;
    }

    public void SetRank(int rank)
    {
        mRank = rank;
    }
    
    public void SetOrder(uint order)
    {
        mOrder = order;
    }
    
    public int CompareTo(LeaderboardEntry other)
    {
        if (other == null)
            return 1;
        
        // Entries with equal Order compare as 0 even if their names or scores differ.
        return mOrder.CompareTo(other.mOrder);
    }
    
    private string mDisplayName;
    private int mRank;
    private int mScore;
    private uint mOrder;
}
