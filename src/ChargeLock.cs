/*
 * Lets a character spend inventory charges to blow open a lock, once. Interact checks the
 * character's charge count, consumes the required charges and zeroes ChargesRequired so
 * ShouldInteract stays false afterwards. The explosion effect and the animation each run at once
 * or are scheduled as a timestamp that Update polls; both run only when an ExplosionEffectPrefab
 * is assigned. Because the finish time is the moment of interaction, Update ends the interaction
 * on the next frame.
 */
using UnityEngine;
using System;

[AddComponentMenu("Welvidex/Object/Interactables/ChargeLock")]
public class ChargeLock : Interactable
{
	public GameObject ExplosionEffectPrefab;
	public Transform SearchAlign;
	public Transform ExplosionAlign;
	public float ExplosionDelay = 0f;
	public float ExplosionAnimationDelay = 0f;
	public AnimationClip ExplosionAnimation;
	public AudioSet ExplosionSound;
	public int ChargesRequired = 1;

	float mChargeFinishTime;
	/// <summary>
	/// A value of -1 means nothing is scheduled; Update only acts on values above zero, and
	/// SpawnExplosion resets it to -1.
	/// </summary>
	float mExplosionEffectTime = -1f;
	float mExplosionAnimationTime = -1f;
	Animation mAnimComp;
	/// <summary>
	/// Guards PlayExplosionAnimation, so repeated Update calls after the animation time has passed
	/// do nothing.
	/// </summary>
	bool mPlayedAnimation;

	public override CSInteract GetInteractState(Character character)
	{
		return character.State<CSPlaceCharge>();
	}

	public override bool ShouldInteract()
	{
		return enabled && IsActive && ChargesRequired > 0;
	}

	public override bool ShouldDeinteract()
	{
		return false;
	}

	public override void Interact(GameObject character)
	{
		if (IsInteracting)
		{
			return;
		}

		Inventory inv = character.GetComponent<Inventory>();
		// With no Inventory, or with ChargesRequired already 0, the call does nothing.
		if (ChargesRequired > 0 && inv != null)
		{
			if (inv.NumCharges >= ChargesRequired)
			{
				inv.UseCharges(ChargesRequired);
				// Zeroing this makes ShouldInteract return false and keeps Deinteract from
				// re-arming the lock.
				ChargesRequired = 0;

				// The finish time is now, so Update's IsInteracting check passes on the next frame
				// and calls Deinteract.
				mChargeFinishTime = Time.time;

				if (ExplosionEffectPrefab != null)
				{
					if (ExplosionDelay > 0f)
					{
						// For example, with ExplosionDelay 2 at Time.time 10, Update spawns the
						// effect on the first frame where Time.time is at least 12.
						mExplosionEffectTime = Time.time + ExplosionDelay;
					}
					else
					{
						SpawnExplosion();
					}

					if (ExplosionAnimationDelay > 0f)
					{
						mExplosionAnimationTime = Time.time + ExplosionAnimationDelay;
					}
					else
					{
						PlayExplosionAnimation();
					}
				}

				base.Interact(character);
			}
			else
			{
				EventsMenuController.Instance.AddChargesNeededEvent(character, this);
			}
		}
	}

	void PlayExplosionAnimation()
	{
		if (!mPlayedAnimation)
		{
			mPlayedAnimation = true;
			// The stealth event is sourced from the interacting character if there is one, else
			// from the lock itself.
			GameObject obj = (InteractingCharacter != null) ? InteractingCharacter.gameObject : gameObject;

			//AIMANAGER_HOOK
			if (AIManager.Instance != null)
			{
				AIManager.Instance.SendStealthEvent(StealthDef.StealthEventType.SearchableExplosion, obj, gameObject.transform.position, AssemblyTracker);
			}

			if (InteractingCharacter != null)
			{
				StatsModel statsModel = GameStateManager.statsModel;

				if (statsModel != null)
				{
					statsModel.AddEvent(StatsEventTypes.BlowSafeOpen, 1, gameObject);
				}
			}

			if (ExplosionAnimation != null && mAnimComp != null)
			{
				mAnimComp.Play(ExplosionAnimation.name);

				if (ExplosionSound != null)
				{
					ExplosionSound.Play(gameObject);
				}
			}

			CameraShake.Activate(CameraManager.LiveCameraRig, CameraShake.Types.ExplosionSafe, 1f);
		}
	}

	void SpawnExplosion()
	{
		mExplosionEffectTime = -1f;
		// ExplosionAlign must be assigned whenever a prefab is set, since its position and
		// rotation place the effect.
		DamageVFXPool.Spawn(ExplosionEffectPrefab, ExplosionAlign.position, ExplosionAlign.rotation);
	}

	public override void Deinteract()
	{
		if (IsInteracting)
		{
			ChargesRequired = 0;
			base.Deinteract();
		}
	}

	void Awake()
	{
		if (ExplosionEffectPrefab != null)
		{
			// The pool is prepared in Awake so that later Spawn calls can draw from it.
			DamageVFXPool.InitPool(ExplosionEffectPrefab);
		}
	}

	public override void Start()
	{
		base.Start();

		// Falls back to the first Animation found in the children when this object has none.
		mAnimComp = (animation != null) ? animation : DMGameObject.FindComponentInChildren<Animation>(gameObject);
		mPlayedAnimation = false;
	}

	public void Update()
	{
		if (mExplosionAnimationTime > 0f && Time.time >= mExplosionAnimationTime)
		{
			PlayExplosionAnimation();
		}

		if (mExplosionEffectTime > 0f && Time.time >= mExplosionEffectTime)
		{
			SpawnExplosion();
		}

		if (IsInteracting && Time.time >= mChargeFinishTime)
		{
			Deinteract();
		}
	}
}
