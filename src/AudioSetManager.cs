using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages audio sets and plays audio sounds/dialogue.
/// </summary>
[AddComponentMenu("Welvidex/Audio/Audio Set Manager")]
public class AudioSetManager : MonoBehaviour
{
    /// <summary>
    /// A singleton instance of the AudioSetManager created upon calling Awake()
    /// </summary>
    public static AudioSetManager Instance
    {
        get;
        private set;
    }

    public AudioLevelsData VolumeLevels;

    /// <summary>
    /// Factory for creating an active pool of AudioSources in the scene
    /// </summary>
    private AudioSourceFactory mAudioSources;

    /// <summary>
    /// When this frame count is reached, attempt to reset the audio source.
    /// </summary>
    public const int InstanceReuseFrameCount = 5;

    public float globalPitchModifier
    {
        get;
        protected set;
    }

    /// <summary>
    /// Layers in this array will be taken into account for debugging
    /// </summary>
    public AudioSetLayers[] DebugLayers = null;

    /// <summary>
    /// References the screen label to use while debugging.
    /// </summary>
    private UILabel mDebugLabel;

    public float GlobalSFXVolume
    {
        get;
        protected set;
    }

    public float GlobalMusicVolume
    {
        get;
        protected set;
    }

    /// <summary>
    /// Count of audiosource to pre-allocate for the AudioSourceFactory array (ideal max # of simultaneous audio instances)
    /// </summary>
    private const int AudioSourceCount = 40;

    private List<AudioSetInstance> mAudioSetQueue = new List<AudioSetInstance>(25);
    private List<AudioSetInstance> mAudioSetUpdated = new List<AudioSetInstance>(25);
    /// <summary>
    /// Every instance ever created stays in this pool. Only OnDisable empties it.
    /// </summary>
    private List<AudioSetInstance> mAudioSetInstances = new List<AudioSetInstance>(25);
    private Dictionary<AudioSet, int> mAudioSetCounts = new Dictionary<AudioSet, int>(100);
    /// <summary>
    /// Indexed by (int)AudioSetLayers, so every layer value must be below this length.
    /// </summary>
    private AudioSet[] mLayerPriorityAudioSet = new AudioSet[203];
    private string mCurrentLevelName;

    /// <summary>
    /// Sets a label to use to debug the AudioSetManager instance -- draws info onto the UI
    /// </summary>
    public void SetDebugLabel(UILabel label)
    {
        mDebugLabel = label;
    }

    /// <summary>
    /// Obtains a AudioSetInstance for the given AudioSet. Returns null if one couldn't be obtained.
    /// </summary>
    public AudioSetInstance GetAvailableInstance(AudioSet audioSet, GameObject sourceObj, float volumeOverride)
    {
        AudioSetInstance target = null;
        // Each layer slot holds the set that last claimed it. A set with priority 0 claims the
        // slot only when the holder also has 0. A nonzero priority claims it only when it is
        // strictly greater. Example: holder 3, request 3 gives null, request 5 claims it, and
        // request 0 gives null.
        AudioSet lastPlayed = mLayerPriorityAudioSet[(int)audioSet.Layer];
        int lastPriority = (lastPlayed != null) ? lastPlayed.LayerPriority : 0;

        // If both audiosets does not have prority or the 2nd have higher prority than the one that is playing override it.
        if ((audioSet.LayerPriority == 0 && lastPriority == 0) || (audioSet.LayerPriority > lastPriority))
        {
            // The slot is claimed before the instance limit is checked, so a request refused by
            // PreventNew still leaves this set as the layer holder.
            mLayerPriorityAudioSet[(int)audioSet.Layer] = audioSet;
        }
        else
            return null;

        int aCount = GetActiveCount(audioSet);

        // Override?
        if (audioSet.InstanceLimit > 0 && aCount >= audioSet.InstanceLimit)
        {
            switch (audioSet.InstanceLimitMode)
            {
                case InstanceLimitModes.ReplaceOldest:
                    target = FindOldest(audioSet);
                    break;
                case InstanceLimitModes.ReplaceNewest:
                    target = FindNewest(audioSet);
                    break;
                case InstanceLimitModes.PreventNew:
                    return null;
            }
            if (target != null)
            {
                // The replaced instance is reset, then a reusable instance is looked up afresh.
                target.Reset();
            }
            target = FindInactive();
        }

        if (target == null)
        {
            target = FindInactive();
        }

        if (target == null)
        {
            target = new AudioSetInstance();
            mAudioSetInstances.Add(target);
        }

        target.Set = audioSet;
        target.VolumeOverride = volumeOverride;
        // sourceObj must not be null, because its transform is read.
        target.Source = GetSource(sourceObj, sourceObj.transform);
        target.UpdateVolume();
        // Counting here lets several requests in the same frame see a growing count before Update
        // rebuilds the dictionary. The count is raised even when an existing instance was
        // replaced.
        mAudioSetCounts[audioSet] = aCount + 1;

        return target;
    }

