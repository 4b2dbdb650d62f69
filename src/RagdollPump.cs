/*
 * Swaps an animated character for a pooled physics ragdoll, carrying over its pose, motion and
 * identity. The constructor spawns the ragdoll once from the character's RagdollPrefab and maps
 * same-named bones. It copies the material, collision handlers, look target and voice audio onto
 * the ragdoll, then parks it through the ragdoll's timer. PrepareToSwap sets when the swap happens
 * and how much bone velocity to keep. Each Update records bone positions until the animation
 * reaches that time or stops. SwapToRagdoll then copies the pose, adds per-bone velocity, moves
 * the camera target, kills the character and despawns it, and any explosion force is applied by
 * the timer on a later frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RagdollPump
{
	// Ragdoll created and determines resulting ragdoll motions
	private GameObject mRagdoll;

	// Original character being turned to a ragdoll
	private Character mCharacter;

	// Animation of character
	private CharacterAnim mCharacterAnim;

	// SenseTarget of character
	private SenseTarget mSenseTarget;

	// Root transform of mRagdoll
	private Transform mRagdollRoot;

	// Root transform of mCharacter
	private Transform mCharRoot;

	// Timer for auto-killing ragdoll objects
	private RagdollTimer mRagdollTimer;

	// Source of the death event to pass to spawned ragdoll
	private GameObject mDeathSource;

	/// <summary>
	/// Bone name looked up in both hierarchies by FindTransform to root the bone mapping.
	/// </summary>
	private string mRagdollRootTransform;

	/// <summary>
	/// Animation time at which Update performs the swap.
	/// </summary>
	private float mRagdollStartTime;

	/// <summary>
	/// Multiplier on the bone velocity handed to the ragdoll. Zero or less turns off both recording
	/// and applying velocity.
	/// </summary>
	private float mRagdollVelocityScale;

	// Use to ignore non-bone transforms when saving last frame pose
	private List<string> mBoneNames;

	// Save bone transforms for last frame - used for velocity calculation
	private Vector3[] mLastFramePose;

	// Explosive object placed on character - add to ragdoll when swapping
	private float mExplosionForce;
	private Vector3 mExplosionPosition;

	// Mapping of ragdoll/character bones for transform setting
	private List<BoneMapping> mBoneMappings = new List<BoneMapping>();

	/// <summary>
	/// Selects the flat BoneMapping list over the recursive name-matching paths in
	/// SetRagdollTransforms and ApplyExplosionForce; it is set to true here.
	/// </summary>
	private static readonly bool UseBoneMappings = true;

	/// <summary>
	/// Copied onto the ragdoll's timer at swap time.
	/// </summary>
	public bool IsTranquilized;

	/// <summary>
	/// RagdollPrefab is read here before CreateRagdoll's null check, so the character must have one
	/// set.
	/// </summary>
	public RagdollPump(Character character, string rootTransform)
	{
		mCharacter = character;
		mCharacterAnim = character.GetComponent<CharacterAnim>();
		mSenseTarget = character.GetComponent<SenseTarget>();
		mRagdollRootTransform = rootTransform;
		mBoneNames = new List<string>();
		// mBoneNames lists every transform under the prefab in depth-first order, and
		// mLastFramePose gets one slot per name.
		mBoneNames = GetBoneNames(mCharacter.RagdollPrefab.transform, mBoneNames);
		mLastFramePose = new Vector3[mBoneNames.Count];

		CreateRagdoll();

		// Registration is skipped when the manager's list does not exist.
		if (RagdollManager.AllRagdollPumps != null)
		{
			RagdollManager.AllRagdollPumps.Add(this);
		}
	}

	/// <summary>
	/// Clears any earlier explosion force and records the current pose at once, so a swap on the
	/// very next Update still has a previous frame to compute velocity from.
	/// </summary>
	public void PrepareToSwap(float startTime, float velocityScale)
	{
		mRagdollStartTime = startTime;
		mRagdollVelocityScale = velocityScale;
		mExplosionForce = 0f;

		SaveBonePositions();
	}

	~RagdollPump()
	{
		mCharacter = null;
		mCharacterAnim = null;
		mDeathSource = null;
		if (RagdollManager.AllRagdollPumps != null)
		{
			RagdollManager.AllRagdollPumps.Remove(this);
		}
	}

	public void SetDeathSource(GameObject source)
	{
		mDeathSource = source;
	}

	public void SetExplosionForce(float force, Vector3 position)
	{
		mExplosionForce = force;
		mExplosionPosition = position;
	}

	public void Update()
	{
		// Swaps once the clip reaches mRagdollStartTime or nothing is playing. For example, with a
		// start time of 0.4, the pose is saved at 0.3 and the swap happens on the first frame at
		// or after 0.4.
		if (mCharacterAnim.CurrentAnimState.time >= mRagdollStartTime ||
			!mCharacterAnim.IsPlaying())
		{
			SwapToRagdoll();
		}
		else
		{
			SaveBonePositions();
		}
	}

	/// <summary>
	/// Returns without effect, after logging, if CreateRagdoll did not produce a ragdoll and its
	/// timer.
	/// </summary>
	private void SwapToRagdoll()
	{
		// Safty checks
		bool anyNull = false;
		if (mRagdoll == null)
		{
			anyNull = true;
			Debug.LogError("SwapToRagdoll has a null mRagdoll");
		}
		if (mRagdollTimer == null)
		{
			anyNull = true;
			Debug.LogError("SwapToRagdoll has a null mRagdollTimer");
		}
		if (anyNull)
		{
			return;
		}

		CharacterController characterController = mCharacter.GetComponent<CharacterController>();
		if (characterController != null)
		{
			characterController.enabled = false;
		}
			
		// The root is moved first; the bones are then given world poses copied from the character.
		mRagdoll.transform.position = mCharacter.transform.position;
		// Restarts the ragdoll's timer and wakes its bodies before velocities are set.
		mRagdollTimer.OnSwapToRagdoll();
		if (UseBoneMappings)
		{
			SetRagdollTransforms();
		}
		else
		{
			SetRagdollTransforms(mRagdollRoot, mCharRoot, 0);
		}

		SenseTarget ragdollSense = mRagdoll.GetComponent<SenseTarget>();
		SenseTarget.TransferId(mSenseTarget, ragdollSense);

		// The explosion is deferred: RagdollTimer applies it on a later Update, once Time.time is
		// strictly past this request time.
		mRagdollTimer.ScheduleExplosion(this);

		// See if the camera was attached to the character's transform and correct
		if (CameraManager.ActiveCameraObject)
		{
			CameraScrolling cameraScrolling = CameraManager.ActiveCameraObject.GetComponent<CameraScrolling>();
			if (cameraScrolling && cameraScrolling.Target == mCharacter.transform)
			{
				cameraScrolling.Target = mRagdollRoot;
			}
		}

		// We have to die here in SwapToRagdoll because subscribers to Health.Kill
		// may rely on the character's position to set their own up.
		// For example, ContextObject dynamically sets its position to just ahead
		// of the character.

		// Can't just use GetComponent<CharacterHealth>
		// Since SwapToRagdoll also gets called with EnableRagdoll
		// for a CharacterEditor-style character replacement and death is wanted.
		Health characterHealth = mCharacter.GetComponent<Health>();
		// Death is raised only when a source was given through SetDeathSource; otherwise the
		// character is just despawned.
		if (characterHealth != null && mDeathSource != null)
		{
			DamageInfo.DamageTypes killType = DamageInfo.DamageTypes.Default;
			var killedByStealth = mCharacter.State<CSStealthKill_Target>();
			var killedByLedge = mCharacter.State<CSLedgeGrab_Target>();
			// A stealth-kill attacker takes priority over a ledge attacker in choosing the damage
			// type; with neither, Default is used.
			if (killedByStealth.IsActive() && killedByStealth.Attacker != null)
			{
				killType = killedByStealth.Attacker.GetStealthKillDamageType();
			}
			else if (killedByLedge.IsActive() && killedByLedge.Attacker != null)
			{
				killType = killedByLedge.Attacker.GetStealthKillDamageType();
			}
			characterHealth.Die(mDeathSource, killType);
		}

		if (mRagdollTimer)
		{
			mRagdollTimer.IsTranquilized = IsTranquilized;
		}

		// Despawn mCharacter gameObject
		CharacterSpawnPool.Despawn(mCharacter.gameObject); 
	}

	/// <summary>
	/// Does nothing without a RagdollPrefab, leaving mRagdoll and mRagdollTimer null, so
	/// SwapToRagdoll later logs errors and returns.
	/// </summary>
	private void CreateRagdoll()
	{			
		if (mCharacter.RagdollPrefab != null)
		{
			//Spawn the Ragdoll
			SpawnPool ragdollpool = PoolManager.Pools["Ragdoll"];
			// Spawned at the pool's own position; it moves to the character only in SwapToRagdoll.
			mRagdoll = ragdollpool.Spawn(mCharacter.RagdollPrefab.transform, ragdollpool.transform.position, ragdollpool.transform.rotation).gameObject;

			mRagdollRoot = FindTransform(mRagdoll.transform, mRagdollRootTransform);
			mCharRoot = FindTransform(mCharacter.transform, mRagdollRootTransform);
			// Mapping starts from the named root in each hierarchy; if either lookup fails, the
			// mapping list stays empty.
			InitBoneMappings(mCharRoot, mRagdollRoot);

			// The character's shared material is reused so the ragdoll matches this character's
			// look.
			Material charMaterial = null;
			SkinnedMeshRenderer skinnedMeshRenderer = mCharacter.GetComponentInChildren<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer != null && skinnedMeshRenderer.sharedMaterial != null)
			{
				charMaterial = skinnedMeshRenderer.sharedMaterial;
			}

			if (charMaterial != null)
			{
				skinnedMeshRenderer = mRagdoll.GetComponentInChildren<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null)
				{
					skinnedMeshRenderer.sharedMaterial = charMaterial;
				}
			}

			// Add collision handlers
			RagdollCollisionHandler ragdollCollisionHandler = mRagdoll.GetComponent<RagdollCollisionHandler>();
			if (ragdollCollisionHandler != null)
			{
				ragdollCollisionHandler.OnStartRagdoll();

				// Each enabled collider gets a handler linked to the root handler, added if
				// missing; disabled colliders are skipped.
				foreach (Collider col in mRagdoll.GetComponentsInChildren<Collider>())
				{
					if (!col.enabled)
						continue;

					RagdollCollisionHandler handler = col.GetComponent<RagdollCollisionHandler>();
					if (handler == null)
					{
						handler = col.gameObject.AddComponent<RagdollCollisionHandler>();
					}
					handler.SetRootRagdollCollisionHandler(ragdollCollisionHandler);
				}
			}

			// Add SenseTarget
			SenseTarget senseTarget = mRagdoll.GetComponent<SenseTarget>();
			if (senseTarget == null)
			{
				senseTarget = mRagdoll.AddComponent<SenseTarget>();
			}
			// Null if the ragdoll has no transform named pelvis.
			senseTarget.OverrideLookTransform = FindTransform(mRagdoll.transform, "pelvis");

			// Move the VO audio source over to head bone
			CharacterAudio charAudio = mCharacter.GetComponent<CharacterAudio>();
			if (charAudio != null)
			{
				if (charAudio.VOAudioSource != null)
				{
					Transform headxform = FindTransform(mRagdoll.transform, "head");
					if (headxform != null)
					{
						AudioSourceProperties newSource = headxform.gameObject.GetComponent<AudioSourceProperties>();
						if (newSource == null)
						{
							newSource = headxform.gameObject.AddComponent<AudioSourceProperties>();
						}
						// Existing audio properties on the head bone are refreshed from the
						// character's voice source rather than recreated.
						if (newSource.PropertyData == null)
						{
							newSource.PropertyData = new AudioSourceProperties.Data(charAudio.VOAudioSource);
						}
						else
						{
							newSource.PropertyData.InitFromObject(charAudio.VOAudioSource);
						}

						VOManager.ReplaceCharacterAudioSource(charAudio, newSource.gameObject);
					}
				}
			}

			// Register the max life for this ragdoll
			mRagdollTimer = mRagdoll.GetComponent<RagdollTimer>();

			// The new ragdoll is parked at once: moved to the despawn position, put to sleep and
			// its timer disabled, until OnSwapToRagdoll re-enables it.
			DespawnRagdoll();
		}
	}

	public void DespawnRagdoll()
	{
		if (mRagdollTimer != null && mRagdollTimer.enabled)
		{
			mRagdollTimer.CustomDespawn();
		}
	}

	/// <summary>
	/// Pairs same-named children depth-first, parents before children, so the list runs from root
	/// to leaves. Subtrees with no matching name are skipped, and each matching pair adds its own
	/// mapping.
	/// </summary>
	private void InitBoneMappings(Transform source, Transform target)
	{
		if (target == null || source == null)
			return;

		// target.rigidbody can be null for bones without physics; such mappings are still posed
		// but get no velocity.
		mBoneMappings.Add(new BoneMapping(source, target, target.rigidbody));
		for (int i = 0; i < source.childCount; ++i)
		{
			for (int j = 0; j < target.childCount; ++j)
			{
				Transform sourceChild = source.GetChild(i);
				Transform targetChild = target.GetChild(j);
				if (sourceChild.name == targetChild.name)
				{
					InitBoneMappings(sourceChild, targetChild);
				}
			}
		}
	}

	/// <summary>
	/// Works in two passes. The first copies world pose from root to leaves, so parents are set
	/// before their children. The second walks the list backwards, clearing each body's velocity
	/// before adding the recorded one.
	/// </summary>
	private void SetRagdollTransforms()
	{
		for (int mappingIdx = 0; mappingIdx < mBoneMappings.Count; ++mappingIdx)
		{
			BoneMapping mapping = mBoneMappings[mappingIdx];
			mapping.RagdollBone.position = mapping.CharacterBone.position;
			mapping.RagdollBone.rotation = mapping.CharacterBone.rotation;
			mapping.RagdollBone.localScale = mapping.CharacterBone.localScale;
		}
		for (int mappingIdx = mBoneMappings.Count - 1; mappingIdx >= 0; --mappingIdx)
		{
			BoneMapping mapping = mBoneMappings[mappingIdx];
			if (mapping.RagdollRigidBody != null)
			{
				mapping.RagdollRigidBody.velocity = Vector3.zero;
				mapping.RagdollRigidBody.angularVelocity = Vector3.zero;

				// Calculate velocity from this and last frame values
				if (mRagdollVelocityScale > 0f)
				{
					// Bone motion over one frame. For example, a 0.02 local shift in 0.02 s gives
					// 1 unit/s before scaling. VelocityChange ignores mass, and the force is
					// applied in world space.
					Vector3 velocity = (mapping.CharacterBone.localPosition - mapping.LastFramePos) / Time.deltaTime;
					// localPosition deltas are in the parent's space, so they are turned into a
					// world direction; a bone with no parent keeps its delta as it is.
					if (mapping.CharacterBone.parent != null)
					{
						velocity = mapping.CharacterBone.parent.TransformDirection(velocity);
					}
					mapping.RagdollRigidBody.AddForce(velocity * mRagdollVelocityScale, ForceMode.VelocityChange);
				}
			}
		}

	}

	/// <summary>
	/// Used only when UseBoneMappings is false. index counts transforms found in mBoneNames in the
	/// same depth-first order as SaveBonePositions(Transform, int), so mLastFramePose[index] holds
	/// this bone's saved position; both walks must visit the same names in the same order.
	/// </summary>
	private int SetRagdollTransforms(Transform target, Transform source, int index)
	{
		if (target == null || source == null)
			return index;
		
		target.position = source.position;
		target.rotation = source.rotation;
		target.localScale = source.localScale;
		
		for (int i = 0; i < source.childCount; ++i)
		{
			for (int j = 0; j < target.childCount; ++j)
			{
				Transform sourceChild = source.GetChild(i);
				Transform targetChild = target.GetChild(j);
				if (sourceChild.name == targetChild.name)
				{
					index = SetRagdollTransforms(targetChild, sourceChild, index);
				}
			}
		}

		// Zero out velocity 
		if (target.rigidbody)
		{
			target.rigidbody.velocity = Vector3.zero;
			target.rigidbody.angularVelocity = Vector3.zero;
		}

		if (mBoneNames != null && mBoneNames.Contains(target.name))
		{
			if (mRagdollVelocityScale > 0f && target.rigidbody)
			{
				Vector3 velocity = (source.localPosition - mLastFramePose[index]) / Time.deltaTime;
				if (source.parent != null)
				{
					velocity = source.parent.TransformDirection(velocity);
				}
				target.rigidbody.AddForce(velocity * mRagdollVelocityScale, ForceMode.VelocityChange);
			}
			++index;
		}
		return index;
	}

	/// <summary>
	/// Depth-first search that returns the first transform with the given name, including the start
	/// itself, or null if none matches.
	/// </summary>
	private Transform FindTransform(Transform transform, string name)
	{
		if (transform.name == name)
			return transform;

		Transform foundTransform = null;
		for (int i = 0; i < transform.childCount; ++i)
		{
			foundTransform = FindTransform(transform.GetChild(i), name);
			if (foundTransform != null)
				break;
		}
		return foundTransform;
	}

	/// <summary>
	/// Appends the names of the transform and all its descendants in preorder, and returns the same
	/// list.
	/// </summary>
	private List<string> GetBoneNames(Transform transform, List<string> names)
	{
		if (transform == null)
			return names;

		names.Add(transform.name);

		for (int i = 0; i < transform.childCount; i++)
		{
			GetBoneNames(transform.GetChild(i), names);
		}

		return names;
	}

	/// <summary>
	/// Fills mLastFramePose by walking the character and counting only names that appear in the
	/// prefab list. For example, if the first two matches are the root and the pelvis, they take
	/// slots 0 and 1.
	/// </summary>
	private int SaveBonePositions(Transform transform, int index)
	{
		if (mBoneNames != null && mBoneNames.Contains(transform.name))
		{
			mLastFramePose[index] = transform.localPosition;
			++index;
		}
		for (int i = 0; i < transform.childCount; i++)
		{
			index = SaveBonePositions(transform.GetChild(i), index);
		}
		return index;
	}

	private void SaveBonePositions()
	{
		// Nothing is recorded when velocity carry-over is off, matching SetRagdollTransforms,
		// which then adds no velocity.
		if (mRagdollVelocityScale > 0f)
		{
			SaveBonePositions(mCharacter.transform, 0);
			foreach (BoneMapping mapping in mBoneMappings)
			{
				mapping.LastFramePos = mapping.CharacterBone.transform.localPosition;
			}
		}
	}

	/// <summary>
	/// Called by RagdollTimer when the deferred explosion comes due.
	/// </summary>
	public void ApplyExplosionForce()
	{
		ApplyExplosionForce(mRagdollRoot);
	}

	private void ApplyExplosionForce(Transform t)
	{
		if (mExplosionForce > 0)
		{
			if (UseBoneMappings)
			{
				for (int i = 0; i < mBoneMappings.Count; ++i)
				{
					if (mBoneMappings[i].RagdollRigidBody != null)
					{
						// In Unity's AddExplosionForce parameter order, 0 is passed as the radius
						// and 5 as the upwards modifier, and the force is multiplied by 1.
						float upwardsModifier = 1f;
						float explRadius = 5f;
						mBoneMappings[i].RagdollRigidBody.AddExplosionForce(upwardsModifier * mExplosionForce, mExplosionPosition, 0f, explRadius);
					}
				}
			}
			else
			{
				if (t.rigidbody)
				{
					t.rigidbody.AddExplosionForce(mExplosionForce, mExplosionPosition, 0f, 5f);
				}

				foreach (Transform tChild in t)
				{
					ApplyExplosionForce(tChild);
				}
			}
		}
	}

	/// <summary>
	/// Pairs a character bone with its same-named ragdoll bone. LastFramePos holds the character
	/// bone's local position from the last SaveBonePositions call.
	/// </summary>
	private class BoneMapping
	{
		public Transform CharacterBone;
		public Transform RagdollBone;
		public Rigidbody RagdollRigidBody;
		public Vector3 LastFramePos;

		public BoneMapping(Transform character, Transform ragdoll, Rigidbody ragdollRB)
		{
			CharacterBone = character;
			RagdollBone = ragdoll;
			RagdollRigidBody = ragdollRB;
			LastFramePos = Vector3.zero;
		}
	}
}
