using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using PathologicalGames;

/// <summary>Handles spawning and preparation for characters.</summary>
public class CharacterSpawnPool
{
    // Constants
    public const string DefaultPoolName = "CharacterSpawn";
    public const int GlobalMaxSpawnedCharacters = 16;

    public const int AiTemplatePreload = 6;
    public const int AiTemplateCull = 10;
    public const int AiModelPreload = 2;
    public const int AiModelCull = 4;

    public const int HatPreload = 2;
    public const int HatCull = 6;

    public const int PlayerTemplatePreload = 1;
    public const int PlayerTemplateCull = 1;
    public const int PlayerModelPreload = 1;
    public const int PlayerModelCull = 1;
    
    /// <summary>
    /// Pools and detached models are parked here, far from any play area, while not in use.
    /// </summary>
    public static Vector3 DespawnPosition = new Vector3(-10000, -10000, -10000);

    // Variables
    private static List<GameObject> SpawnedCharacters = new List<GameObject>();
    /// <summary>
    /// Running preload total per inventory item identifier, summed over every character definition
    /// that starts with that item. For example, two definitions with preloadAmount 3 that carry the
    /// same gun give 3, then 6. Only Reset clears it.
    /// </summary>
    private static Dictionary<string, int> InventoryPoolCount = new Dictionary<string, int>();

    // Properties
    public static int NumCurrentlySpawnedCharacters { get { return SpawnedCharacters.Count; } }

    /// <summary>
    /// Clears only the tracking state. Existing pools and their instances are left alone.
    /// </summary>
    public static void Reset()
    {
        ResetSpawnedCharactersList();
        InventoryPoolCount.Clear();
    }

    /////////////////////////////////////////////////////////////
    static private void ResetSpawnedCharactersList()
    {
        SpawnedCharacters.Clear();
    }


    // Init the spawn pool for the given character
    // limitType => Hard: Only allow preloaded number of instances to ever exist
    //              Optional: Allow instances to exist until culled but destroy despawned ones beyond preloaded
    //              Unrestricted: Allow spawning of instances until culled.
    private static IEnumerator InitPool(CharacterDef def, GameObject prefab, int preloadAmount, int cullAbove, PoolLimitType limitType)
    {
        // A null prefab is skipped without waiting a frame.
        if (prefab != null)
        {
            // There is one pool per definition, named by its identifier. The pool object sits at
            // DespawnPosition so its inactive children stay out of view.
            SpawnPool pool = GetPool(def);
            if (pool == null)
            {
                pool = PoolManager.Pools.Create(GetPoolName(def));
                pool.transform.position = DespawnPosition;
            }

            // Prefabs are keyed by name, so a second prefab with the same name in this pool is
            // ignored and the first one's limits stay in force.
            if (pool != null && !pool.prefabs.ContainsKey(prefab.name))
            {
                // There was a bug mounting the weapon attached to the ArmAttachSocket_r
                // the bug manifested itself only when the CharacterSpawnPool is being hit continuously
                // while launching the pooling of Prefab instances 
                // (during the In Game start up animation, this occurs randomly)
                // By putting in a delay of one frame, we reduce the occurrence of the previously mentioned bug.
                yield return new WaitForEndOfFrame();

                PrefabPool prefabs = new PrefabPool(prefab.transform);
                prefabs.preloadAmount = preloadAmount;
                prefabs.cullAbove = cullAbove;
                // Despawned instances above cullAbove are destroyed after cullDelay seconds.
                prefabs.cullDespawned = true;
                prefabs.cullDelay = 1;


                // The cap is cullAbove, not preloadAmount. With preloadAmount 6 and cullAbove 10,
                // up to 10 instances can exist.
                if (limitType == PoolLimitType.HardLimit)
                {
                    prefabs.limitAmount = cullAbove;
                    prefabs.limitInstances = true;
                }
                else if (limitType == PoolLimitType.FIFOLimit)
                {
                    // Same cap, but once it is reached the oldest spawned instance is reused.
                    prefabs.limitAmount = cullAbove;
                    prefabs.limitInstances = true;
                    prefabs.limitFIFO = true;
                }

                // OptionalLimit reaches here with no instance cap, so only culling above cullAbove
                // trims that pool.
                pool.CreatePrefabPool(prefabs);
            }

        }

    } // InitPool()