    /// <summary>
    /// Releases an AudioSetInstance that is no longer being used.
    /// </summary>
    public void ReleaseInstance(AudioSetInstance inst)
    {
        // NOTE: we don't force source to be unbound here, because a fadeout transition might need to complete..
        inst.Source = null;
        Dequeue(inst);
    }

    /// <summary>
    /// Queues an AudioSet instance for update
    /// </summary>
    public void Enqueue(AudioSetInstance audioSet)
    {
        // NOTE: it's OK to call this method more than once.
        mAudioSetQueue.Remove(audioSet);
        int index = 0;
        // Every-frame instances go to the front. Others go after every entry with an equal or
        // earlier NextUpdateTime, which keeps timed entries ascending and first-in-first-out for
        // ties. Example: times 1, 2, 2, 4 and a new time of 2 give index 3.
        if (!audioSet.UpdateEachFrame)
        {
            for (int i = 0; i < mAudioSetQueue.Count; i++)
            {
                AudioSetInstance inst = mAudioSetQueue[i];
                if (inst.NextUpdateTime > audioSet.NextUpdateTime)
                {
                    break;
                }
                index++;
            }
        }
        mAudioSetQueue.Insert(index, audioSet);
    }

    /// <summary>
    /// realtimeSinceStartup ignores Time.timeScale, so scheduled updates keep running when time
    /// scale is zero.
    /// </summary>
    public static float GetTime()
    {
        return Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Obtains the current play count of the given AudioSet.
    /// </summary>
    /// <param name="audioSet"></param>
    public int GetActiveCount(AudioSet audioSet)
    {
        int count = 0;
        mAudioSetCounts.TryGetValue(audioSet, out count);
        return count;
    }

    /// <summary>
    /// Called by AudioSetInstance to dequeue an instance.
    /// Method can be called directly but is generally automatic.
    /// </summary>
    /// <param name="audioSet"></param>
    public void Dequeue(AudioSetInstance audioSet)
    {
        // Only a queued instance lowers the count and frees its layer slot. Otherwise the count
        // stays until the next Update rebuilds it.
        if (mAudioSetQueue.Contains(audioSet))
        {
            mAudioSetQueue.Remove(audioSet);

            // update count
            if (audioSet.Set != null)
            {
                ResetPriority(audioSet.Set);

                int count = 0;
                if (mAudioSetCounts.TryGetValue(audioSet.Set, out count))
                {
                    // Never lets the count go below zero.
                    mAudioSetCounts[audioSet.Set] = Mathf.Max(0, count - 1);
                }
            }
        }
    }

    public void ResetPriority(AudioSet audioSet)
    {
        // The slot is cleared only when this set is the holder, so a set that was outranked cannot
        // release another set's claim.
        if (audioSet != null && mLayerPriorityAudioSet[(int)audioSet.Layer] == audioSet)
        {
            mLayerPriorityAudioSet[(int)audioSet.Layer] = null;
        }
    }

    public bool IsPlaying(AudioSet audioSet)
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.Set == audioSet && inst.IsPlaying)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stops all AudioSet instances of the given AudioSet
    /// </summary>
    public void StopAll(AudioSet audioSet)
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.Set == audioSet && inst.IsActive)
            {
                audioSet.Stop(inst);
            }
        }
    }

    // Check if all the sets with layers that are in the audioset should be stopped.
    // Note that the audioset can be one with prority.
    public void CheckStopLayer(AudioSet audioSet)
    {
        AudioSetLayers layer = audioSet.Layer;
        AudioSet lastPlayed = mLayerPriorityAudioSet[(int)layer];
        int lastPriority = (lastPlayed != null) ? lastPlayed.LayerPriority : 0;

        // If this is an ordinary audioset with out priority AND the option to stop audio in the same layer shall be stops.
        // OR
        // The new audio has greater priority than the current in the layer.
        if ((lastPriority == 0 && audioSet.LayerPriority == 0 && audioSet.StopSameLayer) ||
            ((audioSet.LayerPriority > 0 && audioSet.LayerPriority > lastPriority)))
        {
            for (int i = 0; i < mAudioSetInstances.Count; i++)
            {
                AudioSetInstance inst = mAudioSetInstances[i];
                if (inst.Set != null && inst.Set.Layer == layer && inst.IsActive)
                {
                    inst.Set.Stop(inst);
                }
            }
        }
    }

    public void StopAllSets()
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.Set != null && inst.IsActive)
            {
                inst.Set.Stop(inst);
            }
        }
    }

    public void SetGlobalPitchModifier(float pitch)
    {
        // Writes only when the value differs.
        if (globalPitchModifier != pitch)
        {
            globalPitchModifier = pitch;
        }
    }

    /// <summary>
    /// Returns an AudioSource from the AudioSourceFactory -- will grab from a pool if available, otherwise creates a new one (possibly dynamically)
    /// </summary>
    /// <param name="sourceObj">Source object.</param>
    /// <param name="parent">Parent.</param>
    public AudioSource GetSource(GameObject sourceObj, Transform parent)
    {
        return mAudioSources.GetSource(sourceObj, parent);
    }

    /// <summary>
    /// Frees up an audio source to the pool -- stops the audio from playing.
    /// </summary>
    /// <param name="source">Source.</param>
    public void FreeSource(AudioSource source)
    {
        mAudioSources.FreeSource(source);
    }

    /// <summary>
    /// Pauses all playing AudioSets.
    /// </summary>
    public void PauseAll(AudioSetInstance.PauseCauses cause)
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsPlaying)
            {
                inst.Pause(cause);
            }
        }
    }

    /// <summary>
    /// Resumes all paused AudioSets.
    /// </summary>
    public void UnPauseAll(AudioSetInstance.PauseCauses cause)
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsPaused)
            {
                inst.UnPause(cause);
            }
        }
    }

    /// <summary>
    /// Forces all instances to update their volume setting.
    /// </summary>
    public void UpdateAllVolumes()
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsActive)
            {
                inst.UpdateVolume();
            }
        }
    }

    /// <summary>
    /// Returns the pure volume according to the given layer.
    /// </summary>
    /// <param name="layer"></param>
    /// <returns></returns>
    public float GetLayerVolume(AudioSetLayers layer)
    {
        float volume = 1.0f;
        if (VolumeLevels != null)
        {
            var layerVolumes = VolumeLevels.GetLayerVolumeArray(layer);
            if (layerVolumes != null)
            {
                // The index from VolumeLevels must be within the returned array.
                volume = layerVolumes[VolumeLevels.GetLayerVolumeArrayIndex(layer)].Volume;
            }
            // The ranges rely on SFX_1..SFX_9, UISFX_1..UISFX_3 and Music_1..Music_3 being
            // contiguous in the enum. Example: layer volume 0.8 with GlobalSFXVolume 0.5 gives
            // 0.4. Without VolumeLevels the result is 1 and the global volumes are not applied.
            if (layer >= AudioSetLayers.SFX_1 && layer <= AudioSetLayers.SFX_9) // All the SFXs depend on the sfx volume.
            {
                volume *= GlobalSFXVolume;
            }
            else if (layer >= AudioSetLayers.UISFX_1 && layer <= AudioSetLayers.UISFX_3)
            {
                volume *= GlobalSFXVolume;
            }
            else if (layer >= AudioSetLayers.Music_1 && layer <= AudioSetLayers.Music_3) // Music on the music volume.
            {
                volume *= GlobalMusicVolume;
            }
        }
        return volume;
    }

    public void SetVolumes(float sound, float music)
    {
        // Values are clamped to 0..1, so 1.3 is stored as 1 and -0.2 as 0.
        sound = Mathf.Clamp01(sound);
        music = Mathf.Clamp01(music);
        GlobalSFXVolume = sound;
        GlobalMusicVolume = music;
        UpdateAllVolumes();
    }

    /// <summary>
    /// Handles level start event.
    /// </summary>
    private void OnLevelStarted(object sender, LevelFlowEventArgs args)
    {
        DMUIDebugManager dmUIDebugManager = SingletonMonoBehaviour<DMUIDebugManager>.instance;
        dmUIDebugManager.RegisterDebugElement("Audio", "Mission/Debug/AudioDebug");
    }

    public void Awake()
    {
        //Create the singleton, or destroy if a singleton already exists
        if (Instance == null)
        {
            Instance = this;

            //Initialize member variables
            GlobalSFXVolume = 1.0f;
            GlobalMusicVolume = 1.0f;
            globalPitchModifier = 1.0f;

            // Create a new AudioSource factory for the AudioSetManager
            mAudioSources = new AudioSourceFactory(AudioSourceCount, transform);

            // DontDestroyOnLoad applies only to root objects, so the object is detached from its
            // parent first.
            transform.parent = null;
            DontDestroyOnLoad(gameObject);

            LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStarted, true);
        }
        else
        {
            // A duplicate manager destroys its whole GameObject, not only this component.
            Destroy(gameObject);
        }
    }

    public void OnEnable()
    {
        // If the mAudioSources factory wasn't (re)created at Awake, re-create it now.
        if (mAudioSources == null)
        {
            // OnDisable destroys the factory, so re-enabling has to build a new one.
            mAudioSources = new AudioSourceFactory(AudioSourceCount, transform);
        }
    }

    public void OnDisable()
    {
        // Reset runs while the instances are still listed, so each one is reset before the lists
        // are cleared.
        Reset();
        mAudioSetQueue.Clear();
        mAudioSetUpdated.Clear();
        mAudioSetInstances.Clear();
        mAudioSetCounts.Clear();

        // Destroy the sources
        if (mAudioSources != null)
        {
            mAudioSources.Destroy();
            mAudioSources = null;
        }
    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStarted);
        }
    }

    public void OnLevelWasLoaded()
    {
        if (mCurrentLevelName != null || Application.loadedLevelName != mCurrentLevelName)
        {
            mCurrentLevelName = Application.loadedLevelName;
            Reset();
        }
    }

    public void Update()
    {
        mAudioSetUpdated.Clear();
        // Scanning stops at the first timed instance that is not due yet, relying on the order
        // kept by Enqueue.
        for (int i = 0; i < mAudioSetQueue.Count; i++)
        {
            AudioSetInstance inst = mAudioSetQueue[i];
            if (!inst.UpdateEachFrame && inst.NextUpdateTime > GetTime())
            {
                break;
            }
            mAudioSetUpdated.Add(inst);
        }

        // dequeue
        for (int i = 0; i < mAudioSetUpdated.Count; i++)
        {
            AudioSetInstance inst = mAudioSetUpdated[i];
            // Instances that update every frame stay queued. The others are removed before their
            // update, so each one leaves the queue unless updating enqueues it again.
            if (!inst.UpdateEachFrame)
            {
                Dequeue(inst);
            }
        }

        // update
        for (int i = 0; i < mAudioSetUpdated.Count; i++)
        {
            AudioSetInstance inst = mAudioSetUpdated[i];
            if (inst.IsActive)
            {
                inst.Set.UpdateInstance(inst);
            }
        }

        // Counts are rebuilt from the active instances every frame. This replaces whatever the
        // incremental changes in GetAvailableInstance and Dequeue left behind.
        mAudioSetCounts.Clear();

        // check instance
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsActive)
            {
                // Stamping the frame makes FindInactive wait before reuse. Example: last active at
                // frame 100, so the instance is reusable from frame 106.
                inst.LastActiveFrame = Time.frameCount;

                // update the set count
                if (mAudioSetCounts.ContainsKey(inst.Set))
                {
                    mAudioSetCounts[inst.Set]++;
                }
                else
                {
                    mAudioSetCounts[inst.Set] = 1;
                }
            }
            else
            {
                // Inactive instances are reset every frame while they wait for reuse.
                inst.Reset();
            }
        }

        // potentially update debug info
        if (Configuration.IsEnabled(Configuration.Features.DebugMenu) && mDebugLabel && mDebugLabel.gameObject.activeInHierarchy)
        {
            List<AudioSetInstance> debugList = new List<AudioSetInstance>();
            for(int i = 0; i < mAudioSetInstances.Count; i++)
            {
                AudioSetInstance inst = mAudioSetInstances[i];
                if (inst.Set != null && inst.Source != null && inst.Source.isPlaying)
                {
                    // An empty DebugLayers shows every layer.
                    if (DebugLayers.Length > 0 && System.Array.IndexOf(DebugLayers, inst.Set.Layer) < 0)
                    {
                        continue;
                    }
                    debugList.Add(inst);
                }
            }
            debugList.Sort(CompareAudioSetInstance);

            string text = "Audio playing: " + debugList.Count + ", queued: " + mAudioSetQueue.Count;
            for (int i = 0; i < debugList.Count; i++)
            {
                AudioSetInstance inst = debugList[i];
                // Strips any path and extension from the set name for a shorter line.
                string setName = System.IO.Path.GetFileNameWithoutExtension(inst.Set.name);
                string clipName = inst.Source.clip.name;
                text += "\n * " + setName + " " + inst.Set.LayerPriority + " (" + clipName + " @ " + inst.Set.Layer + ")";
            }
            mDebugLabel.text = text;
        }
    }

    private int CompareAudioSetInstance(AudioSetInstance set1, AudioSetInstance set2)
    {
        return set1.Set.name.CompareTo(set2.Set.name);
    }

    /// <summary>
    /// Returns an inactive instance that can be reused. Returns null if there is none.
    /// </summary>
    /// <returns></returns>
    private AudioSetInstance FindInactive()
    {
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (!inst.IsActive && inst.LastActiveFrame + InstanceReuseFrameCount < Time.frameCount)
            {
                return inst;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the oldest playing instance. Returns null if there are no instances playing.
    /// </summary>
    /// <returns></returns>
    private AudioSetInstance FindOldest(AudioSet audioSet)
    {
        AudioSetInstance oldest = null;
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsActive && inst.Set == audioSet)
            {
                // An active instance without a source is returned at once as the one to replace.
                if (inst.Source == null)
                {
                    return inst;
                }
                if (oldest == null)
                {
                    oldest = inst;
                }
                else
                {
                    // Oldest means the furthest playback position, not the earliest start.
                    if (oldest.Source.time < inst.Source.time)
                    {
                        oldest = inst;
                    }
                }
            }
        }
        return oldest;
    }

    /// <summary>
    /// Returns the newest playing instance.
    /// Returns null if no instance is playing.
    /// </summary>
    /// <returns></returns>
    private AudioSetInstance FindNewest(AudioSet audioSet)
    {
        AudioSetInstance newest = null;
        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance inst = mAudioSetInstances[i];
            if (inst.IsActive && inst.Set == audioSet)
            {
                if (newest == null)
                {
                    newest = inst;
                }
                else
                {
                    // Newest means the smallest playback position. Instances without a source are
                    // skipped unless they were found first.
                    if (inst.Source == null)
                    {
                        continue;
                    }
                    if (newest.Source == null || newest.Source.time > inst.Source.time)
                    {
                        newest = inst;
                    }
                }
            }
        }
        return newest;
    }

    private void Reset()
    {
        // Clears every layer claim and resets every instance, but keeps all of them in the pool.
        for (int i = 0; i < mLayerPriorityAudioSet.Length; i++)
        {
            mLayerPriorityAudioSet[i] = null;
        }

        for (int i = 0; i < mAudioSetInstances.Count; i++)
        {
            AudioSetInstance audioSetInstance = mAudioSetInstances[i];
            if (audioSetInstance != null)
                audioSetInstance.Reset();
        }
    }
}
