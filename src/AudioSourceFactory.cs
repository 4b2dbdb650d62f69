using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a pool of AudioSource objects that can are kept up to date with
/// the properties of an AudioSource template.
/// </summary>
public class AudioSourceFactory {

    /// <summary>
    /// The list of all the audio sources.
    /// </summary>
    private List<GameObject> mAudioSourceObjects;
    /// <summary>
    /// The list of active audio sources.
    /// </summary>
    private List<GameObject> mActive;
    /// <summary>
    /// The list of free audio sources.
    /// </summary>
    private List<GameObject> mFree;
    /// <summary>
    /// Determines if the factory owns the AudioSource attacthed to the parent.
    /// </summary>
    private bool mIsSourceZeroOwned;

    /// <summary>
    /// Creates an AudioSourceFactory with the given template AudioSource.
    /// 
    /// All audio sources will have the same AudioSource settings as the template.
    /// </summary>
    public AudioSourceFactory(AudioSource template, int numAudioSource,  Transform parent) {
        // Allocate the list of audio sources
        mAudioSourceObjects = new List<GameObject>(numAudioSource);
        mActive = new List<GameObject>(numAudioSource);
        mFree = new List<GameObject>(numAudioSource);

        // Create all the audio sources
        for (int i = 0; i < numAudioSource; ++i) {
            // Create the game object and add the audio source
            GameObject sourceObject = new GameObject("Audio Source", typeof(AudioSource));
            // Every pooled object starts on the free list. mAudioSourceObjects is the full set
            // that FreeSource checks membership against.
            mAudioSourceObjects.Add(sourceObject);
            mFree.Add(sourceObject);

            // Configure the audio source to match the template
            ApplyTemplate(sourceObject.audio, template, parent);
            mIsSourceZeroOwned = true;
        }
    }

    /// <summary>
    /// Creates an AudioSourceFactory whose audio sources carry a tracker
    /// and are parented to the given transform.
    /// </summary>
    public AudioSourceFactory(int numAudioSource,  Transform parent) {
        // Allocate the list of audio sources
        mAudioSourceObjects = new List<GameObject>(numAudioSource);
        mActive = new List<GameObject>(numAudioSource);
        mFree = new List<GameObject>(numAudioSource);

        // Create all the audio sources
        for (int i = 0; i < numAudioSource; ++i) {
            // Create the game object and add the audio source
            GameObject sourceObject = new GameObject("Audio Source", typeof(AudioSource), typeof(AudioSourceTracker));
            // These sources carry an AudioSourceTracker, so GetSource(GameObject, Transform) can
            // make them follow a target instead of reparenting them.
            mAudioSourceObjects.Add(sourceObject);
            mFree.Add(sourceObject);

            // Parent to the provided transform
            sourceObject.transform.parent = parent;
            mIsSourceZeroOwned = true;
        }
    }

    /// <summary>
    /// Destroys all of the objects.
    /// </summary>
    public void Destroy() {
        for (int i = 0; i < mAudioSourceObjects.Count; ++i) {
            if (mIsSourceZeroOwned || i != 0) {
                Object.Destroy(mAudioSourceObjects[i]);
            }
        }
        mAudioSourceObjects = null;
    }

    /// <summary>
    /// Hands out the most recently freed source. With none free, the oldest active source is taken
    /// over without being stopped, so callers should set its clip and settings afresh. Returns null
    /// only for a pool of zero sources.
    /// </summary>
    public AudioSource GetSource() {
        // Find a new audio source to return
        GameObject newOne = null;

        // If there are free audio sources
        if (mFree.Count > 0) {
            // Use the last free audio source
            newOne = mFree[mFree.Count - 1];
            mFree.RemoveAt(mFree.Count-1);

            // Sanity check: recreate the audio source if we somehow killed it
            if (newOne == null) {
                newOne = new GameObject("Audio Source", typeof(AudioSource));
            }
        }

        // If we didn't find a free audio source, grab an Active one
        if (newOne == null && mActive.Count > 0) {

            // Retrieve the first active audio source
            newOne = mActive[0];
            // Index 0 is the source handed out longest ago, since GetSource appends to the end of
            // the active list.
            mActive.RemoveAt(0);

            // Sanity check: recreate the audio source if we somehow killed it
            if (newOne == null) {
                newOne = new GameObject("Audio Source", typeof(AudioSource));
            }
        }

        // If we resolved an audio source object, initialize it.
        AudioSource retVal = null;
        if (newOne != null) {
            // Make sure the audio source is active
            newOne.gameObject.SetActive(true);

            // Add it onto our active list
            mActive.Add(newOne);
            retVal = newOne.GetComponent<AudioSource>();
        }

        // Return the found Audio Source
        return retVal;
    }

