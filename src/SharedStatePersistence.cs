using UnityEngine;
using PlayerPrefs = DarkMatter.PlayerPrefsWithCache;

public class SharedStatePersistence : Persistence
{
    public SharedStateMode Mode;
    
    public string GameStateHash;
    public bool GameStateUploaded;

    public SharedStatePersistence()
        : base()
    { }

    public override void Reset(PersistenceDefaults defaults)
    {
        Mode = SharedStateMode.Online;
        // A null hash is later sent to the server as an empty string.
        GameStateHash = null;
        GameStateUploaded = true; // we want this to be true because it will be false if it hasn't been downloaded, causing a necessary upload process
    }
}
