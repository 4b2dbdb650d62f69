/*
 * Carries a character through a linked stairway pair. It slides horizontally to the entry
 * stairway, teleports to its ExitStairway at the same height above it, then slides to the exit
 * point with z zeroed and hands over to CSIdle. All phase changes happen in Update.
 * Activate(Stairway) sets StairwayObject before the state starts.
 */
using UnityEngine;

public class CSStairway : Character.CharacterFSM.CharState {
	[System.Serializable]
	public class Config {
		public float SlideSpeed	= 8.0f;
	}
	
	public enum Phase {
		Outside = 0,
		Entering,
		Inside,
		Exiting,
	}
	
	public Stairway		StairwayObject;
	public CSStairway.Config	mConfig;
	
	public CSStairway( Character.CharacterFSM fsm, Character Character, Config config ) : base( fsm, Character ) {
		CurrentPhase = Phase.Outside;
		mConfig = config;
	}
	
	public Phase	CurrentPhase	{ get; private set; }
	
	public void Activate( Stairway s ) {
		StairwayObject = s;
		Activate();
	}
	
	protected override void Enter( FSM.FSMState PreviousState ) {
		CurrentPhase = Phase.Entering;
		OverrideSnapToMovementPlane( false );
		mCharacterAnim.Play();
	}
	
	public override void Update() {
		switch ( CurrentPhase ) {
		case Phase.Entering:
			Vector3 SlidePos = StairwayObject.transform.position;
			// Keeping the character's own y makes the slide purely horizontal.
			SlidePos.y = mCharacter.transform.position.y;
			if ( UpdateSlide( SlidePos, mConfig.SlideSpeed ) ) {
				CurrentPhase = Phase.Inside;
			}

			break;
		case Phase.Inside:
			if ( StairwayObject.ExitStairway != null ) {
				// If the character is at y 1.2 and the stairway at y 1.0, the offset is 0.2, so
				// the character lands 0.2 above the exit transform.
				float heightOffset = ( mCharacter.transform.position.y - StairwayObject.transform.position.y );
				Vector3 newPos = StairwayObject.ExitStairway.position;
				newPos.y += heightOffset;
				mCharacter.transform.position = newPos;
				// Retargets to the exit stairway so the Exiting slide moves toward it.
				StairwayObject = StairwayObject.ExitStairway.GetComponent<Stairway>();
				CurrentPhase = Phase.Exiting;
			} else {
				// Without an exit the phase stays Inside, so this error repeats every frame.
				Debug.LogError( "Missing ExitStairway for stairway " + StairwayObject.name );
			}

			break;
		case Phase.Exiting:
			SlidePos = StairwayObject.transform.position;
			SlidePos.y = mCharacter.transform.position.y;
			// Forcing z to 0 matches Exit, which also zeroes z when the state ends.
			SlidePos.z = 0.0f;
			if ( UpdateSlide( SlidePos, mConfig.SlideSpeed ) ) {
				CurrentPhase = Phase.Outside;
			}
			break;
		case Phase.Outside:
			State< CSIdle >().Activate();
			break;
		}
	}
	
	protected override void Exit( FSM.FSMState NewState ) {
		ResetSnapToMovementPlane();
		Vector3 TriggerPos = mCharacter.transform.position;
		TriggerPos.z = 0.0f;
		mCharacter.transform.position = TriggerPos;
	}
}
