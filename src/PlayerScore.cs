/*
 * Leaderboard entry that counts as valid only when both userId and username are non-empty,
 * whatever its score or rank.
 */
using System;

[System.Serializable]
public class PlayerScore
{
    public string userId;
    public string username;
    public string displayName;
    public int score;
    public int rank;

    public override string ToString()
    {
        return string.Format("{0} (userId: {1}, username: {2}, score: {3}, rank: {4})", displayName, userId, username, score, rank);
    }

    public bool valid
    {
        get
        {
            return !String.IsNullOrEmpty(userId) && !String.IsNullOrEmpty(username);
        }
    }
}
