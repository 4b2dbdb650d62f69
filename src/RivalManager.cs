/*
 * Asks the server for the player's leaderboard rival and passes the result to a single stored
 * callback. TryUpdateRival stores the callback and sends the request. OnRivalReceived builds a
 * RivalData and compares it with the score model's current rival to flag a new rival or a higher
 * score. The callback receives null when the request fails, and CancelRivalRequest clears it so a
 * late response calls nothing.
 */
using UnityEngine;

public class RivalManager : SingletonMonoBehaviour<RivalManager>
{
    public class RivalData
    {
        public bool isNew;
        public bool hasHigherScore;

        public string userId;
        public string username;
        public string displayName;
        public int score;
        public int rank;
    }

    public delegate void RivalResponseDelegate(RivalData rival);
    /// <summary>
    /// Only one callback is kept, so a second TryUpdateRival replaces the first caller's callback.
    /// </summary>
    private RivalResponseDelegate RivalCallback;

    public void TryUpdateRival(int playerScore, RivalResponseDelegate callback)
    {
        RivalCallback = callback;
        // The leaderboard id is always the one for Normal difficulty, whatever difficulty the
        // player is on.
        SingletonHttpConnection<CounterSpyApiManager>.instance.GetRival(ScoreModel.GetLeaderboardIdForDifficulty(CampaignDifficulty.Normal), playerScore, new HttpResponseDelegate(OnRivalReceived));
    }

    public void CancelRivalRequest()
    {
        RivalCallback = null;
    }

    private void OnRivalReceived(HttpResponse response)
    {
        bool success = false;

        if (response.success && GameStateManager.scoreModel != null && RivalCallback != null && response.data.properties != null)
        {
            DMHashtable hashTable = response.data.properties.GetHashtable("rival");

            if (hashTable != null)
            {
                // With no current rival, the id is null and the score is int.MaxValue, so the
                // rival counts as new.
                string currentRivalId = GameStateManager.scoreModel.HasRival ? GameStateManager.scoreModel.Rival.userId : null;
                int currentRivalScore = GameStateManager.scoreModel.HasRival ? GameStateManager.scoreModel.Rival.score : int.MaxValue;

                RivalData rival = new RivalData();

                rival.userId = hashTable.GetString("user_id");
                rival.username = hashTable.GetString("username");
                rival.displayName = hashTable.GetString("display_name");
                rival.score = hashTable.GetInt("score");
                rival.rank = hashTable.GetInt("rank");

                // Example: the current rival is u1 with 500. A reply for u1 with 650 sets
                // hasHigherScore, a reply for u2 sets isNew, and a reply for u1 with 500 sets
                // neither.
                if(currentRivalId == null || currentRivalId != rival.userId)
                {
                    rival.isNew = true;
                }
                else if(currentRivalId != null && currentRivalId == rival.userId && rival.score > currentRivalScore)
                {
                    rival.hasHigherScore = true;
                }

                RivalCallback(rival);
                // Cleared so a later response does not call this handler again.
                RivalCallback = null;
                success = true;

                Debug.Log("[RivalManager] Rival found: " + rival.userId + "\nNew: " + rival.isNew);
            }
        }

        if (!success)
        {
            Debug.LogWarning(string.Format("[RivalManager] Failed to retrieve a rival from server!\nHTTP: {0}\nScoreModel: {1}\nCallback: {2}", (response.success) ? "success" : "failure", GameStateManager.scoreModel, RivalCallback));

            if (RivalCallback != null) RivalCallback(null);
        }
    }

}
