/*
 * Gives AI characters sight, sound and touch senses and turns what they sense into alert or attack
 * reactions. Static senders (SendStealthEvent, SendTouchEvent, SenseTouchEvent) choose listeners
 * from the shared AllSenses registry and call SenseEvent on each, at once or through the
 * AIManager's delayed list that UpdateDelayedSenseEvents drains. Each instance also scans for
 * visible SenseTargets in its own time slice of frames. Every path ends in GoToAttack, which hands
 * the target to the SenseData in mTarget, or in GoToAlert, which may trigger a surprise on the
 * AIController. Vision bounds are built in Awake or OnCreated, and the vision code reads them
 * after that.
 */
using UnityEngine;
using System.Collections.Generic;

// Senses class provides sight and sound senses for AI's
[AddComponentMenu("Welvidex/AI/Senses")]
public class Senses : MonoBehaviour
{
	public SenseBounds[] VisionSenseBounds { get; private set; }
	public Transform LookSource { get; private set; }
	public GameObject Target { get { return mTarget.Target; } }
	public float TargetLastSenseTime { get { return mTarget.LastSenseTime; } }
	public float CurrentTargetFirstSenseTime { get { return mTarget.FirstSenseTime; } }
	public Vector3 TargetLastKnownPosition { get { return mTarget.TargetPosition; } }
	public float LastTargetFirstSenseTime { get; private set; }
	public GameObject LastTarget { get; private set; }

	/// <summary>
	/// Tuning values shared with the SenseData built in Awake. MinTimeToResurprise is used by
	/// GoToAlert; the three SpotTarget values are used by UpdateVision.
	/// </summary>
	[System.Serializable]
	public class Config
	{
		/// <summary>
		/// When false, SenseEvent ignores every incoming event. UpdateVision and AddTarget do not
		/// check this flag.
		/// </summary>
		public bool ListenForSenseEvents = false;
		public float SenseLostDist = 5.0f;
		public float SenseLostTime = 30;
		public float MinTimeToResurprise = 5.0f;
		public float SpotTargetDistanceThreshold = 10.0f;
		/// <summary>
		/// Seconds after first spotting a far-off enemy before the sighting window opens;
		/// SpotTargetTimeMax is when it closes, also counted from first spotting.
		/// </summary>
		public float SpotTargetTimeMin = 1.0f;
		public float SpotTargetTimeMax = 3.0f;
	}

	public enum SenseEventType
	{
		None,
		Sight,
		Sound,
		Touch,
		SoftSight
	}

	/// <summary>
	/// One sensed occurrence. A single instance may be shared by many listeners and by many delayed
	/// entries.
	/// </summary>
	public class SenseEventInfo
	{
		public SenseEventType Type;
		public GameObject Source; 
		public Vector3 Position;
		public bool CheckVisionBounds;
		public bool CheckLineOfSight;
		public StealthDef.StealthReactionType ReactionType;
		public StealthDef.StealthEventType StealthEventType;
		public bool IsMajor;
		public bool IsGunShot;
		public bool IsCorpse;
		public bool IsSleeping;

		/// <summary>
		/// Short form used for touch, sight and direct targeting. Position comes from the source,
		/// or is zero when the source is null, and the radius is 0.
		/// </summary>
		public SenseEventInfo(SenseEventType type, GameObject source, StealthDef.StealthReactionType reactionType) : this(type, source, (source != null) ? source.transform.position : Vector3.zero, 0, false, false, reactionType, StealthDef.StealthEventType.None) { }
		public SenseEventInfo(SenseEventType type, GameObject source, Vector3 position, float radius, bool checkVisionBounds, bool checkLineOfSight, StealthDef.StealthReactionType reactionType, StealthDef.StealthEventType eventType)
		{
			Type = type;
			Source = source;
			Position = position;
			CheckVisionBounds = checkVisionBounds;
			CheckLineOfSight = checkLineOfSight;
			ReactionType = reactionType;
			// Any radius above the VO setting's minor limit counts as major. The short constructor
			// passes 0.
			IsMajor = radius > VOManager.Settings.SenseMinorMaxRadius;
			StealthEventType = eventType;

			if (source != null)
			{
				RagdollTimer ragdollTimer = source.GetComponent<RagdollTimer>();
				// A source with a RagdollTimer is treated as a body: tranquilized means sleeping,
				// otherwise it is a corpse. Without one, both flags stay false.
				if (ragdollTimer)
				{
					IsSleeping = ragdollTimer.IsTranquilized;
					IsCorpse = !IsSleeping;
				}

				// A gunshot is either the declared event type or a source that carries a Gun
				// component.
				IsGunShot = (eventType == StealthDef.StealthEventType.GunShot) ||
					(source.GetComponent<Gun>() != null);
			}
		}
	}

	/// <summary>
	/// An event queued for one listener, to be delivered once Time.time reaches EventTime.
	/// </summary>
	public class DelayedSenseEvent
	{
		public SenseEventInfo EventInfo;
		public Senses TargetSenses;
		public float EventTime;
		
		public DelayedSenseEvent(SenseEventInfo eventInfo, Senses targetSenses, float eventTime)
		{
			EventInfo = eventInfo;
			TargetSenses = targetSenses;
			EventTime = eventTime;
		}

