/*
 * Persists a seen count for each assembly as two parallel lists of names and counts.
 * AssemblyUsageModel exposes both lists and converts them to and from a dictionary that pairs
 * entries by index.
 */
using System.Collections;
using System.Collections.Generic;

public class AssemblyUsagePersistence : Persistence
{
	public override void Reset(PersistenceDefaults defaults)
	{
		// Reset swaps in fresh empty lists.
		AssembliesSeen = new List<string>();
		AssembliesSeenCount = new List<int>();
	}

    public List<string> AssembliesSeen = new List<string>();
	public List<int> AssembliesSeenCount = new List<int>();
}

public class AssemblyUsageModel : PersistentModel
{
    private AssemblyUsagePersistence mPersistence = new AssemblyUsagePersistence();

    public List<string> AssembliesSeen
    {
        get { return mPersistence.AssembliesSeen; }
    }

    public List<int> AssembliesSeenCount
    {
        get { return mPersistence.AssembliesSeenCount; }
    }

    public override System.Type PersistenceType
    {
        get { return typeof(AssemblyUsagePersistence); }
    }

    public override Persistence PersistenceState
    {
        get { return mPersistence; }
        protected set { mPersistence = (AssemblyUsagePersistence)value; }
    }

	/// <summary>
	/// If the list lengths differ, the error is logged, the stored data is cleared and an empty
	/// table is returned. A name that appears twice makes Add throw.
	/// </summary>
	public Dictionary<string, int> GetAssembliesTable()
	{
		Dictionary<string, int> countTable = new Dictionary<string, int>();
		List<string> assembliesSeen = AssembliesSeen;
		List<int> assembliesSeenCount = AssembliesSeenCount;

		if (assembliesSeen.Count != assembliesSeenCount.Count)
		{
			DMDebug.LogError("Mismatched assembly names/counts: {0} vs {1}", assembliesSeen.Count, assembliesSeenCount.Count);
			SetAssembliesTable(new Dictionary<string, int>());
		}
		else
		{
			for (int i = 0; i < assembliesSeen.Count; ++i)
			{
				countTable.Add(assembliesSeen[i], assembliesSeenCount[i]);
			}
		}

		return countTable;
	}

	public void SetAssembliesTable(Dictionary<string, int> countTable)
	{
		List<string> assembliesSeen = new List<string>();
		List<int> assembliesSeenCount = new List<int>();

		foreach(var pair in countTable)
		{
			assembliesSeen.Add(pair.Key);
			assembliesSeenCount.Add(pair.Value);
		}

		// New lists replace the old ones, so lists fetched earlier through AssembliesSeen no
		// longer reflect the stored state.
		mPersistence.AssembliesSeen = assembliesSeen;
		mPersistence.AssembliesSeenCount = assembliesSeenCount;
	}

	public override bool OnLoadGame(Hashtable loaded)
	{
		return base.OnLoadGame(loaded);
	}
	
	public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
	{
	}

	public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
	{
		// Always passes true for reconcile, whatever the caller passed.
		base.OnLevelEnd(completeType, true);
	}
	
	public void Awake()
	{
	}
	
	public void Start()
	{
	}
}
