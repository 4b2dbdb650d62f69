using UnityEngine;

public enum AudioSetPlayMode
{
    Sequential,
    Random
}

public enum InstanceLimitModes
{
    KeepLast,
    ReplaceOldest,
    ReplaceNewest,
    PreventNew
}

public class AudioSet : ScriptableObject
{
    public const AudioSetLayers SFXLayerMin = AudioSetLayers.SFX01;
    public const AudioSetLayers SFXLayerMax = AudioSetLayers.SFX10;

    public const AudioSetLayers VoiceLayerMin = AudioSetLayers.Voice01;
    public const AudioSetLayers VoiceLayerMax = AudioSetLayers.Voice03;

    public const AudioSetLayers MusicLayerMin = AudioSetLayers.Music01;
    public const AudioSetLayers MusicLayerMax = AudioSetLayers.Music03;

    public AudioSetLayers Layer = AudioSetLayers.SFX01;
    public bool StopSameLayer = false;
    public int LayerPriority = 0;

    public AudioSetPlayMode Mode = AudioSetPlayMode.Random;
    
    public AudioClip[] Clips;
    public AudioSet[] AudioSets;
    public string[] AudioStreams;

    public int InstanceLimit = 0;
    public InstanceLimitModes InstanceLimitMode = InstanceLimitModes.KeepLast;
    
    public float PlayDelayMin = 0;
    public float PlayDelayMax = 0;
    
    public float PitchMin = 1.0f;
    public float PitchMax = 1.0f;
    
    public bool Looping;
    public float LoopDelayMin = 0;
    public float LoopDelayMax = 0;
    
    public float FadeInTime = 0;
    public float FadeOutTime = 0;
    
    public bool RolloffOverride = false;
    public float RolloffMinDist = 1.0f;
    public float RolloffMaxDist = 50.0f;
    
    public float Volume = 1.0f;

    private int mClipIndex = 0;

    static public bool IsSFXLayer(AudioSetLayers layer)
    {
        return ((int)layer >= (int)SFXLayerMin && (int)layer <= (int)SFXLayerMax);
    }

    static public bool IsVoiceLayer(AudioSetLayers layer)
    {
        return ((int)layer >= (int)VoiceLayerMin && (int)layer <= (int)VoiceLayerMax);
    }

    static public bool IsMusicLayer(AudioSetLayers layer)
    {
        return ((int)layer >= (int)MusicLayerMin && (int)layer <= (int)MusicLayerMax);
    }
    
    public bool FadesIn
    {
        get
        {
            return FadeInTime > 0;
        }
    }
    
    public bool FadesOut
    {
        get
        {
            return FadeOutTime > 0;
        }
    }

    public bool IsPlaying
    {
        get
        {
            return AudioSetManager.Instance != null && AudioSetManager.Instance.IsPlaying(this);
        }
    }

    public bool HasClip
    {
        get
        {
            return (GetAudioClipCount() > 0 || GetAudioStreamClipCount() > 0);
        }
    }

    public string LastPlayedName
    {
        get;
        private set;
    }

