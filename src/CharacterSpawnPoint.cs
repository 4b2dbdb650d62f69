using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

/// <summary>
/// Character spawn.
/// 
/// Basically the same as SpawnPoint, except with custom CharacterSpawning/pooling control.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Spawn Point")]
[ExecuteInEditMode]
public class CharacterSpawnPoint : MonoBehaviour, PmaActions.IRefObject
{
	/// <summary>
	/// One weighted entry for ChooseSpawnDefinition. An entry with Ratio 0 is never picked unless
	/// all ratios are 0, in which case every entry is equally likely.
	/// </summary>
	[System.Serializable]
	public class SpawnData
	{
		public string SpawnDefinitionId;
		public int Ratio;
		public int MinDifficulty = -1;
		public int MaxDifficulty = -1;
	}

	/// <summary>
	/// Record kept while a character from this point is despawned, and read back by RequestRespawn
	/// and GetHelmetChanceOverride. A zero position and identity rotation mean no transform
	/// override. Health and helmet chance use -1 for none.
	/// </summary>
	public class DespawnedAI
	{
		public string SpawnID;
		public Vector3 OverridePosition;
		public Quaternion OverrideRotation;
		public AIController.AlertStates AlertState;
		public float OverrideHealthAmount;
		public float DespawnTime;
		public float OverrideHelmetChance = -1f;

		public DespawnedAI(string id)
		{
			SpawnID = id;
			ClearStateOverrides();
		}

		/// <summary>
		/// Leaves SpawnID, DespawnTime and OverrideHelmetChance as they are.
		/// </summary>
		public void ClearStateOverrides()
		{
			OverridePosition = Vector3.zero;
			OverrideRotation = Quaternion.identity;
			AlertState = AIController.AlertStates.Normal;
			OverrideHealthAmount = -1f;
		}
	}

	public enum CharTypes
	{
		AI,
		Player,
		Civilian
	}

	public int Priority = 0;
	public CharTypes CharacterType;
	public bool IsActive = true;
	public bool OverrideDefaultSpawnSelection = false;
	public bool OverrideDefaultSpawnSelectionObeyingCaps = false;
	public bool HACK_SpawnForStealthTutorial = false;

	public SpawnData[] SpawnDefinitions;
	public AIMovementPath MovementPath;
	public AIMovementPath AlertMovementPath;

	public PlayerDefOverrides PlayerOverrides;
	public AIDefOverrides AIOverrides;

	Vector3 mNextSpawnPosition = Vector3.zero;
	Quaternion mNextSpawnRotation = Quaternion.identity;
	
	DespawnedAI mDespawnedAI;

	List<GameObject> mSpawnedObjects = new List<GameObject>();
	List<AIController> mSpawnedAI = new List<AIController>();

	List<FsmStateAction> mPmaActions = new List<FsmStateAction>();

	public delegate void OnSpawnedDelegate(object sender, GameObject spawnedObject);
	public OnSpawnedDelegate SpawnedDelegate = null;

	string mNextSpawnID = null;

	const string DefaultSpawnDefinitionID = "SOV_GUARD_PISTOL_01";

	[SerializeField] GameObject mModelRoot; // reference to the model root for Editor-safe disposal
	[SerializeField] GameObject mLastModelPrefab;
	[SerializeField] Material mLastModelMaterial;

	AssemblyActivationTracker mAssemblyTracker;

	public bool HasDespawned { get { return (mDespawnedAI != null); } }
	/// <summary>
	/// Both throw when HasDespawned is false, so check it first.
	/// </summary>
	public AIController.AlertStates DespawnedAlertState { get { return mDespawnedAI.AlertState; } }
	public float DespawnedTime { get { return mDespawnedAI.DespawnTime; } }
	public GameObject Target { get; set; }
	public GameObject LastSpawn { get; private set; }
	public int SpawnCount { get; private set; }

	public static CharacterSpawnPoint PlayerSpawnPoint { get { return sPlayerSpawnPoint; } } static CharacterSpawnPoint sPlayerSpawnPoint;

	public string CachedNextSpawnID { get { return mNextSpawnID; } }