		/// <summary>
		/// If there is no AIManager, the event is dropped and never delivered.
		/// </summary>
		public static void Add(DelayedSenseEvent delayedEvent)
		{
			if (AIManager.Instance != null)
			{
				AIManager.Instance.DelayedSenseEvents.Add(delayedEvent);
			}
		}
	}

	public Config SenseConfig;
	public GameObject VisionBoundsPrefab;
	public string LookSourceTransformName = "head";

	/// <summary>
	/// Shared 0.4 s delay. It sets the wait before the sensed-by stat, the grace period in
	/// GetNumEnemiesAwareOfPlayer and the BulletImpact radio trigger value.
	/// </summary>
	private const float mSensedByEventDelayTime = 0.4f;
	/// <summary>
	/// Vision scans run on one frame out of every eight for each instance.
	/// </summary>
	private const int TimeSliceBucketCount = 8;

	/// <summary>
	/// Time of the last OnPlayerSensed call, or 0 when no stat is waiting to be sent.
	/// </summary>
	private float mSensedByEventRequestTime = 0;
	// Spot target (partial vision randomization)
	float SpotTargetStartTime = -1;
	float SpotTargetEndTime = -1;

	public SenseEventInfo LastSenseEvent;

	/// <summary>
	/// Current target state. It is created in Awake and used without a null check by Update,
	/// OnDespawned and the targeting methods.
	/// </summary>
	private SenseData mTarget = null;

	/// <summary>
	/// SenseTargetIDs that have already alerted this AI. It lets targets that cannot be re-sensed
	/// cause an alert only once, and is cleared on despawn.
	/// </summary>
	private List<int> mAlertCauserIDs = new List<int>();

	// Cached
	private int mTimeSliceBucketIndex = 0;
	private Character mCharacter = null;
	private CharacterAudio mCharacterAudio = null;
	private AIController mAIController = null;
	private Health mHealth = null;

	// Static
	public static List<Senses> AllSenses = new List<Senses>();
	private static int mVisionRaycastMask = 0;
	private static int mCharacterMask = 0;
	private static int mSensesIndexCounter = 0;
	/// <summary>
	/// Scratch list shared by the static senders. Each sender leaves it empty when it is done.
	/// </summary>
	private static List<Senses> mSenseScratchList = new List<Senses>();
	

	/// <summary>
	/// AIs without a Character set up bounds in Awake; characters wait for OnCreated. The value is
	/// only correct once Awake has cached mCharacter.
	/// </summary>
	bool InitVisionBoundsInAwake { get { return mCharacter == null; } }

	static int VisionRaycastMask
	{
		get
		{
			// A value of 0 means the mask has not been computed yet; it is then built once and
			// cached.
			if (mVisionRaycastMask == 0) 
			{
				// Everything except the built-in Ignore Raycast layer, plus the sight blocking layer
				mVisionRaycastMask = ~(1 << 2) | (int)DMLayerMask.LayerToMask("BlockAISight");
			}
			return mVisionRaycastMask;
		}
	}

	static int CharacterMask
	{
		get
		{
			if (mCharacterMask == 0)
			{
				mCharacterMask = (int)DMLayerMask.LayerToMask("Character");
			}
			return mCharacterMask;
		}
	}

	bool IsDead { get { return (mHealth != null && mHealth.CurrentHealth <= 0.0f); } }
	AIController.AlertStates AlertState { get { return (mAIController != null) ? mAIController.AlertState : AIController.AlertStates.Normal; } }

	// MonoBehaviour
	public void OnSpawned()
	{
		// Gives each spawn the next counter value, which spreads instances across the eight frame
		// buckets. Example: index 11 falls in bucket 3, so this instance scans on frames 3, 11, 19
		// and so on.
		mTimeSliceBucketIndex = mSensesIndexCounter++; // will be mod'd as used
	}

	/// <summary>
	/// Returns the instance to a fresh state for pooling: pending delayed events, any waiting stat,
	/// the target, the spot window and the alert history are all cleared.
	/// </summary>
	public void OnDespawned()
	{
		RemoveFromDelayedEvents();
		mSensedByEventRequestTime = 0;
		mTarget.Reset(null);
		LastTargetFirstSenseTime = -1;
		ResetSpotTarget();
		LastTarget = null;
		mAlertCauserIDs.Clear();
		enabled = true;
	}

