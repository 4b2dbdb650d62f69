/*
 * Plays EmitterSound on this object at start and on spawn, and when an activation volume enables
 * it. It stops the sound when an activation volume disables it. On despawn, only a looping source
 * that is still playing is stopped. Play stops any current instance first, so there is never more
 * than one.
 */
using UnityEngine;

public class AudioEmitter : MonoBehaviour 
{
    public AudioSet EmitterSound;

    AudioSetInstance mAudioInstance;
    public float EmitterVolume = 1.0f;

    public void Start()
    {
        Play();
    }

    public void OnActivationVolumeEnable()
    {
        Play();
    }

    public void OnActivationVolumeDisable()
    {
        Stop();
    }

    public void OnSpawned()
    {
        Play();
    }

    public void OnDespawned()
    {
        // A non-looping sound is left to finish after the object is despawned.
        if (mAudioInstance != null && mAudioInstance.IsPlaying &&
            mAudioInstance.Source != null && mAudioInstance.Source.loop)
        {
            Stop();
        }
    }

    void Play()
    {
        Stop();
        if (EmitterSound != null)
        {
            mAudioInstance = EmitterSound.Play(gameObject, EmitterVolume);
        }
    }

    void Stop()
    {
        if (mAudioInstance != null)
        {
            // The instance is only non-null after a successful EmitterSound.Play.
            EmitterSound.Stop(mAudioInstance);
            mAudioInstance = null;
        }
    }
}
