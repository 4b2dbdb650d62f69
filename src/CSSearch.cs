/*
 * Runs a search interaction as a five-phase character state. Enter works out an alignment pose,
 * either from the searchable's align transform or from the nearest movement-plane point offset
 * along the plane normal, and pushes CSAlign. When that state pops, Uncovered plays the search
 * type's intro animation or goes straight to searching. LateUpdate moves the phases on by polling
 * animation completion and the interactable's IsInteracting flag, plays the outro and pushes
 * CSReturn. The second Uncovered, in Return, completes the state, and Exit restores root-motion
 * mode and snapping.
 */
using UnityEngine;

public class CSSearch : CSInteract {

	[System.Serializable]
	public class Config {
		public Vector3 TargetOffset = new Vector3( 0.0f, 0.0f, 0.5f );
	}
	
	public enum Phase {
		Align = 0,
		Entering,
		Searching,
		Exiting,
		Return,
	}

	private Config	    mConfig;
	private Phase	    mPhase;
	private Searchable  mSearchable;
	
	private Vector3 mTargetPos;
	private Quaternion mTargetRot;
	/// <summary>
	/// Rows are indexed by the Searchable's SearchType cast to int, and columns hold intro, loop
	/// and outro. An empty intro or outro makes that phase be skipped, as in the last row.
	/// </summary>
	private static string[,] Animations = {
		{ "search_furniture_in", "search_furniture", "search_furniture_out" },
		{ "search_furniture_in", "search_furniture", "search_furniture_out" },
		{ "search_locker_in", "search_locker", "search_locker_out" },
		{ "search_body_in", "search_body", "search_body_out" },
		{ "sabotage_final_missile_in", "sabotage_final_missile", "sabotage_final_missile_out" },
		{ "search_computer_in", "search_computer", "search_computer_out" },
		{ string.Empty, "idle_peeing", string.Empty}
	};

	public CSSearch( Character.CharacterFSM fsm, Character Character, Config config ) : base( fsm, Character ) {
		mConfig = config;
	}
	
	public Phase CurrentPhase {
		get {
			return mPhase;
		}
	}
	
	public override void Activate( Interactable i ) {
		// Enter and the phase code read mSearchable unchecked, so the activated interactable is
		// expected to carry a Searchable component.
		mSearchable = i.GetComponent< Searchable >();
		base.Activate( i );
	}
	
	public override bool IsExiting() {
		return mPhase == Phase.Exiting || mPhase == Phase.Return;
	}
	
	protected override void Enter( FSM.FSMState PreviousState ) {

		OverrideSnapToMovementPlane( false );
		mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
		if ( mSearchable.SearchAlignPosition != null ) {
			mTargetPos = mSearchable.SearchAlignPosition.transform.position;
			mTargetRot = mSearchable.SearchAlignPosition.transform.rotation;
		} else {
			mTargetPos = mCharacterAnim.GetNearestPointOnMovementPlane( mSearchable.transform.position );
			mTargetPos.y = mCharacter.transform.position.y;
			// TargetOffset is rotated so that its forward axis follows the plane normal, so the
			// default (0, 0, 0.5) places the target half a unit along the normal from the
			// projected point, at the character's own height.
			mTargetPos += Quaternion.FromToRotation( Vector3.forward, mCharacterAnim.MovementPlane.normal ) * mConfig.TargetOffset;
			mTargetRot = Quaternion.LookRotation( mCharacterAnim.MovementPlane.normal );
		}
		mPhase = Phase.Align;
		// Clears any exit request left over from an earlier activation.
		mIsExitRequested = false;
		// The search resumes in Uncovered once CSAlign pops, with the phase still Align.
		State< CSAlign >().Push( mTargetPos, mTargetRot, false );
	}
	
	/// <summary>
	/// Runs when a pushed state pops. After CSAlign it starts the intro or the search loop, and
	/// after CSReturn it finishes the state.
	/// </summary>
	protected override void Uncovered( FSM.FSMState PopedState ) {
		switch ( mPhase ) {
		case Phase.Align:
			string anim = Animations[ (int)mSearchable.SearchType, 0 ];
			if ( DMString.IsSpecified( anim ) ) {
				mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
				mCharacterAnim.Play( anim );
				mPhase = Phase.Entering;
			} else {
				GoToSearchingPhase();
			}
			break;
		case Phase.Return:
			SetComplete();
			break;
		}
	}

	public override void Update() {
		switch ( mPhase ) {
		case Phase.Entering :
			break;
		}
	}
	
	public override void LateUpdate() {
		switch ( mPhase ) {
		case Phase.Entering :
			if ( !mCharacterAnim.IsPlaying() ) {
				GoToSearchingPhase();
			}
			break;
		case Phase.Searching :
			// Exits either on request or when the interactable stops interacting on its own.
			if ( mIsExitRequested || !InteractableObject.IsInteracting ) {
				mPhase = Phase.Exiting;
				InteractableObject.Deinteract();
				// Column 2 is the outro. Without one, the code skips straight to the return step.
				string anim = Animations[ (int)mSearchable.SearchType, 2 ];
				if ( DMString.IsSpecified( anim ) ) {
					mCharacterAnim.Play( anim );
				} else {
					GoToReturnPhase();
				}
			}
			break;
		case Phase.Exiting :
			if ( mCharacterAnim.IsFinished() ) {
				GoToReturnPhase();
			}
			break;
		case Phase.Return:
			break;
		}
	}
	
	private void GoToReturnPhase() {
		// Pushes CSReturn, whose pop reaches Uncovered with the phase set to Return and completes
		// the search.
		State< CSReturn >().Push();
		mPhase = Phase.Return;
	}

	private void GoToSearchingPhase() {
		mPhase = Phase.Searching;
		// Column 1 is the loop animation, which every row supplies.
		mCharacterAnim.Play( Animations[ (int)mSearchable.SearchType, 1 ] );
		InteractableObject.Interact( mCharacter.gameObject );
	}

	protected override void Exit( FSM.FSMState NewState ) {
		mCharacterAnim.Mode = RootMotionMode.MovementZ;
		ResetSnapToMovementPlane();
		InteractableObject.Deinteract();
	}
}