    private void Play(AudioSetInstance inst, float delay, bool looped)
    {
        inst.UpdateEachFrame = false;
        inst.NextUpdateTime = 0;

        inst.StartPhase(AudioSetPlayPhase.Default);
        
        // If level not ready add to queue and update to wait for start.
        if (SingletonMonoBehaviour<ProceduralLevelManager>.initialized && 
            LevelFlow.Instance.State != LevelFlowStates.Active && 
            LevelFlow.Instance.State != LevelFlowStates.Complete)
        {
            inst.StartPhase(AudioSetPlayPhase.WaitForLevelStart);
            inst.EnqueueEachFrame();
            inst.NextUpdateTime = delay;
            return;
        }
        else if (delay > 0)
        {
            inst.StartPhase(AudioSetPlayPhase.Delaying);
            inst.NextUpdateTime = AudioSetManager.GetTime() + delay;
        }
        else
        {
            if (FadesIn && !looped)
            {
                inst.UpdateEachFrame = true;
                inst.Source.volume = 0;
                inst.StartPhase(AudioSetPlayPhase.FadingIn);
            }
            else
            {
                inst.UpdateVolume();
            }
            
            int clipCount = GetClipCount();
            
            if (Mode == AudioSetPlayMode.Random)
            {
                mClipIndex = Random.Range(0, clipCount);
            }
            
            AudioClip clip = null;
            AudioStreamDef audioStream = null;
            float startTime = 0;
            float endTime = 0;
            if (Clips != null && Clips.Length > 0)
            {
                clip = Clips[mClipIndex];
                LastPlayedName = clip != null ? clip.name : null;
            }
            else if (AudioStreams != null && AudioStreams.Length > 0)
            {
                audioStream = DefinitionManager.Get<AudioStreamDef>(AudioStreams[mClipIndex]);
                if (audioStream != null)
                {
                    clip = audioStream.CombinedClip;
                    startTime = audioStream.StartTime;
                    endTime = audioStream.EndTime;
                    LastPlayedName = audioStream.Identifier;

                    if (clip == null)
                    {
                        Debug.LogWarning("Missing clip for stream " + audioStream.Identifier);
                    }
                }
            }
            
            inst.StreamDef = audioStream;
            inst.Source.clip = clip;
            inst.Source.pitch = Random.Range(PitchMin, PitchMax) * AudioSetManager.Instance.globalPitchModifier;

            inst.Source.loop = Looping && LoopDelayMin == 0 && LoopDelayMax == 0;

            inst.Source.time = startTime;

            // Override the rolloff if needed.
            if (RolloffOverride)
            {
                inst.Source.rolloffMode = AudioRolloffMode.Linear;
                inst.Source.minDistance = RolloffMinDist;
                inst.Source.maxDistance = RolloffMaxDist;
            }

            if (endTime > 0)
            {
                inst.Source.SetScheduledEndTime(AudioSettings.dspTime + (endTime - startTime) / inst.Source.pitch);
            }

            inst.Source.Play();
            
            if (Mode == AudioSetPlayMode.Sequential)
            {
                ++mClipIndex;
                if (mClipIndex >= clipCount)
                {
                    mClipIndex = 0;
                }
            }

            if (audioStream != null && !FadesIn)
            {
                inst.NextUpdateTime = AudioSetManager.GetTime() + (audioStream.EndTime - audioStream.StartTime);
                inst.StartPhase(AudioSetPlayPhase.AudioStreamWait);
            }
            else if (!inst.UpdateEachFrame && Looping && !inst.Source.loop)
            {
                inst.NextUpdateTime = 
                    AudioSetManager.GetTime() + delay + 
                    inst.Source.clip.length + 
                    Random.Range(LoopDelayMin, LoopDelayMax);
            }
        }
        
        if (inst.UpdateEachFrame ||
            inst.NextUpdateTime > 0)
        {
            inst.Enqueue();
        }
    }

    public AudioSetInstance Play(GameObject sourceObj, float volumeOverride, float delay)
    {
        if (AudioSetManager.Instance == null)
        {
            return null;
        }

        if (GetAudioSetCount() <= 0 && !HasClip)
        {
            Debug.LogWarning("Missing clip for audio set " + name);
            return null;
        }

        LastPlayedName = null;
        AudioSetManager.Instance.CheckStopLayer(this);

        AudioSetInstance inst = null;
        if (sourceObj != null)
        {
            if (GetAudioSetCount() > 0)
            {
                if (GetAudioClipCount() > 0 || GetAudioStreamCount() > 0)
                {
                    DMDebug.LogWarning("AudioSet.Play: {0} has both Sub AudioSets and AudioClips or AudioStreams assigned.", name);
                }

                foreach (AudioSet audioSet in AudioSets)
                {
                    if (audioSet != null)
                    {
                        audioSet.Play(sourceObj, volumeOverride * Volume);
                    }
                }
            }
            else if (GetAudioClipCount() > 0 || GetAudioStreamCount() > 0)
            {
                inst = AudioSetManager.Instance.GetAvailableInstance(this, sourceObj, volumeOverride);
                if (inst != null)
                {
                    Play(inst, delay, false);
                }
            }
        }

        return inst;
    }

    public AudioSetInstance Play(GameObject sourceObj, float volumeOverride)
    {
        float delay = Random.Range(PlayDelayMin, PlayDelayMax);
        return Play(sourceObj, volumeOverride, delay);
    }

    public AudioSetInstance Play(GameObject sourceObj)
    {
        return Play(sourceObj, 1);
    }

    public void Stop(AudioSetInstance inst)
    {
        if (inst != null && inst.Set == this)
        {
            if (FadesOut && inst.Source != null)
            {
                inst.StartPhase(AudioSetPlayPhase.FadingOut);
                inst.VolumeOverride = inst.Source.volume / Volume;
                inst.EnqueueEachFrame();
                AudioSetManager.Instance.ResetPriority(this);
            }
            else
            {
                inst.Reset();
            }
        }
    }

