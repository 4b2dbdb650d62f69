using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attaches and provides access to components that define the damagable regions
/// of a character. 
/// </summary>
[AddComponentMenu("Welvidex/Systems/Damage/Targets")]
[RequireComponent(typeof(Health))]
public class DamageTargets : MonoBehaviour
{
    /// <summary>
    /// Per-region data. InitFrom copies values but shares the TargetBounds reference, so two
    /// TargetData can point at one bounds object.
    /// </summary>
    [System.Serializable]
    public class TargetData
    {
        public string TargetName;
        public DMBounds TargetBounds;
        public float DamageModifier = 1.0f;
        public float AimAssistModifier = 1.0f;
        public bool IsSnapAllowed = false;
        public bool IsHeadShot = false;
        /// <summary>
        /// As an auto-property this is not serialized by Unity, so the inspector never sets it. It
        /// holds only runtime values or what InitFrom copies.
        /// </summary>
        public bool IsProtectedByHelmet { get; set; }
        public float TargetPriority = 1.0f;
        [HideInInspector]
        public string TransformName;
        [HideInInspector]
        public string ParentBoneName;
        public AudioSet OverrideImpactSound;

        /// <summary>
        /// A null source leaves this instance unchanged.
        /// </summary>
        public void InitFrom(TargetData source)
        {
            if (source != null)
            {
                this.TargetName = source.TargetName;
                this.TargetBounds = source.TargetBounds;
                this.DamageModifier = source.DamageModifier;
                this.AimAssistModifier = source.AimAssistModifier;
                this.IsSnapAllowed = source.IsSnapAllowed;
                this.IsHeadShot = source.IsHeadShot;
                this.TargetPriority = source.TargetPriority;
                this.TransformName = source.TransformName;
                this.ParentBoneName = source.ParentBoneName;
                this.IsProtectedByHelmet = source.IsProtectedByHelmet;
                this.OverrideImpactSound = source.OverrideImpactSound;
            }
        }
    }

    /// <summary>
    /// This struct hides UnityEngine.RaycastHit inside this class, which is why physics hits below
    /// are written with the full namespace. MissDistance and RayTime come straight from the bounds
    /// intersection test.
    /// </summary>
    public struct RaycastHit
    {
        public bool IsHit;
        public GameObject HitObject;
        public DamageTargets HitDamageTargets;
        public TargetData HitTarget;
        public Vector3 HitPosition;
        public float MissDistance;
        public float RayTime;
        public bool LineOfSight;

        public RaycastHit(bool isHit, GameObject obj, DamageTargets dt, TargetData target, Vector3 hit, float miss, float time, bool lineOfSight)
        {
            IsHit = isHit;
            HitObject = obj;
            HitDamageTargets = dt;
            HitTarget = target;
            HitPosition = hit;
            MissDistance = miss;
            RayTime = time;
            LineOfSight = lineOfSight;
        }
    }

    /// <summary>
    /// Both casts return this one shared list, so a caller's result is overwritten by the next cast
    /// and emptied whenever any DamageTargets unregisters. The count is only the initial capacity,
    /// and more hits can still be added.
    /// </summary>
    private const int mRaycastMaxHits = 20;
    private static List<RaycastHit> mRaycastHits = new List<RaycastHit>(mRaycastMaxHits);

    #region Fields
    public TargetData[] Targets;
    public DMBoundsSphere RoughBoundsSphere;  // This gets mapped to the pelvis if a baked Targets model is used
    #endregion

    #region Properties and Uproperty
    public static List<DamageTargets> AllDamageTargets { get; private set; }
    public Transform PrimarySnapTransform { get; private set; }
    public Character OwnerCharacter { get; private set; }
    public CharacterViewportBounds OwnerCharacterViewportBounds { get; private set; }
    public CharacterController OwnerCharacterController { get; private set; }
    #endregion

    /// <summary>
    /// Raycast without an ignore list, as an array (a copy, not the shared list).
    /// </summary>
    public static RaycastHit[] Raycast(Vector3 origin, Vector3 direction, float range, GameObject source, int layerMask)
    {
        return Raycast(origin, direction, range, source, layerMask, null).ToArray();
    }

