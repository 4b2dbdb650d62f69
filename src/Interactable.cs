#region Using Directives

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

/// <summary>
/// The Interactable class. This class provides an interface that can
/// be used to derive subclasses that are capable of being interacted
/// with.
/// </summary>
[AddComponentMenu("Welvidex/Object/Interactables/Interactable")]
public class Interactable : MonoBehaviour, PmaActions.IRefObject
{
    /// <summary>
    /// Unity's glimmer material renderer.
    /// </summary>
    private Material mGlimmerMaterial;
    /// <summary>
    /// Whether or not the interactable should glimmer.
    /// </summary>
    private bool mGlimmerActive;
    /// <summary>
    /// Is active flag.
    /// </summary>
    private bool mIsActive = true;

    /// <summary>
    /// List of Playmaker StateMachine Actions associated with the
    /// interactable.
    /// </summary>
    protected List<HutongGames.PlayMaker.FsmStateAction> mPmaActions = new List<HutongGames.PlayMaker.FsmStateAction>();

    /// <summary>
    /// List of meshes whose shaders will be replaced by the glimmer
    /// shader.
    /// </summary>
    private List<GlimmerTarget> mGlimmerTargets = new List<GlimmerTarget>();

    /// <summary>
    /// Gets or sets a value indicating whether this
    /// <see cref="Interactable"/> is active.
    /// </summary>
    /// <value>
    /// <c>true</c> if is active; otherwise, <c>false</c>.
    /// </value>
    public bool IsActive { get { return mIsActive; } set { mIsActive = value; } }

    /// <summary>
    /// Gets a value indicating whether this object is interacting
    /// with a character.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is interacting; otherwise, <c>false</c>.
    /// </value>
    public bool IsInteracting { get; private set; }

    /// <summary>
    /// Gets or sets the interacting character. If no character is
    /// interacting this will be <c>null</c>.
    /// </summary>
    /// <value>
    /// The interacting character.
    /// </value>
    public GameObject InteractingCharacter { get; protected set; }

    /// <summary>
    /// Delegate that gets invoked whenever the interactable's interact state
    /// changes.
    /// </summary>
    /// <remarks>
    /// <para>This delegate is invoked whenever <see cref="Interact"/>
    /// or <see cref="Deinteract"/> is called.</para>
    /// </remarks>
    public InteractionEventHandler InteractionEvent { get; set; }

    /// <summary>
    /// Gets the activation tracker for the assembly this interactable
    /// is a part of.
    /// </summary>
    /// <value>
    /// The activation tracker for the assembly this interactable is a part of.
    /// </value>
    public AssemblyActivationTracker AssemblyTracker { get; private set; }

    /// <summary>
    /// Gets or sets the interaction camera.
    /// </summary>
    /// <value>
    /// The interaction camera.
    /// </value>
    [Obsolete]
    public Camera InteractionCamera;
    /// <summary>
    /// The interaction camera object.
    /// </summary>
    public GameObject InteractionCameraObject;
    /// <summary>
    /// The duration of the transition time into the interaction camera.
    /// This value is read at the end of your camera's prev-clip.
    /// </summary>
    public float CameraTransitionDuration;

    /// <summary>
    /// Returns a value indicating whether this instance should interact.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance should interact; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool ShouldInteract()
    {
        return IsActive;
    }

    /// <summary>
    /// Returns a value indicating whether this instance should deinteract.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance should deinteract; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool ShouldDeinteract()
    {
        return true;
    }

