/*
 * Stores per-layer volume settings in three arrays, one each for SFX, voice and music. Each array
 * covers a contiguous range of AudioSetLayers values, so a layer is found by choosing its group's
 * array and subtracting the group's first enum value. UpdateVolumeArrays resizes the arrays to
 * match those enum ranges and keeps any volumes whose layers still exist.
 */
using UnityEngine;

[System.Serializable]
public class AudioLayerVolume
{
    /// <summary>
    /// Pairs a layer with a volume; new entries created by the resize code use 1.0.
    /// </summary>
    public AudioLayerVolume(AudioSetLayers layer, float volume)
    {
        Layer = layer;
        Volume = volume;
    }
    
    public AudioSetLayers Layer;
    public float Volume = 1.0f;
}
    
public class AudioLevelsData : ScriptableObject
{
    public AudioLayerVolume[] SFXVolumes;
    public AudioLayerVolume[] VoiceVolumes;
    public AudioLayerVolume[] MusicVolumes;

    public AudioLayerVolume[] GetLayerVolumeArray(AudioSetLayers layer)
    {
        AudioLayerVolume[] layerArray = null;
        // The tests rely on each group's AudioSetLayers values being contiguous between its first
        // and last member.
        if (layer >= AudioSetLayers.SfxUI && layer <= AudioSetLayers.SfxElevator)
        {
            layerArray = SFXVolumes;
        }
        else if (layer >= AudioSetLayers.VoiceCharacter && layer <= AudioSetLayers.VoiceNarrator)
        {
            layerArray = VoiceVolumes;
        }
        else if (layer >= AudioSetLayers.MusicEffects && layer <= AudioSetLayers.MusicAmbience)
        {
            layerArray = MusicVolumes;
        }
        if (layerArray == null)
        {
            // An unknown layer returns null after logging, so callers must check the result.
            DMDebug.LogError("AudioSetManager.GetLayerVolumeArray: Unrecognized layer {0}.", layer);
        }
        return layerArray;
    }
    
    public int GetLayerVolumeArrayIndex(AudioSetLayers layer)
    {
        // An unknown layer returns 0 rather than an error, so use this index only after
        // GetLayerVolumeArray has returned non-null.
        int index = 0;
        if (layer >= AudioSetLayers.SfxUI && layer <= AudioSetLayers.SfxElevator)
        {
            // The offset within the group; e.g. the value two after SfxUI gives index 2.
            index = ((int)layer - (int)AudioSetLayers.SfxUI);
        }
        else if (layer >= AudioSetLayers.VoiceCharacter && layer <= AudioSetLayers.VoiceNarrator)
        {
            index = ((int)layer - (int)AudioSetLayers.VoiceCharacter);
        }
        else if (layer >= AudioSetLayers.MusicEffects && layer <= AudioSetLayers.MusicAmbience)
        {
            index = ((int)layer - (int)AudioSetLayers.MusicEffects);
        }
        return index;
    }

    public void UpdateVolumeArrays()
    {
        // Counts are inclusive ranges, hence the +1; a group whose first and last value are the
        // same has one entry.
        int sfxLayerCount = (int)AudioSetLayers.SfxElevator - (int)AudioSetLayers.SfxUI + 1;
        int voiceLayerCount = (int)AudioSetLayers.VoiceNarrator - (int)AudioSetLayers.VoiceCharacter + 1;
        int musicLayerCount = (int)AudioSetLayers.MusicAmbience - (int)AudioSetLayers.MusicEffects + 1;
        SFXVolumes = ResizeVolumeArray(SFXVolumes, sfxLayerCount, (int)AudioSetLayers.SfxUI);
        VoiceVolumes = ResizeVolumeArray(VoiceVolumes, voiceLayerCount, (int)AudioSetLayers.VoiceCharacter);
        MusicVolumes = ResizeVolumeArray(MusicVolumes, musicLayerCount, (int)AudioSetLayers.MusicEffects);
    }

    AudioLayerVolume[] ResizeVolumeArray(AudioLayerVolume[] source, int size, int firstValue)
    {
        // An array that already has the right length is returned unchanged, even if its layers are
        // out of order.
        AudioLayerVolume[] layerArray = source;
        if (source == null)
        {
            layerArray = new AudioLayerVolume[size];
            for (int i = 0; i < size; ++i)
            {
                // A missing array is filled with one entry per layer, in enum order, each at
                // volume 1.0.
                layerArray[i] = new AudioLayerVolume((AudioSetLayers)(i + firstValue), 1.0f);
            }
        }
        if (source != null && source.Length != size)
        {
            layerArray = new AudioLayerVolume[size];
            for (int i = 0; i < size; ++i)
            {
                // When the length changed, every slot is rebuilt in enum order at 1.0, then takes
                // the old volume of any entry with the same layer. Example: a 3-entry source with
                // size 4 keeps three volumes, and the new layer starts at 1.0.
                layerArray[i] = new AudioLayerVolume((AudioSetLayers)(i + firstValue), 1.0f);
                
                // Copy the volumes that we can still use
                for (int j = 0; j < source.Length; ++j)
                {
                    if (source[j].Layer == (AudioSetLayers)(i + firstValue))
                    {
                        layerArray[i].Volume = source[j].Volume;
                        break;
                    }
                }
            }
        }
        return layerArray;
    }
}