    /// <summary>
    /// Only colliders on the "Character" layer within range of the origin are considered, giving at
    /// most one entry per collider. The first target in array order whose bounds the ray crosses is
    /// taken, not the nearest. layerMask applies only to the blocking check.
    /// </summary>
    public static List<RaycastHit> Raycast(Vector3 origin, Vector3 direction, float range, GameObject source, int layerMask, List<GameObject> ignoreObjects)
    {
        // Normalizing makes the segment exactly range long: range 50 gives a 50-unit segment
        // whatever the input length.
        direction.Normalize();
        DMLineSegment ray = new DMLineSegment(origin, direction * range);
        LayerMask lmask = 1 << LayerMask.NameToLayer("Character");
        Collider[] colliders = Physics.OverlapSphere(origin, range, lmask);

        mRaycastHits.Clear();

        Vector3 hitPos = Vector3.zero;
        float missDistance = 0.0f;
        float time = 0.0f;

        foreach (Collider coll in colliders)
        {
            // Don't evaluate the source. It's considered a miss, so the raycast can pass through the source object.
            if (coll.gameObject == source || (ignoreObjects != null && ignoreObjects.Contains(coll.gameObject)))
                continue;

            DamageTargets dt = coll.GetComponent<DamageTargets>();
            if (dt == null || !dt.enabled)
                continue;

            // hitPos, missDistance and time are overwritten by every test. After the break they
            // belong to hitTarget.
            TargetData hitTarget = null;
            foreach (TargetData t in dt.Targets)
            {
                if (t.TargetBounds != null && t.TargetBounds.IsIntersect(ray, out hitPos, out missDistance, out time))
                {
                    hitTarget = t;
                    break;
                }
            }

            // if we don't hit the target, just exit
            if (hitTarget == null)
                continue;

            // line of sight updated during the hit check (along with hit position and miss distance)
            // track if we've hit something else first
            bool isPathBlocked = false;

            // Cast the ray out one more time to see if something gets hit first
            UnityEngine.RaycastHit[] testHits = Physics.RaycastAll(origin, hitPos - origin, range, layerMask);
            float distanceToHit = Vector3.Distance(origin, hitPos);
            for (int i = 0; i < testHits.Length; i++)
            {
                UnityEngine.RaycastHit testHit = testHits[i];

                // if we hit something closer and it's not a trigger, then block the line of sight (unless we hit the source or target)
                if (testHit.distance < distanceToHit && testHit.collider.isTrigger == false && testHit.collider.gameObject != source &&
                    testHit.collider.gameObject != coll.gameObject)
                {
                    // check to see if this is on an ignore list (accessory possibly)
                    bool skip = false;
                    if (ignoreObjects != null)
                    {
                        for (int index = 0; index < ignoreObjects.Count; index++)
                        {
                            // IsChildOf also matches the object itself, so ignored objects and all
                            // their children never block.
                            if (testHit.collider.transform.IsChildOf(ignoreObjects[index].transform))
                            {
                                skip = true;
                                break;
                            }
                        }
                    }

                    if (!skip)
                    {
                        isPathBlocked = true;
                        break;
                    }
                }
            }

            // we're blocked, so skip it
            if (isPathBlocked)
                continue;

            // Add it to our raycast hits
            mRaycastHits.Add(new RaycastHit(true, coll.gameObject, dt, hitTarget, hitPos, missDistance, time, true));
        }

        return mRaycastHits;
    }

