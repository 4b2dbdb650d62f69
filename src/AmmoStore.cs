using System;
using UnityEngine;

#region AmmoStore
/// <summary>
/// Stores the player's ammo. Persists between levels.
/// </summary>
[System.Serializable]
public class AmmoStore : Persistence
{
    #region Slot Class
    /// <summary>
    /// Ammo quanity limit of a specific ammo type.
    /// </summary>
    [System.Serializable]
    public class Slot
    {
        /// <summary>
        /// Ammo type for which this slot applies.
        /// </summary>
        public AmmoTypes AmmoType;

        /// <summary>
        /// Quanity of ammo owned. This is individual bullets, etc.
        /// </summary>
        public int AmmoCount;

        /// <summary>
        /// Maximum quanity of this type allowed.
        /// </summary>
        public int AmmoMax = -1;

        /// <summary>
        /// Initialize new Slot.
        /// </summary>
        /// <param name="type">Ammo type.</param>
        /// <param name="count">Ammo count.</param>
        /// <param name="max">Ammo max count.</param>
        public Slot(AmmoTypes type, int count, int max)
        {
            AmmoType = type;
            AmmoCount = count;
            AmmoMax = max;
        }

        /// <summary>
        /// Initialize new Slot with default values.
        /// </summary>
        public Slot()
        {
            AmmoType = AmmoTypes.Pistol;
            AmmoCount = 0;
            AmmoMax = -1;
        }
    }
    #endregion

    /// <summary>
    /// Ammo available to the player.
    /// </summary>
    public Slot[] Ammo;

    /// <summary>
    /// Set only by SetInfiniteOverride; true while mOriginalAmmo holds the slots to restore.
    /// </summary>
    private bool mIsInfinte;
    private Slot[] mOriginalAmmo;

    /// <summary>
    /// Initialize new AmmoStore.
    /// </summary>
    public AmmoStore()
    {
        CreateSlots();
    }

    /// <summary>
    /// Returns true if ammo is infinite.
    /// </summary>
    public bool IsInfinite { get { return mIsInfinte; } }

    /// <summary>
    /// Quanity of specified ammo type owned.
    /// </summary>
    /// <param name="type">Ammo type.</param>
    /// <returns>Count of ammo item owned.</returns>
    public int GetAmmoCount(AmmoTypes type)
    {
        // A missing slot reads as zero owned. A negative count marks infinite ammo and is reported
        // as int.MaxValue, so callers comparing counts need no special case.
        Slot slot = FindSlot(type);
        int result = 0;
        if (slot != null)
        {
            result = slot.AmmoCount;
            if (result < 0)
                result = int.MaxValue;
        }
        return result;
    }

    /// <summary>
    /// Maximum quanity of specified ammo type that can be owned.
    /// </summary>
    /// <param name="type">Ammo type.</param>
    /// <returns>Max count, or -1 if no maximum.</returns>
    public int GetAmmoMax(AmmoTypes type)
    {
        // A missing slot reads as -1, the same value used for "no maximum".
        Slot slot = FindSlot(type);
        int result = -1;
        if (slot != null)
            result = slot.AmmoMax;
        return result;
    }

