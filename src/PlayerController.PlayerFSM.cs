using UnityEngine;

// ------------------------------------------------------------
// PlayerController::PlayerFSM
// ------------------------------------------------------------

public partial class PlayerController
{
    /// <summary>
    /// This nested class defines the Player state machine.
    /// </summary>
    public class PlayerFSM : FSM
    {
        /// <summary>
        /// This class is the base for a player.
        /// Derived Player states will contain functionality unique to each
        /// state (Move, Aim, Talk, etc.), but the base class contains all
        /// the common functionality which is independent of the Player's
        /// state.
        /// </summary>
        public class PlayerState : FSMState
        {
			public const float HandgrenadeDirection = 45.0f;
			
            protected Character mCharacter;
			protected CharacterAim mCharacterAim;
			protected CharacterAnim mCharacterAnim;
			protected PlayerController mController;
			protected TouchInput mTouchInput;
			protected HandToHand mHandToHand;
			protected WeaponSet mWeaponSet;

            /// <summary>
            /// Components are cached per state at construction. TouchInput.Instance is read once
            /// here, so a later instance is not picked up.
            /// </summary>
            public PlayerState( PlayerFSM fsm, Character Character, PlayerController Controller ) : base( fsm )
            {
                mCharacter = Character;
				mCharacterAim = Character.GetComponent<CharacterAim>();
                mCharacterAnim = Character.GetComponent<CharacterAnim>();
				mController = Controller;
				mTouchInput = TouchInput.Instance;
				mHandToHand = Character.GetComponent<HandToHand>();
				Inventory inventory = mCharacter.GetComponent<Inventory>();
				if( inventory != null )
				{
					mWeaponSet = inventory.GetItemSet<WeaponSet>();
				}
            }

			/// <summary>
			/// Gets or sets whether weapon switching is currently allowed
			/// </summary>
			public bool CanSwitchWeapon
			{
				get { return mController.CanSwitchWeapon; }
				protected set { mController.CanSwitchWeapon = value; }
			}

			/// <summary>
			/// Returns true if the aim input should be ignored (such as if the object aimed at is uninteractable)
			/// </summary>
			protected bool mIsDisableCurrentAim
			{
				// These properties write through to the controller, so every state and the
				// controller share one value.
				get { return mController.mIsDisableCurrentAim; }
				set { mController.mIsDisableCurrentAim = value; }
			}

			/// <summary>
			/// Returns true if the fire input should be ignored
			/// </summary>
			protected bool mIsDisableCurrentFire
			{
				get { return mController.mIsDisableCurrentFire; }
				set { mController.mIsDisableCurrentFire = value; }
			}

			protected float mLastAimButtonTime
			{
				get { return mController.mLastAimButtonTime; }
				set { mController.mLastAimButtonTime = value; }
			}

			protected CSInteract mCSInteract
			{
				get { return mController.mCSInteract; }
				set { mController.mCSInteract = value; }
			}

			protected SwipeMoveStates mSwipeMoveState
			{
				get { return mController.mSwipeMoveState; }
				set { mController.mSwipeMoveState = value; }
			}

            /// <summary>
            /// Destructor.
            /// </summary>
            ~PlayerState()
            {
				// The finalizer only clears references.
				mCharacter = null;
				mCharacterAim = null;
				mCharacterAnim = null;
				mController = null;
				mTouchInput = null;
				mHandToHand = null;
				mWeaponSet = null;
            }

			protected void UpdateAiming()
			{
				mController.UpdateAiming();
			}

			protected void UpdateWeaponSelection()
			{
				mController.UpdateWeaponSelection();
			}

			protected bool IsAimButton()
			{
				// Recomputes from input instead of reading IsAimButton, so it can differ from the
				// value cached for this frame's aiming.
				return mController.CalculateIsAimButton();
			}

			protected bool IsFireButton()
			{
				return mController.IsFireButton();
			}

			protected bool UpdateSwipeDirection()
			{
				return mController.UpdateSwipeDirection();
			}

            /// <summary>
            /// PlayerController calls this for the current state only.
            /// </summary>
            public virtual void DamageEventHandler( object sender, Health.DamageEventArgs e ) { }
        }
    }
}
