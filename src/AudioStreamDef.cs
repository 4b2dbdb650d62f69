using System;
using UnityEngine;

/// <summary>
/// Defines a streaming audio track.
/// </summary>
[Serializable]
public class AudioStreamDef : Definition {
    public const string AudioSetRoot = "Assets/Project Assets/Audio";

    /// <summary>
    /// The clip to use, this overrides the filepath if provided.
    /// </summary>
    [DefinitionAssetReference]
    public AudioClip CombinedClip = null;

    /// <summary>
    /// The time in seconds at which streaming starts.
    /// </summary>
    public float StartTime = -1f;

    /// <summary>
    /// The time in seconds at which streaming will automatically abort.
    /// </summary>
    public float EndTime = -1f;

    /// <summary>
    /// The set that this audio lives within.
    /// </summary>
    public string AudioSetPath;

    /// <summary>
    /// The audio set that this audio definition resides within.
    /// </summary>
    public AudioSetLayers AudioSetLayer;

    /// <summary>
    /// Determines whether or not all playing streams in the 
    /// layer this definition exists in should be stopped.
    /// </summary>
    public bool AudioSetStopSameLayer = false;

    /// <summary>
    /// Similar in concept to Z plane ordering, this helps determine which audio
    /// effect to play among several of the same layers in the same positions.
    /// Truly ambiguous audio sets are an error.
    /// </summary>
    public int AudioSetLayerPriority = 0;

    /// <summary>
    /// Determines whether or not rolloff override is on.
    /// </summary>
    public bool AudioSetRolloffOverride = false;

    /// <summary>
    /// The audio set rolloff properties.
    /// </summary>
    public float AudioSetRolloffMinDist = 1.0f;
    public float AudioSetRolloffMaxDist = 50.0f;

    /// <summary>
    /// Both times must be non-negative with StartTime no later than EndTime, so the -1 defaults
    /// fail and each definition must set them. Equal times pass, for example 5/5.
    /// </summary>
    public override bool Validate() {
        // The base result is kept, so a failure there still fails validation even when the times
        // are fine.
        bool retVal = base.Validate();

        // Check for time validation.
        if (StartTime < 0f || EndTime < 0f || StartTime > EndTime) {
            DMDebug.LogError("AudioStreamDef({0}): Invalid Start/End Time: {1}/{2}", this.Identifier, this.StartTime, this.EndTime);
            retVal = false;
        }

        return retVal;
    }

    public override void OnImported() {
        // DefinitionTable's own internal processing
        base.OnImported();

        // Fix trailing/leading spaces on filepaths.
        if (AudioSetPath != null) {
            // Trimmed at import so stray leading or trailing spaces do not change the path.
            AudioSetPath = AudioSetPath.Trim();
        }
    }
}
