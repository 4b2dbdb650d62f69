/*
 * Plain serialised fields behind SettingsStateModel. Reset sets the defaults: both volumes 0.8,
 * flags false, language Unknown, and an empty analytics ID.
 */
using UnityEngine;


public class SettingsStatePersistence : Persistence
{
    public float SoundVolume;
    public float MusicVolume;
    public float ScreenScale;
    public float Gamma;
    public SystemLanguage Language;
    public int AcceptedEulaVersion;
    public bool InvertYAxis;
    public bool DirectionalAiming;
    public string AnalyticsClientID;
    public bool AnalyticsSentSystemInfo;
    public bool AnalyticsUserOptOut;

    public override void Reset(PersistenceDefaults defaults)
    {
        SoundVolume = 0.8f;
        MusicVolume = 0.8f;
        // 0 marks the scale as unset; SettingsStateModel reads it as 1, and after a load it is
        // replaced with 1.
        ScreenScale = 0f;
        Gamma = 0f;
        Language = SystemLanguage.Unknown;
        InvertYAxis = false;
        DirectionalAiming = false;
        AcceptedEulaVersion = 0;
        AnalyticsClientID = string.Empty;
        AnalyticsSentSystemInfo = false;
        AnalyticsUserOptOut = false;
    }
}
