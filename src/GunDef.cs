using UnityEngine;

/// <summary> Definition of a gun, as used by Gun script. </summary>
[System.Serializable]
public class GunDef : WeaponDef
{
    #region Editor-managed (defined by definition)

    public bool DebugMenu = false;

    /// <summary> Reticule prefab. </summary>
    [DefinitionAssetReference]
    public GameObject ReticulePrefabTemplate;

    /// <summary> Max range of the gun. </summary>
    public float MaxRange = 100.0f;

    /// <summary> Is the gun silenced. </summary>
    public bool IsSilenced = false;

    /// <summary> Is the shot instant or projectile based. </summary>
    public bool IsInstantHit = false;

    /// <summary> Number of shots (or bullets) per second. </summary>
    public float RateOfFire = 1.0f;

    /// <summary> Is the gun automatic. </summary>
    public bool IsAutomaticFire = false;

    /// <summary> Multiplier to apply to delay while firing automatically. </summary>
    public float AutoFirePenaltyMax = 0.0f;

    /// <summary> Time that the gun can be fired automatically before the penalty is applied. </summary>
    public float AutoFirePenaltyTime = 0.0f;

    /// <summary> Number of shots fired per shot. </summary>
    public int BulletsPerShot = 1;

    /// <summary> Ammo type the gun uses. </summary>
    public AmmoTypes AmmoType = AmmoTypes.None;

    /// <summary> Number of shots contained in each clip. </summary>
    public int ClipSize = 8;

    /// <summary> How many shots do you get when you purchase more ammo. </summary>
    public int PurchaseAmmo = 32;

    /// <summary> How long it takes to reload. </summary>
    public float ReloadTime = 1.0f;

    /// <summary> How many "pieces" of the reload the sound should time out, so it looks like we are actually "inserting a magazine". </summary>
    public int ReloadCount = 8;

    //
    // Accuracy fields
    //
    public Gun.AccuracyInfo Accuracy = new Gun.AccuracyInfo();

    /// <summary> Is this gun the "primary" (i.e. default) gun. </summary>
    public bool IsPrimaryGun = false;

    /// <summary> CameraShake to use when firing this gun. </summary>
    public CameraShake.Types ShakeType = CameraShake.Types.None;

    /// <summary> CameraShake to use when firing this gun in two-player "2D" non-sniper mode (player holds gun at hip).
    ///           Useful for some guns that may have different shake in 2D (e.g. magnum). </summary>
    public CameraShake.Types ShakeType2D = CameraShake.Types.None;

    /// <summary> CameraShake to use when firing this gun in two-player "2D" non-sniper mode while left player has focus (player holds gun at hip).
    ///           Useful for some guns that may have different shake in 2D (e.g. magnum). </summary>
    public CameraShake.Types ShakeType2DLeft = CameraShake.Types.None;

    #endregion

    #region Static Lookup

    /// <summary> The the gun definition with the specified name. </summary>
    /// <param name="id">The id of the gun definition'</param>
    public static GunDef Get( string id )
    {
        // Looks the definition up through DefinitionManager by identifier, typed as GunDef.
        return DefinitionManager.Get<GunDef>(id);
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Runs the WeaponDef setup first, which copies Damage and logs an error if the prefab has no
    /// Weapon component. After that it pushes the gun settings onto a Gun component, if there is
    /// one.
    /// </summary>
    public override void InitInstance( GameObject instance )
    {
        base.InitInstance(instance);
        if ( instance != null )
        {
            //
            // Initialize the gun instance
            //
            Gun gun = instance.GetComponent<Gun>();
            // An instance without a Gun keeps only the weapon data. Validate reports a prefab
            // without a Gun separately.
            if ( gun != null )
            {
                // Only the fields below reach the Gun. PurchaseAmmo, IsPrimaryGun, the shake
                // types, the reticule prefab and DebugMenu are not copied by this method.
                gun.MaxRange = MaxRange;
                gun.IsSilenced = IsSilenced;
                gun.IsInstantHit = IsInstantHit;

                gun.RateOfFire = RateOfFire;
                gun.IsAutomaticFire = IsAutomaticFire;
                gun.AutoFirePenaltyMax = AutoFirePenaltyMax;
                gun.AutoFirePenaltyTime = AutoFirePenaltyTime;

                gun.BulletsPerShot = BulletsPerShot;

                gun.AmmoType = AmmoType;

                gun.ClipSize = ClipSize;

                gun.ReloadTime = ReloadTime;
                gun.ReloadCount = ReloadCount;

                // Accuracy values are copied field by field into the gun's own AccuracyInfo, not
                // by assigning the definition's object.
                gun.Accuracy.Accuracy = Accuracy.Accuracy;
                gun.Accuracy.AngleToMissByMin = Accuracy.AngleToMissByMin;
                gun.Accuracy.AngleToMissByMax = Accuracy.AngleToMissByMax;
                gun.Accuracy.FireSpreadMin = Accuracy.FireSpreadMin;
                gun.Accuracy.FireSpreadMax = Accuracy.FireSpreadMax;
            }
        }
    }

    #endregion

    #region Validation

    /// <summary>
    /// Every problem is logged instead of stopping at the first. The two penalty fields are
    /// repaired in place so the definition stays usable, but the result is still false.
    /// </summary>
    public override bool Validate()
    {
        bool success = base.Validate();

        if ( AutoFirePenaltyTime < 0.0f )
        {
            Debug.LogError( string.Format( "GunDef: Invalid AutoFirePenaltyTime for Definition {0}. " +
                                           "AutoFirePenaltyTime must be >= 0.", Identifier ) );
            // A negative time becomes zero, so the penalty applies from the first automatic shot.
            AutoFirePenaltyTime = 0.0f;
            success = false;
        }

        // Example: a max of 1.5 is clamped to 1.0, and -0.2 to 0.0.
        if ( AutoFirePenaltyMax < 0.0f || AutoFirePenaltyMax > 1.0f )
        {
            Debug.LogError( string.Format( "GunDef: Invalid AutoFirePenaltyMax for Definition {0}. " +
                                           "AutoFirePenaltyMax must be between 0 and 1.", Identifier ) );
            AutoFirePenaltyMax = Mathf.Clamp01( AutoFirePenaltyMax );
            success = false;
        }
        
        // A definition with no prefab passes this check.
        if ( PrefabTemplate != null && PrefabTemplate.GetComponent<Gun>() == null )
        {
            Debug.LogError( string.Format( "GunDef: Missing Gun component on prefab for Definition {0}.", Identifier ) );
            success = false;
        }

        return success;
    }

    #endregion
}
