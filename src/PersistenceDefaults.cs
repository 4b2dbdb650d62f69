/*
 * Asset that holds the starting money, inventory, selected weapon and ammo passed to
 * Persistence.Reset.
 */
using UnityEngine;

public class PersistenceDefaults : ScriptableObject {
    public int Money;
    public string[] Inventory;
    public string SelectedWeapon;
    public AmmoStore.Slot[] Ammo;
}
