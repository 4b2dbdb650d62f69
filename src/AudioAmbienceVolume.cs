/*
 * Plays an ambience sound and turns on reverb zones while a player is inside this trigger volume.
 * Each volume counts the player colliders inside it. When the first one enters, the volume joins a
 * static list shared by all volumes; when the last one leaves, it drops out of that list. After
 * every such change, SelectNextVolume sorts the list by Priority and activates volumes from the
 * highest priority down. It stops at the first volume that is not additive and deactivates the
 * rest. Activation starts the AudioSet and hands the child AudioReverbZones to AudioReverbManager,
 * with a radius taken from the box collider. Deactivation stops the sound, unless the volume is
 * one-shot, and removes those zones.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Audio/Audio Ambience Volume")]
public class AudioAmbienceVolume : MonoBehaviour 
{
	/// <summary>
	/// Shared by every instance; holds each volume that currently has at least one player collider
	/// inside, so a call to SelectNextVolume on any instance re-evaluates all of them.
	/// </summary>
	static List<AudioAmbienceVolume> mActiveVolumes = new List<AudioAmbienceVolume>();
	
	public AudioSet AmbienceSound;
	public float AmbienceVolume = 1.0f;
	public int Priority;
	/// <summary>
	/// When true, the next lower-priority volume in the shared list is also activated instead of
	/// being deactivated.
	/// </summary>
	public bool IsAdditive;
	public float ReverbFadeTime = 1.0f;
	/// <summary>
	/// A one-shot volume plays its sound only on its first activation and never stops it in
	/// Deactivate, so the sound runs to its end.
	/// </summary>
	public bool IsOneShot;
	
	AudioSetInstance mAudioSetInstance;
	/// <summary>
	/// Counting colliders means a volume enters the shared list only on the first enter and leaves
	/// it only on the last exit, even with several players or colliders inside.
	/// </summary>
	List<Collider> mTriggerColliders = new List<Collider>();

	public bool IsActive { get; private set; }
	public bool WasTriggered { get; private set; }
	
	public void Awake()
	{
		AudioReverbZone[] reverbZones = GetComponentsInChildren<AudioReverbZone>();
		foreach (AudioReverbZone reverbZone in reverbZones)
		{
			// Distances are raised to at least 1; AudioReverbManager later drives both values as
			// it blends.
			reverbZone.minDistance = Mathf.Max(1.0f, reverbZone.minDistance);
			reverbZone.maxDistance = Mathf.Max(1.0f, reverbZone.maxDistance);
		}
	}
	
	public void OnDestroy()
	{
		mActiveVolumes.Remove(this);
		mTriggerColliders.Clear();
	}
	
	[System.Diagnostics.Conditional("AUDIOAMBIENCE_DEBUG")]
	void Log(string format, params object[] args ) 
	{ 
		DMDebug.Log( format, args ); 
	}
	
	public void Start()
	{
		AudioReverbZone[] reverbZones = GetComponentsInChildren<AudioReverbZone>();
		// Zones stay off until AudioReverbManager enables them when this volume activates.
		foreach (AudioReverbZone reverbZone in reverbZones)
			reverbZone.enabled = false;

        // See if we are already inside the volume at the beginning of the level
		if (collider != null) 
		{
			GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
			foreach (var playerObj in players)
			{
				// This is an axis-aligned bounds test of the player's position, so a rotated or
				// non-box collider can report a player as inside when they are outside, or the
				// reverse.
				if (collider.bounds.Contains(playerObj.transform.position))
				{
					// The player's own collider is passed, so it registers only if that object has
					// a PlayerController.
					OnTriggerEnter(playerObj.collider);
				}
			}
		}		
	}
	
	public void OnTriggerEnter(Collider other) 
	{
		if (other.GetComponent<PlayerController>() != null &&
		    !mTriggerColliders.Contains(other))
		{
			if (mTriggerColliders.Count == 0)
			{
				// The first collider puts the volume into the shared list, and the list is then
				// re-ranked.
				mActiveVolumes.Add(this);
				SelectNextVolume();
			}
			mTriggerColliders.Add(other);
		}
	}
	
	public void OnTriggerExit(Collider other) 
	{
		if (other.GetComponent<PlayerController>() != null &&
		    mTriggerColliders.Contains(other))
		{
			mTriggerColliders.Remove(other);
			if (mTriggerColliders.Count == 0)
			{
				mActiveVolumes.Remove(this);
				// The volume is no longer in the list, so SelectNextVolume would not visit it; it
				// must deactivate itself here.
				Deactivate();
				SelectNextVolume();
			}
		}
	}
	
	static int CompareByPriority(AudioAmbienceVolume a, AudioAmbienceVolume b)
	{
		return a.Priority.CompareTo(b.Priority);
	}
	
	void SelectNextVolume()
	{
		// The sort is ascending, so walking from the end visits the highest priority first.
		// Example: priorities 1, 3 and 5, where 5 is additive and 3 is not; 5 activates, 3
		// activates, and 1 is deactivated. List.Sort is not stable, so volumes with equal priority
		// have no fixed order.
		mActiveVolumes.Sort(CompareByPriority);
		bool activateRest = true;
		for (int i = mActiveVolumes.Count - 1; i >= 0; --i)
		{
			AudioAmbienceVolume ambVolume = mActiveVolumes[i];
			if (ambVolume != null)
			{
				if (activateRest)
				{
					ambVolume.Activate();
					activateRest = ambVolume.IsAdditive;
				}
				else
				{
					ambVolume.Deactivate();
				}
			}
		}
	}
	
	void Activate()
	{
		if (!IsActive)
		{
			// A one-shot volume that has already fired skips the sound but still applies its
			// reverb.
			if (!IsOneShot || !WasTriggered)
			{
				// Play the ambient sound
				if (AmbienceSound != null)
				{
					mAudioSetInstance = AmbienceSound.Play(gameObject, AmbienceVolume);
				}
			}

			// Add a different flavor of reverb
			if (AudioReverbManager.Instance != null)
			{
				// With no BoxCollider, a unit cube is assumed.
				Vector3 halfExtents = Vector3.one * 0.5f;
				BoxCollider boxCollider = GetComponent<BoxCollider>();
				if (boxCollider != null)
				{
					halfExtents = boxCollider.size * 0.5f;
				}
				// Half-diagonal in world space; e.g. box size (4,2,4) at scale 1 gives half
				// extents (2,1,2) and a radius of 3.
				float reverbRadius = Vector3.Scale(halfExtents, transform.lossyScale).magnitude;
				
				AudioReverbZone[] reverbZones = GetComponentsInChildren<AudioReverbZone>();
				foreach (AudioReverbZone reverbZone in reverbZones)
				{
					// Each zone is moved to the volume's centre before blending starts.
					reverbZone.transform.position = transform.position;
					AudioReverbManager.Instance.Add(reverbZone, ReverbFadeTime, reverbRadius);
				}
			}
			IsActive = true;
			// WasTriggered is never cleared, which is what makes IsOneShot fire only once.
			WasTriggered = true;
		}
	}
	
	void Deactivate()
	{
		if (IsActive)
		{
			IsActive = false;
			// Stop the ambient sound
			if (!IsOneShot && AmbienceSound != null && mAudioSetInstance != null)
			{
				AmbienceSound.Stop(mAudioSetInstance);
				mAudioSetInstance = null;
			}

			// Remove the reverb flavor
			if (AudioReverbManager.Instance != null)
			{
				AudioReverbZone[] reverbZones = GetComponentsInChildren<AudioReverbZone>();
				foreach (AudioReverbZone reverbZone in reverbZones)
				{
					AudioReverbManager.Instance.Remove(reverbZone);
				}
			}
		}
	}
	
	public void OnDrawGizmosSelected()
	{
		// Draws every other ambience volume as a unit wire cube in that volume's local space, for
		// comparison with the selected one.
		foreach (AudioAmbienceVolume ambVol in FindObjectsOfType(typeof(AudioAmbienceVolume)))
		{
			if (ambVol != this)
			{
				Gizmos.matrix = ambVol.transform.localToWorldMatrix;
				Gizmos.color = new Color(0.75f, 0, 1.0f, 0.75f);
				Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
			}
		}
	}
}