    /// <summary>
    /// Adds one entry per target with bounds on each character whose bounds centre lies in the
    /// cone. IsHit is true where the ray also crosses that bounds and false otherwise. Unlike
    /// Raycast, blocking uses Gun.DefaultWeaponRaycastMask and there is no ignore list. With
    /// includeBlockedLineOfSight, blocked entries are kept with LineOfSight false.
    /// </summary>
    public static List<RaycastHit> Conecast(Vector3 origin, Vector3 direction, float range, float smallRadius, float largeRadius, GameObject source,
                                            bool includeBlockedLineOfSight = false)
    {
        direction.Normalize();
        DMCone cone = new DMCone(new DMLineSegment(origin, direction * range), smallRadius, largeRadius);
        DMLineSegment ray = new DMLineSegment(origin, direction * range);
        LayerMask lmask = 1 << LayerMask.NameToLayer("Character");
        Collider[] coliders = Physics.OverlapSphere(origin, range, lmask);

        mRaycastHits.Clear();

        Vector3 hitPos = Vector3.zero;
        Vector3 raycastPos = Vector3.zero;
        float missDistance = 0.0f;
        float coneMissDist = 0.0f;
        float time = 0.0f;
        float rayTime = 0.0f;

        // Add an extra cone hit to all targets that fall within the cone (it doesn't need to fall within sight of the player)
        foreach (Collider hit in coliders)
        {
            // Don't evaluate the source. It's considered a miss, so the raycast can pass through the source object.
            // Only test targets in front of the player, not behind.
            if (hit.gameObject == source)
                continue;

            // check if the point in in front of the player
            Vector3 objectDir = hit.transform.position - origin;
            // This tests the collider's transform, not the bounds. A character exactly beside the
            // origin (dot 0) is kept.
            if (Vector3.Dot(direction, objectDir) < 0)
                continue;

            // Don't test non-character's, they don't have DamageTargets
            // Also don't test inactive DamageTargets
            DamageTargets dt = hit.GetComponent<DamageTargets>();
            if (dt == null || !dt.enabled)
                continue;

            // First test if we hit the cone
            TargetData coneHitTarget = null;
            foreach (TargetData t in dt.Targets)
            {
                if (t.TargetBounds != null)
                {
                    // Although an octree may be more accurate, using a sphere to 
                    // encompass the AABoundingBox and then seeing if the closest point on the sphere intersects
                    // the cone should be more than sufficient for our goals.
                    raycastPos = t.TargetBounds.transform.position;
                    // Only the bounds centre is tested, so a large region whose centre lies
                    // outside the cone misses even if its edge is inside.
                    if (DMCone.IsIntersect(cone, raycastPos, out coneMissDist, out time))
                    {
                        coneHitTarget = t;
                        break;
                    }
                }
            }

            // If we didn't intersect the cone, let's skip checking to see if we hit the AABB directly
            if (coneHitTarget == null)
                continue;

            // Now test to see if we actually hit all of our bounds (there can be multiple DamageTargets objects attached
            // to one gameobject)
            foreach (TargetData t in dt.Targets)
            {
                // Once the cone gate passes, every target with bounds is reported, not only the
                // one that passed the gate.
                if (t.TargetBounds != null)
                {
                    if (t.TargetBounds.IsIntersect(ray, out hitPos, out missDistance, out rayTime))
                    {
                        // check if the path is blocked from some other object
                        bool isPathBlocked = IsRayBlocked(source, hit.gameObject, origin, hitPos);

                        if (includeBlockedLineOfSight || isPathBlocked == false)
                        {
                            mRaycastHits.Add(new RaycastHit(true, hit.gameObject, dt, t, hitPos,
                                                            missDistance, rayTime, isPathBlocked == false));
                        }
                    }
                    // otherwise, add the cone only hit
                    else
                    {
                        Vector3 dtPosition = t.TargetBounds.transform.position;

                        // check if the path is blocked from some other object
                        bool isPathBlocked = IsRayBlocked(source, hit.gameObject, origin, dtPosition);

                        if (includeBlockedLineOfSight || isPathBlocked == false)
                        {
                            // Cone-only entries use the bounds position as their hit position.
                            mRaycastHits.Add(new RaycastHit(false, hit.gameObject, dt, t, t.TargetBounds.transform.position,
                                                            missDistance, rayTime, isPathBlocked == false));
                        }
                    }
                }
            }
        }

        return mRaycastHits;
    }

