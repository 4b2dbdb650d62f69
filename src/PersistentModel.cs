using UnityEngine;

/// <summary>
/// A PersistentModel is a MonoBehaviour that has states that come
/// to pass during gameplay and subsequently need to be tracked
/// and also saved and restored.
/// </summary>
public partial class PersistentModel : MonoBehaviour, IActivable {
	
	/// <summary>
	/// A type of state... Infinite state.  Retains its state ACROSS levels AND campaign.
	/// </summary>
	public const string InfiniteStateName = "INFINITE";
	
	/// <summary>
	/// A type of state... Campaign-wide state.  Retains its state DURING a campaign and resets betwen campaigns.
	/// </summary>
	public const string CampaignStateName = "CAMPAIGN";
	
	/// <summary>
	/// A type of state... Level only state.  Retains its state ONLY for the duration of a level.
	/// </summary>
	public const string LevelStateName = "LEVEL";
	
    public bool Active { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    /// Reports requests for additional storage for the serialized object if needed.
    /// </summary>
    public virtual int ReportStorageRequestSize()
    {
        // The base requests no extra storage.
        return 0;
    }

    /// <summary>
    /// Called when a game needs to be fully restored from a save.
    /// </summary>
    /// <param name="state"></param>
    public virtual bool OnLoadGame( Persistence state )
    {
        // Returning false aborts loading of the whole file this chunk came from, and the manager
        // then resets state; the base accepts anything.
        return true;
    }

    /// <summary>
    /// LevelState is active during game play, meaning it has a concept of start and end boundaries.
    /// Example: Player Damage, Players Score, Player Inventory, Enemy AI State.
    /// These states are only valid during a single level.
    /// </summary>
    public static bool IsLevelState( string name )
    {
        // Exact, case-sensitive match against the constant; any other spelling is not a level
        // state.
        return name == LevelStateName;
    }

    /// <summary>
    /// Campaign State is active during a campaign.  A campaign is a sequence of one or more levels.
    /// Example: Skill Points, Skill Parameters, Player Inventory, Assembly/Disassembly State, Agent Availabilit, Mission Bonuses
    /// These states are only valid during a single campaign session.
    /// </summary>
    public static bool IsCampaignState( string name )
    {
        return name == CampaignStateName;
    }
    
    /// <summary>
    /// Infinite State is active for  all play of the game.
    /// Example: Lifetime Stats, Achievements, Collectibles, Endless Mode High Scores, Map Data
    /// These states are valid throughout the life of the game/
    /// </summary>
    public static bool IsInfiniteState( string name )
    {
        return name == InfiniteStateName;
    }
}
