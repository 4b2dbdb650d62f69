/*
 * Runs a countdown of one-second ticks on an object, then blows it up. StartCountdown stores the
 * instigator and starts TickCountdown, which shows a floating number, waits DelayBeforeDestruction
 * after reaching zero and calls OnSelfDestruct. Destruction spawns pooled effects, plays sounds,
 * kills the object's Health, sends a stealth event and camera shake, and records a sabotage threat
 * stat. A run counter lets ResetCountdown or a newer run stop an older coroutine at its next
 * check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using HutongGames.PlayMaker;

[RequireComponent(typeof(Breakable))]
[RequireComponent(typeof(Health))]
public class SelfDestruct : MonoBehaviour, PmaActions.IRefObject
{
	/// <summary>
	/// Starting value for Count, in one-second ticks.
	/// </summary>
	public int Countdown;
	public float DelayBeforeDestruction;
	public TextMesh CountdownText;

	public GameObject Effect;
	public GameObject DestructEffect;
	public GameObject DestroyedEffect;
	
	public int SabotageValue = 1;
	public enum ThreatEffect {  None, RaisesThreat, LowersThreat };
	public ThreatEffect Threat = ThreatEffect.RaisesThreat;

	public float DestroyedSoundRadius = 15f;

	public float	LevelTimerSeconds;

	public AudioSet FuseSound;
	public AudioSet ExplodeSound;
	public AudioSet FireLoopSound;

	public bool BlinkingLEDs = true;
	public bool ScreenAnimation = true;
	public bool DeactivateLEDsAndScreens;

	/// <summary>
	/// True while a countdown is running; Go starts no second coroutine while it is set.
	/// </summary>
	private bool mbCounting;
	/// <summary>
	/// Incremented for each started run; each coroutine keeps its own copy and stops once the two
	/// differ.
	/// </summary>
	private int mCountdownRun;
	GameObject mInstigator;
	
	private int count;

	protected List<FsmStateAction> mPmaActions = new List<FsmStateAction>();
	
	public int Count 
	{
		get { return count; }
		set { count = value; }
	}

	public void Start()
	{
		// Prepares the pools that the later Spawn calls draw from.
		DamageVFXPool.InitPool( Effect );
		DamageVFXPool.InitPool( DestructEffect );
		DamageVFXPool.InitPool( DestroyedEffect );
	}
	
	public void StartCountdown( GameObject instigator )
	{
		mInstigator = instigator;
		// Count is reset on every call; if a run is already counting, this lengthens that run
		// instead of starting another.
		Count = Countdown;

		if ( FuseSound ) {
			FuseSound.Play(gameObject);
		}
		Go();
	}
	
	public void ResetCountdown()
	{
		// Only clears the flag; the coroutine notices at its next one-second check. A reset during
		// DelayBeforeDestruction does not stop destruction, because that wait checks only the run
		// number.
		mbCounting = false;
	}
	
	public void OnDrawGizmosSelected()
	{
		if ( DestroyedSoundRadius > 0.0f )
		{
			Gizmos.color = new Color( 0.0f, 0.0f, 1.0f, 0.2f );
			Gizmos.DrawSphere( transform.position, DestroyedSoundRadius );
			Gizmos.color = new Color( 0.0f, 0.0f, 1.0f, 1.0f );
			Gizmos.DrawWireSphere( transform.position, DestroyedSoundRadius );
		}
	}

	private void Go()
	{
		if ( !mbCounting )
		{
			mbCounting = true;
			mCountdownRun++;
			StartCoroutine( TickCountdown() );
		}
	}
	
	private IEnumerator TickCountdown()
	{
		// Captures this coroutine's run number so a later Go can be told apart.
		int run = mCountdownRun;
		TextMesh counter = CreateCountdownTimer();

		GameObject effect = null;
		if ( (bool)(Object)Effect ) {
			effect = DamageVFXPool.Spawn( Effect, Vector3.zero, Quaternion.identity );
			effect.transform.position = transform.position;
			effect.transform.rotation = transform.rotation;
		}
		
		if ( DeactivateLEDsAndScreens ) {
			TryDeactivateLEDsAndScreens();
		}

		// For example, Countdown 3 shows 3, 2, 1 a second apart, and destruction follows
		// DelayBeforeDestruction seconds later; Countdown 0 goes straight to the destruct effect.
		while (Count > 0)
		{
			if ( (bool)(Object)counter ) {
				counter.text = Count.ToString();
			}

			yield return new WaitForSeconds(1f);

			// Cancelled or superseded: destroys the counter and returns the effect to the pool.
			if (!mbCounting || run != mCountdownRun)
			{
				Destroy(counter);
				DamageVFXPool.Despawn( effect );
				yield break;
			}
			
			Count--;
		}

		Destroy(counter);

		if ( (bool)(Object)DestructEffect ) {
			GameObject destructEffect = DamageVFXPool.Spawn( DestructEffect, Vector3.zero, Quaternion.identity );
			destructEffect.transform.position = transform.position;
			destructEffect.transform.rotation = transform.rotation;
		}

		yield return new WaitForSeconds( DelayBeforeDestruction );

		// A countdown restarted during the delay does its own destruction.
		if ( run != mCountdownRun )
		{
			yield break;
		}

		OnSelfDestruct();
	}

	private TextMesh CreateCountdownTimer()
	{
		TextMesh counter = null;
		if ( (bool)(Object)CountdownText ) {
			// The number sits at the top centre of the first renderer's bounds, or at the object's
			// position if there is no renderer.
			counter = (TextMesh)Instantiate( CountdownText );
			
			Vector3 position = transform.position;

			Renderer ourRenderer = GetComponentInChildren<Renderer>();
			if ( (bool)(Object)ourRenderer ) {
				position = ourRenderer.bounds.center;
				position.y = ourRenderer.bounds.max.y;
			}

			counter.transform.position = position;
		}

		return counter;
	}

	private void TryDeactivateLEDsAndScreens()
	{
		// Lights and screens receive the blinking and animation settings from the inspector.
		FX_LightBlinkController[] lightControllers = DMGameObject.FindComponentsInChildren<FX_LightBlinkController>( gameObject );

		foreach ( var controller in lightControllers ) {
			controller.DeactivateLights( BlinkingLEDs );
		}

		FX_ScreenController[] screenControllers = DMGameObject.FindComponentsInChildren<FX_ScreenController>( gameObject );

		foreach ( var controller in screenControllers ) {
			controller.DeactivateScreen( ScreenAnimation );
		}
	}

	private void OnSelfDestruct()
	{
		if ( (bool)(Object)DestroyedEffect ) {
			GameObject destroyedEffect = DamageVFXPool.Spawn( DestroyedEffect, Vector3.zero, Quaternion.identity );
			destroyedEffect.transform.position = transform.position;
			destroyedEffect.transform.rotation = transform.rotation;
		}

		if ( ExplodeSound != null ) {
			ExplodeSound.Play(gameObject);
		}
		if ( FireLoopSound != null ) {
			FireLoopSound.Play(gameObject);
		}

		Health health = GetComponent<Health>();
		if ( (bool)(Object)health ) {
			// Health dies with the instigator that StartCountdown stored.
			health.Die(mInstigator);
		}
		
		// The stealth event uses the current interacting character if there is one, otherwise the
		// object, and the renderer's bounds centre when a renderer exists.
		GameObject instigator = gameObject;
		Vector3 explosionPos = transform.position;
		var interactable = this.GetComponent<Interactable>();
		
		if ( interactable != null && interactable.InteractingCharacter != null ) {
			instigator = interactable.InteractingCharacter;
		}
		if ( renderer != null ) {
			explosionPos = renderer.bounds.center;
		}
		
		AIManager.Instance.SendStealthEvent( StealthDef.StealthEventType.SearchableExplosion, instigator, explosionPos,
											 interactable != null ? interactable.AssemblyTracker : null );
		CameraShake.Activate( CameraManager.LiveCameraRig, CameraShake.Types.ExplosionComputer, 1f );

		var statsModel = GameStateManager.statsModel;

		if( statsModel   != null )
		{
			// Any setting except LowersThreat, including None, records a raised threat worth
			// SabotageValue.
			if( Threat == ThreatEffect.LowersThreat )
			{	statsModel.AddEvent( StatsEventTypes.SabotageThreatLowered, SabotageValue, gameObject );	}
			else
			{	statsModel.AddEvent( StatsEventTypes.SabotageThreatRaised, SabotageValue, gameObject );	}
		}
	}
	
	//------------------------------------------------------------------
	public void AddPmaAction(FsmStateAction action)
	{
		// Adds to the list of PlayMaker actions tied to this object; List.Add keeps duplicates and
		// Remove drops the first match.
		mPmaActions.Add(action);
	}
	
	//------------------------------------------------------------------
	public void RemovePmaAction(FsmStateAction action)
	{
		mPmaActions.Remove(action);
	}
}