	void RemoveFromDelayedEvents()
	{
		// Remove from AIManager's DelayedSenseEvents
		if (AIManager.Instance != null)
		{
			// Walks backwards so that RemoveAt does not shift entries that are still to be
			// checked.
			for (int i = AIManager.Instance.DelayedSenseEvents.Count - 1; i >= 0; i--)
			{
				if (AIManager.Instance.DelayedSenseEvents[i].TargetSenses == this)
				{
					AIManager.Instance.DelayedSenseEvents.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Called with the AIManager's queue. Due events are delivered and removed, null entries are
	/// dropped, and entries that are not yet due stay. Events are delivered in reverse list order.
	/// </summary>
	public static void UpdateDelayedSenseEvents(List<DelayedSenseEvent> delayedEvents)
	{
		for (int i = delayedEvents.Count - 1; i >= 0; --i)
		{
			DelayedSenseEvent eventData = delayedEvents[i];
			if (eventData == null)
			{
				delayedEvents.RemoveAt(i);
				continue;
			}
			if (Time.time >= eventData.EventTime)
			{
				// The listener may have been destroyed while the event waited; the entry is still
				// removed.
				if (eventData.TargetSenses != null && eventData.EventInfo != null)
				{
					eventData.TargetSenses.SenseEvent(eventData.EventInfo);
				}
				delayedEvents.RemoveAt(i);
			}
		}	
	}

	/// <summary>
	/// Central handler for delivered events. It ignores the event if senses are disabled, the AI is
	/// dead, the source is gone, or the source is the AI itself. It then filters by distance,
	/// vision bounds and line of sight before reacting.
	/// </summary>
	void SenseEvent(SenseEventInfo senseEvent)
	{
		if (SenseConfig == null || !SenseConfig.ListenForSenseEvents || Configuration.IsEnabled(Configuration.Features.DisableSenses)) 
		{
			return;
		}

		if (IsDead) 
		{
			return;
		}

		if (senseEvent.Source == null)
		{
			// May not have died for this delayed event?
			return;
		}

		if (senseEvent.Source == gameObject)
		{
			return;
		}

		// An event only matters if its source is at least as close as the current target, or if
		// there is no valid target. Each later check can only turn this from true to false.
		bool isCloser = IsCloserTarget(mTarget, senseEvent.Source);

		// Check Bounds here
		if (isCloser && senseEvent.CheckVisionBounds)
		{
			bool isIn = false;
			// The event position must fall inside at least one bounds volume that is active for
			// the current alert state.
			for (int i = 0; i < VisionSenseBounds.Length; i++)
			{
				SenseBounds bounds = VisionSenseBounds[i];
				if (bounds.ActiveForAlertState(AlertState))
				{
					if (bounds.Bounds.IsIntersect(senseEvent.Position))
					{
						isIn = true;
						break;
					}
				}
			}
			isCloser = isIn;
		}

		// If visible, check line of sight
		if (isCloser && senseEvent.CheckLineOfSight)
		{
			// The ray goes to the event position, not to the source's transform.
			isCloser = VisionRaycast(LookSource.position, senseEvent.Position, senseEvent.Source);
		}

		if (isCloser)
		{
			// Alert-type events and events from friends raise an alert; everything else makes the
			// source the attack target.
			if (senseEvent.ReactionType == StealthDef.StealthReactionType.Alert ||
				Team.IsFriend(gameObject, senseEvent.Source))
			{
				GoToAlert(senseEvent);
			}
			else
			{
				GoToAttack(senseEvent);
			}
		}
	}

	/// <summary>
	/// Fills results with each enabled, active, living listener that is near enough. Inside Radius
	/// always qualifies. Otherwise the listener qualifies if it is on screen, when the def allows
	/// that, or inside the source's SenseEventBounds, when the def allows that. AbsoluteMaxDistance
	/// excludes a listener in every case, but only when it is above zero.
	/// </summary>
	private static void GetRelevantSenses(GameObject source, Vector3 position, StealthDef def, AssemblyActivationTracker limitToTrackerChildren, List<Senses> results)
	{
		results.Clear();
		float radiusSqr = def.Radius * def.Radius;
		float maxSqr = def.AbsoluteMaxDistance * def.AbsoluteMaxDistance;
		for (int i = 0; i < AllSenses.Count; i++)
		{
			Senses senses = AllSenses[i];
			if (senses == null || !senses.enabled || !senses.gameObject.activeInHierarchy || senses.IsDead)
			{
				continue;
			}

			if (limitToTrackerChildren != null && 
				(senses.mAIController != null) &&
				senses.mAIController.AssemblyTracker != limitToTrackerChildren)
			{
				continue;
			}
			
			Vector3 senseVectPosition = senses.transform.position;
			float distSqr = (senseVectPosition - position).sqrMagnitude;
			if (maxSqr > 0 && distSqr > maxSqr)
			{
				continue;
			}

			// A radius of 0 skips the distance test, so only the on-screen and custom-bounds paths
			// can add the listener.
			if (radiusSqr > 0 && distSqr <= radiusSqr)
			{
				results.Add(senses);
			}
			else
			{
				if (def.IncludeOnScreen)
				{
					CharacterViewportBounds viewportBounds = senses.GetComponent<CharacterViewportBounds>();
					if (viewportBounds != null &&
						viewportBounds.enabled &&
						viewportBounds.IsOnScreen)
					{
						results.Add(senses);
						continue;
					}
				}

				if (def.IncludeCustomAlertBounds && 
					source != null)
				{
					SenseEventBounds customBounds = source.GetComponent<SenseEventBounds>();
					if (customBounds != null &&
						customBounds.BoundsObject != null &&
						customBounds.BoundsObject.IsIntersect(senseVectPosition))
					{
						results.Add(senses);
					}
				}
			}
		}
	}

	/// <summary>
	/// Broadcasts one stealth event to every relevant listener. A def with no radius and neither
	/// inclusion flag reaches nobody.
	/// </summary>
	public static void SendStealthEvent(GameObject source, Vector3 position, StealthDef def, AssemblyActivationTracker limitToTrackerChildren)
	{
		// only listening for stealth events with radius!
		if (def.Radius > 0 || def.IncludeOnScreen || def.IncludeCustomAlertBounds)
		{
			// Only sight events are checked against vision bounds; sound and touch ignore facing.
			bool checkVisionBounds = def.SenseType == SenseEventType.Sight;
			SenseEventInfo senseEvent = new SenseEventInfo(def.SenseType, source, position, def.Radius, checkVisionBounds, def.CheckLineOfSight, def.ReactionType, def.EventType);

			// Go through all senses, store relevant ones in a scratch array
			GetRelevantSenses(source, position, def, limitToTrackerChildren, mSenseScratchList);

			int numRelevant = mSenseScratchList.Count;
			float time = Time.time; // all delayed event times use the same initial time for staggering
			for (int i = 0; i < numRelevant; ++i)
			{
				float delay = def.SenseDelay;
				if (def.SenseStaggerLength > 0)
				{
					// Spreads delivery evenly over the stagger length. Example: 4 listeners,
					// SenseDelay 0.5 and stagger 1 give delays of 0.5, 0.75, 1.0 and 1.25 s. The
					// first listener gets no stagger.
					float staggerDelay = (def.SenseStaggerLength * i) / numRelevant;
					delay += staggerDelay;
				}

				// With no delay the listener reacts now, inside this call; otherwise it is queued
				// on the AIManager.
				if (delay > 0)
				{						
					DelayedSenseEvent delayedEvent = new DelayedSenseEvent(senseEvent, mSenseScratchList[i], time + delay);
					DelayedSenseEvent.Add(delayedEvent);
				}
				else
				{
					mSenseScratchList[i].SenseEvent(senseEvent);
				}
			}

			// clear out list as we're done, for the most part anyway.
			mSenseScratchList.Clear();
		}
	}

	/// <summary>
	/// Delivers a touch event at once to every living, enabled listener within the radius, with no
	/// filter on team or tracker. It uses the scratch list and expects it to be empty on entry.
	/// </summary>
	public static void SendTouchEvent(GameObject source, Vector3 position, float radius, StealthDef.StealthReactionType reactionType)
	{
		float radiusSqr = radius * radius;
		// Go through all senses, store relevant ones in a scratch array
		for (int i = 0; i < AllSenses.Count; i++)
		{
			Senses senses = AllSenses[i];
			if (senses == null || !senses.enabled || !senses.gameObject.activeInHierarchy || senses.IsDead)
			{
				continue;
			}
			
			Vector3 senseVectPosition = senses.transform.position;
			float distSqr = (senseVectPosition - position).sqrMagnitude;

			if (distSqr <= radiusSqr)
			{
				mSenseScratchList.Add(senses);
			}
		}

		if (mSenseScratchList.Count > 0)
		{
			SenseEventInfo senseEvent = new SenseEventInfo(SenseEventType.Touch, source, reactionType);
			// Overrides the source-based position set by the short constructor with the actual
			// touch point.
			senseEvent.Position = position;
			foreach (Senses senses in mSenseScratchList)
			{
				senses.SenseEvent(senseEvent);
			}
			mSenseScratchList.Clear();
		}
	}

	/// <summary>
	/// Delivers a touch to one chosen listener, positioned at the source. SenseEvent still applies
	/// its own filters.
	/// </summary>
	public static void SenseTouchEvent(GameObject source, Senses targetSenses, StealthDef.StealthReactionType reactionType)
	{
		if (targetSenses != null)
		{
			SenseEventInfo senseEvent = new SenseEventInfo(SenseEventType.Touch, source, reactionType);
			targetSenses.SenseEvent(senseEvent);
		}
	}

	/// <summary>
	/// Pushes each living, non-dying Character on the Character layer within the sphere through
	/// AddTarget, skipping self. Characters without an AIController pass the tracker filter.
	/// </summary>
	public void AddTargetsInSphere(Vector3 origin, float radius, AssemblyActivationTracker limitToTrackerChildren)
	{
		Collider[] colliders = Physics.OverlapSphere(origin, radius, CharacterMask);
		foreach (Collider collider in colliders)
		{
			if (collider.gameObject == gameObject)
			{
				// Skip self obviously ;)
				continue;
			}

			Character character = collider.GetComponent<Character>();
			if (character != null && !character.IsDying)
			{
				if (limitToTrackerChildren != null)
				{
					AIController collidedAI = collider.GetComponent<AIController>();
					if (collidedAI != null &&
						collidedAI.AssemblyTracker != limitToTrackerChildren)
					{
						continue;
					}
				}

				AddTarget(character.gameObject);
			}
		}
	}

	// Targeting
	public void AddTarget(GameObject target)
	{
		// Friends and null are ignored. Only a target that is closer than the current one, or is
		// the current one, is taken as the attack target.
		if (target == null || Team.IsFriend(gameObject, target))
		{
			return;
		}

		if (IsCloserTarget(mTarget, target))
		{
			SenseEventInfo senseEvent = new SenseEventInfo(SenseEventType.None, target, StealthDef.StealthReactionType.Attack);
			GoToAttack(senseEvent);
		}
	}

	/// <summary>
	/// Convenience form that finds the Senses on an object first and does nothing if it has none.
	/// </summary>
	public static void AddTarget(GameObject senseObject, GameObject target)
	{
		Senses senses = senseObject.GetComponent<Senses>();
		if (senses != null)
		{
			senses.AddTarget(target);
		}
	}

	// Static
	public static bool VisionRaycast(Vector3 source, Vector3 target, GameObject targetObj)
	{
		Vector3 checkDir = target - source;

		RaycastHit[] hitInfos = Physics.RaycastAll(source, checkDir.normalized, checkDir.magnitude, VisionRaycastMask);
		bool result = false;

		foreach (RaycastHit hitInfo in hitInfos)
		{
			if (hitInfo.collider.isTrigger)
			{
				continue;
			}

			Character charCheck = hitInfo.collider.GetComponent<Character>();
			if (charCheck != null || 
				hitInfo.collider.transform.IsChildOf(targetObj.transform))
			{
				continue;
			}

			result = true;
			break;
		}

		return !result;
	}

	// Monobehaviour
	public void Awake()
	{
		// Registration happens here, so instances are known to the senders before OnSpawned or
		// OnCreated runs.
		AllSenses.Add(this);
		mTarget = new SenseData(null, SenseConfig, this);
		mAIController = GetComponent<AIController>();
		mCharacter = GetComponent<Character>();
		mCharacterAudio = GetComponent<CharacterAudio>();
		mHealth = GetComponent<Health>();

		LastTargetFirstSenseTime = -1;

		if (InitVisionBoundsInAwake)
		{
			InitVisionSenseBounds();
		}
	}

	/// <summary>
	/// Unregisters so that the static scans stop visiting this instance.
	/// </summary>
	void OnDestroy()
	{
		AllSenses.Remove (this);
		mTarget = null;
		mCharacter = null;
		mCharacterAudio = null;
		mAIController = null;
		mHealth = null;
	}

	/// <summary>
	/// Second half of the setup split chosen by InitVisionBoundsInAwake; Character-based AIs build
	/// their bounds here.
	/// </summary>
	public void OnCreated()
	{
		LastTargetFirstSenseTime = -1;

		if (!InitVisionBoundsInAwake)
		{
			InitVisionSenseBounds();
		}
	}

	public void Start () 
	{
	}
	
	public void Reset()
	{
		if (mTarget != null)
		{
			mTarget.Reset(null);
		}
	}

	/// <summary>
	/// Skipped while time is paused. Vision, target upkeep and the spot window run only on this
	/// instance's frame bucket; the sensed-by stat check runs every frame.
	/// </summary>
	public void Update () 
	{
		if (Time.deltaTime <= 0)
		{
			return;
		}

		if (Time.frameCount % TimeSliceBucketCount == mTimeSliceBucketIndex % TimeSliceBucketCount)
		{
			UpdateVision ();
			mTarget.Update();
			UpdateSpotTarget();
		}
	
		// Sends the sensed-by stat once, 0.4 s after the last OnPlayerSensed call, provided the AI
		// is still alive. A new call before then pushes the send back.
		if (mSensedByEventRequestTime > 0 &&
		    Time.time > (mSensedByEventRequestTime + mSensedByEventDelayTime))
		{
			mSensedByEventRequestTime = 0;
			if (mHealth == null || mHealth.CurrentHealth > 0)
			{
				SendSensedByEvent();
			}
		}
	}

	/// <summary>
	/// Counts enabled AIs whose current target is tagged Player and was first sensed more than 0.4
	/// s ago. Senses without an AIController are not counted, and dead AIs are not excluded here.
	/// </summary>
	public static int GetNumEnemiesAwareOfPlayer()
	{
		int aware = 0;
		for (int i = 0; i < AllSenses.Count; i++)
		{
			Senses senses = AllSenses[i];
			if (senses == null || 
				!senses.enabled || 
				!senses.gameObject.activeInHierarchy)
			{
				continue;
			}

			if (senses.mAIController == null)
			{
				continue;
			}

			if (senses.Target != null && 
				senses.Target.CompareTag("Player") &&
				Time.time > (senses.CurrentTargetFirstSenseTime + mSensedByEventDelayTime))
			{
				++aware;
			}			
		}
		return aware;
	}

	// Game Events
	public void OnPlayerSensed()
	{
		if (mAIController != null)
		{
			if (mHealth == null || mHealth.CurrentHealth > 0)
			{
				mSensedByEventRequestTime = Time.time;
			}
		}
	}
	
	void SendSensedByEvent()
	{
		StatsModel stats = GameStateManager.statsModel;
		if( stats != null )
		{
			stats.AddEvent( StatsEventTypes.SensedByEnemy, 1, gameObject );
		}
	}

	public void SendSenseLostEvent()
	{
		StatsModel stats = GameStateManager.statsModel;
		if( stats != null && mAIController != null)
		{
			stats.AddEvent( StatsEventTypes.SenseLostByEnemy, 1, gameObject );
		}
	}

	// Spot Target
	void UpdateSpotTarget()
	{
		// Once the window has passed, it is cleared, so the next sighting of a distant enemy
		// starts a new window.
		if (SpotTargetEndTime >= 0.0f && Time.time > SpotTargetEndTime)
		{
			ResetSpotTarget();
		}
	}

	// Internal
	void UpdateVision()
	{
		if (Configuration.IsEnabled(Configuration.Features.DisableSenses))
		{
			return;
		}

		SenseTarget closestTargetSenseObj = null;
		// Despite its name, this holds the plain distance to the best candidate, not the squared
		// distance.
		float closestTargetDistSqr = float.MaxValue;

		SenseTarget closestAwareTargetSenseObj = null;

		if (LookSource == null)
		{
			LookSource = GetLookSource();
		}
		Vector3 lookPos = LookSource.position;

		// Look source is off screen.
		Camera viewportCamera = CameraManager.LiveCamera;
		// Without a live camera the point is (0,0,0), which still passes the viewport test below.
		Vector3 lookViewportPoint = viewportCamera ? viewportCamera.WorldToViewportPoint(lookPos) : Vector3.zero;
		if (lookViewportPoint.x < 0 || lookViewportPoint.x > 1 || lookViewportPoint.y < 0 || lookViewportPoint.y > 1)
		{
			return;
		}

		// Various checks to not even scan
		if (mCharacter != null)
		{
			if ( mCharacter.State<CSStealthKill_Target>().IsActive() )
			{
				// Target is being stealth killed!
				return;
			}

			if ( mCharacter.State<CSLedgeGrab_Target>().IsActive() )
			{
				// Target is hanging on ledge!
				return;
			}
			if ( mCharacter.State<CSDying>().IsActive() )
			{
				return;
			}
		}
		

		Bounds bounds = SenseBounds.GetCombinedBounds(VisionSenseBounds, AlertState);

		// Distance is squared *not* magnitude to remove sqrt operation
		float boundsMaxSqr = bounds.size.sqrMagnitude;

		// Look through all sense targets to determine which one to target!
		if (SenseTarget.AllSenseTargets != null)
		{
			foreach (SenseTarget target in SenseTarget.AllSenseTargets)
			{
				if (target.gameObject == gameObject)
				{
					continue;
				}
				if (!target.gameObject.activeInHierarchy)
				{
					continue;
				}

				// Root / center is outside of our range essentially
				if ((target.transform.position - lookPos).sqrMagnitude > boundsMaxSqr)
				{
					continue;
				}

				// Only looking for enemy if we're first!
				bool isEnemy = Team.IsEnemy(gameObject, target.gameObject);
				// Once an enemy is chosen, non-enemies are no longer considered.
				if (closestAwareTargetSenseObj != null && !isEnemy)
				{
					continue;
				}

				// Only try to target live Characters and ragdolls.
				Health healthComp = target.GetComponent<Health>();
				if (healthComp != null)
				{
					// Living non-enemies are skipped, so only bodies of friends or neutrals can be
					// noticed. Dead enemies are skipped as well.
					if (!isEnemy && healthComp.CurrentHealth > 0)
					{
						continue;
					}
					if (isEnemy && healthComp.CurrentHealth <= 0)
					{
						continue;
					}
				}

				Vector3 targetDir = target.transform.position - lookPos;
				// The first visible enemy replaces a closer non-enemy even if it is farther away.
				// After that, only a nearer target can take over.
				if (targetDir.magnitude < closestTargetDistSqr || (closestAwareTargetSenseObj == null && isEnemy))
				{
					if (IsVisibleTarget(target))
					{
						closestTargetDistSqr = targetDir.magnitude;
						closestTargetSenseObj = target;
						if (isEnemy)
						{
							closestAwareTargetSenseObj = target;
						}
					}
				}
			}
		}

		// Returned the closest one that we can see!
		GameObject closestTargetObj = (closestTargetSenseObj != null) ? closestTargetSenseObj.gameObject : null;
		if (closestTargetObj != null)
		{
			SenseEventInfo senseEvent = new SenseEventInfo(SenseEventType.Sight, closestTargetObj, StealthDef.StealthReactionType.None);
			if (closestAwareTargetSenseObj != null) // aware enemy
			{				
				// Stage II - start the sense target meter and decide to attack if out of range.
				bool shouldSee = (AlertState > AIController.AlertStates.Alert);
				if (!shouldSee)
				{
					shouldSee = closestTargetDistSqr < SenseConfig.SpotTargetDistanceThreshold;
				}

				if (!shouldSee)
				{
					float curTime = Time.time;
					// The window is fixed on first sighting. Example: min 1, max 3 at time 10
					// gives sight only between 11 and 13. Sightings before 11 only raise an alert,
					// and after 13 UpdateSpotTarget clears the window.
					if (SpotTargetStartTime < 0)
					{
						SpotTargetStartTime = curTime + SenseConfig.SpotTargetTimeMin;
						SpotTargetEndTime = curTime + SenseConfig.SpotTargetTimeMax;
					}

					shouldSee = (curTime >= SpotTargetStartTime && curTime <= SpotTargetEndTime);
				}

				if (shouldSee)
				{
					GoToAttack(senseEvent);
				}
				else
				{
					// We don't see you.  We don't hear you.
					// We're nearly positive you're here.
					// Go to alert
					senseEvent.Type = SenseEventType.SoftSight;
					// The source is removed so that GoToAlert skips its per-target checks and the
					// attack target is left unchanged.
					senseEvent.Source = null;

					GoToAlert(senseEvent);
				}
			}
			else
			{
				// Stage I - enter Alert
				GoToAlert(senseEvent);
			}
		}
	}

	void ResetSpotTarget()
	{
		SpotTargetStartTime = -1.0f;
		SpotTargetEndTime = -1.0f;
	}

	// Delegates
	public delegate void SensesEventHandler(object sender);
	public SensesEventHandler VisionBoundsInitializedEvent { get; set; }

	/// <summary>
	/// Runs once, while VisionSenseBounds is null. It sets LookSource, attaches an instance of the
	/// prefab to the look transform, collects every SenseBounds under this object and then raises
	/// the event.
	/// </summary>
	void InitVisionSenseBounds()
	{
		// Create sense bounds first
		if (VisionSenseBounds == null)
		{
			LookSource = GetLookSource();

			if (VisionBoundsPrefab != null)
			{
				Transform headTransform = GetLookSource();
				GameObject senseBoundsInstance = Object.Instantiate(VisionBoundsPrefab) as GameObject;
				senseBoundsInstance.transform.parent = headTransform;
				senseBoundsInstance.transform.localPosition = Vector3.zero;
				senseBoundsInstance.transform.localRotation = Quaternion.identity;
			}

			VisionSenseBounds = GetComponentsInChildren<SenseBounds>();

			if (VisionBoundsInitializedEvent != null)
			{
				VisionBoundsInitializedEvent(this);
			}
		}
	}

	/// <summary>
	/// Hiding states on the target (vestibule facing, hide, ledge, ladder, or a jump toward a
	/// ledge) make it invisible. Otherwise the sense look point is tried, then the default look
	/// point if it differs.
	/// </summary>
	bool IsVisibleTarget(SenseTarget target)
	{
		// Modify target if they are in hideout(s)
		Character targetChar = target.GetComponent<Character>();
		if (targetChar != null)
		{
			CSVestibule vestibuleState = targetChar.State<CSVestibule>();
			// Because && binds tighter than ||, an active hide state alone is enough to hide the
			// target.
			if (vestibuleState.IsActive() && 
				vestibuleState.IsHiddenFrom(LookSource.transform.position, targetChar.GetLookTarget(), 90.0f)
				|| targetChar.State<CSHide>().IsActive())
			{
				return false;
			}

			CSLedgeGrab clState = targetChar.State<CSLedgeGrab>();
			if (clState.IsActive() && 
				clState.IsHiddenFrom(this))
			{
				return false;
			}

			CSLadder ladderState = targetChar.State<CSLadder>();
			if (ladderState.IsActive() && ladderState.IsHiddenFrom(this))
			{
				return false;
			}

			CSJump jumpState = targetChar.State<CSJump>();
			if (jumpState.IsActive() && jumpState.HasTargetLedge)
			{
				return false;
			}
		}
	
		Vector3 targetPoint = target.GetSenseLookPosition();
		bool isVisible = IsPointVisible(target.gameObject, targetPoint);

		// Try secondary point if first failed
		if (!isVisible)
		{
			Vector3 secondaryTargetPoint = target.GetDefaultSenseLookPosition();
			if (secondaryTargetPoint != targetPoint)
			{
				if (IsPointVisible(target.gameObject, secondaryTargetPoint))
				{
					return true;
				}
			}
		}

		return isVisible;
	}

	/// <summary>
	/// A point is visible if it lies inside any bounds that are active for the alert state and the
	/// ray to it is clear. Null bounds entries are skipped.
	/// </summary>
	bool IsPointVisible(GameObject targetObject, Vector3 targetPoint)
	{
		Vector3 lookPos = LookSource.position;

		foreach (SenseBounds senseBounds in VisionSenseBounds)
		{
			if (senseBounds != null)
			{
				if (senseBounds.ActiveForAlertState(AlertState))
				{
					if (senseBounds.Bounds != null && senseBounds.Bounds.IsIntersect(targetPoint))
					{
						if (VisionRaycast(lookPos, targetPoint, targetObject))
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
	/// True with no valid current target, or when the same object is sensed again. Otherwise it
	/// compares squared distances from this AI to the new target and to the current target's last
	/// known position; a tie counts as not closer.
	/// </summary>
	bool IsCloserTarget(SenseData current, GameObject target)
	{
		bool result = false;

		if (!current.IsValid || current.Target == target) 
		{
			result = true;
		} 
		else 
		{			
			Vector3 newDir = target.transform.position - transform.position;
			float newDist = newDir.magnitude;

			Vector3 oldTarget = current.TargetPosition - transform.position;

			if (newDist * newDist < oldTarget.sqrMagnitude) 
			{
				result = true;
			}
		}

		return result;
	}

	Transform GetLookSource()
	{
		// An unspecified name is replaced with "head" and saved to the field.
		if (DMString.IsUnspecified(LookSourceTransformName))
		{
			// Using as a default for now
			LookSourceTransformName = "head";
		}

        Transform lookSource = CharacterFixup.FindBone(transform, LookSourceTransformName, false);

		if (lookSource == null)
		{
			DMDebug.LogWarning("Senses({0}): Failed to find look source.  LookSourceTransformName: '{1}'", gameObject.name, LookSourceTransformName);

            // Falls back to the Character's aim target, then to this object's own transform.
            Character charState = GetComponent<Character>();
            if (charState)
            {
                if (charState.AimTargetTransform)
                {
                    lookSource = charState.AimTargetTransform;
                }
                else
                {
                    lookSource = charState.transform;
                }
            }
            else
            {
                lookSource = transform;
            }
			
		}
		return lookSource;
	}

	/// <summary>
	/// Side effects run only when the target changes: the event is recorded, the VO line plays, the
	/// last target is stored, and a Surprised AI drops to Alert. The sense is always passed to
	/// SenseData.
	/// </summary>
	void GoToAttack(SenseEventInfo senseEvent)
	{
		if (mTarget.Target != senseEvent.Source)
		{
			LastSenseEvent = senseEvent;
			VOManager.TryPlayVOLine(VOManager.VOEvents.SenseEvent, mCharacterAudio);
			LastTarget = senseEvent.Source;
			LastTargetFirstSenseTime = Time.time;

			// Hack - just trying to abort surprise appropriately
			if (AlertState == AIController.AlertStates.Surprised &&
				mAIController != null)
			{
				mAIController.AlertState = AIController.AlertStates.Alert;
			}
        }

		mTarget.TargetSensed(senseEvent.Source);
	}

	/// <summary>
	/// An event without a SenseTarget always alerts. A re-sensable target alerts unless the event
	/// is an AI warning. Otherwise each target alerts this AI only once. Stats for corpses and
	/// sleepers are recorded whether or not an alert happens.
	/// </summary>
	void GoToAlert(SenseEventInfo senseEvent)
	{
		bool gotoAlert = false;

		SenseTarget senseTarget = (senseEvent.Source != null) ? senseEvent.Source.GetComponent<SenseTarget>() : null;
		if (senseTarget == null)
		{
			gotoAlert = true;
		}
		else if (senseTarget.CanBeReSensed && senseEvent.StealthEventType != StealthDef.StealthEventType.AIWarnOfPlayer)
		{
			gotoAlert = true;
		}
		else if (!mAlertCauserIDs.Contains(senseTarget.SenseTargetID))
		{
			gotoAlert = true;
			mAlertCauserIDs.Add(senseTarget.SenseTargetID);
		}

		if (gotoAlert)
		{
			// A surprise happens only below Surprised and when the AI is not on the radio. Inside
			// that, it needs enough time since the last surprise, a stronger radio trigger value,
			// or an AI still below Alert.
			if (mAIController != null &&
				mAIController.AlertState < AIController.AlertStates.Surprised &&
				!mAIController.State<AIRadio>().IsActive())
			{
				AISurprised surprisedState = mAIController.State<AISurprised>();
				float radioTriggerValue = GetRadioTriggerValue(senseEvent);
				if (Time.time - surprisedState.LastSurpriseTime >= SenseConfig.MinTimeToResurprise ||
					radioTriggerValue > surprisedState.LastRadioTriggerValue ||
					mAIController.AlertState < AIController.AlertStates.Alert)
				{
					LastSenseEvent = senseEvent;
					VOManager.TryPlayVOLine(VOManager.VOEvents.SenseEvent, mCharacterAudio);
					mAIController.CauseSurprise(senseEvent.Type, senseEvent.Position, radioTriggerValue);
				}
			}
		}

		// Stats
		StatsModel statsModel = StatsModel.GetStatsModel();
		if (statsModel != null)
		{
			if (senseEvent.IsCorpse && senseTarget != null)
			{
				statsModel.AddEvent(StatsEventTypes.SpottedCorpse, 1, senseTarget.gameObject, senseTarget.transform.position);
			}

			if (senseEvent.IsSleeping && senseTarget != null)
			{
				statsModel.AddEvent(StatsEventTypes.SpottedSleeping, 1, senseTarget.gameObject, senseTarget.transform.position);
			}
		}
	}

	
	/// <summary>
	/// Radio trigger strength, defaulting to 0.5. Example: a gunshot gives 0.6, a bullet impact
	/// gives 0.4, and a corpse gives 1.0 whatever the event type. Soft sight gives 0.6 unless a
	/// body is involved.
	/// </summary>
	float GetRadioTriggerValue(SenseEventInfo senseEvent)
	{
		float result = 0.5f;
		switch (senseEvent.StealthEventType)
		{
		case StealthDef.StealthEventType.AIWarnOfPlayer:
			result = 0.6f;
			break;
		case StealthDef.StealthEventType.BulletImpact:
			result = mSensedByEventDelayTime;
			break;
		case StealthDef.StealthEventType.CharacterDied:
			result = 1.0f;
			break;
		case StealthDef.StealthEventType.Explosion:
			result = 1.0f;
			break;
		case StealthDef.StealthEventType.SearchableExplosion:
			result = 0.6f;
			break;
		case StealthDef.StealthEventType.GunShot:
			result = 0.6f;
			break;
		case StealthDef.StealthEventType.PlayerFootstep:
			result = 1.0f;
			break;
		default:
			break;
		}

		if (senseEvent.IsCorpse || senseEvent.IsSleeping)
		{
			result = 1.0f;
		}
		else if (senseEvent.Type == SenseEventType.SoftSight)
		{
			result = 0.6f;
		}

		return result;
	}

	/// <summary>
	/// Draws a magenta cube at the last known target position and a line to it from the look
	/// source, in the editor only.
	/// </summary>
	void OnDrawGizmos()
	{
		if (mTarget != null &&
			mTarget.Target != null)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawCube(mTarget.TargetPosition, 0.25f * Vector3.one);
			Gizmos.DrawLine(LookSource.position, mTarget.TargetPosition);
		}
	}
}
