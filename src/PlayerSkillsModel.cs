using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Definition of a player skill.
/// 
/// Skills are pre-levelled.
/// </summary>
[Serializable]
public class PlayerSkillDef : Definition
{
    /// <summary>
    /// Attempt to get a skill definition given its ID.
    /// </summary>
    /// <param name="id">Definition ID.</param>
    /// <returns>Skill definition or null if the ID is not found.</returns>
    public static PlayerSkillDef Get(string id)
    {
        return DefinitionManager.Get<PlayerSkillDef>(id);
    }

    /// <summary>
    /// The name of the skill.
    /// </summary>
    public string Name;

    /// <summary>
    /// User facing skill description.
    /// </summary>
    public string Description;

    /// Skill category.
    //  Determines what effect, if any, this skill has.
    public PlayerSkillCategories Category;

    /// <summary>
    /// Skill cost.
    ///
    /// Determines how much this skill will cost to be purchased.
    /// </summary>
    public int Cost;

    /// <summary>
    /// Player ability.
    /// 
    /// If this skill is of type PlayerAbility this
    /// determines which ability should be currently
    /// enabled.
    /// </summary>
    public PlayerSkillAbilities Ability;

    /// <summary>
    /// Player Attribute.
    /// If this skill is of type PlayerAttribute this
    /// determines which attribute of the player
    /// should be modified.
    /// </summary>
    public PlayerSkillAttributes Attribute;

    /// <summary>
    /// Player weapon upgrade.
    ///
    /// This determines which weapon stat is modified
    /// by this skill and if the skill is not applicable
    /// to an specific item the stat will be affected on any
    /// weapon.
    /// </summary>
    public GunUpgrades GunUpgrade;

    /// <summary>
    /// Skill alteration.
    /// 
    /// The amount by which the skill will alter the specified
    /// player system.
    /// 
    /// This will be measured as a percentage. So for example 100% with a
    /// ThreatModifier of ExplosiveAdd will have the threat meter increase
    /// by 100% when a grenade damages something.
    /// </summary>
    public float Change;
    
    /// <summary>
    /// Item ID.
    /// 
    /// Used by the store to unlock an item inventory def to make available for
    /// the player.
    /// </summary>
    public string ItemId;

    /// <summary>
    /// Dependent skills.
    ///
    /// Determines which skills need to have been unlocked before
    /// this skill can be unlocked. This is determined by the IDs of
    /// the requested skills.
    /// </summary>
    [DefinitionReference(typeof(PlayerSkillDef))]
    public string[] RequiredSkillIds;
    
    /// <summary>
    /// Required level for this skill to be unlocked.
    /// </summary>
    public int RequiredLevel;

    /// <summary>
    /// Sprite name in the DefaultAtlas atlass for this skill.
    /// </summary>
    public string SpriteName;
    
    /// <summary>
    /// Stat event type.
    /// 
    /// This is used by ScoreModifier and ThreatModifier skills to
    /// know which stat event will have its respective score or
    /// threat meter addition be modified at the end of the level.
    /// </summary>
    public StatsEventTypes StatEventType = StatsEventTypes.None;

