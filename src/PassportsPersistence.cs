/*
 * Keeps a single rival slot that is overwritten or cleared as a whole, plus a list of passport
 * scores found by a linear scan on user ID.
 */
using System.Collections.Generic;

public class PassportsPersistence : Persistence
{
    public PassportScore RivalPassport;
    public List<PassportScore> PassportScores = new List<PassportScore>();

    public override void Reset( PersistenceDefaults defaults )
    {

    }

    public void RivalBeat( string userId, string displayName, int score )
    {
        // A new object each time, so BestedAt and RetrievedAt from an earlier rival are not
        // carried over.
        RivalPassport = new PassportScore();
        RivalPassport.UserId = userId;
        RivalPassport.DisplayName = displayName;
        RivalPassport.Score = score;
    }

    public void ClearRivalCorpse()
    {
        RivalPassport = null;
    }

    public PassportScore GetPassportScore( string userId )
    {
        for( int i = 0; i < PassportScores.Count; ++i )
        {
            if( userId == PassportScores[ i ].UserId )
            {
                return PassportScores[ i ];
            }
        }
        return null;
    }

    /// <summary>
    /// Marks the first unretrieved entry for the user with the current timestamp, so a repeat call
    /// skips it. Returns null if there is none.
    /// </summary>
    public PassportScore RetrievePassport( string userId )
    {
        for( int i = 0; i < PassportScores.Count; ++i )
        {
            PassportScore pass = PassportScores[ i ];
            if( pass.UserId == userId && !pass.IsRetreived )
            {
                pass.RetrievedAt = DMTime.Timestamp;
                return pass;
            }
        }
        return null;
    }
}
