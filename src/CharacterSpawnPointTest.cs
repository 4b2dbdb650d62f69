/*
 * Each frame that the CharacterSpawnPoint on this object has no LastSpawn, gives its first entry a
 * random AI definition and spawns it; override selection skips the manager's global pick.
 */
using UnityEngine;

public class CharacterSpawnPointTest : MonoBehaviour
{
	CharacterSpawnPoint mSpawnPoint;
	AIDef[] mDefinitions;

	public void Awake()
	{
		mSpawnPoint = GetComponent<CharacterSpawnPoint>();
		mSpawnPoint.OverrideDefaultSpawnSelection = true;
		mDefinitions = DefinitionManager.GetDefinitions<AIDef>();
	}

	public void Update()
	{
		if (mSpawnPoint != null && mSpawnPoint.LastSpawn == null)
		{
			int randIndex = UnityEngine.Random.Range(0, mDefinitions.Length);
			string defID = mDefinitions[randIndex].Identifier;
			// Requires at least one SpawnDefinitions entry.
			mSpawnPoint.SpawnDefinitions[0].SpawnDefinitionId = defID;
			mSpawnPoint.UnmanagedSpawn();
		}
	}
}
