using UnityEngine;

/// <summary> Definition of a weapon. </summary>
[System.Serializable]
public class WeaponDef : InventoryItemDef
{
    /// <summary> Weapon damage. </summary>
    public DamageInfo[] Damage;

    #region Static Lookup

    /// <summary> The the weapon definition with the specified name. </summary>
    /// <param name="id">The id of the weapon definition'</param>
    public static WeaponDef Get( string id )
    {
        return DefinitionManager.Get<WeaponDef>(id);
    }

    #endregion

    #region Initialization

    /// <summary> Initializes the instance method (i.e. something using this data created an object,
    /// now it's time to apply the data to that object)</summary>
    /// <param name="instance">The instance being initialized.</param>
    public override void InitInstance( GameObject instance )
    {
        base.InitInstance( instance );
        if ( instance != null )
        {
            //
            // Initialize the weapon instance
            //
            Weapon weapon = instance.GetComponent<Weapon>();
            if ( weapon != null )
            {
                // Each instance gets new DamageInfo objects, so editing one weapon's damage
                // entries leaves the definition's array unchanged. Damage must not be null.
                weapon.Damage = new DamageInfo[Damage.Length];
                for ( int i = 0; i < Damage.Length; ++i )
                {
                    weapon.Damage[i] = new DamageInfo( Damage[i] );
                }
            }
            else
            {
                // Logged rather than thrown, so the instance stays without damage data.
                Debug.LogError( string.Format( "WeaponDef: Missing Weapon component in PrefabTemplate for Definition {0}.", Identifier ) );
            }
        }
    }

    #endregion

    #region Validation

    public override bool Validate()
    {
        bool success = base.Validate();

        // A definition with no prefab passes this check.
        if ( PrefabTemplate != null && PrefabTemplate.GetComponent<Weapon>() == null )
        {
            Debug.LogError( string.Format( "WeaponDef: Missing Weapon component on prefab for Definition {0}.", Identifier ) );
            success = false;
        }

        return success;
    }

    #endregion
}