    /// <summary>
    /// Interact with the specified character. This function is
    /// called in response to ShouldInteract returning true and
    /// the conditions allowing the character to initiate the
    /// interaction.
    /// </summary>
    /// <param name="character">The interacting character.</param>
    ///
    /// <remarks>
    /// <para>The character must have a valid state within
    /// CharacterStateFactory::InteractionVolumeStateIds(). See
    /// <seealso cref="CSInteract"/></para>
    /// </remarks>
    public virtual void Interact(GameObject character)
    {
        // Guard keeps Interact from running twice: a repeat call while busy neither re-fires
        // InteractionEvent nor pushes a second camera.
        if (IsInteracting)
            return;

        // Set before the outline refresh below, because ShouldOutline skips an interactable whose
        // IsInteracting is true.
        IsInteracting = true;
        InteractingCharacter = character;

        var playerCharacter = character.GetComponent<Character>();
        if (playerCharacter != null)
        {
            // Re-evaluates the character's outlines and prompt now that this object reports it is
            // busy.
            playerCharacter.InteractionVolumes.UpdateOutline();
        }

        // The same event fires on interact and on deinteract; handlers tell them apart by reading
        // IsInteracting.
        if (InteractionEvent != null)
            InteractionEvent(this, new EventArgs());

        // Vestibules keep their glimmer while in use; every other glimmering interactable drops it
        // until the activation volume is entered again.
        if (DisableGlimmerOnInteract())
        {
            mGlimmerActive = false;
        }

        // Only a character with a PlayerController gets the interaction camera. Deinteract pops it
        // on the same blend layer with the same duration.
        if (character.GetComponent<PlayerController>() && InteractionCameraObject)
        {
            // Push out an interaction camera
            CameraManager.Push(
                    InteractionCameraObject,
                    CameraManager.BlendLayers.Interaction,
                    CameraManager.BlendModes.Slerp,
                    CameraTransitionDuration);
        }
    }

    /// <summary>
    /// Tells object that it is no longer being interacted with.
    /// This function is called by a state machine (if it's being
    /// interacted with) and must exit when the state exits.
    /// </summary>
    public virtual void Deinteract()
    {
        // Matching guard: a Deinteract without a prior Interact does nothing and fires no event.
        if (!IsInteracting)
            return;

        // InteractingCharacter is left set here. It keeps the last character until the next
        // Interact or OnDestroy.
        IsInteracting = false;

        // Pops only while this object's camera is still the active one. If another camera was
        // pushed on top since, nothing is popped.
        if (InteractionCameraObject && CameraManager.ActiveCameraObject == InteractionCameraObject)
        {
            // Pop an interaction camera
            CameraManager.Pop(
                CameraManager.BlendLayers.Interaction,
                CameraManager.BlendModes.Slerp,
                CameraTransitionDuration);
        }

        // The event fires after the camera pop, so handlers see the restored camera state.
        if (InteractionEvent != null)
            InteractionEvent(this, new EventArgs());
    }

    /// <summary>
    /// Gets the prompt transform used to position the visual
    /// prompt.
    /// </summary>
    /// <returns>
    /// The prompt transform.
    /// </returns>
    /// <param name='character'>
    /// Reference to the character for which the transform is returned for.
    /// </param>
    /// <remarks>
    /// <para>The transform is used to determine the character's prompt
    /// positioning when visible. It's origin and rotation is important
    /// as they will directly affect the prompt icon's position and
    /// rotation.</para>
    /// </remarks>
    public virtual Transform GetPromptIconBaseTransform(Character character)
    {
        return transform;
    }

    /// <summary>
    /// Returns the visual interact prompt type represented by
    /// <see cref="InteractPrompt.PromptType"/>.
    /// </summary>
    /// <returns>
    /// The prompt type.
    /// </returns>
    public virtual InteractPrompt.PromptType GetPromptType()
    {
        return InteractPrompt.PromptType.None;
    }

    /// <summary>
    /// Gets the state interact state object. This function
    /// returns the interact state object used to place the
    /// character into an interacting state.
    /// </summary>
    /// <returns>
    /// The <see cref="CSInteract"/> interact state object that will be
    /// set on the character when the Interact function is invoked.
    /// </returns>
    /// <param name='character'>
    /// The interacting character.
    /// </param>
    public virtual CSInteract GetInteractState(Character character)
    {
        return character.State<CSInteract>();
    }

    /// <summary>
    /// Validates the interaction.
    /// </summary>
    /// <returns>
    /// If valid returns the instance, otherwise <c>null</c>.
    /// </returns>
    /// <param name='character'>
    /// Reference to a character.
    /// </param>
    public virtual Interactable ValidateInteraction(Character character)
    {
        // The base check ignores the character and looks only at IsActive. Subclasses override it
        // for per-character rules.
        if (ShouldInteract())
        {
            return this;
        }
        return null;
    }

