using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This SenseTarget
/// - always registers to the AI
/// </summary>
[AddComponentMenu("Welvidex/AI/Sense Target")]
public class SenseTarget : MonoBehaviour
{
    /// <summary>
    /// Created by the first target to wake and never reset, so it and the ID counter outlive scene
    /// loads.
    /// </summary>
    public static List<SenseTarget> AllSenseTargets = null;
    public int SenseTargetID { get; private set; }

    private static int NEXT_SENSE_TARGET_ID = 0;
    private void GetNewSenseTargetID()
    {
        SenseTargetID = NEXT_SENSE_TARGET_ID;
        // IDs only increase, so a fresh ID never repeats an earlier one while the counter stays
        // within int range.
        NEXT_SENSE_TARGET_ID++;
    }

    void Awake()
    {
        GetNewSenseTargetID();

        // Always add ourselves to the list.
        if (AllSenseTargets == null)
        {
            AllSenseTargets = new List<SenseTarget>();
        }
        AllSenseTargets.Add(this);
    }

    void OnDestroy()
    {
        // Relies on Awake having run first, since Awake creates the list.
        AllSenseTargets.Remove(this);
    }

    public Vector3 GetSenseLookPosition()
    {
        if (OverrideLookTransform != null)
        {
            return OverrideLookTransform.position;
        }
        else
        {
            return GetDefaultSenseLookPosition();
        }
    }

    public Vector3 GetDefaultSenseLookPosition()
    {
        // Return a look position slightly higher than the center of the object that the SenseTarget exists on.
        return this.transform.position + (0.05f * Vector3.up);
    }
    
    private void OnDespawned()
    {
        // Use a new senseID when the despawn occurs so that AI are able to
        // "re-sense" a spawned in / moved object to use to hear sounds from.
        GetNewSenseTargetID();
    }

    public Transform OverrideLookTransform;

    /// <summary>
    /// Transfers the state of <see cref="SenseTargetID"/> from <paramref name="sourceTarget"/> to <paramref name="destTarget"/>.
    /// </summary>
    public static bool TransferId(SenseTarget sourceTarget, SenseTarget destTarget)
    {
        bool success = false;
        if (sourceTarget != null && destTarget != null)
        {
            // The destination takes over the source's ID and the source gets a new one, so the two
            // never share it.
            destTarget.SenseTargetID = sourceTarget.SenseTargetID;
            sourceTarget.GetNewSenseTargetID();
            success = true;
        }
        else
        {
            DMDebug.LogWarning("Failed to transfer SenseTargetID from {0} to {1} because one or both were null", sourceTarget, destTarget);
        }
        return success;
    }

    public bool CanBeReSensed;
}