	// Determine the closest spawn point group in the parent xform chain. Expensive.
	public SpawnPointGroup MySpawnGroup
	{
		// The walk starts at the parent, so a group on this object itself is ignored. The nearest
		// ancestor wins, and the chain is walked on every read.
		get
		{
			for (Transform tran = transform.parent; tran != null; tran = tran.parent)
			{
				SpawnPointGroup spg = tran.GetComponent<SpawnPointGroup>();
				if (spg != null)
				{
					return spg;
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Repeats the full parent walk each time.
	/// </summary>
	public bool BelongsToASpawnGroup { get { return (MySpawnGroup != null); } }

	// request a spawn
	public void RequestSpawn()
	{
		if (CharacterSpawnManager.Instance.IsQueued(this) == false)
		{
			// The pick is cached so SpawnImpl uses this exact id instead of rolling again.
			mNextSpawnID = ChooseSpawnDefinition();

			if (DMString.IsSpecified(mNextSpawnID))
			{
				// override the despawn info with this object
				mDespawnedAI = new DespawnedAI(mNextSpawnID);

				// A fresh record has helmet chance -1, so GetHelmetChanceOverride falls back to
				// the spawn group.
				CharacterSpawnManager.Instance.QueueSpawn(this);
			}
			else
			{
				string err = "Failed to find an available defId to spawn";
				Debug.LogWarning(err);
				if ( CharacterSpawnManager.Instance.DebugDisplayEnabled )
				{
					CharacterSpawnManager.Instance.DebugReportSpawnError( err );
				}
			}
		}
	}

	public void RequestRespawn()
	{
		// if there is no evidence that we've despawned from this point, bail
		if (mDespawnedAI != null)
		{
			// if we're not already waiting on a spawn on this point, respawn
			if (CharacterSpawnManager.Instance.IsQueued(this) == false)
			{
				string spawnId = mDespawnedAI.SpawnID;
				if (DMString.IsSpecified(spawnId))
				{
					// override our respawn setting to match saved state
					AIOverrides.SpawnAlertState = mDespawnedAI.AlertState;
					// A record made without saved state carries -1, meaning no health override.
					AIOverrides.InitialHealth = mDespawnedAI.OverrideHealthAmount;

					// force the helmetchance to 1 so that it overrides the spawn group
					AIOverrides.AltHatChance = 1.0f;

					// and once we figure out the AI
					OverrideSpawnTransform(mDespawnedAI.OverridePosition, mDespawnedAI.OverrideRotation);

					// ChooseSpawnDefinition returns a cached id first, so the saved id bypasses
					// selection. The AltHatChance set above is replaced in SpawnImpl by the helmet
					// chance saved in this record.
					mNextSpawnID = spawnId;

					CharacterSpawnManager.Instance.QueueSpawn(this);
				}
			}
		}
	}

	/// <summary>
	/// ManagedSpawn and UnmanagedSpawn both run SpawnImpl with no difference.
	/// </summary>
	public GameObject ManagedSpawn()
	{
		return SpawnImpl();
	}
	
	public GameObject UnmanagedSpawn()
	{
		return SpawnImpl();
	}

	/// <summary>
	/// True when caps are obeyed and any listed id maps to a type the manager reports as
	/// unavailable. Empty ids are skipped, and a missing manager gives false.
	/// </summary>
	public bool HasUnavailableOverride()
	{
		if (OverrideDefaultSpawnSelectionObeyingCaps && SpawnDefinitions != null)
		{
			CharacterSpawnManager csm = CharacterSpawnManager.Instance;
			if (csm != null)
			{
				for (int ii = 0; ii < SpawnDefinitions.Length; ++ii)
				{
					string spawnDefinitionId = SpawnDefinitions[ii].SpawnDefinitionId;
					if (DMString.IsSpecified(spawnDefinitionId))
					{
						if (!csm.SpawnDefHasType(csm.DefIDToTypeIndex(spawnDefinitionId)))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// SpawnImpl treats a zero position or identity rotation as no override, each checked on its
	/// own.
	/// </summary>
	public void OverrideSpawnTransform(Vector3 pos, Quaternion rot)
	{
		mNextSpawnPosition = pos;
		mNextSpawnRotation = rot;
	}

	public void ClearOverrideSpawnTransform()
	{
		mNextSpawnPosition = Vector3.zero;
		mNextSpawnRotation = Quaternion.identity;
	}

	// despawns the object instead of destroying it
	public bool Despawn(AIController ai, bool saveState)
	{
		// Returns true only when a respawn record was written. A living character that cannot
		// respawn is still pooled but gives false. Dead characters, or ones without Health or
		// Character, are left alone.
		bool didDespawn = false;

		if (ai != null)
		{
			Health health = ai.GetComponent<Health>();
			Character character = ai.GetComponent<Character>();

			if (health != null && health.CurrentHealth > 0 && character != null)
			{
				didDespawn = ai.CanBeRespawned;

				// if this point is set up to respawn guys, record their state before despawning
				if (didDespawn)
				{
					DespawnedAI spawnData = new DespawnedAI(character.CharacterDef.Identifier);

					// check for a helmet
					Helmet helmet = ai.GetComponent<Helmet>();
					bool hasHelmetOn = helmet != null && helmet.enabled;
					// Saved as exactly 1 or 0 so the respawn restores the helmet instead of
					// rolling again.
					spawnData.OverrideHelmetChance = hasHelmetOn ? 1.0f : 0.0f;

					// save last despawn time
					spawnData.DespawnTime = Time.time;

					// this is a hack for the stealth tutorial - when this is on, we don't save the dude's state, just his ID
					if ( saveState && HACK_SpawnForStealthTutorial == false )
					{
						// Without saved state the position stays zero, so the respawn uses this
						// point's transform.
						spawnData.OverridePosition = ai.transform.position;
						spawnData.OverrideRotation = ai.transform.rotation;
						spawnData.OverrideHealthAmount = health.CurrentHealth;
						// Every state above Normal is stored as Alert.
						spawnData.AlertState = ai.AlertState > AIController.AlertStates.Normal ? AIController.AlertStates.Alert : AIController.AlertStates.Normal;
					}

					// ok, go for the pointer switcheroo - our despawned status now points at this blank one
					mDespawnedAI = spawnData;
				}
				
				// if this character was hibernating, we need to enable it so it can properly despawn (some behaviors subscribe to Disable() messages)
				ai.gameObject.SetActive(true);
				
				CharacterSpawnPool.Despawn(ai.gameObject);
			}
		}
		
		return didDespawn;
	}

	public void ReportCancelledSpawn()
	{
		// Rebuilds a record from the cached id so a later RequestRespawn can queue the same
		// character again.
		mDespawnedAI = new DespawnedAI(CachedNextSpawnID);
	}

	// function that actually stamps out the object
	GameObject SpawnImpl()
	{
		RegisterWithAssemblyTracker();

		// The cap is checked before IsActive. When it is hit, no PMA events fire and
		// SpawnedDelegate is not called.
		if ( CharacterSpawnPool.NumCurrentlySpawnedCharacters >= 16 )
		{
			Debug.LogWarning("Character Spawn ignored. Hit spawn cap of " + 16);
			return null;
		}

		GameObject spawnedObject = null;

		// if we're not active (the player is nowhere near us), don't do squat
		if (IsActive)
		{
			// After RequestSpawn or RequestRespawn this returns the cached id and clears it.
			string spawnDef = ChooseSpawnDefinition();

			CharacterDef def = DefinitionManager.Get<CharacterDef>(spawnDef);

			if (def != null)
			{
				// The override is cleared before creation, so it applies to one spawn only.
				Vector3 pos = mNextSpawnPosition != Vector3.zero ? mNextSpawnPosition : transform.position;
				Quaternion rot = mNextSpawnRotation != Quaternion.identity ? mNextSpawnRotation : transform.rotation;
				ClearOverrideSpawnTransform();

				// Exact type match: a subclass of PlayerDef or AIDef goes to the error branch.
				if (def.GetType() == typeof(PlayerDef))
				{
					PlayerDef playerDef = def as PlayerDef;
					spawnedObject = playerDef.CreateInstance(pos,
															 rot,
															 transform.parent,
															 PlayerOverrides);
				}
				else if (def.GetType() == typeof(AIDef))
				{
					AIDef aiDef = def as AIDef;
					AIOverrides.DefaultPatrolPath = MovementPath;
					AIOverrides.AlertPatrolPath = AlertMovementPath;
					// Must run while mDespawnedAI is still set, because it is cleared only after a
					// successful spawn.
					AIOverrides.AltHatChance = GetHelmetChanceOverride();
					spawnedObject = aiDef.CreateInstance(pos,
														 rot,
														 transform.parent,
														 AIOverrides);
				}
				else
				{
					DMDebug.LogError("CharacterSpawnPoint({0}): Unknown type for SpawnDefinition {1}.", name, def);
				}
			}


			// poolmanager will issue a warning in the case of failure to spawn

			if (spawnedObject != null)
			{			
				SpawnCount++;
				mSpawnedObjects.Add(spawnedObject);
				LastSpawn = spawnedObject;

				// The despawn record is consumed once a character exists; a failed spawn keeps it.
				mDespawnedAI = null;


				AIController aiController = spawnedObject.GetComponent<AIController>();
				if (aiController != null)
				{
					// tell the ai which spawnpointthey came from
					aiController.SourceSpawnPoint = this;

					// and save our spawned ai
					mSpawnedAI.Add(aiController);

					// persist spawn event state
					if (AIOverrides != null)
					{
						if (AIOverrides.SpawnAlertState >= AIController.AlertStates.Alert)
						{
							Senses senses = spawnedObject.GetComponent<Senses>();
							senses.AddTarget(GameObject.FindGameObjectWithTag("Player"));
						}
					}

					// subscribe to the death event handlers
					Health health = spawnedObject.GetComponent<Health>();
					if (health != null)
					{
						// OnAIDeathHandler later removes this AI from mSpawnedAI through
						// OnAIDespawned.
						health.DeathEvent += OnAIDeathHandler;
					}

					if ( HACK_SpawnForStealthTutorial )
					{
						Senses senses = spawnedObject.GetComponent<Senses>();
						
						if ( senses != null )
						{
							senses.enabled = false;
						}
					}
				}

				// if the spawned object is a player, we need to set the camera to focus on it
				PlayerController playerController = spawnedObject.GetComponent<PlayerController>();
				if (playerController != null)
				{
					GameObject cameraObject = GameObject.FindGameObjectWithTag("MainCamera");
					CameraScrolling cameraScroller = cameraObject.GetComponent<CameraScrolling>();
					if (cameraScroller != null)
					{
						// update the the scrolling script's player instance
						cameraScroller.Target = spawnedObject.transform;
						cameraScroller.SetTarget(spawnedObject.transform, true);
					}
				}
			}
			else
			{
				Debug.LogError(string.Format("CharacterSpawnPoint: cannot spawn an object with def {0}. Definition may be invalid, or pool may be empty.", spawnDef));
			}

			// each spawn point has it's own PMA event listeners - send spawned event
			SendPmaEvent(PmaActions.SpawnPointEvent.Events.Spawned);
			// Spawned events fire whenever the point is active, even when nothing was created.
			SendPmaEvent(PmaActions.CharacterSpawnPointEvent.Events.Spawned);
		}

		// Called even when the point is inactive or the spawn failed, with null.
		if (SpawnedDelegate != null)
		{
			SpawnedDelegate(this, spawnedObject);
		}

		return spawnedObject;
	}

	float GetHelmetChanceOverride()
	{
		// if this spawn point was despawned, allow helmets to the point where we knew it before
		if ( mDespawnedAI != null )
		{
			// A saved chance of 0 or 1 from Despawn wins over the group; -1 means none was saved.
			if ( mDespawnedAI.OverrideHelmetChance >= 0f )
			{
				return mDespawnedAI.OverrideHelmetChance;
			}
		}
		
		// otherwise, check for spawn point group
		SpawnPointGroup spawnGroup = MySpawnGroup;
		if (spawnGroup != null)
		{
			return spawnGroup.GetHelmetChance();
		}

		return -1f;
	}

	// destroy all the objects
	public void ResetSpawns()
	{
		// Resetting SpawnCount to 0 lets OnActivationVolumeEnable spawn fresh again.
		foreach (GameObject spawn in mSpawnedObjects)
		{
			CharacterSpawnPool.Despawn(spawn);
		}
		mSpawnedObjects.Clear();
		LastSpawn = null;
		SpawnCount = 0;

		SendPmaEvent(PmaActions.SpawnPointEvent.Events.Reset);
	}

	// this is for spawn volumes
	public void OverrideCharacterDef( string definitionId )
	{
		// Forces capped selection so the manager must still approve the id. A single existing
		// entry keeps its Ratio. Otherwise the list becomes one entry with Ratio 0, which the
		// uniform fallback always picks.
		OverrideDefaultSpawnSelectionObeyingCaps = true;

		if ( SpawnDefinitions != null && SpawnDefinitions.Length == 1)
		{
			SpawnDefinitions[0].SpawnDefinitionId = definitionId;
		}
		else
		{
			SpawnData data = new SpawnData();
			data.SpawnDefinitionId = definitionId;
			SpawnDefinitions = new SpawnData[1] { data };
		}
	}

	// call this when the player enters the volume that this spawn point belongs to
	public void OnActivationVolumeEnable()
	{
		// A pending despawn record takes precedence. Grouped points never spawn fresh from here,
		// and an ungrouped point does so only while SpawnCount is 0.
		if (mDespawnedAI != null)
		{
			// if we are in a respawn situation, respawn
			RequestRespawn();
		}
		else
		{
			// otherwise, look for what we should spawn
			if (BelongsToASpawnGroup == false && SpawnCount == 0)
			{
				RequestSpawn();
			}
		}
	}

	public void OnActivationVolumeDisable()
	{
	}

	public void OnAIDeathHandler(object sender, Health.DamageEventArgs e)
	{
		Health health = sender as Health;

		SendPmaEvent(PmaActions.SpawnPointEvent.Events.OneAIKilled);
		OnAIDespawned(health.GetComponent<AIController>());

		if (mSpawnedAI.Count <= 0)
		{
			SendPmaEvent(PmaActions.SpawnPointEvent.Events.AIDead);
		}
	}

	public void OnAIDespawned( AIController ai )
	{
		if ( ai != null )
		{
			// Clearing LastSpawn lets callers that wait for it to be null, such as
			// CharacterSpawnPointTest, spawn again.
			mSpawnedAI.Remove(ai);
			
			if ( ai.gameObject == LastSpawn )
			{
				LastSpawn = null;
			}
		}
	}

	// for debug and spawn preview
	public string GetAValidSpawnDefinition()
	{
		if (SpawnDefinitions != null)
		{
			foreach (SpawnData spawnStruct in SpawnDefinitions)
			{
				if (spawnStruct.SpawnDefinitionId.Length > 0)
				{
					return spawnStruct.SpawnDefinitionId;
				}
			}
		}

		return DefaultSpawnDefinitionID;
	}

	public void Awake()
	{
		// With ExecuteInEditMode, Awake also runs in the editor. The model and the static player
		// slot are handled only in play mode.
		if ( Application.isPlaying )
		{
			// destroy the model, if any - Editor may save a bundled model glob into the scene
			DestroyModelRoot();

			// if we're a player spawn, save out a static ref
			if (CharacterType == CharTypes.Player)
			{
				// The first player point wins; later ones log an error and are not registered.
				if (sPlayerSpawnPoint == null)
				{
					sPlayerSpawnPoint = this;
				}
				else
				{
					DMDebug.LogError("CharacterSpawnPoint: Multiple player spawn points in level.");
				}
			}			
			else
			{
				HandleRocketOverrideHack();
			}
		}
	}

	// this is sort of a hack, but it avoids editing a lot of spawn points
	// basically, if there are no valid rockets spawning at a point that has rockets, we force an override.
	public void HandleRocketOverrideHack()
	{
		// Any id containing "RPG" (case-sensitive) switches this point to capped selection.
		bool found = false;
		if ( SpawnDefinitions!= null )
		{
			foreach( CharacterSpawnPoint.SpawnData spawn in SpawnDefinitions )
			{
				if (spawn.SpawnDefinitionId.Contains( "RPG" ))
				{
					found = true;
					break;
				}
			}
		}
		
		if (found)
		{
			OverrideDefaultSpawnSelectionObeyingCaps = true;
		}
	}


	public void OnDestroy()
	{
		// Only the registered point clears the static slot.
		if (sPlayerSpawnPoint == this)
		{
			sPlayerSpawnPoint = null;
		}

		MovementPath = null;
		AlertMovementPath = null;
		PlayerOverrides = null;
		AIOverrides = null;
		Target = null;
		LastSpawn = null;
	}

	void DestroyModelRoot()
	{
		if ( mModelRoot != null )
		{
			// Object.Destroy is not allowed in edit mode, so removal there is immediate.
			if (Application.isPlaying)
			{
				Object.Destroy(mModelRoot);
			}
			else
			{
				Object.DestroyImmediate(mModelRoot);
			}
			mModelRoot = null;
			mLastModelPrefab = null;
			mLastModelMaterial = null;
		}
	}

	// choose one of the spawns found in the dictionary
	string ChooseSpawnDefinition()
	{
		// if we have a specified spawn, use that
		if ( string.IsNullOrEmpty(mNextSpawnID) == false)
		{
			// clear the cached value
			string retValue = mNextSpawnID;
			mNextSpawnID = null;
			return retValue;
		}

		// if we don't have overrides we're a "general" character
		if (OverrideDefaultSpawnSelection == false && OverrideDefaultSpawnSelectionObeyingCaps == false && CharacterType == CharTypes.AI && CharacterSpawnManager.Instance != null)
		{
			// AI points without an override defer entirely to the manager, and SpawnDefinitions
			// are ignored.
			return CharacterSpawnManager.Instance.GetNextSpawnID();
		}

		// do regular old spawn selection
		string id = null;

		// do a ratio calc. this could be optimized to be set in an array at registration time
		if (SpawnDefinitions != null)
		{
			int numDefinitions = 0;
			int totalRatioAmount = 0;

			foreach (SpawnData spawnStruct in SpawnDefinitions)
			{
				totalRatioAmount += spawnStruct.Ratio;
				++numDefinitions;
			}

			if (totalRatioAmount > 0)
			{
				// Weighted pick. For example, ratios 3, 1, 0 give a total of 4 and a value from 0
				// to 3: values 0 to 2 pick the first entry, 3 picks the second, and the zero entry
				// is never picked.
				int randomValue = Random.Range(0, totalRatioAmount);

				foreach (SpawnData spawnStruct in SpawnDefinitions)
				{
					if (spawnStruct.Ratio > randomValue)
					{
						id = spawnStruct.SpawnDefinitionId;
						break;
					}
					else
					{
						randomValue -= spawnStruct.Ratio;
					}
				}
			}
			else
			{
				// this is old: just select randomly
				int randomValue = Random.Range(0, numDefinitions);

				// With all ratios 0, every entry is equally likely, including ones with an empty
				// id.
				int ii = -1;
				foreach (SpawnData spawnStruct in SpawnDefinitions)
				{
					++ii;
					if (ii == randomValue)
					{
						id = spawnStruct.SpawnDefinitionId;
						break;
					}
				}
			}
		}

		// AI spawn types only use the chosen id when an override allows it
		if (CharacterType == CharTypes.AI)
		{
			// An AI point returns null unless an override flag is set. With caps obeyed, the id is
			// reported only when the manager approves it, and null is returned otherwise.
			if (id != null)
			{
				if (OverrideDefaultSpawnSelection)
				{
					// if we're overriding the default, spawn a specific character name
					return id;
				}
				else if (OverrideDefaultSpawnSelectionObeyingCaps && CharacterSpawnManager.Instance.RequestSpawn(id))
				{
					// otherwise, go through the manager to pick a valid spawn
					CharacterSpawnManager.Instance.ReportSpawn(id);
					return id;
				}
			}

			return null;
		}
		
		// Player points use the pick as is.
		return id;
	}

	// handle getting our assembly tracker so we can disable stuff properly when we go offscreen
	// called right before spawning but could also be hooked into Start if necessary
	void RegisterWithAssemblyTracker()
	{
		// Looked up once from the parent. If no tracker is found, the lookup repeats on each
		// spawn.
		if (mAssemblyTracker == null)
		{
			mAssemblyTracker = AssemblyActivationTracker.GetParentTracker(transform.parent);
			if (mAssemblyTracker != null)
			{
				mAssemblyTracker.RegisterSpawnPoint(this);
			}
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
		// Iterates a copy so actions may add or remove themselves during dispatch. Only actions
		// typed for SpawnPoint get these events.
		foreach (FsmStateAction action in mPmaActions.ToArray())
		{
			if (action is PmaActions.RefBase<SpawnPoint>)
			{
				(action as PmaActions.RefBase<SpawnPoint>).SendEvent((int)e);
			}
		}
	}
	public void SendPmaEvent(PmaActions.CharacterSpawnPointEvent.Events e)
	{
		// Only actions typed for CharacterSpawnPoint receive these events.
		foreach (FsmStateAction action in mPmaActions.ToArray())
		{
			if (action is PmaActions.RefBase<CharacterSpawnPoint>)
			{
				(action as PmaActions.RefBase<CharacterSpawnPoint>).SendEvent((int)e);
			}
		}
	}
}
