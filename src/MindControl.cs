using UnityEngine;
using System.Collections;

// This class manages adding MindControl to a character
public class MindControl : MonoBehaviour
{
	Team team;
	int mOriginalTeam;
	public bool IsMindControlled { get; private set; }
	GameObject mEffect;
	AudioSet mStartSound;
	AudioSet mEndSound;
	AIController mAI;
	CharacterAudio mCharacterAudio;
	AudioSetInstance mPlayedStartSound = null;
	bool mWasRespectingFightManagement;
	
	/// <summary>
	/// Switches the Team number, clears senses, drops fight management and starts a timed revert.
	/// Needs a Team component; without one it only logs, and nothing else changes. mAI is used
	/// without a check, so an AIController is expected as well.
	/// </summary>
	public void Activate(int teamNumber, float duration, GameObject effect, AudioSet startSound, AudioSet endSound)
	{
		mCharacterAudio = GetComponent<CharacterAudio>();
		mAI = GetComponent<AIController>();
		team = GetComponent<Team>();
		if (team)
		{
			// Set mOriginalTeam
			mOriginalTeam = team.TeamNumber;
			
			// Change team number
			team.TeamNumber = teamNumber;
			
			// Set mindcontrolled to be true
			IsMindControlled = true;

			// Set Audio Sets
			mStartSound = startSound;
			mEndSound = endSound;
			PlayStartSound();

			// Clear senses 
			ResetSenses();
			
			// Play effect
			InitEffect(effect);			
			
			// Ignore Area Behaviors
			mWasRespectingFightManagement = mAI.RespectsFightManagement;
			// The previous value is saved first so Reset can restore it instead of forcing it to
			// true.
			mAI.RespectsFightManagement = false;
			
			// Start coroutine
			StartCoroutine(Go(duration));
		}
		else
		{
			Debug.LogError("Can't apply MindControl to gameobject without Team component.", this);
		}
	}

	/// <summary>
	/// Undoes the control only if it is still active, then removes this component from the
	/// character.
	/// </summary>
	public void OnDespawned()
	{
		if (IsMindControlled)
		{
			Reset();
		}
		Destroy(this);
	}
	
	IEnumerator Go(float duration)
	{
		// Apply Dizzy
		mAI.Dizzy = true;
		// The dizzy second is not counted against duration.
		yield return new WaitForSeconds(1f);
		mAI.Dizzy = false;
		
		// Reset target a few times as the duration elapses
		while(duration > 0)
		{
			if (mAI.Target == null)
			{
				FindTargets();
			}
			// Waits are capped at 1s and duration drops by 1 each pass. For example, 3.5 gives
			// waits of 1, 1, 1 and 0.5, so control lasts 4.5s including the dizzy second.
			yield return new WaitForSeconds(Mathf.Min(duration, 1.0f));
			duration -= 1.0f;
		}
		
		// Reset after duration
		Reset();
	}
	
	public void Reset()
	{
		// Reset stuff to normal
		if (team)
		{
			team.TeamNumber = mOriginalTeam;
		}
		
		ResetSenses();
		
		if (mEffect != null)
		{
			Destroy(mEffect);
		}

		// The end sound plays only on a real revert, so calling Reset on a character that is not
		// controlled stays silent.
		if(IsMindControlled)
		{
			PlayEndSound();
		}
		
		IsMindControlled = false;
		mAI.RespectsFightManagement = mWasRespectingFightManagement;
	}	
	
	void ResetSenses()
	{
		Senses senses = GetComponent<Senses>();
		if (senses)
		{
			senses.Reset();
		}
	}
	
	void FindTargets()
	{
		Senses senses = GetComponent<Senses>();
		if (senses)
		{
			// Searches a fixed 100-unit radius around the character.
			senses.AddTargetsInSphere(transform.position, 100.0f, mAI.AssemblyTracker);
		}
	}
	
	void PlayStartSound()
	{
		if (mCharacterAudio != null && mStartSound != null)
		{
			mPlayedStartSound = mStartSound.Play(mCharacterAudio.DefaultAudioSource);
		}
	}

	void PlayEndSound()
	{
		if (mCharacterAudio != null)
		{
			// The start sound is cut only if it is still playing.
			if (mStartSound != null && mStartSound.IsPlaying && mPlayedStartSound!=null)
			{
				mStartSound.Stop(mPlayedStartSound);
			}
			if (mEndSound != null)
			{
				mEndSound.Play(mCharacterAudio.DefaultAudioSource);
			}
		}
		
	}
	
	// Get the right parent for the effect
	Transform FindEffectParent()
	{
		// Find a child named "head", if you have one
		GameObject head = DMGameObject.FindChildByName(gameObject, "head");
		return head != null ? head.transform : transform;
	}
	
	void InitEffect(GameObject effect)
	{
		if (effect != null)
		{
			// Create a copy of the template prefab
			mEffect = Instantiate(effect) as GameObject;
			if (mEffect != null)
			{
				mEffect.transform.parent = FindEffectParent();
				mEffect.transform.localPosition = Vector3.zero;
				mEffect.transform.localRotation = Quaternion.identity;	
			}
		}
	}	
}
