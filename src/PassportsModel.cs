/*
 * Wraps a persistence object that holds at most one rival passport, the record of a rival the
 * player beat, and answers queries about it. HasRivalPassport and WillSpawnCorpse are the same
 * null check, and the name, user ID and score getters return null or -1 when there is no record.
 * SetBeatRival replaces the record, and ClearRivalCorpse drops it, which also happens on reset.
 * The persistence system swaps the whole state object through PersistenceState.
 */
using System;
using UnityEngine;

public class PassportsModel : PersistentModel
{
    public PassportsModel()
    {
    }

    private PassportsPersistence mPersistence = new PassportsPersistence();

    public bool HasRivalPassport()
    {
        return mPersistence.RivalPassport != null;
    }

    public int GetRivalPassportScore()
    {
        // -1 is the value for having no rival passport.
        return HasRivalPassport() ? mPersistence.RivalPassport.Score : -1;
    }

    public bool WillSpawnCorpse()
    {
        return mPersistence.RivalPassport != null;
    }

    public string GetRivalCorpseUserId()
    {
        if( mPersistence.RivalPassport != null )
        {
            return mPersistence.RivalPassport.UserId;
        }
        return null;
    }

    public string GetRivalName()
    {
        if (mPersistence.RivalPassport != null)
        {
            return mPersistence.RivalPassport.DisplayName;
        }
        return null;
    }

    public void SetBeatRival(string userId, string displayName, int score)
    {
        mPersistence.RivalBeat(userId, displayName, score);
    }

    public void ClearRivalCorpse()
    {
        mPersistence.ClearRivalCorpse();
    }

    public PassportScore RetrievePassport()
    {
        return mPersistence.RivalPassport;
    }

    public override Type PersistenceType
    {
        get { return typeof(PassportsPersistence); }
    }

    public override Persistence PersistenceState
    {
        get
        {
            return mPersistence;
        }

        protected set
        {
            // The cast throws if handed any Persistence that is not a PassportsPersistence.
            mPersistence = (PassportsPersistence)value;
        }
    }

    public override void OnReset( PersistenceDefaults defaults )
    {
        ClearRivalCorpse();
    }
}

[System.Serializable]
public class PassportScore
{
    public string UserId;
    public string DisplayName;
    public int Score;
    public string BestedAt;
    public string RetrievedAt;
    /// <summary>
    /// Counts as retrieved once RetrievedAt holds any non-empty string.
    /// </summary>
    public bool IsRetreived { get { return !string.IsNullOrEmpty( RetrievedAt ); } }
}