    #region Mono
    public void Awake()
    {
        // this script belongs on the same object as health
        // if we can't find it, no point in this script (maybe generate a warning in the log, asserting it may be missing is fine)
        Health h = GetComponent<Health>();
        if (h != null)
        {
            h.DeathEvent += DeathEventHandler;
        }

        // Make sure we have a rough bounds if not set
        if (RoughBoundsSphere == null && Targets != null && Targets.Length == 1)
        {
            var cube = Targets[0].TargetBounds as DMBoundsCube;
            if (cube != null)
            {
                // Create Sphere Bounds
                var gobj = new GameObject("Rough Bounds");
                gobj.transform.position = cube.transform.position;
                gobj.transform.parent = cube.transform.parent;

                var bounds = gobj.AddComponent<DMBoundsSphere>();
                bounds.BoundsRadius = cube.GetRadius();

                RoughBoundsSphere = bounds;
            }
        }

        // Awake and OnSpawned both register, and the Contains check keeps one entry when a pooled
        // object gets both.
        RegisterSelf();
        OnCreated();
    }

    /// <summary>
    /// Unsubscribing stops Health from calling into a destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        Health h = GetComponent<Health>();
        if (h != null)
        {
            h.DeathEvent -= DeathEventHandler;
        }

        UnRegisterSelf();
    }
    #endregion

    #region Public Methods
    public void OnCreated()
    {
        OwnerCharacter = GetComponent<Character>();
        OwnerCharacterViewportBounds = GetComponent<CharacterViewportBounds>();
        OwnerCharacterController = GetComponent<CharacterController>();

        SetPrimarySnapTransform();
    }

    public void OnSpawned()
    {
        RegisterSelf();
    }

    public void OnDespawned()
    {
        UnRegisterSelf();
    }
    #endregion

    #region Private Methods
    private void RegisterSelf()
    {
        if (AllDamageTargets == null)
            AllDamageTargets = new List<DamageTargets>(64);

        if (AllDamageTargets.Contains(this) == false)
            AllDamageTargets.Add(this);
    }

    private void UnRegisterSelf()
    {
        if (AllDamageTargets != null)
            AllDamageTargets.Remove(this);

        // Clearing the shared list empties any hit list a caller still holds, even one from an
        // unrelated cast.
        ResetRaycastHits();
    }

    /// <summary>
    /// Falls back to this object's transform. Otherwise it uses the first snap-allowed target with
    /// bounds, in array order.
    /// </summary>
    private void SetPrimarySnapTransform()
    {
        PrimarySnapTransform = transform;
        if (Targets == null)
            return;

        for (int i = 0; i < Targets.Length; ++i)
        {
            var t = Targets[i];
            if (t != null && t.IsSnapAllowed && t.TargetBounds != null)
            {
                PrimarySnapTransform = t.TargetBounds.transform;
                break;
            }
        }
    }
    #endregion

    #region Static Methods
    /// <summary>
    /// Hits at or beyond the target distance, triggers, and the exact source and target objects
    /// never block. Children of the target still can.
    /// </summary>
    private static bool IsRayBlocked(GameObject source, GameObject target, Vector3 originPos, Vector3 targetPos)
    {
        bool blocked = false;
        float hitDist = Vector3.Distance(originPos, targetPos);
        UnityEngine.RaycastHit[] testHits = Physics.RaycastAll(originPos, targetPos - originPos, hitDist, Gun.DefaultWeaponRaycastMask);
        for (int i = 0; i < testHits.Length; i++)
        {
            UnityEngine.RaycastHit testHit = testHits[i];

            // if we hit something closer and it's not a trigger, then block the line of sight (unless we hit the source or target)
            if (testHit.distance < hitDist && testHit.collider.isTrigger == false && testHit.collider.gameObject != source &&
                testHit.collider.gameObject != target)
            {
                blocked = true;
                break;
            }
        }

        return blocked;
    }

    /// <summary>
    /// Disabled targets are skipped by both casts but remain in AllDamageTargets.
    /// </summary>
    private void DeathEventHandler(object sender, Health.DamageEventArgs e)
    {
        enabled = false;
    }

    /// <summary>
    /// Setting parent keeps the world pose. Restoring local position and rotation instead keeps the
    /// same offset from the new parent as from the old one. Local scale is left as Unity recomputes
    /// it.
    /// </summary>
    private static void ReparentPreservingLocalTransform(Transform child, Transform newParent)
    {
        var savePos = child.localPosition;
        var saveRot = child.localRotation;
        child.parent = newParent;
        child.localPosition = savePos;
        child.localRotation = saveRot;
    }

    /// <summary>
    /// Destroy cannot be used in edit mode, so DestroyImmediate is used when the editor is not
    /// playing.
    /// </summary>
    private static void CorrectDestroyGameObject(GameObject gobj)
    {
        if (Application.isEditor && !Application.isPlaying)
            GameObject.DestroyImmediate(gobj);
        else
            GameObject.Destroy(gobj);
    }

    private static void CorrectDestroyObject(Object obj)
    {
        if (Application.isEditor && !Application.isPlaying)
            GameObject.DestroyImmediate(obj);
        else
            GameObject.Destroy(obj);
    }
    #endregion

    /// <summary>
    /// Remove appropriate damage-target-related objects (such as trigger bounds and the component)
    /// In this case, all trigger bounds are assumed to be direct children, so no hierarchical traversal is needed.
    /// </summary>
    /// <param name="t"></param>
    public static void RemoveDamageTargets(Transform t)
    {
        DamageTargets dt = t.GetComponent<DamageTargets>();
        if (dt != null)
        {
            // Delete the trigger objects first
            foreach (TargetData ttd in dt.Targets)
            {
                // Bounds are reached only through Targets, so they are destroyed before the
                // component.
                if (ttd.TargetBounds != null)
                    CorrectDestroyGameObject(ttd.TargetBounds.gameObject);
            }

            // Now destroy the component
            CorrectDestroyObject(dt);
        }
    }

    /// <summary>
    /// Apply the template object to the target character.
    ///    a. Add a DamageTargets component to the Character. The name, and component value of each DamageTarget will be mintained
    ///    b. Map the local TargetBounds in the template to counterpart bones in the character model
    ///    
    /// It is required user modify the template object (by manually adjust bone and boundary placement)
    /// before calling this method
    /// </summary>
    /// <param name="template">Object with DamageTargets attached. They are assumed to be in the same hierarchy as the Character model.</param>
    /// <param name="character"></param>
    public static DamageTargets ApplyTemplateToCharacter(DamageTargets template, Character character)
    {
        // Remove it already existing first
        RemoveDamageTargets(character.transform);

        // Duplicate template
        GameObject templateCopy = Object.Instantiate(template.gameObject) as GameObject;
        DamageTargets templateDT = templateCopy.GetComponent<DamageTargets>();


        // reparent the target bounds
        foreach (var ttd in templateDT.Targets)
        {
            // Each bounds is moved out of the copy onto the bone named by ParentBoneName, which
            // CreateTemplate recorded.
            var parentTransform = CharacterFixup.FindBone(character.transform, ttd.ParentBoneName);
            if (parentTransform != null)
            {
                ReparentPreservingLocalTransform(ttd.TargetBounds.transform, parentTransform);
            }
        }

        // Instantiate DamageTargets script onto Character
        DamageTargets newDT = character.gameObject.AddComponent<DamageTargets>();
        // AddComponent runs Awake at once on an active object while Targets is still null, so the
        // rough sphere and snap transform are set up below instead.
        newDT.Targets = new TargetData[templateDT.Targets.Length];


        // Reparent the optional rough bounds (mapped to Pelvis if used)
        if (templateDT.RoughBoundsSphere != null)
        {
            // The rough sphere is always mapped to the "pelvis" bone.
            var parentTransform = CharacterFixup.FindBone(character.transform, "pelvis");
            if (parentTransform != null)
            {
                ReparentPreservingLocalTransform(templateDT.RoughBoundsSphere.transform, parentTransform);
            }

            newDT.RoughBoundsSphere = templateDT.RoughBoundsSphere;
        }


        // Init targetDatas
        for (int i = 0; i < newDT.Targets.Length; ++i)
        {
            // New TargetData objects keep the new component independent of the copy destroyed
            // below. Their TargetBounds point at the reparented bounds.
            newDT.Targets[i] = new TargetData();
            newDT.Targets[i].InitFrom(templateDT.Targets[i]);
        }

        // Set the snap target
        newDT.SetPrimarySnapTransform();


        // Destroy the copied template object
        CorrectDestroyGameObject(templateCopy);


        return newDT;
    }

    public static void UpdateTemplateFromCharacter(DamageTargets template, Character character)
    {
    }

    /// <summary>
    /// Returns a stripped copy made of the DamageTargets root with its bounds as direct children
    /// and nothing else. sourceObj must carry DamageTargets.
    /// </summary>
    public static DamageTargets CreateTemplate(GameObject sourceObj)
    {
        // Duplicate so we don't modify source
        GameObject templateCopy = Object.Instantiate(sourceObj) as GameObject;
        templateCopy.name = "DamageTargetTemplate";

        // Get DamageTargets component
        DamageTargets templateDT = templateCopy.GetComponent<DamageTargets>();


        // Move bounds first
        MoveTargetBoundsToRoot(templateDT);


        // Destroy all other game objects
        DestroyNonDamageTargetObjects(templateDT, templateCopy.transform);


        // template ready to save
        return templateDT;
    }

    /// <summary>
    /// This must run before DestroyNonDamageTargetObjects. Once every bounds is a direct child of
    /// the root, the bone branches hold no bounds and are removed whole.
    /// </summary>
    private static void MoveTargetBoundsToRoot(DamageTargets dt)
    {
        foreach (var ttd in dt.Targets)
        {
            // Each bounds must have a parent. Its name is recorded as the bone
            // ApplyTemplateToCharacter maps it back to.
            if (ttd.TargetBounds != null)
            {
                // save bone name we are supposed to map to
                ttd.ParentBoneName = ttd.TargetBounds.transform.parent.name;

                // make child of root of this object
                ReparentPreservingLocalTransform(ttd.TargetBounds.transform, dt.transform);
            }
        }
    }

    /// <summary>
    /// Keeps t only if some bounds is t or below it, and otherwise destroys t with everything under
    /// it. Every Targets entry needs a non-null TargetBounds here. DestroyImmediate is always used.
    /// </summary>
    private static void DestroyNonDamageTargetObjects(DamageTargets dt, Transform t)
    {
        // determine if this object has damage targets as children somewhere in its hierarchy
        bool hasDamageTargetsAsChild = false;
        foreach (var ttd in dt.Targets)
        {
            var parent = ttd.TargetBounds.transform;
            if (parent.IsChildOf(t))
            {
                hasDamageTargetsAsChild = true;
                break;
            }
        }

        // if this object has damage targets as children, recursively generate clean up 
        if (hasDamageTargetsAsChild)
        {
            // Remove any attached component that doesnt belong or meet keep criteria
            DestroyNonDamageTargetComponents(dt, t);

            // Remove any game object that are descendents to those hierarchies
            int numChildren = t.childCount;
            // Children are walked backward because DestroyImmediate removes a child at once and
            // shifts later indices.
            for (int i = numChildren - 1; i >= 0; --i)
            {
                DestroyNonDamageTargetObjects(dt, t.GetChild(i));
            }
        }
            // delete the whole thing
        else
        {
            GameObject.DestroyImmediate(t.gameObject);
        }
    }

    /// <summary>
    /// Keeps transforms, which cannot be removed, plus dt and the bounds components, and removes
    /// everything else on t.
    /// </summary>
    private static void DestroyNonDamageTargetComponents(DamageTargets dt, Transform t)
    {
        Component[] comps = t.GetComponents<Component>();
        for (int i = comps.Length - 1; i >= 0; --i)
        {
            // don't delete transforms
            if (comps[i] is Transform)
                continue;

            // don't delete ourself
            if (comps[i] == dt)
                continue;

            // don't delete anything referenced in Targets
            if (System.Array.Exists(dt.Targets, x => x.TargetBounds == comps[i]))
            {
                continue;
            }

            GameObject.DestroyImmediate(comps[i]);
        }
    }

    private static void ResetRaycastHits()
    {
        for (int i = mRaycastHits.Count - 1; i >= 0; --i)
        {
            RaycastHit hit = mRaycastHits[i];

            hit.HitDamageTargets = null;
            hit.HitObject = null;
            hit.HitTarget = null;
        }

        mRaycastHits.Clear();
    }
}