    /// <summary>
    /// Determines whether this instance is interactable for the
    /// specified character, but only at this time. Interactable
    /// does not perform any logic to determine this. This function
    /// is virtual for subclasses with an outside trigger to determine
    /// this state
    /// </summary>
    /// <returns>
    /// <c>true</c> if interactable but not at this time;
    /// otherwise, <c>false</c>.
    /// </returns>
    /// <param name='character'>
    /// Character that's validating the interaction.
    /// </param>
    public virtual bool TemporarilyNotInteractable(Character character)
    {
        return false;
    }

    /// <summary>
    /// Notification that the player attempted to interact with this object
    /// but failed. By default does nothing but more specialized subclasses
    /// can use this event for custom behaviors.
    /// </summary>
    public virtual void OnFailedInteractAttempt()
    {
    }

    /// <summary>
    /// Event invoked when the parent activation volume's trigger is entered.
    /// This function is always called when an activation volume's trigger
    /// is set to true.
    /// </summary>
    public virtual void OnActivationVolumeEnable()
    {
        // Entering the volume again restores the glimmer, including after Interact switched it
        // off.
        mGlimmerActive = IsGlimmerCandidate();
    }

    /// <summary>
    /// Event invoked when the parent activation volume's trigger is exited.
    /// This function is always called when an activation volume's trigger
    /// is set to false.
    /// </summary>
    public virtual void OnActivationVolumeDisable()
    {
        mGlimmerActive = false;
    }

    /// <summary>
    /// Adds the pma action to the interactable. These actions are invoked
    /// when various interactions occur.
    /// </summary>
    /// <param name='action'>
    /// Reference of the action to add to the list of pma actions.
    /// </param>
    public void AddPmaAction(HutongGames.PlayMaker.FsmStateAction action)
    {
        mPmaActions.Add(action);
    }

    /// <summary>
    /// Removes a pma action attached to interactable.
    /// </summary>
    /// <param name='action'>
    /// Reference of the action being removed.
    /// </param>
    public void RemovePmaAction(HutongGames.PlayMaker.FsmStateAction action)
    {
        mPmaActions.Remove(action);
    }

    /// <summary>
    /// Sends the pma event to the interactable's active pma actions.
    /// </summary>
    /// <param name='eventIndex'>
    /// The event index to send.
    /// </param>
    protected void SendPmaEvent<T>(int eventIndex) where T : Interactable
    {
        // Iterates over a snapshot, so an action may add or remove itself from mPmaActions while
        // handling the event.
        var actions = mPmaActions.ToArray();
        foreach (var action in actions)
        {
            // Only actions bound to type T receive the event; others in the list are skipped.
            var 
                iref = action as PmaActions.RefBase<T>;
            if (iref != null)
            {
                iref.SendEvent(eventIndex);
            }
        }
    }