    public void StopAll()
    {
        AudioSetManager.Instance.StopAll(this);
    }

    public void UpdateInstance(AudioSetInstance inst)
    {
        if (inst.Source == null)
        {
            inst.Reset();
            return;
        }

        switch (inst.Phase)
        {
            case AudioSetPlayPhase.Delaying:
                Play(inst, 0, false);
                break;

            case AudioSetPlayPhase.FadingIn:
                inst.UpdateVolume();
                if (AudioSetManager.GetTime() - inst.PhaseStartedAt > FadeInTime)
                {
                    if (inst.StreamDef != null)
                    {
                        inst.StartPhase(AudioSetPlayPhase.AudioStreamWait);
                        inst.EnqueueIn(Mathf.Max(0, inst.StreamDef.EndTime - inst.Source.time));
                    }
                    else
                    {
                        inst.StartPhase(AudioSetPlayPhase.Default);
                        if (Looping && !inst.Source.loop)
                        {
                            inst.EnqueueIn(inst.Source.clip.length - inst.Source.time + Random.Range(LoopDelayMin, LoopDelayMax));
                        }
                        else
                        {
                            inst.Dequeue();
                        }
                    }
                }
                break;

            case AudioSetPlayPhase.FadingOut:
                inst.UpdateVolume();
                if (AudioSetManager.GetTime() - inst.PhaseStartedAt > FadeOutTime)
                {
                    inst.Reset();
                }
                break;

            case AudioSetPlayPhase.AudioStreamWait:
                if (inst.StreamDef == null || inst.Source.time >= inst.StreamDef.EndTime)
                {
                    if (Looping)
                    {
                        Play(inst, 0, true);
                    }
                    else
                    {
                        inst.Reset();
                    }
                }
                else if (!inst.UpdateEachFrame)
                {
                    inst.EnqueueEachFrame();
                }
                break;

            case AudioSetPlayPhase.WaitForLevelStart:
                if (LevelFlow.Instance.State == LevelFlowStates.Active)
                {
                    Play(inst, inst.NextUpdateTime, false);
                }
                break;
                
            default:
                if (Looping)
                {
                    Play(inst, 0, true);
                }
                break;
        }
    }

    public void OnEnable()
    {
        if (Clips != null && Clips.Length > 0)
        {
            switch (Mode)
            {
                case AudioSetPlayMode.Sequential:
                    mClipIndex = 0;
                    break;
                case AudioSetPlayMode.Random:
                    mClipIndex = Random.Range(0, Clips.Length - 1);
                    break;
            }
        }
        else
        {
            mClipIndex = 0;
        }
    }

    private int GetClipCount()
    {
        int count = 0;
        if (Clips != null && Clips.Length > 0)
        {
            count = Clips.Length;
        }
        else if (AudioStreams != null && AudioStreams.Length > 0)
        {
            count = AudioStreams.Length;
        }

        return count;
    }

    private int GetAudioSetCount()
    {
        int count = 0;
        if (AudioSets != null)
        {
            foreach (var a in AudioSets)
            {
                if (a != null)
                {
                    ++count;
                }
            }
        }
        
        return count;
    }

    private int GetAudioClipCount()
    {
        int count = 0;
        if (Clips != null)
        {
            foreach (var a in Clips)
            {
                if (a != null)
                {
                    ++count;
                }
            }
        }
        
        return count;
    }

    private int GetAudioStreamCount()
    {
        int count = 0;
        if (AudioStreams != null)
        {
            foreach (string a in AudioStreams)
            {
                if (DefinitionManager.Get<AudioStreamDef>(a) != null)
                {
                    ++count;
                }
            }
        }
        
        return count;
    }

    private int GetAudioStreamClipCount()
    {
        int count = 0;
        if (AudioStreams != null)
        {
            foreach (string a in AudioStreams)
            {
                AudioStreamDef def = DefinitionManager.Get<AudioStreamDef>(a);
                if (def != null && def.CombinedClip != null)
                {
                    ++count;
                }
            }
        }

        return count;
    }

    [System.Diagnostics.Conditional("AUDIOSET_TIMING")]
    private void StartTimer(string location)
    {
#if AUDIOSET_TIMING
        Debug.Log(location + ": " + Time.realtimeSinceStartup, this);
#endif
    }

    [System.Diagnostics.Conditional("AUDIOSET_TIMING")]
    private void StopTimer(string location)
    {
#if AUDIOSET_TIMING
        Debug.Log(location + ": " + Time.realtimeSinceStartup, this);
#endif
    }
}
