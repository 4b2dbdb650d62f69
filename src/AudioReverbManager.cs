/*
 * Fades reverb zones in and out with an ease-out curve. Add records a zone in a fixed ring buffer
 * of BlendData, adds it to the active list and enables it. Remove takes the zone off the active
 * list and restarts its timer so it fades out. Each Update walks the occupied slots, recomputes
 * every weight and scales the zone's min and max distance by it. An entry that is inactive and has
 * reached weight 0 is disabled and evicted. Whether a zone is in mActiveZones decides the fade
 * direction.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ("Welvidex/Audio/Audio Reverb Manager")]
public class AudioReverbManager : MonoBehaviour
{
    /// <summary>
    /// Extra max distance added beyond minDistance at full weight.
    /// </summary>
    public const float AdditionalMaxDist = 5.0f;
    /// <summary>
    /// Capacity of the ring buffer.
    /// </summary>
    public const int MaxBlendingZones = 10;
    public static AudioReverbManager Instance { get; private set; }

    /// <summary>
    /// mQueueStart is the next slot to write and mQueueEnd is the oldest occupied slot; when they
    /// are equal, the queue is empty.
    /// </summary>
    int mQueueStart = 0;
    int mQueueEnd = 0;
    List<AudioReverbZone> mActiveZones = new List<AudioReverbZone>();
    /// <summary>
    /// BlendData is a struct, so an entry is changed by indexing the array directly; changes to a
    /// copy in a local variable would be lost.
    /// </summary>
    BlendData[] mBlendQueue = new BlendData[MaxBlendingZones];

    public void Add(AudioReverbZone zone, float duration, float radius)
    {
        AddToQueue(zone, duration, radius);
    }

    public void Remove(AudioReverbZone zone)
    {
        RemoveFromQueue(zone);
    }

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DMDebug.LogError("AudioReverbManager: multiple instances in level.");
            Destroy(gameObject);
        }
    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        mActiveZones.Clear();
    }

    public void Update()
    {
        if (mQueueStart != mQueueEnd)
        {
            UpdateQueue();
        }
    }

    void UpdateQueue()
    {
        // Walks from the oldest slot to the newest, wrapping at MaxBlendingZones.
        for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % MaxBlendingZones)
        {
            if (mActiveZones.Contains(mBlendQueue[i].Zone))
            {
                mBlendQueue[i].UpdateWeight(true);
            }
            else
            {
                mBlendQueue[i].UpdateWeight(false);
            }

            if (!mActiveZones.Contains(mBlendQueue[i].Zone) && mBlendQueue[i].Weight == 0.0f)
            {
                mBlendQueue[i].Zone.enabled = false;
                // Eviction copies the oldest entry into this slot and advances mQueueEnd,
                // shrinking the ring by one without shifting elements.
                mBlendQueue[i] = mBlendQueue[mQueueEnd];
                mQueueEnd = (mQueueEnd + 1) % MaxBlendingZones;
            }
        }
    }

    void AddToQueue(AudioReverbZone zone, float duration, float radius)
    {
        int index = GetQueueIndex(zone);
        if (zone != null && index < 0)
        {
            // A new zone goes in at the write position with weight 0 and a start time of now, so
            // it fades in from nothing.
            mBlendQueue[mQueueStart].Zone = zone;
            mBlendQueue[mQueueStart].Duration = duration;
            mBlendQueue[mQueueStart].Radius = radius;
            mBlendQueue[mQueueStart].StartTime = Time.time;
            mBlendQueue[mQueueStart].Weight = 0.0f;
            mQueueStart = (mQueueStart + 1) % MaxBlendingZones;

            mActiveZones.Add(zone);
            zone.enabled = true;
        }
        else if (zone != null && index >= 0)
        {
            mBlendQueue[index].Zone = zone;
            mBlendQueue[index].Duration = duration;
            mBlendQueue[index].Radius = radius;
            // Backdates the timer by the current weight's share of the duration, so the fade-in
            // does not restart from zero. Example: duration 2 and weight 0.5 move StartTime back 1
            // second, so the next update sees an elapsed fraction of 0.5.
            mBlendQueue[index].StartTime = Time.time - duration * mBlendQueue[index].Weight;

            if (!mActiveZones.Contains(zone))
            {
                mActiveZones.Add(zone);
            }
            zone.enabled = true;
        }
    }

    void RemoveFromQueue(AudioReverbZone zone)
    {
        // A zone that is not active is ignored, so a second Remove has no effect.
        if (mActiveZones.Contains(zone))
        {
            mActiveZones.Remove(zone);
            int i = GetQueueIndex(zone);
            if (i >= 0)
            {
                // The fade-out timer starts now; UpdateWeight(false) then falls from 1 to 0 over
                // Duration.
                mBlendQueue[i].StartTime = Time.time;
            }
        }
    }

    int GetQueueIndex(AudioReverbZone zone)
    {
        int index = -1;
        if (zone != null)
        {
            // Linear search over the occupied slots only; it returns -1 for a null zone or one
            // that is not queued.
            for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % MaxBlendingZones)
            {
                if (mBlendQueue[i].Zone == zone)
                {
                    index = i;
                    break;
                }
            }
        }
        return index;
    }

    struct BlendData
    {
        public void Reset()
        {
            if (Zone != null)
            {
                Zone.gameObject.SetActive(false);
                Zone = null;
            }
            Duration = 0.0f;
            Radius = 0.0f;
            StartTime = 0.0f;
            Weight = 0.0f;
        }

        public void UpdateWeight(bool active)
        {
            if (Duration <= 0.0f)
            {
                // A zero or negative duration snaps straight to full weight or to none.
                Weight = active ? 1.0f : 0.0f;
            }
            else
            {
                // Elapsed fraction of the fade, clamped to 0..1.
                Weight = Mathf.Clamp01((Time.time - StartTime) / Duration);
                // y = 1 - (1 - x)^2 is an ease-out function
                float oneMinusWeight = 1.0f - Weight;
                // Example: a fraction of 0.5 gives 1 - 0.25 = 0.75, so the weight rises quickly at
                // first and then levels off.
                Weight = 1.0f - oneMinusWeight * oneMinusWeight;

                if (!active)
                {
                    // 2nd part of function to blend back from 1 to 0
                    Weight = 1.0f - Weight;
                }
            }
            // Example: Radius 4 and Weight 0.5 give min 2 and max 4.5; at weight 0, the zone
            // shrinks to min 1 and max 1.5.
            Zone.minDistance = Mathf.Max(1.0f, Radius * Weight);
            Zone.maxDistance = Mathf.Max(1.5f, Zone.minDistance + AdditionalMaxDist * Weight);
        }
        public AudioReverbZone Zone;
        public float Duration;
        public float Radius;
        public float StartTime;
        public float Weight;
    }
}
