/*
 * Tracks one selected item and, separately, one attached item among the inventory entries that
 * carry a given component type. The candidate list is recomputed on every call by walking the
 * Inventory in its enumeration order. Every selection change goes through the private SelectedItem
 * setter, which first updates attachment, then calls PostDeselect on the old item and PostSelect
 * on the new one, and only then stores the new value. Attachment goes through AttachNewItem, which
 * needs an Attachments component on the inventory's object and otherwise changes nothing.
 * WeaponSet specializes the set for Weapon, adding Gun views and setting the owner on selection.
 */
using UnityEngine;

public class ItemSet<ItemType> where ItemType : MonoBehaviour
{
    public ItemSet(Inventory inv)
    {
        mInventory = inv;
        SelectedItem = null;
    }
    
    public ItemType SelectedItem
    {
        get { return mSelectedItem; }
        // When the value is unchanged, no attach, select or deselect work runs; the field is just
        // reassigned.
        private set
        {
            ItemType oldItem = mSelectedItem;
        
            if (oldItem != value)
            {
                //Check Attachables here, because they need to behave
                //independently of selection status.
                InventoryItem newInventoryItem = value != null ? value.GetComponent<InventoryItem>() : null;
                // AttachNewItem runs while mSelectedItem still holds the old item, so it is the
                // old selection that gets detached. Storing the new value first would detach the
                // wrong object.
                if (newInventoryItem != null && newInventoryItem.IsAttachOnSelect)
                {
                    AttachNewItem(value);
                }
                else if (AttachedItem != null)
                {
                    AttachNewItem(null);
                }
            
                if (oldItem != null)
                    PostDeselect(mSelectedItem);
            
                if (value != null)
                    PostSelect(value);
            }
        
            // This is stored last, so PostDeselect and PostSelect both run before SelectedItem
            // reports the new item.
            mSelectedItem = value;
        }
    }
    
    public ItemType AttachedItem { get; private set; }
    
    public int Count
    {
        get { return GetCount(); }
    }
    
    /// <summary>
    /// Counts only non-null inventory entries that have an ItemType component. For example, an
    /// inventory of a weapon, null, and a non-weapon item gives 1.
    /// </summary>
    public int GetCount()
    {
        int count = 0;
        foreach (InventoryItem item in mInventory)
        {
            if (item != null)
            {
                ItemType itemType = item.GetComponent<ItemType>();
                if (itemType != null)
                    ++count;
            }
        }
        return count;
    }
    
    /// <summary>
    /// The index counts only matching entries, in the same order as GetCount. A negative or
    /// too-large index returns null.
    /// </summary>
    public ItemType GetItem(int index)
    {
        int count = 0;
        ItemType itemType = null;
        foreach (InventoryItem item in mInventory)
        {
            if (item != null)
            {
                ItemType candidate = item.GetComponent<ItemType>();
                if (candidate != null)
                {
                    if (count == index)
                    {
                        itemType = candidate;
                        break;
                    }
                    ++count;
                }
            }
        }
        return itemType;
    }
    
    /// <summary>
    /// With matching items A, B, C and B selected, the loop clears itemToSelect at B and takes C.
    /// With C selected, it runs off the end and wraps to A. With nothing selected, it takes A. If
    /// the current selection is no longer in the inventory, itemToSelect keeps it and the selection
    /// stays the same.
    /// </summary>
    public void Next()
    {
        ItemType firstItem = null;
        ItemType itemToSelect = SelectedItem;
        foreach (InventoryItem item in mInventory)
        {
            ItemType itemType = item != null ? item.GetComponent<ItemType>() : null;
            if (itemType != null)
            {
                if (firstItem == null)
                    firstItem = itemType;
                if (itemToSelect == null)
                {
                    itemToSelect = itemType;
                    break;
                }
            
                if (itemType == itemToSelect)
                    itemToSelect = null;
            }
        }
    
        if (itemToSelect != null)
            SelectedItem = itemToSelect;
        else
            SelectedItem = firstItem;
    }
    
    /// <summary>
    /// The firstItem variable ends up holding the last matching item seen before the selection.
    /// With A, B, C and B selected, that is A. With A selected, it stays null and falls back to
    /// itemToSelect, the last item C, so selection wraps. With nothing selected, C is chosen.
    /// </summary>
    public void Previous()
    {
        ItemType firstItem = null;
        ItemType itemToSelect = null;
    
        bool foundSelected = false;
        foreach (InventoryItem item in mInventory)
        {
            ItemType itemType = item != null ? item.GetComponent<ItemType>() : null;
            if (itemType != null)
            {
                itemToSelect = itemType;
                if (!foundSelected && itemType == SelectedItem)
                    foundSelected = true;
                if (!foundSelected)
                    firstItem = itemType;
            }
        }
    
        if (firstItem == null)
            firstItem = itemToSelect;
    
        if (firstItem != null)
        {
            SelectedItem = firstItem;
        }
    }
    
    /// <summary>
    /// Picks the first entry whose Definition matches and that has an ItemType. When none is found,
    /// it returns false and the selection is untouched.
    /// </summary>
    public bool Select(InventoryItemDef def)
    {
        foreach (InventoryItem invItem in mInventory)
        {
            if (invItem.Definition == def)
            {
                ItemType itemType = invItem.GetComponent<ItemType>();
                if (itemType != null)
                {
                    SelectedItem = itemType;
                    return true;
                }
            }
        }
        
        return false;
    }
    