    /// <summary>
    /// Boolean if more ammo of specified ammo type can be added.
    /// </summary>
    /// <param name="type">Ammo type.</param>
    /// <returns>True if type can be added, false if at maximum.</returns>
    public bool CanAddAmmo(AmmoTypes type)
    {
        // A missing slot means nothing can be added.
        Slot slot = FindSlot(type);
        if (slot != null)
        {
            // Infinite ammo.
            if (slot.AmmoMax < 0)
                return true;

            // Not at maximum.
            if (slot.AmmoCount < slot.AmmoMax)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns boolean if ammo can be added to this weapon.
    /// </summary>
    /// <param name="type">Type of ammo.</param>
    /// <param name="gun">Weapon to which the ammo can be added.</param>
    /// <returns>True if ammo can be added.</returns>
    public bool CanAddAmmo(AmmoTypes type, Gun gun)
    {
        return GetAddAmmoMax(type, gun) > 0;
    }

    /// <summary>
    /// Maximum quanity of ammo that can be added from this store to this weapon.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    /// <param name="gun">Gun to which ammo will be added.</param>
    /// <returns>Maximum ammount that can be added.</returns>
    public int GetAddAmmoMax(AmmoTypes type, Gun gun)
    {
        int amount = 0;
        // A gun of another ammo type can take nothing from this slot, so 0 is returned.
        if (type == gun.AmmoType)
        {
            amount = GetAmmoMax(type);
            // A negative max, or one of int.MaxValue, is treated as unlimited. Example: max 100,
            // 60 in store and 30 loaded in the gun leaves room for 10. Loaded rounds count against
            // the max, so the result is floored at 0 rather than going negative.
            if (amount >= 0 && amount != int.MaxValue)
            {
                amount -= GetAmmoCount(type);
                amount -= gun.CurrentAmmo;
                amount = Mathf.Max(0, amount);
            }
            else
                amount = int.MaxValue;
        }
        return amount;
    }

    /// <summary>
    /// Maximum quanity of ammo that can be added from this store to the specified weapon.
    /// </summary>
    /// <param name="gun">Gun to which ammo will be added.</param>
    /// <returns>Maximum ammount that can be added.</returns>
    public int GetAddAmmoMax(Gun gun)
    {
        return GetAddAmmoMax(gun.AmmoType, gun);
    }

    /// <summary>
    /// Add a quanity of ammo of specified type.
    /// </summary>
    /// <param name="type">Ammo type.</param>
    /// <param name="count">Added amount.</param>
    /// <returns>Current total.</returns>
    public int AddAmmo(AmmoTypes type, int count)
    {
        Slot slot = FindSlot(type);
        int result = 0;
        if (slot != null)
        {
            // An infinite slot is left untouched and reports int.MaxValue as its total.
            if (slot.AmmoCount >= 0)
            {
                // A negative count is ignored, so this method never lowers the stock.
                slot.AmmoCount += Mathf.Max(count, 0);
                if (slot.AmmoMax >= 0)
                    slot.AmmoCount = Mathf.Clamp(slot.AmmoCount, 0, slot.AmmoMax);
                result = slot.AmmoCount;
            }
            else
            {
                result = int.MaxValue;
            }
        }
        return result;
    }

    /// <summary>
    /// Remove a quanity of ammo from this storage. 
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    /// <param name="desiredCount">Amount to attempt to remove.</param>
    /// <returns>Amount actually removed.</returns>
    public int RemoveAmmo(AmmoTypes type, int desiredCount)
    {
        Slot slot = FindSlot(type);
        int result = 0;
        if (slot != null)
        {
            if (slot.AmmoCount >= 0)
            {
                // Removes no more than is held, and never a negative amount. Example: holding 5
                // and asking for 8 removes 5. An infinite slot hands over the full request without
                // changing.
                result = Mathf.Min(Mathf.Max(desiredCount, 0), slot.AmmoCount);
                slot.AmmoCount -= result;
            }
            else
            {
                result = desiredCount;
            }
        }
        return result;
    }

    /// <summary>
    /// Set infinite ammo for a specific ammo type.
    /// </summary>
    /// <param name="type">Specific ammo type.</param>
    public void SetInfinite(AmmoTypes type)
    {
        Slot slot = FindSlot(type);
        if (slot != null)
        {
            // Both values are set to -1 so that GetAddAmmoMax also treats the slot as unlimited.
            slot.AmmoCount = -1;
            slot.AmmoMax = -1;
        }
    }

    /// <summary>
    /// Clear infinite status for the specified ammo type.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    /// <param name="max">Maximum limit.</param>
    public void ClearInfinite(AmmoTypes type, int max)
    {
        Slot slot = FindSlot(type);
        if (slot != null)
        {
            // Leaving infinite mode starts the slot empty rather than restoring an earlier count.
            slot.AmmoCount = 0;
            slot.AmmoMax = max;
        }
    }

    /// <summary>
    /// Clear infinite status for the specified ammo type.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    public void ClearInfinite(AmmoTypes type)
    {
        ClearInfinite(type, -1);
    }

    /// <summary>
    /// Set the maximum for a specified ammo type.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    /// <param name="max">Maximum allowed.</param>
    public void SetMaximum(AmmoTypes type, int max)
    {
        Slot slot = FindSlot(type);
        if (slot != null)
        {
            slot.AmmoMax = max;
        }
    }

    /// <summary>
    /// Clear the maximum for a specified ammo type.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    public void ClearMaximum(AmmoTypes type)
    {
        Slot slot = FindSlot(type);
        if (slot != null)
        {
            slot.AmmoMax = -1;
        }
    }

    /// <summary>
    /// Turns infinite ammo on or off for the whole store. While on, the
    /// original slots are cached and restored when turned off.
    /// </summary>
    /// <param name="infinite">Override flag.</param>
    public void SetInfiniteOverride(bool infinite)
    {
        // Repeated calls with the same flag do nothing. Without this check, a second "true" would
        // cache the infinite slots and lose the real ones.
        if (infinite != mIsInfinte)
        {
            if (infinite)
            {
                // The real slots are kept aside untouched. Ammo added or spent while the override
                // is on is discarded when it is turned off.
                mOriginalAmmo = Ammo;
                Ammo = new Slot[Ammo.Length];
                for(int i = 0; i < Ammo.Length; i++)
                {
                    Ammo[i] = new Slot(mOriginalAmmo[i].AmmoType, -1, -1);
                }
            }
            else
            {
                Ammo = mOriginalAmmo;
                mOriginalAmmo = null;
            }

            mIsInfinte = infinite;
        }
    }

    /// <summary>
    /// Reset object to default values.
    /// </summary>
    public override void Reset(PersistenceDefaults defaults)
    {
        // Fresh slots come first, so a type absent from the defaults starts at 0 with no maximum.
        // Defaults are matched by type; if a type is listed twice, the later entry wins.
        CreateSlots();
        if (defaults != null && defaults.Ammo != null)
        {
            foreach (AmmoStore.Slot item in defaults.Ammo)
            {
                for (int i = 0; i < Ammo.Length; i++)
                {
                    if (Ammo[i].AmmoType == item.AmmoType)
                    {
                        Ammo[i].AmmoCount = item.AmmoCount;
                        Ammo[i].AmmoMax = item.AmmoMax;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds a slot for the given ammo type.
    /// </summary>
    /// <param name="type">Specified ammo type.</param>
    /// <returns>Resulting slot, or null if not found.</returns>
    private Slot FindSlot(AmmoTypes type)
    {
        Slot result = null;
        // Returns the first slot of the type, or null if the array holds none of it.
        foreach (Slot slot in Ammo)
        {
            if (slot.AmmoType == type)
            {
                result = slot;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Create all ammo slots.
    /// </summary>
    private void CreateSlots()
    {
        // One slot per enum value. This relies on AmmoTypes being consecutive values starting at
        // Pistol; a gap would produce slots for types that do not exist.
        Ammo = new Slot[Enum.GetValues(typeof(AmmoTypes)).Length];
        AmmoTypes type = AmmoTypes.Pistol;
        for (int i = 0; i < Ammo.Length; i++)
        {
            Ammo[i] = new Slot(type, 0, -1);
            type++;
        }
    }
}
#endregion
