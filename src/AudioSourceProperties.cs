using System;
using UnityEngine;

/// <summary>
/// The audio source properties allows you to fill in a story data asset field, or to store within a prefab
/// a reference to an audio source that you would like to instantiate.
/// </summary>
public class AudioSourceProperties : MonoBehaviour {

	// Store all the data in a serializable structure to make inspection easier.
	[Serializable]
	public class Data {
	    /// <summary>
	    /// Each constructor delegates to an Init method; a null argument leaves every field at its
	    /// declared default.
	    /// </summary>
	    public Data(GameObject sourceObject) {
			InitFromObject(sourceObject);		
	    }		
		public Data(AudioSource source) {
			InitFromAudioSource(source);
		}
		public Data(AudioSourceProperties sourceProperties) {
			InitFromAudioSourceProperties(sourceProperties);
		}
		
		/// <summary>
		/// These declared defaults mirror AudioSourceFactory.SetDefaults, so a Data built from null
		/// gives the same settings as a fresh pool entry.
		/// </summary>
		public bool BypassEffects = false;		
		public float DopplerLevel = 1.0f;		
		public bool IgnoreListenerPause = false;		
		public bool IgnoreListenerVolume = false;		
		public AudioRolloffMode RolloffMode = AudioRolloffMode.Logarithmic;
		public float MinDistance = 1.0f;
		public float MaxDistance = 25.0f;
		
		public bool Loop = false;
		public bool Mute = false;
		public float Volume = 1f;
		public float Pan = 0f;
		public float PanLevel = 1f;
		public float Pitch = 1f;
		public bool PlayOnAwake = false;
		public int Priority = 128;
		public float Spread = 0f;
		public AudioVelocityUpdateMode VelocityUpdateMode = AudioVelocityUpdateMode.Auto;

	    /// <summary>
	    /// Sets the properties of the game object onto the target audio source
	    /// </summary>
	    public void ApplyToAudioSource(AudioSource target) {
	        // A null target is ignored.
	        if (target != null) {
			    target.bypassEffects = BypassEffects;
			    target.dopplerLevel = DopplerLevel;
			    target.ignoreListenerPause = IgnoreListenerPause;
			    target.ignoreListenerVolume = IgnoreListenerVolume;
			    target.loop = Loop;			
			    target.minDistance = MinDistance;
			    target.maxDistance = MaxDistance;		
			    target.mute = Mute;
			    target.pan = Pan;
			    target.panLevel = PanLevel;
			    target.pitch = Pitch;
			    target.playOnAwake = PlayOnAwake;
			    target.priority = Priority;
			    target.rolloffMode = RolloffMode;
			    target.spread = Spread;
			    target.velocityUpdateMode = VelocityUpdateMode;
			    target.volume = Volume;
	        }
	    }

	    /// <summary>
	    /// Initializes the properties from an object, preferring its
	    /// AudioSourceProperties and falling back to its AudioSource.
	    /// </summary>
	    public void InitFromObject(GameObject sourceObject) {
	        // An AudioSourceProperties component wins over an AudioSource on the same object. With
	        // neither, or a null object, nothing changes.
	        if (sourceObject != null) {
	            // Copy the properties structure first
	            AudioSourceProperties sourceProps = sourceObject.GetComponent<AudioSourceProperties>();

	            // If the source properties object is present, copy it
	            if (sourceProps != null) {
	                InitFromAudioSourceProperties(sourceProps);
	            }
	            else {
	                // The source properties object wasn't present, check for an audio source
	                AudioSource sourceAudio = sourceObject.GetComponent<AudioSource>();

	                // If we have an audio source, copy that
	                if (sourceAudio != null) {
	                    InitFromAudioSource(sourceAudio);
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Copies the properties of an AudioSource into this object.
	    /// </summary>
	    /// <param name="source"> The audio source to copy properties from </param>
	    public void InitFromAudioSource(AudioSource source) {
	        // A null source leaves every field unchanged.
	        if (source != null) {
	            BypassEffects = source.bypassEffects;
	            DopplerLevel = source.dopplerLevel;
	            IgnoreListenerPause = source.ignoreListenerPause;
	            IgnoreListenerVolume = source.ignoreListenerVolume;
	            RolloffMode = source.rolloffMode;
	            MinDistance = source.minDistance;
	            MaxDistance = source.maxDistance;
	            Loop = source.loop;
	            Mute = source.mute;
	            Volume = source.volume;
	            Pan = source.pan;
	            PanLevel = source.panLevel;
	            Pitch = source.pitch;
	            PlayOnAwake = source.playOnAwake;
	            Priority = source.priority;
	            Spread = source.spread;
				VelocityUpdateMode = source.velocityUpdateMode;
	            
	            // UNITY BUG: We have no way of copying a custom curve. Baking off the template's AnimationCurve is not an option if 
	            // they are using the Linear rolloff, since the template's AnimationCurve will be null.
	            if (RolloffMode == AudioRolloffMode.Custom) {
	                Debug.LogError("AudioSourceProperties: Cannot copy a custom rolloff AudioSource curve from template object " + source.name, source);
	            }
	        }
	    }

	    /// <summary>
	    /// Copies the properties of another AudioSourceProperties object into this one.
	    /// </summary>
	    /// <param name="sourceProperties"> The audio source properties object to copy the values from </param>
	    public void InitFromAudioSourceProperties(AudioSourceProperties sourceProperties) {
	        // A component whose PropertyData is null leaves this object unchanged. All fields are
	        // value types, so later edits to the source do not reach this copy.
	        if (sourceProperties != null && sourceProperties.PropertyData != null) {
	            BypassEffects = sourceProperties.PropertyData.BypassEffects;
	            DopplerLevel = sourceProperties.PropertyData.DopplerLevel;
	            IgnoreListenerPause = sourceProperties.PropertyData.IgnoreListenerPause;
	            IgnoreListenerVolume = sourceProperties.PropertyData.IgnoreListenerVolume;
	            RolloffMode = sourceProperties.PropertyData.RolloffMode;
	            MinDistance = sourceProperties.PropertyData.MinDistance;
	            MaxDistance = sourceProperties.PropertyData.MaxDistance;
	            Loop = sourceProperties.PropertyData.Loop;
	            Mute = sourceProperties.PropertyData.Mute;
	            Volume = sourceProperties.PropertyData.Volume;
	            Pan = sourceProperties.PropertyData.Pan;
	            PanLevel = sourceProperties.PropertyData.PanLevel;
	            Pitch = sourceProperties.PropertyData.Pitch;
	            PlayOnAwake = sourceProperties.PropertyData.PlayOnAwake;
	            Priority = sourceProperties.PropertyData.Priority;
	            Spread = sourceProperties.PropertyData.Spread;
	            VelocityUpdateMode = sourceProperties.PropertyData.VelocityUpdateMode;
	        }
	    }
	}

	/// <summary>
	/// Can be null when unassigned; AudioSourceFactory.GetSource and InitFromAudioSourceProperties
	/// both skip null data.
	/// </summary>
	public Data PropertyData;	
}