    #region Inherited
    public override bool Validate()
    {
        bool validates = base.Validate();

        if (DMString.IsUnspecified(Name))
        {
            DMDebug.LogError("PlayerSkillsDef: Definition {0} has a missing Name.", Identifier);
            validates = false;
        }

        if (DMString.IsUnspecified(Description))
        {
            DMDebug.LogError("PlayerSkillsDef: Definition {0} has a missing Description.", Identifier);
            validates = false;
        }

        // Only one "category" should be defined.
        int categoryCount = 0;
        categoryCount += Ability != PlayerSkillAbilities.None ? 1 : 0;
        categoryCount += Attribute != PlayerSkillAttributes.None ? 1 : 0;
        categoryCount += GunUpgrade != GunUpgrades.None ? 1 : 0;
        categoryCount += StatEventType != StatsEventTypes.None ? 1 : 0;
        if (categoryCount > 1)
        {
            DMDebug.LogError("PlayerSkillsDef: Definition {0} can only have one sub category. Ability {1}, Attribute {2}, GunUpgrade {3}, StatEventType {4}",
                Identifier,
                Ability,
                Attribute,
                GunUpgrade,
                StatEventType);
            validates = false;
        }

        // Certain categories require other fields to be set.
        switch(Category)
        {
            case PlayerSkillCategories.None:
            {
                DMDebug.LogError("PlayerSkillsDef: Definition {0} no Category specified.", Identifier);
                validates = false;
                break;
            }

            case PlayerSkillCategories.ItemUnlock:
            {
                if (DMString.IsUnspecified(ItemId))
                {
                    DMDebug.LogError("PlayerSkillsDef: Definition {0} missing item for ItemUnlock Category", Identifier);
                    validates = false;
                }
                break;
            }

            case PlayerSkillCategories.PlayerAbility:
            {
                if (Ability == PlayerSkillAbilities.None)
                {
                    DMDebug.LogError("PlayerSkillsDef: Definition {0} missing Ability for PlayerAbility Category", Identifier);
                    validates = false;
                }
                break;
            }

            case PlayerSkillCategories.PlayerAttribute:
            {
                if (Attribute == PlayerSkillAttributes.None)
                {
                    DMDebug.LogError("PlayerSkillsDef: Definition {0} missing Attribute for PlayerAttribute Category", Identifier);
                    validates = false;
                }
                break;
            }

            case PlayerSkillCategories.ScoreBonus:
            {
                if (StatEventType == StatsEventTypes.None)
                {
                    DMDebug.LogError("PlayerSkillsDef: Definition {0} missing StatsEventType for ScoreBonus Category", Identifier);
                    validates = false;
                }
                break;
            }

            case PlayerSkillCategories.ThreatModifier:
            {
                if (StatEventType == StatsEventTypes.None)
                {
                    DMDebug.LogError("PlayerSkillsDef: Definition {0} missing StatsEventType for ThreatModifier Category", Identifier);
                    validates = false;
                }
                break;
            }
        }

        if (Category == PlayerSkillCategories.ItemUnlock)
        {
            if (DMString.IsUnspecified(ItemId))
            {
                DMDebug.LogError("PlayerSkillsDef: Definition {0} missing item for ItemUnlock Category", Identifier);
                validates = false;
            }
        }

        return validates;
    }
    #endregion
}

/// <summary>
/// Player skill definition table.
/// </summary>
public class PlayerSkillDefTable : DefinitionTable
{
    #region DefinitionTable
    public override IEnumerator GetEnumerator()
    {
        return Definitions.GetEnumerator();
    }

    public override Type GetDefinitionType()
    {
        return typeof(PlayerSkillDef);
    }
    #endregion

    /// <summary>
    /// All skill definitions for the game.
    /// 
    /// Populated from the inspector.
    /// </summary>
    public PlayerSkillDef[] Definitions;
}

/// <summary>
/// Player skills model.
/// 
/// This model manages persistance of what skills the player has and
/// has installed. This model also provides the information for the player to 
/// update, such as which weapons are enabled, the health rate, ammo
/// count, etc..
/// </summary>
[AddComponentMenu("Welvidex/Player/Player Skills Model")]
public class PlayerSkillsModel : PersistentModel
{
    #region Constants
    /// <summary>
    /// Maximum number of skills which can be "installed".
    /// </summary>
    public const int MAX_SKILL_SLOTS = 3;
    #endregion

    #region Private Fields
    /// <summary>
    /// Player inventory model.
    /// </summary>
    private PlayerInventoryModel mInventory;
    
    private PlayerSkillsPersistence mPersistence = new PlayerSkillsPersistence();
    
    /// <summary>
    /// Skill definition cache.
    /// </summary>
    private PlayerSkillDef[] mSkillsCache;
    #endregion

    /// <summary>
    /// Fetch all the skill definitions.
    /// </summary>
    /// <returns>Skill definitions.</returns>
    public PlayerSkillDef[] GetSkills()
    {
        if (mSkillsCache == null)
        {
            mSkillsCache = DefinitionManager.GetDefinitions<PlayerSkillDef>();
        }
        return mSkillsCache;
    }