    /// <summary>
    /// Determines whether the interactable is 
    /// allowed to display a glimmer effect.
    /// </summary>
    /// <returns>
    /// <c>true</c> if is a glimmer candidate, otherwise, <c>false</c>.
    /// </returns>
    private bool IsGlimmerCandidate()
    {
        // Doors, elevators, vestibules and traps never glimmer.
        if (GetComponent<Door>() != null)
        {
            return false;
        }
        if (GetComponent<Elevator>() != null)
        {
            return false;
        }
        if (GetComponent<Vestibule>() != null)
        {
            return false;
        }
        // Exact type test, so classes derived from Trap still glimmer.
        if (GetType() == typeof(Trap))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Determines whether the interactable should
    /// display a glimmer effect when being interacted with.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the glimmer effect should be disabled
    /// on interaction, otherwise <c>false</c>.
    /// </returns>
    private bool DisableGlimmerOnInteract()
    {
        if (GetComponent<Vestibule>() != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Draws the glimmer effect. Invoked from LateUpdate.
    /// </summary>
    private void DrawGlimmerEffect()
    {
        // Draws each target again with the glimmer material on top of its normal rendering. The
        // original materials are never changed. Targets whose filter or renderer has since been
        // destroyed are skipped.
        var count = mGlimmerTargets.Count;
        var index = 0;
        for (; index < count; ++index)
        {
            var target = mGlimmerTargets[index];
            var mf = target.GlimmerMeshFilter;
            var renderer = target.GlimmerRenderer;
            if (mf != null && renderer != null)
            {
                Graphics.DrawMesh(
                        mf.sharedMesh,
                        renderer.transform.localToWorldMatrix,
                        mGlimmerMaterial,
                        mf.gameObject.layer);
            }
        }
    }

    /// <summary>
    /// Initializes the glimmer system. This system provides interactable
    /// objects with a subtle glimmer, similar to the transitioning room.
    /// </summary>
    private void InitGlimmer()
    {
        // If this resource is missing, mGlimmerMaterial stays null and LateUpdate never draws the
        // glimmer.
        mGlimmerMaterial = (Material)Resources.Load("ResInteractionHighlight", typeof(Material));
        mGlimmerActive = IsGlimmerCandidate();
        // Collected once at Start, including this object's own mesh. Meshes added to the hierarchy
        // later are not glimmered.
        var meshfilters = GetComponentsInChildren<MeshFilter>();
        foreach (var mf in meshfilters)
        {
            if (mf != null)
            {
                var renderer = mf.GetComponent<Renderer>();
                if (renderer != null)
                {
                    mGlimmerTargets.Add(new GlimmerTarget(mf, renderer));
                }
            }
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    public virtual void Start()
    {
        InitGlimmer();
        // Looked up on the hierarchy root only; null when the root has no tracker.
        AssemblyTracker = transform.root.GetComponent<AssemblyActivationTracker>();
    }

    /// <summary>
    /// LateUpdate this instance.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (mGlimmerActive && mGlimmerMaterial != null)
        {
            DrawGlimmerEffect();
        }
    }

    /// <summary>
    /// Invoked when the object is being destroyed.
    /// </summary>
    public virtual void OnDestroy()
    {
        // After this, mPmaActions and mGlimmerTargets are null, so no PMA action may be added,
        // removed or sent to a destroyed interactable.
        AssemblyTracker = null;
        InteractingCharacter = null;
        InteractionEvent = null;

        mPmaActions.Clear();
        mPmaActions = null;

        mGlimmerMaterial = null;
        mGlimmerTargets.Clear();
        mGlimmerTargets = null;
    }

    /// <summary>
    /// Determines if this object needs to be upgraded. This function
    /// is a helper function for the Game Asset Manager script. It
    /// allows the GAM to see if an object needs to be updated for a
    /// new version of the game. When this functions returns true it
    /// should also have the side effect of marking the object and
    /// all of the objects assets as dirty (Unity requirement) so it
    /// can be saved to disk.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this object needs to be upgraded; otherwise, <c>false</c>.
    /// </returns>
    public bool NeedsUpgrade()
    {
        // Uses Unity's object-to-bool test: true only when the obsolete Camera is assigned and no
        // camera object is. Once UpgradeObject has run, it returns false.
        return InteractionCamera && !InteractionCameraObject;
    }

    /// <summary>
    /// Upgrades the object to a valid state. Only called when
    /// NeedsUpgrade returns true and the user has authorized an
    /// upgrade.
    /// </summary>
    public void UpgradeObject()
    {
        // Copies the obsolete camera's GameObject; the obsolete field is left assigned.
        InteractionCameraObject = InteractionCamera ? InteractionCamera.gameObject : null;
    }

    /// <summary>
    /// Used to store a renderer and mesh filter for the
    /// glimmer effect.
    /// </summary>
    private class GlimmerTarget
    {
        public MeshFilter GlimmerMeshFilter;
        public Renderer GlimmerRenderer;
        public GlimmerTarget(MeshFilter mf, Renderer r)
        {
            GlimmerMeshFilter = mf;
            GlimmerRenderer = r;
        }
    }
}
