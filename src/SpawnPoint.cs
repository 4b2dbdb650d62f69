/*
 * Clones a disabled template into the level and tracks what came out of it: Spawn instantiates the
 * template, collects its AI, triggers any CharacterSpawnPoint inside the clone, and wires each
 * tracked AI's death back here. Requests made before the level mode is initialized wait for
 * LevelFlow's level-start event. Registered PlayMaker actions are told about spawns, resets and
 * deaths.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

[AddComponentMenu("Welvidex/Systems/Spawn Point")]
public class SpawnPoint : MonoBehaviour, PmaActions.IRefObject
{

	public GameObject SpawnTemplate;

	public AIController.AlertStates SpawnAlertState;

	/// <summary>
	/// Set when Spawn runs before the level mode is initialized; OnLevelStarted spawns only while
	/// it is still set.
	/// </summary>
	private bool mIsSpawnRequestedEarly = false;
	public bool IsActive = true;

	private List<GameObject> mSpawnedObjects = new List<GameObject>();
	private List<AIController> mSpawnedAI = new List<AIController>();

	private List<FsmStateAction> mPmaActions = new List<FsmStateAction>();

	public GameObject Target { get; set; }
	public GameObject LastSpawn { get; private set; }
	public int SpawnCount { get; private set; }

	public List<AIController> SpawnedAI { get { return mSpawnedAI; } }

	public void Spawn()
	{
		if (IsActive)
		{
			if (LevelFlow.Instance != null && LevelFlow.Instance.IsModeInitialized)
			{
				if (SpawnTemplate != null)
				{
					// The clone takes the template's own position, rotation and parent, not this
					// component's transform.
					GameObject spawnedObject = (GameObject)Instantiate(SpawnTemplate, SpawnTemplate.transform.position, SpawnTemplate.transform.rotation);
					spawnedObject.transform.parent = SpawnTemplate.transform.parent;
					spawnedObject.SetActive(true);

					SpawnCount++;
					mSpawnedObjects.Add(spawnedObject);
					LastSpawn = spawnedObject;

					// init any ai components we might have
					AIController[] aiAry = spawnedObject.GetComponentsInChildren<AIController>();
					mSpawnedAI.AddRange(aiAry);

					foreach (AIController ai in aiAry)
					{
						InitAI(ai);
					}

					// also grab spawn point objects
					CharacterSpawnPoint[] charSpawns = spawnedObject.GetComponentsInChildren<CharacterSpawnPoint>();

					// Nested points spawn directly, bypassing the manager queue; a null result
					// from the spawn cap, an inactive point or a missing definition is skipped.
					foreach (CharacterSpawnPoint spawn in charSpawns)
					{
						GameObject spawnedAIObject = spawn.UnmanagedSpawn();

						if (spawnedAIObject != null)
						{
							AIController ai = spawnedAIObject.GetComponent<AIController>();
							// These AI are tracked here as well as in their own spawn point, so
							// both receive the death event.
							InitAI(ai);
							mSpawnedAI.Add(ai);
						}
					}
				}
				else
				{
					Debug.LogError("Spawn: SpawnTemplate has not been set or is invalid - cannot spawn an object");
				}

				// each spawn point has it's own PMA event listeners - send spawned event
				SendPmaEvent(PmaActions.SpawnPointEvent.Events.Spawned);
			}
			else if (LevelFlow.Instance != null)
			{
				// Without a LevelFlow instance the request is dropped; otherwise it waits for the
				// level-start event.
				mIsSpawnRequestedEarly = true;
				LevelFlow.Instance.LevelStartEvent += OnLevelStarted;
			}
		}
	}

	// used by reinforcements office integration - all this dude's spawn point AI are going to get disabled, and then respawned.
	public void DespawnRespawnAI()
	{
		// Despawn runs without saved state, so each respawn uses its source point's own transform,
		// default health and normal alert state; only the id and helmet status carry over. Despawn
		// skips AI with no health left.
		for (int ii = 0; ii < mSpawnedAI.Count; ++ii)
		{
			AIController aiController = mSpawnedAI[ii];

			if (aiController != null)
			{
				Character character = aiController.GetComponent<Character>();
				if (character != null)
				{
					string defId = character.CharacterDef.Identifier;
					CharacterSpawnPoint source = aiController.SourceSpawnPoint;

					if (source != null && DMString.IsSpecified(defId) )
					{
						// despawn requires these characters to be active
						aiController.gameObject.SetActive(true);

						source.Despawn(aiController, false);
						source.RequestRespawn();
					}
				}
			}
		}
	}


	public void ResetSpawns()
	{
		foreach (GameObject spawn in mSpawnedObjects)
		{
			if (spawn != null)
			{
				// Unity's null comparison treats destroyed AIControllers as null, so stale entries
				// are pruned along with any AI parented under this clone.
				mSpawnedAI.RemoveAll(ai => ai == null || ai.transform.IsChildOf(spawn.transform));
			}
			Destroy(spawn);
		}
		mSpawnedObjects.Clear();
		LastSpawn = null;
		SpawnCount = 0;

		SendPmaEvent(PmaActions.SpawnPointEvent.Events.Reset);
	}

	public void OnAIDeathHandler(object sender, Health.DamageEventArgs e)
	{
		Health health = sender as Health;
		AIController aiController = health.GetComponent<AIController>();
		// Removed before the count check so the last death triggers AIDead.
		mSpawnedAI.Remove(aiController);

		SendPmaEvent(PmaActions.SpawnPointEvent.Events.OneAIKilled);
		if (mSpawnedAI.Count <= 0)
		{
			SendPmaEvent(PmaActions.SpawnPointEvent.Events.AIDead);
		}
	}

	public void Awake()
	{
		// deactivate the template so that it's components don't activate
		if (SpawnTemplate != null)
		{
			// Strips the template and every descendant from all activation volumes so no volume
			// can re-enable the inactive source.
			DeactivateSpawnTemplate(SpawnTemplate);
			SpawnTemplate.SetActive(false);
		}
	}

	public void Start()
	{
	}

	public void OnDisable()
	{
		if (mIsSpawnRequestedEarly && LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelStartEvent -= OnLevelStarted;
		}
	}

	public void OnDestroy()
	{
		mSpawnedObjects.Clear();
		mSpawnedAI.Clear();
		mPmaActions.Clear();
	}

	private void DeactivateSpawnTemplate(GameObject template)
	{
		foreach (Transform child in template.transform)
		{
			DeactivateSpawnTemplate(child.gameObject);
		}

		foreach (ActivationVolume activationVolume in ActivationVolumeManager.AllActivationVolumes)
		{
			activationVolume.RemoveActivationObject(template);
		}
	}

	private void InitAI(AIController ai)
	{
		// Alert-level spawns get the Player-tagged object as a Senses target rather than an
		// assigned state; lower states are set directly.
		if (SpawnAlertState >= AIController.AlertStates.Alert)
		{
			Senses senses = ai.GetComponent<Senses>();
			senses.AddTarget(GameObject.FindGameObjectWithTag("Player"));
		}
		else
		{
			ai.AlertState = SpawnAlertState;
		}

		Health health = ai.GetComponent<Health>();
		health.DeathEvent += OnAIDeathHandler;
	}

	public void OnLevelStarted(object sender, LevelFlowEventArgs e)
	{
		if (mIsSpawnRequestedEarly)
		{
			Spawn();
		}

		// Cleared and unsubscribed so the deferred spawn happens only once.
		mIsSpawnRequestedEarly = false;

		if (LevelFlow.Instance != null)
		{
			LevelFlow.Instance.LevelStartEvent -= OnLevelStarted;
		}
	}

	// PMA integration
	public void AddPmaAction(FsmStateAction action)
	{
		mPmaActions.Add(action);
	}
	public void RemovePmaAction(FsmStateAction action)
	{
		mPmaActions.Remove(action);
	}

	public void SendPmaEvent(PmaActions.SpawnPointEvent.Events e)
	{
		// Iterates a copy so listeners may add or remove actions during dispatch; only
		// RefBase<SpawnPoint> actions receive the event.
		foreach (FsmStateAction action in mPmaActions.ToArray())
		{
			if (action is PmaActions.RefBase<SpawnPoint>)
			{
				(action as PmaActions.RefBase<SpawnPoint>).SendEvent((int)e);
			}
		}
	}
}