    /// <summary>
    /// Determine if the given item is usable given
    /// the player's skills.
    /// </summary>
    /// <param name="item">Inventory item to check.</param>
    /// <returns>True if the item is usable.</returns>
    public bool IsUsable(InventoryItemDef item)
    {
        bool usable = true;

        // If the item is locked check to see if
        // any of the player's skills unlock it,
        // otherwise no skill could have locked it.
        if (usable && item.IsLocked)
        {
            usable = IsUnlocked(item);
        }

        return usable;
    }

    /// <summary>
    /// Returns whether or not the player has a given ability.
    /// </summary>
    /// <param name="ability">Ability to check.</param>
    /// <returns>True if a purchased skill grants the ability.</returns>
    public bool IsAbility(PlayerSkillAbilities ability)
    {
        bool hasAbility = false;

        foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
        {
            // Make sure the skill is an ability.
            if (skill.Category == PlayerSkillCategories.PlayerAbility)
            {
                if (skill.Ability == ability)
                {
                    hasAbility = true;
                    break;
                }
            }
        }

        return hasAbility;
    }
    
    public float GetSearchableRate(SearchableTypes searchType)
    {
        // Start of with no search skills.
        float rate = 1;
        
        for (int i = 0; i < mInventory.GetPossessedCount(); ++i)
        {
            InventoryItemDef possessed = mInventory.GetPossessed(i);
            if (possessed is PickupDef)
            {
                PickupDef pickup = possessed as PickupDef;
                if (pickup.Type == PickupDef.Types.SearchDevice)
                {
                    if (pickup.ParseSearchableTypes() == searchType)
                    {
                        rate = Mathf.Max(rate, pickup.Quantity);
                    }
                }
            }
        }
        
        return rate;
    }
    
    public float GetLootDropModifier(InventoryItemDef item)
    {
        float modifier = 0;

        return modifier;
    }
    
    public float GetStoreDiscount()
    {
        float discount = 0;

        return discount;
    }

    /// <summary>
    /// Get the total modifer for a given stat event.
    /// </summary>
    /// <param name="eventType">Stat event type.</param>
    public float GetScoreModifierForEvent(StatsEventTypes eventType)
    {
        float modifier = 1.0f;

        foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
        {
            if (skill.Category == PlayerSkillCategories.ScoreBonus
                && skill.StatEventType == eventType)
            {
                // Percentage bonus.
                modifier *= 1.0f + skill.Change;
            }
        }

        return modifier;
    }

    /// <summary>
    /// Fetch any stat event modifier.
    /// </summary>
    /// <param name="eventType">Stat event type.</param>
    /// <returns>Threat modifier for the event.</returns>
    public float GetThreatModifierForEvent(StatsEventTypes eventType)
    {
        float modifier = 1.0f;

        foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
        {
            if (skill.Category == PlayerSkillCategories.ThreatModifier
                && skill.StatEventType == eventType)
            {
                // Percentage bonus.
                modifier *= 1.0f + skill.Change;
            }
        }
        
        return modifier;
    }

    public float GetTimerModifier()
    {
        float modifier = 1.0f;

        foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
        {
            if (skill.Category == PlayerSkillCategories.PlayerAttribute
                && skill.Attribute == PlayerSkillAttributes.TimerModifier)
            {
                // Percentage bonus.
                modifier *= 1.0f + skill.Change;
            }
        }

        return modifier;
    }

