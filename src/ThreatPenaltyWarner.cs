/// @file ThreatPenaltyWarner.cs
/// Script that gets attached to an Assembly when we need to track whether the Player is inside the Assembly
/// (currently it is assemblies A and B that need tracking) whilst in a level. When inside and the number of alert AI
/// in the tracked assemblies is greater than 0, the script tells HudThreatTimer to show a warning that the Player will incur a threat meter penalty if they
/// leave the area (where each point above 0 is a certain percentage above the current point in the threat meter).

using UnityEngine;

public class ThreatPenaltyWarner : MonoBehaviour
{
	public string WarningTextID = string.Empty;

	private bool mIsPlayerIn		= false;
	private GameObject mPlayerObj	= null;
	/// <summary>
	/// Count last sent to the HUD; 0 means no warning is shown.
	/// </summary>
	private int mNumShowing			= 0;

	private AssemblyActivationTracker mAssemblyTrackerA = null;
	private AssemblyActivationTracker mAssemblyTrackerB = null;
	
	private HudThreatTimer mHudThreatTimer = null;
    private HudThreatTimer HudThreatTimerInstance
    {
        get
        {
            if (mHudThreatTimer == null)
            {
                mHudThreatTimer = HudThreatTimer.Instance;
            }
            return mHudThreatTimer;
        }
    }
				
	// ----------------------------------------------------------
    public void SetAssemblyTrackers( AssemblyActivationTracker trackerA, AssemblyActivationTracker trackerB )
	{
		mAssemblyTrackerA = trackerA;
		mAssemblyTrackerB = trackerB;
	}
	
	// ----------------------------------------------------------
	private void OnTriggerEnter( Collider other )
	{
		// Only the player's CharacterController counts, and only once, so other player colliders
		// cannot re-enter.
		if ( mIsPlayerIn == false && IsPlayerCharacterController( other ) == true )
		{
			PlayerEnter( other.gameObject );
		}
	}
	
	// ----------------------------------------------------------
	private void OnTriggerExit ( Collider other )
	{
		if ( mIsPlayerIn == true && IsPlayerCharacterController( other ) == true )
		{
			PlayerExit();
		}
	}
	
	// ----------------------------------------------------------
	private void PlayerEnter( GameObject playerObj )
	{
		mIsPlayerIn = true;
		mPlayerObj = playerObj;

		int answer = GetNumAlert();
		// If the HUD is not available yet, mNumShowing stays 0, so Update shows the warning once
		// the HUD appears.
		if ( answer > 0 && HudThreatTimerInstance != null )
		{
			mNumShowing = answer;
			HudThreatTimerInstance.ShowPenaltyWarning( answer );
		}
	}
	
	// ----------------------------------------------------------
	private void PlayerExit()
	{
		mIsPlayerIn = false;
		mPlayerObj = null;

		if ( HudThreatTimerInstance != null && mNumShowing > 0 )
		{
			mNumShowing = 0;
			HudThreatTimerInstance.HidePenaltyWarning();
		}
	}
	
	// ----------------------------------------------------------
	private void Update()
	{
		if ( mIsPlayerIn == true )
		{
			float distSqr = ( mPlayerObj.transform.position - transform.position ).sqrMagnitude;
			// 16 is 4 squared. Being more than 4 units from this object counts as leaving, even
			// without a trigger exit.
			if ( distSqr > 16f )
			{
				Debug.LogWarning( "ThreatPenaltyWarner: Player managed to get far away without OnTriggerExit" );
				PlayerExit();
			}
			else
			{
				int answer = GetNumAlert();
				if ( answer != mNumShowing && HudThreatTimerInstance != null )
				{
					// The count changing from 0 shows the warning, changing to 0 hides it, and any
					// other change updates the number.
					bool wasZero = ( mNumShowing == 0 );
					bool isZero = ( answer == 0 );
					mNumShowing = answer;
					if ( isZero == true )
					{
						HudThreatTimerInstance.HidePenaltyWarning();
					}
					else if ( wasZero == true )
					{
						HudThreatTimerInstance.ShowPenaltyWarning( answer );
					}
					else
					{
						HudThreatTimerInstance.UpdatePenaltyWarningCount( answer );
					}
				}
			}
		}
	}
	
	// ----------------------------------------------------------
	private bool IsPlayerCharacterController( Collider other )
	{
		// Requires both the Player tag and a CharacterController collider.
		return ( other != null && other.CompareTag( "Player" ) == true && other is CharacterController );
	}

	// ----------------------------------------------------------
	private int GetNumAlert()
	{
		int answer = 0;
		// Either tracker may be unset; alert AI from both are summed.
		if ( mAssemblyTrackerA != null )
		{
			answer += mAssemblyTrackerA.GetNumAlertAI();	
		}
		if ( mAssemblyTrackerB != null )
		{
			answer += mAssemblyTrackerB.GetNumAlertAI();
		}
		return answer;
	}
}