    /// <summary>
    /// Configures the source from sourceObj. An AudioSource on it is copied as a template;
    /// otherwise its AudioSourceProperties data is applied. With neither, the source keeps whatever
    /// settings it last had.
    /// </summary>
    public AudioSource GetSource(GameObject sourceObj,  Transform parent) {
        // Get an available AudioSource object
        AudioSource retVal = GetSource();

        // If the tracker is available, slide the parent into the tracker if provided
        AudioSourceTracker tracker = retVal.GetComponent<AudioSourceTracker>();
        // A tracker follows the parent by position only. Parent is cleared so that ApplyTemplate
        // does not also reparent the source under it.
        if (tracker != null && parent != null) {
            tracker.Target = parent.gameObject;
            parent = null;
        }

        // If the target is an audio source
        AudioSource otherAudio = sourceObj.GetComponent<AudioSource>();
        if (otherAudio != null) {
            // ApplyTemplate resets every field to defaults before copying, so nothing from the
            // source's previous use survives.
            ApplyTemplate(retVal, otherAudio, parent);
        }
        else {
            // If the source is an audio source properties object
            AudioSourceProperties sourceProps = sourceObj.GetComponent<AudioSourceProperties>();
            if (sourceProps != null && sourceProps.PropertyData != null) {
                // Copy over the properties
                SetDefaults(retVal, parent);
                sourceProps.PropertyData.ApplyToAudioSource(retVal);
            }
        }

        // Return the result
        return retVal;
    }

    /// <summary>
    /// Returns the audio source to the free pool.
    /// </summary>
    public void FreeSource(AudioSource source) {
        // Sources not created by this factory are ignored.
        GameObject audioZero = source.gameObject;
        if (mAudioSourceObjects.Contains(audioZero)) {
            // Stop the audio source
            source.Stop();
            // Clearing the clip and local offset keeps a reused source from replaying the previous
            // sound at the previous offset.
            source.clip = null;
            source.transform.localPosition = Vector3.zero;

            // Don't hold onto a reference to the audio source
            mActive.Remove(source.gameObject);
            mFree.Add(source.gameObject);
        }
    }

    /// <summary>
    /// Sets the target Audio Source to the settings of the template.
    /// </summary>
    private void ApplyTemplate(AudioSource target, AudioSource template, Transform parent) {
        // Set all the defaults
        SetDefaults(target, parent);

        // Setup the audio source so that it matches the sound
        if (target != null && template != null) {
            // This field list must match SetDefaults and AudioSourceProperties.Data; a property
            // added in one place needs adding in all three.
            target.bypassEffects = template.bypassEffects;
            target.dopplerLevel = template.dopplerLevel;
            target.ignoreListenerPause = template.ignoreListenerPause;
            target.ignoreListenerVolume = template.ignoreListenerVolume;
            target.loop = template.loop;
            target.minDistance = template.minDistance;
            target.maxDistance = template.maxDistance;
            target.mute = template.mute;
            target.pan = template.pan;
            target.panLevel = template.panLevel;
            target.pitch = template.pitch;
            target.playOnAwake = template.playOnAwake;
            target.priority = template.priority;
            target.rolloffMode = template.rolloffMode;
            target.spread = template.spread;
            target.velocityUpdateMode = template.velocityUpdateMode;
            target.volume = template.volume;

            // UNITY BUG: We have no way of copying a custom curve. Baking off the template's AnimationCurve is not an option if 
            // they are using the Linear rolloff, since the template's AnimationCurve will be null.
            if (template.rolloffMode == AudioRolloffMode.Custom) {
                Debug.LogError("AudioSourceFactory: Cannot copy a custom rolloff AudioSource curve from template object " + template.name);
            }
        }
    }

    /// <summary>
    /// These values mirror the declared defaults of AudioSourceProperties.Data.
    /// </summary>
    void SetDefaults(AudioSource target,  Transform parent) {
        // Set all the defaults
        if (target != null) {
            target.bypassEffects = false;
            target.dopplerLevel = 1f;
            target.ignoreListenerPause = false;
            target.ignoreListenerVolume = false;
            target.rolloffMode = AudioRolloffMode.Logarithmic;
            target.minDistance = 1;
            target.maxDistance = 25f;

            target.loop = false;
            target.mute = false;
            target.volume = 1f;
            target.pan = 0f;
            target.panLevel = 1f;
            target.pitch = 1f;
            target.playOnAwake = false;
            target.priority = 128;
            target.spread = 0f;
            target.velocityUpdateMode = AudioVelocityUpdateMode.Auto;
        }

        // Set the parent if provided
        if (parent != null) {
            // Local position and rotation are zeroed so the source sits exactly on the parent.
            target.transform.parent = parent;
            target.transform.localPosition = Vector3.zero;
            target.transform.localRotation = Quaternion.identity;
        }
    }
}
