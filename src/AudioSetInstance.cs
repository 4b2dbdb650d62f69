/*
 * Tracks one playback of an AudioSet on an AudioSource: its current phase, when AudioSetManager's
 * queue should next update it, its pause state and its computed volume. AudioSet.Play and
 * AudioSet.UpdateInstance move the instance between phases through StartPhase and reschedule it
 * with the Enqueue methods. UpdateVolume uses Phase and PhaseStartedAt to apply fades. Reset stops
 * the source, hands it back to the manager, and unbinds the instance from its set.
 */
using UnityEngine;

public enum AudioSetPlayPhase
{
    Default,
    Delaying,
    FadingIn,
    FadingOut,
    AudioStreamWait,
    WaitForLevelStart
}

public class AudioSetInstance
{
    public enum PauseCauses
    {
        Default,
        PauseMenu
    }

    public AudioSet Set;
    public AudioSource Source;
    public AudioStreamDef StreamDef;
    /// <summary>
    /// Absolute time from AudioSetManager.GetTime, or 0 when nothing is scheduled; while waiting
    /// for level start, AudioSet.Play stores the pending delay here instead.
    /// </summary>
    public float NextUpdateTime;
    public bool UpdateEachFrame;
    public float VolumeOverride;
    /// <summary>
    /// Cached by UpdateVolume and set to -1 by Dequeue.
    /// </summary>
    public float LayerVolume;

    public float PhaseStartedAt;
    public AudioSetPlayPhase Phase;

    private bool mIsInQueue;
    private bool mIsPaused;
    private PauseCauses mPauseCause;

    public AudioSetInstance()
    {
    }

    public bool IsActive
    {
        get
        {
            return (Set != null && (IsDelayed || IsPlaying || IsPaused));
        }
    }

    public bool IsPlaying
    {
        get
        {
            return (Source != null && Source.isPlaying);
        }
    }

    public bool IsPaused
    {
        get
        {
            return mIsPaused;
        }
    }

    public bool IsFadingIn
    {
        get
        {
            return IsPlaying && Phase == AudioSetPlayPhase.FadingIn;
        }
    }

    public bool IsFadingOut
    {
        get
        {
            return IsPlaying && Phase == AudioSetPlayPhase.FadingOut;
        }
    }

    public bool IsDelayed
    {
        get 
        {
            return (Phase == AudioSetPlayPhase.Delaying || 
                    Phase == AudioSetPlayPhase.WaitForLevelStart);
        }
    }

    public int LastActiveFrame
    {
        get;
        set;
    }

    public void StartPhase(AudioSetPlayPhase phase)
    {
        Phase = phase;
        // Fade progress in UpdateVolume and the fade-end checks in AudioSet.UpdateInstance measure
        // from this stamp, so phase changes should go through here.
        PhaseStartedAt = AudioSetManager.GetTime();
    }

    public void Stop()
    {
        if (Set != null)
        {
            // Routing through the set lets it fade out when its FadeOutTime is positive instead of
            // cutting off.
            Set.Stop(this);
        }
        else
        {
            Reset();
        }
    }

    public void Enqueue()
    {
        mIsInQueue = true;
        AudioSetManager.Instance.Enqueue(this);
    }

    public void EnqueueIn(float time)
    {
        UpdateEachFrame = false;
        NextUpdateTime = AudioSetManager.GetTime() + time;
        Enqueue();
    }
    
    public void EnqueueEachFrame()
    {
        UpdateEachFrame = true;
        NextUpdateTime = 0;
        Enqueue();
    }

    public void Dequeue()
    {
        // The flag makes repeated calls harmless; Reset calls this whether or not the instance is
        // queued.
        if (mIsInQueue)
        {
            mIsInQueue = false;
            UpdateEachFrame = false;
            NextUpdateTime = 0;
            LayerVolume = -1;
            AudioSetManager.Instance.Dequeue(this);
        }
    }
    
    public void Pause(PauseCauses cause)
    {
        if (Source != null && Source.isPlaying)
        {
            mIsPaused = true;
            mPauseCause = cause;
            Source.Pause();
        }
    }
    
    public void Pause()
    {
        Pause(PauseCauses.Default);
    }
    
    public void UnPause(PauseCauses cause)
    {
        // Only the matching cause resumes, so leaving the pause menu does not restart a sound
        // paused with Default.
        if (mIsPaused && mPauseCause == cause)
        {
            UnPause();
        }
    }
    
    public void UnPause()
    {
        if (mIsPaused && Source != null)
        {
            Source.Play();
        }
        
        mIsPaused = false;
    }

    public void Reset()
    {
        if (Source != null)
        {
            Source.Stop();
            
            // After this Set becomes null, so IsActive reports false.
            AudioSetManager.Instance.FreeSource(Source);
            Source = null;
        }

        Phase = AudioSetPlayPhase.Default;

        Dequeue();
        Set = null;
        StreamDef = null;
        mIsPaused = false;
    }
    
    public void SetVolume(float volume)
    {
        VolumeOverride = volume;
        UpdateVolume();
    }

    public void UpdateVolume()
    {
        float vol = 1;
        
        if (Set != null && Source != null)
        {
            LayerVolume = AudioSetManager.Instance.GetLayerVolume(Set.Layer);

            // Example: Volume 0.8, override 0.5, layer 1 gives 0.4; halfway through a fade-in this
            // becomes 0.2.
            vol = Set.Volume * VolumeOverride * LayerVolume;

            float fade = 0;
            switch (Phase)
            {
                case AudioSetPlayPhase.Delaying:
                    break;
                case AudioSetPlayPhase.FadingIn:
                    // AudioSet enters the fade phases only when the matching fade time is
                    // positive.
                    fade = Mathf.Clamp01((AudioSetManager.GetTime() - PhaseStartedAt) / Set.FadeInTime);
                    vol = Mathf.Lerp(0, vol, fade);
                    break;
                case AudioSetPlayPhase.FadingOut:
                    fade = Mathf.Clamp01((AudioSetManager.GetTime() - PhaseStartedAt) / Set.FadeOutTime);
                    vol = Mathf.Lerp(vol, 0, fade);
                    break;
            }

            // Overrides above 1 can push the product past 1, so it is clamped.
            Source.volume = Mathf.Clamp01(vol);
        }
    }
}
