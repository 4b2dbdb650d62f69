/*
 * Tracks whether an assembly's activation volumes are on, and which AI it spawned. Any volume
 * change reaches every live tracker, which recomputes AnyActive and AllActive from its own
 * volumes. When AnyActive flips, ActivationChangedEvent fires. On deactivation, the tracker counts
 * living alert AI plus alert despawns from the last 3 seconds, holds that count for 0.5 s, and
 * reports it only if the assembly is still inactive. A reset despawns the tracked AI, keeps the
 * spawn points that accept respawn, and then asks each one to respawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssemblyActivationTracker : MonoBehaviour {

	/// <summary>
	/// Static registry: each tracker adds itself in Awake and removes itself in OnDestroy.
	/// </summary>
	public static List<AssemblyActivationTracker> AllAssemblyTrackers = new List<AssemblyActivationTracker>();

	public bool HasVolumes { get { return Volumes.Count > 0; } }
 
	/// <summary>
	/// Only Recalculate sets these. With no volumes, AllActive is true and AnyActive is false.
	/// </summary>
	public bool AnyActive { get; private set; }
	public bool AllActive { get; private set; }
	public int RoomIndex { get; private set; }

	public GameObject ExitDoor { get; set; }
	public LevelGoalSearchable GoalSearchable { get; set; }

	public ActivationTrackerChanged ActivationChangedEvent;

	public List<ActivationVolume> Volumes = new List<ActivationVolume>();

	private List<AIController> mSpawnedChildAI = new List<AIController>();

	private List<CharacterSpawnPoint> mSpawnPoints = new List<CharacterSpawnPoint>();

	private List<CharacterSpawnPoint> mDespawnedPoints = new List<CharacterSpawnPoint>();

	private readonly float mLeftBehindAIReportDelay = 0.5f;

	/// <summary>
	/// Time.time at which Update reports the pending count; zero means no report is pending.
	/// </summary>
	private float mLeftBehindAIReportTime = 0;

	private int mLeftBehindAICount = 0;
	
	void Awake()
	{
		AllAssemblyTrackers.Add(this);
		
		// The event is static, so every tracker recalculates on any volume's change. OnDestroy
		// unsubscribes so the event does not keep calling destroyed trackers.
		ActivationVolume.VolumeChangedEvent += OnVolumeChanged;
	}
	
	void Update()
	{
		// A deactivation at 10.0 s sets 10.5 s. The count is reported then only if the assembly
		// has not reactivated, and the pending state is cleared either way.
		if (mLeftBehindAIReportTime > 0 && Time.time >= mLeftBehindAIReportTime)
		{
			if (AnyActive)
			{
				Debug.LogError("TELL MORGAN! Discarding a AI Left Behind penalty because the Assembly still seems to be active.");
			}
			else
			{
				ReportLeftBehindAI(mLeftBehindAICount);
			}

			mLeftBehindAIReportTime = 0;
			mLeftBehindAICount = 0;
		}
	}

	void OnDestroy()
	{
		ActivationVolume.VolumeChangedEvent -= OnVolumeChanged;

		AllAssemblyTrackers.Remove(this);
		Volumes.Clear();
		ExitDoor = null;
		GoalSearchable = null;
		ActivationChangedEvent = null;
		mSpawnedChildAI.Clear();
		mSpawnPoints.Clear();
		mDespawnedPoints.Clear();
	}
	
	/// <summary>
	/// Keeps only the objects that carry an ActivationVolume. Because AnyActive starts false, an
	/// already active volume makes this Recalculate raise ActivationChangedEvent.
	/// </summary>
	public void Init(int roomIndex, GameObject[] vols) {
		RoomIndex = roomIndex;
		for (int i = 0; i < vols.Length; i++) {
			ActivationVolume vol = vols[i].GetComponent<ActivationVolume>();
			if (vol != null) {
				Volumes.Add(vol);
			}
		}

		Recalculate();
	}
	
	/// <summary>
	/// Climbs to the hierarchy root and checks only that root object, so a tracker on an
	/// intermediate parent is not found.
	/// </summary>
	public static AssemblyActivationTracker GetParentTracker(Transform t)
	{
		AssemblyActivationTracker atracker = null;
		while(t != null && t.parent != null)
			t = t.parent;
		if (t != null)
			atracker = t.GetComponent<AssemblyActivationTracker>();
		return atracker;
	}
	
	public void RegisterAI(AIController ai)
	{
		if (ai != null && !mSpawnedChildAI.Contains(ai))
			mSpawnedChildAI.Add(ai);
	}

	public void RegisterSpawnPoint(CharacterSpawnPoint spawnPoint)
	{
		if (spawnPoint != null && !mSpawnPoints.Contains(spawnPoint))
			mSpawnPoints.Add(spawnPoint);
	}
	
	public void DeRegisterAI(AIController ai)
	{
		if (mSpawnedChildAI.Contains(ai))
			mSpawnedChildAI.Remove(ai);
	}

	void OnVolumeChanged(object sender, ActivationVolumeEventArgs e)
	{
		Recalculate();
	}
	
	private void Recalculate()
	{
		// Check for whole Assembly activation state
		bool newAllActive = true;
		bool newAnyActive = false;
		for (int i = 0; i < Volumes.Count; i ++)
		{
			if (Volumes[i].IsActive)
				newAnyActive = true;
			else
				newAllActive = false;
		}

		// Only a change in AnyActive notifies listeners; a change to AllActive alone is stored
		// silently.
		bool activationChanged = AnyActive != newAnyActive;
		AnyActive = newAnyActive;
		AllActive = newAllActive;
		if (activationChanged)
			AssemblyActivationChanged(newAnyActive);
	}

	private void AssemblyActivationChanged(bool newActive)
	{
		if (!newActive)
		{
			// Check for tracked characters that were spawned by a despawned station
			CheckForLeftBehindAI();
		}

        if (ActivationChangedEvent != null)
			ActivationChangedEvent(this);
	}
	
	
	//
	// AI Left Behind Penalty
	//

	public int GetNumAlertAI()
	{
		int nAI = 0;
		for (int i = 0; i < mSpawnedChildAI.Count; i ++)
		{
			AIController ai = mSpawnedChildAI[i];
			
			// Counts living tracked AI that reached at least Surprised and can be respawned.
			if (ai != null && ai.HighestPreviousAlertState >= AIController.AlertStates.Surprised
			    && ai.CanBeRespawned) 
			{
				Health aiHealth = ai.GetComponent<Health>();
				if (aiHealth != null && aiHealth.CurrentHealth > 0)
					nAI ++;
			}
		}
		
		return nAI;
	}
	
	private void CheckForLeftBehindAI()
	{
		int nAI = GetNumAlertAI();
		
		// Count up on all despawned stations that are still active
		for (int i = 0; i < mSpawnPoints.Count; i ++)
		{
			// A despawned station counts if its AI was at least Surprised and the despawn is
			// recent: despawned at 7.5 s and checked at 10 s gives dt 2.5, which is counted.
			if (mSpawnPoints[i].HasDespawned &&
			    mSpawnPoints[i].DespawnedAlertState >= AIController.AlertStates.Surprised)
			{
				const float eventValidTime = 3;
				float dt = Time.time - mSpawnPoints[i].DespawnedTime;
				if (dt <= eventValidTime)
					nAI++;
			}
		}

		if (nAI > 0)
		{
			if (mLeftBehindAIReportDelay > 0)
			{
				mLeftBehindAIReportTime = Time.time + mLeftBehindAIReportDelay;
				mLeftBehindAICount = nAI;
			}
			else
				ReportLeftBehindAI(nAI);
		}
	}

	private void ReportLeftBehindAI(int count)
	{
		StatsModel stats = StatsModel.GetStatsModel();
		if (stats != null)
			stats.AddEvent(StatsEventTypes.AttackEnemyLeft, count);
	}
	
	//
	// Assembly AI Reset
	//

	public void ResetAssemblyAI()
	{
		// Despawning first fills mDespawnedPoints, which RespawnAI then walks.
		DespawnAI(false);
		RespawnAI();
	}
	
	// Call this respond to a spawn cancel notification from the spawn point,
	// to clear its state out of this tracker.
	public void ReportCancelledSpawn(CharacterSpawnPoint spawnPoint)
	{
		spawnPoint.ReportCancelledSpawn();
	}
	
	private void DespawnAI(bool saveState)
	{
		// This will cause the unspawned AIControllers to
		// notify us, so they'll get cleared from our list.
		if (CharacterSpawnManager.Instance != null)
			CharacterSpawnManager.Instance.CancelQueuedSpawnsInAssembly(this);
		
		// Despawn all tracked AI
		for (int i = mSpawnedChildAI.Count - 1; i >= 0; i --)
		{
			AIController ai = mSpawnedChildAI[i];
			DespawnAI(ai, saveState);
		}
		mSpawnedChildAI.Clear();
	}
	
	private void DespawnAI(AIController ai, bool saveState)
	{
		if (ai != null)
		{
            CharacterSpawnPoint spawnPoint = ai.SourceSpawnPoint;
			// Only spawn points whose Despawn returns true are kept for RespawnAI.
			if (spawnPoint != null &&
			    spawnPoint.Despawn(ai, saveState))
			{
				// This spawn point advertized that it can be respawned
				mDespawnedPoints.Add(spawnPoint);
			}
		}
	}

	public void ReportRespawn(CharacterSpawnPoint spawnPoint)
	{
		mDespawnedPoints.Remove(spawnPoint);
	}
	
	private void RespawnAI()
	{
		for (int i = 0; i < mDespawnedPoints.Count; i ++)
		{
			RespawnAI(mDespawnedPoints[i]);
		}
		mDespawnedPoints.Clear();
	}
	
	private void RespawnAI(CharacterSpawnPoint spawnPoint)
	{
		spawnPoint.RequestRespawn();
	}

	public int SpawnedAICount { get { return mSpawnedChildAI.Count; } }
	/// <summary>
	/// Counts non-null registered spawn points marked HasDespawned; TotalAICount adds
	/// SpawnedAICount to this.
	/// </summary>
	public int DespawnedAICount
	{
		get
		{
			int n = 0;
			for (int i = 0; i < mSpawnPoints.Count; i++)
			{
				if (mSpawnPoints[i] != null && mSpawnPoints[i].HasDespawned)
				{
					n++;
				}
			}
			return n;
		}
	}
	public int TotalAICount { get { return SpawnedAICount + DespawnedAICount; } }
}