    // Pre-init the spawn pool to be engaged, creating all prefabs
    // definition => what types to spawn
    // prefab => for each what to duplicate
    // preloadAmount => number to create at op-load
    // cullAbove => number to keep around before releasing instances
    //
    public static IEnumerator InitPool(MonoBehaviour coroutineHost, CharacterDef definition, int preloadAmount, int cullAbove)
    {
        // Nothing happens if the definition is null or its pool already exists. A second call for
        // the same definition neither resizes pools nor adds to InventoryPoolCount.
        if (definition != null && GetPool(definition) == null)
        {
            // load character definitions
            CharacterModelDef modelDefinition = CharacterModelDef.Get(definition.CharacterModelId);
            if (modelDefinition == null)
            {
                Debug.LogError("Attempted to Init a CharacterSpawnPool with a model definition that couldn't be loaded: " + definition.CharacterModelId);
                yield break;
            }

            // get prefab templates and models
            GameObject instance = modelDefinition.CharacterTemplate;

            // The pooled model is the child carrying the Animation component, not the
            // CharacterModel root. Spawn looks up the same child, so both refer to one pooled
            // prefab.
            Animation sourceAnimComponent = DMGameObject.FindComponentInChildren<Animation>(modelDefinition.CharacterModel);
            GameObject model = sourceAnimComponent != null ? sourceAnimComponent.gameObject : null;
            GameObject hat = modelDefinition.HatModel;
            GameObject altHat = modelDefinition.AltHatModel;

            // inventory
            string[] inventoryIds = definition.InitialInventoryIds;

            if (instance != null)
            {
                // init ran into a serious frame hitch when running with profiler. I am
                // breaking up the init into separate coroutines so they will pass through
                // waitForEndOfFrame() before loading the next set of resources

                IEnumerator initPoolEnumerator = null;

                // Players ignore preloadAmount and cullAbove for the template and model, using the
                // fixed 1/1 constants. Hats and gear below still use the caller's values.
                if (instance.GetComponent<PlayerController>() != null)
                {

                    // Preallocation of player instances is a big no-no! It kills performance of each level.
                    // If needed I have added a case for a 1:1 preallocation of a player instance and player inventory,
                    // but this should not be used. If you need more player instances for some reason used the SpawnPoolManager

                    initPoolEnumerator = InitPool( definition, instance, PlayerTemplatePreload, PlayerTemplateCull, PoolLimitType.HardLimit );
                    while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;

                    if ( model != null )
                    {
                        // preallocation
                        initPoolEnumerator = InitPool( definition, model, PlayerModelPreload, PlayerModelCull, PoolLimitType.HardLimit );
                        while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                    }
                }

                else 
                { // AI character

                    // Each nested InitPool is stepped inline, so its frame waits happen in order
                    // inside this coroutine.
                    initPoolEnumerator = InitPool(definition, instance, preloadAmount, cullAbove, PoolLimitType.HardLimit);
                    while ( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;

                    if ( model != null )
                    {
                        initPoolEnumerator = InitPool( definition, model, preloadAmount, cullAbove, PoolLimitType.HardLimit );
                        while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                    }
                }

                // hats - load these after characters because we need to know our piece count & bullet count before loading hats
                int hatPreload = 2 * preloadAmount;
                // Hats get double the counts: preloadAmount 3 and cullAbove 5 give 6 and 10, used
                // for both the hat and the alt hat.
                int hatCull = 2 * cullAbove;
                if (hat != null)
                {
                    initPoolEnumerator = InitPool(definition, hat, hatPreload, hatCull, PoolLimitType.HardLimit);
                    while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                }
                if (altHat != null)
                {
                    initPoolEnumerator = InitPool(definition, altHat, hatPreload, hatCull, PoolLimitType.HardLimit);
                    while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                }

                // Get Initial gear.
                // Note, its not enough to just pre-create the pieces of gear... need to make
                // them aware of the pool they are created in to get destroyed
                Inventory inv = instance.GetComponent<Inventory>();
                // Initial gear from the template prefab is pooled under this definition. Empty
                // slots are skipped.
                for (int i = 0; i < inv.InitialInventory.Length; ++i)
                {
                    if (inv.InitialInventory[i] != null)
                    {
                        initPoolEnumerator = InitPool( definition, inv.InitialInventory[i], preloadAmount, cullAbove, PoolLimitType.HardLimit );
                        while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                    }
                }
                for (int i = 0; i < inventoryIds.Length; ++i)
                {
                    InventoryItemDef invDef = InventoryItemDef.Get(inventoryIds[i]);
                    if (invDef != null && invDef.PrefabTemplate != null)
                    {
                        // Gear that can leave its owner on death or surrender gets no instance
                        // cap, only culling.
                        bool canDrop = (invDef.IsDropOnDeath || invDef.IsGiveOnSurrender);
                        PoolLimitType limitType = canDrop ? PoolLimitType.OptionalLimit : PoolLimitType.HardLimit;

                        if (ShouldUseGunVFXPool(invDef.PrefabTemplate))
                        {
                            // Gun VFX
                            // Each weapon gets 2 pools.
                            // One for the weapon and one for the death effect

                            int amount;
                            // A missing key leaves amount at 0, so the first definition stores
                            // preloadAmount and each later one adds its own.
                            InventoryPoolCount.TryGetValue(invDef.Identifier, out amount);
                            amount += preloadAmount;

                            InventoryPoolCount[invDef.Identifier] = amount;

                            // Rather than doing this in a coroutine, limit the hitch frequency
                            yield return new WaitForEndOfFrame();

                            // The gun VFX pool gets the running total for both preload and cull,
                            // so it is sized for every definition seen so far.
                            GunVFXPool.InitPool(invDef.PrefabTemplate, amount, amount, PoolLimitType.HardLimit);

                            // Create a death effect pool for the given weapon
                            Bullet bullet = invDef.PrefabTemplate.GetComponent<Bullet>();
                            // bullet is non-null here, since only prefabs with a Bullet component
                            // reach this branch.
                            Gun.InitDeathEffectPool(bullet, amount);
                        }
                        else
                        {
                            initPoolEnumerator = InitPool(definition, invDef.PrefabTemplate, preloadAmount, cullAbove, limitType);
                            while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
                        }
                    }
                }

                // wait for an end of frame here, this coroutine will continue to run while other things
                // spawn in and can have a slightly longer pause than normal
                initPoolEnumerator = ForceInitializeCharacters(definition, preloadAmount);
                while( initPoolEnumerator.MoveNext() )  yield return initPoolEnumerator.Current;
            }
        }
    }

    // Despawns all characters spawned with this spawn pool
    // Always using active character list cause I was skipping over some characters because they had despawned themselves
    public static void DespawnAll()
    {
        // Despawn removes entries from SpawnedCharacters, so the loop walks a snapshot. Iterating
        // the list itself would skip entries or throw.
        GameObject[] activeChars = SpawnedCharacters.ToArray();

        for (int i = 0; i < activeChars.Length; ++i)
        {
            CharacterSpawnPool.Despawn(activeChars[i]);
        }
    }
    
    public static void DestroyPool(CharacterDef definition)
    {
        if (definition != null)
        {
            SpawnPool pool = GetPool(definition);
            if (pool != null)
            {
                // Inactive children are included so despawned characters are covered. Each
                // detached model goes back under its character and the stale reference is cleared
                // before the whole pool is destroyed.
                foreach (Character character in pool.GetComponentsInChildren<Character>(true))
                {
                    if (character.DetachedModelObject != null)
                    {
                        character.DetachedModelObject.transform.parent = character.transform;
                        character.DetachedModelObject = null;
                    }
                }

                Object.Destroy(pool.gameObject);
            }
        }
    }
    
    // Create a new instance of definition and immediately kill it.
    // Illuminates any character initialization hitches. If the character is NOT previously 
    // pre-initialized, its instantiation functions will execute that much later causing a 
    // strange reported hitch that is auto-deleting the character instance
    private static IEnumerator ForceInitializeCharacters(CharacterDef definition, int preloadAmount)
    {
        List<GameObject> spawned = new List<GameObject>(preloadAmount);

        // create it, so all init functions run properly.
        for (int i = 0; i < preloadAmount; ++i)
        {
            // wait for an end of frame so the coroutine that called ::Pool() completes
            yield return new WaitForEndOfFrame();

            // A null instance is skipped, so fewer than preloadAmount may be warmed up.
            GameObject obj = definition.CreateInstance(Vector3.zero, Quaternion.identity);
            if (obj != null)
            {
                Inventory objInv = obj.GetComponent<Inventory>();
                if (objInv != null)
                {
                    WeaponSet weapons = objInv.GetItemSet<WeaponSet>();
                    if (weapons != null)
                    {
                        weapons.SelectFirstWeapon();
                    }
                }

                spawned.Add(obj);
            }
        }

        // destroy the objects that tell the pool that the character was spawned
        for (int i = 0; i < spawned.Count; ++i)
        {
            // Despawning only after the loop keeps every created instance alive at the same time.
            Despawn(spawned[i]);
        }
    }

    // Query if any copies are available to spawn
    public static int GetNumAvailable(CharacterDef definition)
    {
        // definition must not be null, because CharacterModelId is read before any check. Only the
        // character template is counted, not models, hats or gear.
        SpawnPool pool = GetPool(definition);
        CharacterModelDef modelDef = CharacterModelDef.Get(definition.CharacterModelId);
        if (pool != null && modelDef != null && modelDef.CharacterTemplate != null)
        {
            return pool.GetDespawnedCount(modelDef.CharacterTemplate);
        }

        return 0;
    }

    // Return the number of copies that have been spawned
    public static int GetNumSpawned(CharacterDef definition)
    {
        // definition must not be null here either. Only character templates are counted.
        SpawnPool pool = GetPool(definition);
        CharacterModelDef modelDef = CharacterModelDef.Get(definition.CharacterModelId);
        if (pool != null && modelDef != null && modelDef.CharacterTemplate != null)
        {
            return pool.GetSpawnedCount(modelDef.CharacterTemplate);
        }

        return 0;
    }

    // Spawn a character
    public static GameObject Spawn(CharacterDef definition, Vector3 position, Quaternion rotation)
    {
        GameObject spawned = null;

        SpawnPool pool = GetPool(definition);

        CharacterModelDef modelDef = CharacterModelDef.Get(definition.CharacterModelId);
        DMDebug.ValidateObject(modelDef, "{0}: Failed to find Character Model Data {1}", definition, definition != null ? definition.CharacterModelId : "<null>");

        if (pool != null && modelDef != null && modelDef.CharacterTemplate != null)
        {
            // spawn the instance
            Transform view = pool.Spawn(modelDef.CharacterTemplate.transform, position, rotation);
            spawned = view != null ? view.gameObject : null;
            // The pooled instance is renamed to the definition identifier on every spawn.
            if (spawned != null)
            {
                spawned.name = definition.Identifier;
            }
        }

        if (spawned != null)
        {
            // Swap model for character
            Character spawnedChar = spawned.GetComponent<Character>();
            if (spawnedChar != null)
            {
                // Despawn finds this character's pool through CharacterDef, so it must be set
                // before the instance is returned.
                spawnedChar.CharacterDef = definition;

                // A model left detached by the last Despawn of this instance is reattached at the
                // character's origin.
                if (spawnedChar.DetachedModelObject != null)
                {
                    spawnedChar.DetachedModelObject.transform.parent = spawned.transform;
                    spawnedChar.DetachedModelObject.transform.localPosition = Vector3.zero;
                    spawnedChar.DetachedModelObject.transform.localRotation = Quaternion.identity;
                    spawnedChar.DetachedModelObject = null;
                }

                if (modelDef.CharacterModel != null)
                {
                    CharacterModelData modelData = spawned.GetComponentInChildren<CharacterModelData>();
                    Animation instanceAnimComponent = modelData != null ? modelData.animation : null;

                    // A model whose name differs from the definition's CharacterModel is destroyed
                    // rather than returned to the pool, and a fresh one is spawned below. It is
                    // unparented first because Destroy only takes effect at frame end, and this
                    // keeps it out of the character's hierarchy until then.
                    if ( modelDef.CharacterModel != null && instanceAnimComponent != null && instanceAnimComponent.name != modelDef.CharacterModel.name )
                    {
                        instanceAnimComponent.transform.parent = null;
                        GameObject.Destroy( instanceAnimComponent.gameObject );
                        instanceAnimComponent = null;
                    }

                    if (instanceAnimComponent != null)
                    {
                        // It keeps animating while spawned. Despawn sets BasedOnRenderers again.
                        instanceAnimComponent.cullingType = AnimationCullingType.AlwaysAnimate;
                    }
                    else
                    {
                        instanceAnimComponent = DMGameObject.FindComponentInChildren<Animation>(modelDef.CharacterModel);
                        Transform animationView = instanceAnimComponent != null ? pool.Spawn(instanceAnimComponent.transform) : null;
                        if (animationView != null)
                        {
                            GameObject animationPart = animationView.gameObject;
                            // This name is what the check above compares on the next spawn. That
                            // is why the part is named after CharacterModel even though the pooled
                            // prefab is its Animation child.
                            animationPart.name = modelDef.CharacterModel.name;
                            animationPart.transform.parent = spawned.transform;
                            animationPart.transform.localPosition = Vector3.zero;
                            animationPart.transform.localRotation = Quaternion.identity;

                            // Apply platform-specific material as soon as possible
                            modelDef.ApplyMaterial(animationPart);

                            // Animation sets are rebound only for a freshly attached model. A
                            // reused one keeps its binding.
                            ApplyAnimationSets(spawned, animationPart, definition);
                        }
                        else
                        {
                            DMDebug.LogError("CharacterDef({0}): Failed to find animation component in CharacterModel {1}.", definition, modelDef.CharacterModel.name);
                        }
                    }

                    CharacterShadow shadow = null;
                    if (instanceAnimComponent != null)
                    {
                        shadow = DMGameObject.FindComponentInChildren<CharacterShadow>(instanceAnimComponent.gameObject);
                        if (shadow != null)
                        {
                            // Despawn disables the shadow, so a reused model must turn it back on
                            // here.
                            shadow.gameObject.SetActive(true);
                        }
                    }

                    if (shadow == null)
                    {
                        DMDebug.LogError("CharacterDef({0}: Failed to enable shadow.", definition);
                    }
                }

                spawnedChar.RagdollPrefab = modelDef.RagdollPrefab;
            }

            //apply any one-off character fixups
            CharacterFixup.DoFixup(spawned);

            // track active characters
            SpawnedCharacters.Add(spawned);
        }

        // Null when the pool or model data is missing. Only non-null instances are tracked in
        // SpawnedCharacters.
        return spawned;
    } // Spawn()


    public static GameObject SpawnHat(CharacterDef def, GameObject hatPrefab)
    {
        GameObject spawned = null;

        SpawnPool pool = GetPool(def);

        if (hatPrefab != null)
        {
            // InitPool must already have run for this definition, because hats are drawn from its
            // pool.
            Transform view = pool.Spawn(hatPrefab.transform, Vector3.zero, Quaternion.identity);
            if (view != null)
            {
                spawned = view.gameObject;
            }
            else
            {
                Debug.LogError("Failed to spawn Hat");
            }
        }

        return spawned;

    } // SpawnHat()


    public static GameObject SpawnInventory(CharacterDef def, GameObject invPrefab)
    {
        GameObject spawned = null;

        SpawnPool pool = GetPool(def);

        if (invPrefab != null)
        {
            // Bullet prefabs come from GunVFXPool, matching where InitPool put them. Everything
            // else comes from the definition's pool.
            if (ShouldUseGunVFXPool(invPrefab))
            {
                // Gun VFX
                spawned = GunVFXPool.Spawn(invPrefab, Vector3.zero, Quaternion.identity);
            }
            else
            {
                Transform view = pool.Spawn(invPrefab.transform, Vector3.zero, Quaternion.identity);
                if (view != null)
                {
                    spawned = view.gameObject;
                }
            }
        }

        return spawned;
    }

    private static void ApplyAnimationSets(GameObject instance, GameObject model, CharacterDef def)
    {
        CharacterModelData modelData = model.GetComponent<CharacterModelData>();
        if (modelData == null)
        {
            Debug.LogError("Missing CharacterModelData component", model);
            return;
        }

        CharacterAnim anim = instance.GetComponent<CharacterAnim>();
        if (anim == null)
        {
            Debug.LogError("Missing CharacterAnim component", model);
            return;
        }

        // If the new model has different animation sets than the current model
        // re-bind the animations to the pool instance
        // Test == operator on dictionaries. almost always fail which causes a construction of the animation dictionaries
        // the test had to be changed to .Equals() call to avoid the dictionary construction for equivalent characters
        if (anim.AnimationSets.Equals(modelData.AnimationSets))
        {
            // When the sets match, the current set that Despawn saved on the model is reused.
            anim.SetAnimationComponent(model.animation, modelData.CurrentAnimSet);
        }
        else
        {
            // Otherwise the model's sets replace the instance's, and the binding is reset with
            // nulls.
            anim.AnimationSets = modelData.AnimationSets;
            anim.SetAnimationComponent(null, null);
        }
    }
    
    // Despawn a character back to its pool
    public static void Despawn(GameObject obj)
    {
        // Null is ignored.
        if (obj != null)
        {
            SpawnPool pool = null;

            Character character = obj.GetComponent<Character>();
            if (character != null)
            {
                pool = GetPool(character.CharacterDef);

                CharacterModelData modelData = obj.GetComponentInChildren<CharacterModelData>();
                CharacterAnim anim = obj.GetComponent<CharacterAnim>();
                if (modelData != null && anim != null)
                {
                    // The spawn pool update loop will ignore some character callbacks so updating
                    // the model's animation set here in Despawn is important.
                    // Fixes a bug where selecting a different model with your last instance
                    // was causing animation-based errors.
                    modelData.AnimationSets = anim.AnimationSets;
                    // This is stored on the model because the model is detached below and the next
                    // Spawn compares these sets in ApplyAnimationSets.
                    modelData.CurrentAnimSet = anim.CurrentAnimationSetName;
                }

                Animation animComponent = anim != null ? anim.AnimationComponent : null;
                if (animComponent != null)
                {
                    CharacterHat hat = animComponent.GetComponentInChildren<CharacterHat>();
                    if (hat != null)
                    {
                        // The hat is returned before the model is detached, while it can still be
                        // found under it.
                        hat.Despawn();
                    }

                    // These two lines are what make the monkeying with the transform and player rotations go away
                    animComponent.cullingType = AnimationCullingType.BasedOnRenderers;
                    // The model stays off the character, parked under the pool at DespawnPosition.
                    // The next Spawn of this instance reattaches it through DetachedModelObject.
                    character.DetachedModelObject = animComponent.gameObject;
                    animComponent.transform.parent = pool.transform;
                    animComponent.transform.position = DespawnPosition;

                    CharacterShadow shadow = animComponent.GetComponentInChildren<CharacterShadow>();
                    if (shadow != null)
                    {
                        shadow.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Check for InventoryItem
                InventoryItem item = obj.GetComponent<InventoryItem>();
                if (item != null && item.Owner != null)
                {
                    Character owner = item.Owner.GetComponent<Character>();
                    if (owner != null)
                    {
                        pool = GetPool(owner.CharacterDef);
                    }
                }

                // check for hat
                CharacterHat hat = obj.GetComponent<CharacterHat>();
                // If the object has both components, the hat's last owner takes precedence over
                // the item owner.
                if (hat != null && hat.LastOwnerCharacter != null)
                {
                    pool = GetPool(hat.LastOwnerCharacter.CharacterDef);
                }
            }

            // don't despawn if the object was destroyed when its charater was destroyed.
            if (pool != null && pool.IsSpawned(obj.transform))
            {
                // The instance is reparented and moved before it is handed back, so it sits under
                // the pool away from play.
                obj.transform.parent = pool.transform;
                obj.transform.position = DespawnPosition;

                // despawn
                pool.Despawn(obj.transform);

                // Removing an object that is not in the list has no effect, so gear and hats pass
                // through.
                SpawnedCharacters.Remove(obj);
            }
        } // if object is valid
    } // Despawn()
    
    //------------------------------------------------------------
    //  Static helpers
    //------------------------------------------------------------
    protected static string GetPoolName(CharacterDef def)
    {
        // A null definition maps to the shared default pool name.
        string returnValue = (def != null) ? def.Identifier : DefaultPoolName;

        return returnValue;
    }

    protected static SpawnPool GetPool(CharacterDef def)
    {
        string poolName = GetPoolName(def);
        SpawnPool pool = null;
        // Null when no pool of that name exists, and every caller has to allow for that.
        PoolManager.Pools.TryGetValue(poolName, out pool);

        return pool;
    }

    private static bool ShouldUseGunVFXPool(GameObject prefab)
    {
        // Any prefab with a Bullet component is treated as gun VFX, both when pooling and when
        // spawning.
        return (prefab != null && prefab.GetComponent<Bullet>() != null);
    }
} // CharacterSpawnPool 