    #region Manage
    /// <summary>
    /// Determine if a skill is unlocked.
    /// 
    /// This determines only if the skill needs to be purchased, not
    /// if the skill is currently purchased.
    /// </summary>
    /// <param name="skill">Skill to unlock.</param>
    /// <returns>True if the skill is unlocked.</returns>
    public bool IsUnlocked(PlayerSkillDef skill)
    {
        if (skill != null)
        {
            return mPersistence.UnlockedSkills.Contains(skill);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Unlocks a skill so that the player can purchasing it.
    /// </summary>
    /// <param name="skill">Skill to unlock.</param>
    /// <returns>True of the operation completed.</returns>
    public bool Unlock(PlayerSkillDef skill)
    {
        if (!mPersistence.UnlockedSkills.Contains(skill))
        {
            mPersistence.UnlockedSkills.Add(skill);
        }
        return true;
    }
    
    public int GetUnlockedSkillCount ()
    {
        return mPersistence.UnlockedSkills.Count;
    }
    
    public PlayerSkillDef GetUnlockedSkill (int index)
    {
        return mPersistence.UnlockedSkills[index];
    }

    /// <summary>
    /// Determine if a skill is purchased.
    /// </summary>
    /// <param name="skill">Skill to check.</param>
    /// <returns>True if the skill is purchased, false if not.</returns>
    public bool IsPurchased(PlayerSkillDef skill)
    {
        if (skill != null)
        {
            return mPersistence.PurchasedSkills.Contains(skill);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Determine if a skill is unlocked and still not purchased.
    /// </summary>
    /// <param name="skill">Skill to check.</param>
    /// <returns>True if the skill is unlocked and can be purchased.</returns>
    public bool CanPurchase(PlayerSkillDef skill)
    {
        if (skill != null && IsUnlocked(skill) && !IsPurchased(skill))
        {
            PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
            if (inventory.Money >= skill.Cost)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Commit to purchasing a skill.
    /// 
    /// This will remove the funds needed to purchase the skill
    /// if the skill has been unlocked and has not been purchased yet.
    /// </summary>
    /// <param name="skill">Skill to purchase.</param>
    /// <returns>
    /// True if the skill was purchased, false if the skill is not
    /// unlocked or the player doesn't have the funds.
    /// </returns>
    public bool Purchase(PlayerSkillDef skill)
    {
        if (CanPurchase(skill))
        {
            mPersistence.PurchasedSkills.Add(skill);

            PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
            inventory.RemoveMoney(skill.Cost);
            
            return true;
        }
        return false;
    }

    /// <summary>
    /// Purchase a skill no matter what the current player state is.
    /// </summary>
    /// <param name="skill">Skill to purchase.</param>
    public void DEBUG_Purchase(PlayerSkillDef skill)
    {
        if (!mPersistence.PurchasedSkills.Contains(skill))
        {
            mPersistence.PurchasedSkills.Add(skill);
        }
    }

    /// <summary>
    /// Undo the purchase of a skill.
    /// 
    /// Removes the skill as purchased and returns the money for
    /// the skill.
    /// </summary>
    /// <param name="skill">Skill to undo.</param>
    /// <returns>
    /// True if the removal succeeded and false if the skill
    /// wasn't purchased by the player.
    /// </returns>
    public bool Refund(PlayerSkillDef skill)
    {
        if (IsPurchased(skill))
        {
            mPersistence.PurchasedSkills.Remove(skill);
            
            PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
            inventory.AddMoney(skill.Cost);
            
            return true;
        }
        return false;
    }

    public int GetPurchasedSkillCount()
    {
        return mPersistence.PurchasedSkills.Count;
    }

    public PlayerSkillDef GetPurchasedSkill(int index)
    {
        return mPersistence.PurchasedSkills[index];
    }

    /// <summary>
    /// Fetch number of skills used the previous time the player played.
    /// </summary>
    /// <returns>Number of skills used.</returns>
    public int GetPreviousSkillCount()
    {
        return mPersistence.PreviousSkills.Count;
    }

    /// <summary>
    /// Fetch a skill used the previous time the player played.
    /// </summary>
    /// <param name="index">Index between 0..[GetPreviousSkillCount()-1]</param>
    /// <returns>Skill used.</returns>
    public PlayerSkillDef GetPreviousSkill(int index)
    {
        return mPersistence.PreviousSkills[index];
    }

    /// <summary>
    /// Determine if the player has an item unlocked due to
    /// established skills.
    /// </summary>
    /// <param name="item">Item to check.</param>
    /// <returns>True if the item is unlocked.</returns>
    public bool IsUnlocked(InventoryItemDef item)
    {
        if (item != null)
        {
            return mPersistence.UnlockedItems.Contains(item);
        }
        return false;
    }

    /// <summary>
    /// Unlock an item.
    /// 
    /// Is only effective if the item was a locked item.
    /// </summary>
    /// <param name="item">Item to unlock.</param>
    public void Unlock(InventoryItemDef item)
    {
        if (item != null && !IsUnlocked(item) && item.IsLocked)
        {
            mPersistence.UnlockedItems.Add(item);
        }
    }
    
    public int GetUnlockedItemCount()
    {
        return mPersistence.UnlockedItems.Count;
    }
    
    public InventoryItemDef GetUnlockedItem(int index)
    {
        return mPersistence.UnlockedItems[index];
    }
    #endregion

    /// <summary>
    /// Apply purchased skills to the given player object.
    /// 
    /// Alters player properties such as health regain and damage output.
    /// </summary>
    /// <param name="playerObj">Player object.</param>
    public void ApplyToPlayer(GameObject playerObj)
    {
        // Build a table of skill attributes and values
        // gathered from skills to apply them to the player.
        PlayerSkillAttributes[] attributes = Enum.GetValues(typeof(PlayerSkillAttributes))
            as PlayerSkillAttributes[];
        float[] attributeChanges = new float[attributes.Length];
        // Store a separate value to store negative increments.
        float[] attributeChanges2 = new float[attributes.Length];
        
        for (int i = 0; i < attributeChanges.Length; i++)
        {
            attributeChanges[i] = float.MinValue;
            attributeChanges2[i] = float.MaxValue;
        }
        // Traverse all purchased skills and build
        // attribute table.
        bool flakJacket = false;
        foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
        {
            if (skill.Category == PlayerSkillCategories.PlayerAttribute)
            {
                attributeChanges[(int)skill.Attribute]
                    = Mathf.Max(attributeChanges[(int)skill.Attribute], skill.Change);
                attributeChanges2[(int)skill.Attribute]
                    = Mathf.Min(attributeChanges2[(int)skill.Attribute], skill.Change);
            }

            // Special handling of flak jacket.
            if (skill.Category == PlayerSkillCategories.PlayerAbility
                && skill.Ability == PlayerSkillAbilities.FlakJacket)
            {
                flakJacket = true;
            }
        }
        // Determine if there's any missing attribute.
        for (int i = 0; i < attributeChanges.Length; i++)
        {
            if (attributeChanges[i] == float.MinValue)
            {
                attributeChanges[i] = 0;
            }
            if (attributeChanges2[i] == float.MaxValue)
            {
                attributeChanges2[i] = 0;
            }
        }

        Health health = playerObj.GetComponent<Health>();
        if (health != null)
        {
            health.ModifyHealth(1.0f + attributeChanges[(int)PlayerSkillAttributes.HealthModifier]);
            health.ModifyArmor(attributeChanges[(int)PlayerSkillAttributes.ArmorModifier]);
            health.ModifyDamageMultiplier(1.0f + attributeChanges[(int)PlayerSkillAttributes.DamageModifier]);

            if (flakJacket)
            {
                health.FlakJacketCount++;
            }
        }

        Character character = playerObj.GetComponent<Character>();
        if (character != null)
        {
            // Determine total run rate skill modifier.
            float runSpeedMultiplier = 1.0f + attributeChanges[(int)PlayerSkillAttributes.RunSpeedModifier];            
            character.ApplyRunSpeedMultiplier(runSpeedMultiplier);
        }

        ThreatMeter threatMeter = playerObj.GetComponent<ThreatMeter>();
        if (threatMeter != null)
        {
            float levelStartThreatChange = attributeChanges2[(int)PlayerSkillAttributes.LevelStartThreatModifier];
            if (levelStartThreatChange != float.MaxValue)
            {
                threatMeter.SetLevelStartThreatChange(levelStartThreatChange);
            }
            threatMeter.ExplosiveThreatAddMultiplier *= 1.0f + attributeChanges[(int)PlayerSkillAttributes.ExpolsiveThreatModifier];
        }
    }
    
    /// <summary>
    /// Alter an inventory item to have purchased gun upgrades applied
    /// to it.
    /// 
    /// This method will also manage installed skills that are only
    /// specific to an inventory item.
    /// </summary>
    /// <param name="item">Inventory item to alter depending on the skills available.</param>
    public void ApplyToInventoryItem(InventoryItem item)
    {
        Gun gun = item.GetComponent<Gun>();
        if (gun != null)
        {
            // Build a table of skill attributes and values
            // gathered from skills to apply them to the gun.
            GunUpgrades[] upgrades = Enum.GetValues(typeof(GunUpgrades))
                as GunUpgrades[];
            float[] upgradeChanges = new float[upgrades.Length];
            for (int i = 0; i < upgradeChanges.Length; i++)
            {
                upgradeChanges[i] = float.MinValue;
            }

            foreach (PlayerSkillDef skill in mPersistence.PurchasedSkills)
            {
                if (skill.Category == PlayerSkillCategories.GunUpgrade)
                {
                    // If the skill is applicable to an specific item
                    // only update the give item, otherwise this item and
                    // all others can be updated by the skill.
                    if (DMString.IsUnspecified(skill.ItemId)
                        || item.Definition != null && item.Definition.Identifier == skill.ItemId 
                        || gun.AmmoType.ToString().ToUpper() == skill.ItemId)
                    {
                        upgradeChanges[(int)skill.GunUpgrade]
                            = Mathf.Max(upgradeChanges[(int)skill.GunUpgrade], skill.Change);
                    }
                }
            }

            // Apply all skill modifiers and apply to weapon.
            foreach (GunUpgrades upgrade in upgrades)
            {
                float change = 1.0f;
                if (upgradeChanges[(int)upgrade] != float.MinValue)
                {
                    change += upgradeChanges[(int)upgrade];
                }
                gun.UpgradeGun(upgrade, change);
            }
        }
    }

    /// <summary>
    /// Remove skill modifiers from a given item.
    /// </summary>
    /// <param name="item">Item to remove skill modifiers from.</param>
    public void UnapplyToInventoryItem(InventoryItem item)
    {
        Gun gun = item.GetComponent<Gun>();
        if (gun != null)
        {
            gun.ResetUpgrades();
        }
    }

    /// <summary>
    /// Use last "session" skills to recover them.
    /// 
    /// Allowing the player to play without spending money.
    /// </summary>
    public void ApplyPreviousSkills()
    {
        mPersistence.PurchasedSkills.Clear();
        mPersistence.PurchasedSkills.AddRange(mPersistence.PreviousSkills);
        mPersistence.PreviousSkills.Clear();
    }
    
    #region PersistentModel
    public override Type PersistenceType
    {
        get { return typeof(PlayerSkillsPersistence); }
    }
    public override Persistence PersistenceState
    {
        get { return mPersistence; }
        protected set { mPersistence = (PlayerSkillsPersistence)value; }
    }
    
    public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults)
    {
        mPersistence.PreviousSkills.Clear();
        mPersistence.PurchasedSkills.Clear();
    }

    public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile)
    {
        base.OnLevelEnd(completeType, reconcile);

        // Save purchased skills to "previously used" to
        // use them on the next play session.
        if (completeType != LevelCompleteType.Abort)
        {
            mPersistence.PreviousSkills.Clear();
            mPersistence.PreviousSkills.AddRange(mPersistence.PurchasedSkills);
            mPersistence.PurchasedSkills.Clear();
        }
    }
    #endregion
    
    #region MonoBehaviour
    public void Awake()
    {

    }

    public void Start ()
    {
        mInventory = GameStateManager.playerInventoryModel;
        DMDebug.ValidateObject(mInventory, "PlayerSkillsModel: Missing PlayerInventoryModel component.");
    }
    #endregion
}

/// <summary>
/// Player Skills Persistent serializable state.
/// </summary>
public class PlayerSkillsPersistence : Persistence
{
    /// <summary>
    /// Skills unlocked, but not purchased for this player.
    /// </summary>
    public List<PlayerSkillDef> UnlockedSkills = new List<PlayerSkillDef>();

    /// <summary>
    /// Purchased skills for this player.
    /// </summary>
    public List<PlayerSkillDef> PurchasedSkills = new List<PlayerSkillDef>();

    /// <summary>
    /// Skills purchased during the previous playthrough.
    /// </summary>
    public List<PlayerSkillDef> PreviousSkills = new List<PlayerSkillDef>();

    /// <summary>
    /// Items unlocked, but not purchased for this player.
    /// </summary>
    public List<InventoryItemDef> UnlockedItems = new List<InventoryItemDef>();

    public override void Reset(PersistenceDefaults defaults)
    {
        UnlockedSkills.Clear();
        PurchasedSkills.Clear();
        PreviousSkills.Clear();
        UnlockedItems.Clear();
    }
}