    public ItemType GetItem(InventoryItemDef def)
    {
        foreach (InventoryItem invItem in mInventory)
        {
            if (invItem.Definition == def)
            {
                ItemType itemType = invItem.GetComponent<ItemType>();
                if (itemType != null)
                {
                    return itemType;
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// Clearing first makes Next start from the front of the inventory.
    /// </summary>
    public void First()
    {
        Reset();
        Next();
    }
    
    public void Reset()
    {
        SelectedItem = null;
    }
    
    /// <summary>
    /// Does nothing when the selection is already the attached item, so the object is not removed
    /// and re-added.
    /// </summary>
    public void Attach()
    {
        if (AttachedItem != SelectedItem)
        {
            AttachNewItem(SelectedItem);
        }
    }
    
    public void Detach()
    {
        AttachNewItem(null);
    }
    
    /// <summary>
    /// Returns false for a null item or for one without an InventoryItem component.
    /// </summary>
    virtual protected bool IsSelectable(ItemType item)
    {
        InventoryItem invItem = item != null ? item.GetComponent<InventoryItem>() : null;
        return invItem != null ? invItem.IsSelectable : false;
    }
    
    virtual protected void PostSelect(ItemType item)
    {
    }
    
    virtual protected void PostDeselect(ItemType item)
    {
    }
    
    /// <summary>
    /// Without an Attachments component on the inventory's object, nothing happens and AttachedItem
    /// keeps its old value.
    /// </summary>
    protected void AttachNewItem(ItemType item)
    {
        Attachments attachments = mInventory.GetComponent<Attachments>();
        if (attachments != null)
        {
            // Only an Attachable selection is removed and deactivated. Detach therefore hides the
            // selected object, not necessarily AttachedItem.
            if (mSelectedItem != null && mSelectedItem.GetComponent<Attachable>() != null)
            {
                if (mSelectedItem.gameObject != null)
                {
                    attachments.RemoveObject(mSelectedItem.gameObject);
                    mSelectedItem.gameObject.SetActive(false);
                }
                else
                {
                    Debug.LogError("VERY BAD THING! Tell Alex or Sam. Was about to deactivate a null GameObject.");
                    Debug.LogError("The null GameObject belonged to the item " + mSelectedItem.ToString());
                }
            }
        
            // A null or non-Attachable item clears AttachedItem, so Detach always ends with no
            // attached item once Attachments exists.
            if (item != null && item.GetComponent<Attachable>() != null)
            {
                attachments.AttachObject(item.gameObject);
                item.gameObject.SetActive(true);
                AttachedItem = item;
            }
            else
            {
                AttachedItem = null;
            }
        }
    }
    
    protected Inventory mInventory;
    ItemType mSelectedItem;
}

public class WeaponSet : ItemSet<Weapon>
{
    public WeaponSet(Inventory inv) : base(inv)
    {
    }

    public Weapon SelectedWeapon
    {
        get { return SelectedItem; }
    }

    /// <summary>
    /// This is null when the selection is a Weapon that is not a Gun.
    /// </summary>
    public Gun SelectedGun
    {
        get { return SelectedItem as Gun; }
    }

    public Weapon AttachedWeapon
    {
        get { return AttachedItem; }
    }

    public Gun AttachedGun
    {
        get { return AttachedItem as Gun; }
    }

    /// <summary>
    /// Compares the Unity object name of each inventory entry and returns the first match that has
    /// a Weapon.
    /// </summary>
    public Weapon FindWeaponByName(string name)
    {
        foreach (InventoryItem invItem in mInventory)
        {
            if (invItem.name == name)
            {
                Weapon weapon = invItem.GetComponent<Weapon>();
                if (weapon != null)
                    return weapon;
            }
        }

        return null;
    }

    public Weapon GetWeapon(int index)
    {
        return GetItem(index);
    }

    public Weapon GetWeapon(InventoryItemDef itemDef)
    {
        return GetItem(itemDef);
    }

    /// <summary>
    /// If First already attached the gun through IsAttachOnSelect, Attach finds AttachedItem equal
    /// to the selection and does nothing.
    /// </summary>
    public void SelectFirstWeapon()
    {
        First();
        if (SelectedGun)
        {
            InventoryItem selectedItem = SelectedGun.GetComponent<InventoryItem>();
            CharacterAnim charAnim = mInventory.GetComponent<CharacterAnim>();
            if (selectedItem && charAnim)
            {
                charAnim.SetAnimationSet(selectedItem.AnimationSet);
            }
            if (mInventory.AttachWeaponAtStart || (selectedItem && selectedItem.IsAttachOnSelect))
            {
                Attach();
            }
        }
    }

    override protected bool IsSelectable(Weapon item)
    {
        return base.IsSelectable(item);
    }

    /// <summary>
    /// Owner is set to the inventory's GameObject before the weapon's own PostSelect runs, so that
    /// method can already use it.
    /// </summary>
    override protected void PostSelect(Weapon item)
    {
        item.Owner = mInventory.gameObject;
        item.PostSelect();
    }

    override protected void PostDeselect(Weapon item)
    {
        item.PostDeselect();
    }
}
