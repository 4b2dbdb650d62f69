/*
 * Settings exposed over a SettingsStatePersistence record that the PersistentModel base saves and
 * loads. Setters write through to the record, and while the game is playing some also push changes
 * out: volumes to AudioSetManager, and screen scale to FrontendLayout. Saving blanks the language
 * in the saved state. After a load, the volumes are applied again and the screen scale is repaired
 * and applied.
 */
using UnityEngine;
using System;
using System.Collections;


public class SettingsStateModel : PersistentModel
{
    public const float DEFAULT_SCREEN_SCALE = 1f;
    public const float MIN_SCREEN_SCALE = 0.8f;
    public const float MAX_SCREEN_SCALE = 1.2f;

    /// <summary>
    /// The single backing record. PersistenceState hands it to the base class and can replace it.
    /// </summary>
    private SettingsStatePersistence mPersistence = new SettingsStatePersistence();

    // ------------------------------------------------------------------------
    // PUBLIC PROPERTIES
    // ------------------------------------------------------------------------

    public float SoundVolume
    {
        get
        {
            return mPersistence.SoundVolume;
        }

        set
        {
            // Side effects run only when the value actually changes. Both volumes are sent
            // together, so either setter refreshes both.
            if (mPersistence.SoundVolume != value)
            {
                mPersistence.SoundVolume = value;
                if (Application.isPlaying && AudioSetManager.Instance != null)
                {
                    AudioSetManager.Instance.SetVolumes(SoundVolume, MusicVolume);
                }
            }
        }
    }

    public float MusicVolume
    {
        get
        {
            return mPersistence.MusicVolume;
        }

        set
        {
            if (mPersistence.MusicVolume != value)
            {
                mPersistence.MusicVolume = value;
                if (Application.isPlaying && AudioSetManager.Instance != null)
                {
                    AudioSetManager.Instance.SetVolumes(SoundVolume, MusicVolume);
                }
            }
        }
    }

    public override Hashtable OnSaveGame()
    {
        // The language cannot be saved in the game state. This is a bit of a hack.

        SystemLanguage lastLanguage = mPersistence.Language;
        // Language is set to Unknown only while the base class builds the saved state, then
        // restored. The order matters: the restore must come after base.OnSaveGame.
        mPersistence.Language = SystemLanguage.Unknown;
        Hashtable state = base.OnSaveGame();
        mPersistence.Language = lastLanguage;

        return state;
    }

    public SystemLanguage Language
    {
        get
        {
            return mPersistence.Language;
        }

        set
        {
            if (mPersistence.Language != value)
            {
                mPersistence.Language = value;
            }
        }
    }

    public int AcceptedEulaVersion
    {
        get
        {
            return mPersistence.AcceptedEulaVersion;
        }
        set
        {
            if (mPersistence.AcceptedEulaVersion != value)
            {
                mPersistence.AcceptedEulaVersion = value;
            }
        }
    }

    public float ScreenScale
    {
        get
        {
            // A stored 0 means unset and reads as the default 1.
            return mPersistence.ScreenScale == 0f ? DEFAULT_SCREEN_SCALE : mPersistence.ScreenScale;
        }
        set
        {
            // The value is clamped before the change check. Setting 1.5 stores 1.2, and setting
            // 0.5 stores 0.8.
            value = Mathf.Clamp(value, MIN_SCREEN_SCALE, MAX_SCREEN_SCALE);
            if (mPersistence.ScreenScale != value)
            {
                mPersistence.ScreenScale = value;
                if (Application.isPlaying)
                {
                    FrontendLayout.instance.UpdateScreenScale();
                }
            }
        }
    }

    public float Gamma
    {
        get
        {
            return mPersistence.Gamma;
        }
        set
        {
            mPersistence.Gamma = value;
        }
    }

    public bool InvertYAxis
    {
        get
        {
            return mPersistence.InvertYAxis;
        }
        set
        {
            mPersistence.InvertYAxis = value;
        }
    }

    public bool DirectionalAiming
    {
        get
        {
            return mPersistence.DirectionalAiming;
        }
        set
        {
            mPersistence.DirectionalAiming = value;
        }
    }
    
    public string AnalyticsClientId
    {
        get
        {
            return mPersistence.AnalyticsClientID;
        }
        set
        {
            mPersistence.AnalyticsClientID = value;
        }
    }
    
    public bool AnalyticsSentSystemInfo
    {
        get
        {
            return mPersistence.AnalyticsSentSystemInfo;
        }
        set
        {
            mPersistence.AnalyticsSentSystemInfo = value;
        }
    }

    public bool AnalyticsUserOptOut
    {
        get
        {
            return mPersistence.AnalyticsUserOptOut;
        }
        set
        {
            mPersistence.AnalyticsUserOptOut = value;
        }
    }

    public override Type PersistenceType
    {
        get
        {
            return typeof(SettingsStatePersistence);
        }
    }

    public override Persistence PersistenceState
    {
        get
        {
            return mPersistence;
        }

        protected set
        {
            // The cast requires a SettingsStatePersistence; any other Persistence type throws
            // InvalidCastException.
            mPersistence = (SettingsStatePersistence)value;
        }
    }

    public override void OnReset(PersistenceDefaults defaults)
    {
        base.OnReset(defaults);
    }

    public override void OnPostLoadGame(GameStateResult result)
    {
        base.OnPostLoadGame(result);

        if (Application.isPlaying)
        {
            if (AudioSetManager.Instance != null)
            {
                AudioSetManager.Instance.SetVolumes(SoundVolume, MusicVolume);
            }
            
            // A stored value of zero or below becomes 1; anything else is clamped. A stored 0
            // becomes 1, and 1.4 becomes 1.2.
            mPersistence.ScreenScale = mPersistence.ScreenScale > 0f ? Mathf.Clamp(mPersistence.ScreenScale, MIN_SCREEN_SCALE, MAX_SCREEN_SCALE) : DEFAULT_SCREEN_SCALE;
            // Applies the repaired scale to the layout after every load while playing.
            FrontendLayout.instance.UpdateScreenScale();
        }
    }
}
