/*
 * Reloads a non-player character's gun. It plays the aim reload clip when coming from CSStandAim,
 * else the plain reload clip, else the default animation. It attaches the selected gun if none was
 * attached, starts the gun's reload from the character's AmmoStore and stretches the clip to the
 * gun's ReloadTime. The state completes once the clip and the gun's reload have both ended. Exit
 * detaches the weapon only if this state attached it.
 */
using UnityEngine;

public class CSStandReload : Character.CharacterFSM.CharState {
	public const string ReloadAnimName		= "stand_reload";
	public const string AimReloadAnimName	= "stand_aim_reload";

	[System.Serializable]
	public class Config {
	}
	
	
	private Config	mConfig;
	private Gun mGun;
	/// <summary>
	/// Set on entry so Exit can restore the original attachment.
	/// </summary>
	private bool mWasAttached;
	private bool mAnimationPlaying;

	public CSStandReload( Character.CharacterFSM fsm, Character Character, Config config ) : base( fsm, Character ) {
		mConfig = config;
	}

	protected override void Enter( FSM.FSMState PreviousState ) {
		if ( mCharacter.GetComponent< PlayerController >() )  {
			Debug.LogWarning( "Player should never use CSStandReload state!" );
		}
		
		if ( mAnimation[ AimReloadAnimName ] != null && PreviousState is CSStandAim ) {
			mCharacterAnim.Play( AimReloadAnimName );
			mAnimationPlaying = true;
		} else if ( mAnimation[ ReloadAnimName ] != null ) {
			mCharacterAnim.Play( ReloadAnimName );
			mAnimationPlaying = true;
		} else {
			mCharacterAnim.Play();
			mAnimationPlaying = false;
		}
		Inventory inventory = mCharacter.GetComponent< Inventory >();
		WeaponSet weaponSet = inventory.GetItemSet< WeaponSet >();
		mWasAttached = weaponSet.AttachedGun != null;
		if ( !mWasAttached ) {
			weaponSet.Attach();
		}
		mGun = weaponSet.SelectedGun;

		if ( mGun != null ) {
			mGun.StartReload( mCharacter.AmmoStore );
		}
		
		// Reload animations usually finish later than the reload since we set the reload based on the reload animation.
		// Force the animation time here to match the gun reload time.
		if ( mGun != null && mGun.ReloadTime > 0.0f && mCharacterAnim.CurrentAnimState ) {
			// A 2.0 s clip with a ReloadTime of 1.0 plays at speed 2, ending together with the
			// reload.
			mCharacterAnim.CurrentAnimState.speed = mCharacterAnim.CurrentAnimState.length / mGun.ReloadTime;
		}

		SetInterruptible();
	}

	protected override void Exit( FSM.FSMState PreviousState ) {
		Inventory inventory = mCharacter.GetComponent< Inventory >();
		WeaponSet weaponSet = inventory.GetItemSet< WeaponSet >();
		if ( !mWasAttached ) {
			weaponSet.Detach();
		}
	}
		
	public override void Update() {
		
		if ( mAnimationPlaying && mCharacterAnim.IsFinished() ) {
			if ( mGun != null ) {
				// The end of the clip also ends the gun's reload.
				mGun.StopReload( true );
			}
			mAnimationPlaying = false;
		}

		// With no reload clip, mAnimationPlaying starts false, so completion waits only for the
		// gun to stop reloading.
		if ( mGun == null || !mGun.IsReloading ) {
			if ( !mAnimationPlaying ) {
				SetComplete();
			}
		}
		
	}
}
