#region Using Directives

using System.Collections.Generic;

using UnityEngine;

#endregion

/// <summary>
/// The Interaction Volume class handles applying outlines to objects when
/// characters interact with those objects. Provides additional benefits
/// for interaction control and script execution.
/// </summary>
[AddComponentMenu("Welvidex/Object/Interactables/InteractionVolume")]
public class InteractionVolume : MonoBehaviour
{
	/// <summary>
	/// The priority value of the volume. Lowest to highest. If set
	/// to a higher value than applicable components on which it's
	/// attached to will override those components in the character's
	/// interaction.
	/// </summary>
	public int Priority;

	/// <summary>
	/// Vent interactable. This value will be null if the
	/// interactable is of a different type.
	/// </summary>
	private Vent mVent;
	private Interactable mInteractable;
	private Vestibule mVestibule;
	private Stairway mStairway;
	private Ladder mLadder;
	private bool mShadersAreReplaced;

	/// <summary>
	/// List of character currently inside the interaction volume.
	/// </summary>
	private List<Character> mInteractionCharacters = new List<Character> (4);

	/// <summary>
	/// Bounds of all the InteractionVolume's colliders in world space.
	/// </summary>
	/// <value>
	/// The volume bounds.
	/// </value>
	public Bounds VolumeBounds { get; private set; }
	
	/// <summary>
	/// Gets a value indicating whether this
	/// <see cref="InteractionVolume"/> is occupied by characters.
	/// </summary>
	/// <value>
	/// <c>true</c> if is occupied; otherwise, <c>false</c>.
	/// </value>
	public bool IsOccupied {
		get {
			return mInteractionCharacters.Count > 0;
		}
	}

	/// <summary>
	/// Determines if a character is contained in the interaction volume.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the InteractionVolume contains the specified character; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='character'>
	/// Reference to a character.
	/// </param>
	public bool DoesContainCharacter (Character character)
	{
		return mInteractionCharacters.Contains(character);
	}

	public void Awake ()
	{
		var ignoreLayer = LayerMask.NameToLayer ("Ignore Raycast");

		var colliders = GetComponentsInChildren<Collider>();
		foreach( var collider in colliders )
		{
			// Prevent invalid collisions with characters using
			// CharacterController.SimpleMove. Swap InteractionVolume
			// triggers to the ignore raycast layer.
			if( collider.isTrigger )
			{
				collider.gameObject.layer = ignoreLayer;
			}
		}
		// Bounds and cached components are taken once here. Call OnInteractionVolumeChanged again
		// whenever colliders or components on this object change.
		OnInteractionVolumeChanged();
	}

  public void OnInteractionVolumeChanged()
  {
		UpdateBounds();
		UpdateCachedComponents();
  }
	
	private void UpdateBounds()
	{
		// Set.GetActiveComponent relies on these bounds to confirm the character is really inside
		// before returning a component.
		VolumeBounds = DMCollider.GetTotalBounds( gameObject );
	}

	private void UpdateCachedComponents()
	{
		mVent = GetComponent<Vent>();
		mInteractable = GetComponent<Interactable>();
		mVestibule = GetComponent<Vestibule>();
		mStairway = GetComponent<Stairway>();
		mLadder = GetComponent<Ladder>();
	}

	/// <summary>
	/// A character has entered the interaction volume.
	/// </summary>
	/// <param name='c'>
	/// Character references.
	/// </param>
	public void CharacterEnter (Character c)
	{
		// Added to the character's set on every enter. Set.Add ignores duplicates, while this
		// volume's own list is guarded below.
		c.InteractionVolumes.Add (this);
		if (!mInteractionCharacters.Contains (c)) {
			mInteractionCharacters.Add (c);
		}
	}

	/// <summary>
	/// Exit the volume with the specifed character.
	/// </summary>
	/// <param name='c'>
	/// Character reference.
	/// </param>
	public void CharacterExit (Character c)
	{
		// A null character skips the set update, but the local list removal still runs.
		if (c != null) {
			c.InteractionVolumes.Remove (this);
		}
		if (mInteractionCharacters.Contains (c)) {
			mInteractionCharacters.Remove (c);
		}
	}

	public void OnTriggerEnter (Collider collider)
	{
		// Only colliders whose own GameObject holds a Character count; a collider on a child of a
		// character is ignored.
		var c = collider.GetComponent<Character> ();
		if (c != null) {
			CharacterEnter (c);
		}
	}
	
	public void OnTriggerExit (Collider collider)
	{
		var c = collider.GetComponent<Character> ();
		if (c != null) {
			CharacterExit (c);
		}
	}

	/// <summary>
	/// Checks to see if an outline is required for the character and
	/// the component attached to the InteractionVolume.
	/// </summary>
	/// <returns>
	/// <c>true</c> if we should outline the interaction volume; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='character'>
	/// Character reference.
	/// </param>
	private bool ShouldOutline (Character character)
	{
		if (character != null) {
			// While the character is already searching, placing a charge, or using a door, vent or
			// vestibule, no volume is outlined.
			if (character.State<CSSearch> ().IsActive () ||
				character.State<CSPlaceCharge> ().IsActive () ||
				character.State<CSDoor> ().IsActive () ||
				character.State<CSVent>().IsActive () ||
				character.State<CSVestibule>().IsActive()) {
				return false;
			}
		}

		// The first matching branch decides, even when its answer is false. A vent is outlined
		// only while open. A vent that is interacting falls through to the later branches.
		if (mVent != null && !mVent.IsInteracting) 
		{
			return mVent.State == Vent.States.Open && mVent.ValidateInteraction(character) != null;
		}
		else if (mInteractable != null && !mInteractable.IsInteracting)
		{
			return mInteractable.ValidateInteraction(character) != null;
		}
		else if (mVestibule != null && mVestibule.Owner == null)
		{
			return mVestibule.ValidateInteraction(character) != null;
		}
		else if (mStairway != null)
		{
			return mStairway.ValidateInteraction(character) != null;
		}
		else if (mLadder != null && mLadder.Owner == null)
		{
			return mLadder.ValidateInteraction(character) != null;
		}
		return false;
	}

	/// <summary>
	/// Validates whether or not an attached interactable component can
	/// be interacted with. Checks priority and conditions. Returns a reference
	/// to the attached interactable object, or null if no interactable component
	/// is attached.
	/// </summary>
	/// <returns>
	/// Either a refernece to the interact object or null.
	/// </returns>
	/// <param name='character'>
	/// Character reference.
	/// </param>
	private MonoBehaviour ValidateInteraction (Character character)
	{
		// Order differs from ShouldOutline: vents are not checked here. The first cached component
		// found gives the result, which is null when its own validation fails.
		if (mInteractable != null) {
			return mInteractable.ValidateInteraction (character);
		}
		if (mVestibule != null) {
			return mVestibule.ValidateInteraction (character);
		}
		if (mStairway != null) {
			return mStairway.ValidateInteraction (character);
		}
		if (mLadder != null) {
			return mLadder.ValidateInteraction (character);
		}
		return null;
	}

	/**
	 * Interaction volume set. Stores all overlapping volumes being occupied by
	 * a character and returns the appropriate volume based on the volume's
	 * priority and the volume's interactable condition, if any.
	 */
	public class Set
	{
		/// <summary>
		/// The configuration. This structure provides the needed
		/// shaders and materials used to render the interaction volume's
		/// outline, in the event of two possible interactions during
		/// the same frame.
		/// </summary>
		[System.Serializable]
		public class Config
		{
			public bool DisplayOutline;
			public Shader OutlineShader;
			public Shader DefaultShader;
			public Material DrawEdgesMaterial;
			public Color OutlineColor = Color.yellow;
			public float OutlineSize = 0.025f;
			public Config () {}
		}

		/// <summary>
		/// List of sorted interaction volumes.
		/// </summary>
		private List<InteractionVolume> mVolumes = new List<InteractionVolume> (4);

		/// <summary>
		/// The owning character.
		/// </summary>
		private Character mCharacter;
		private CharacterController mCharacterController;
		private CapsuleCollider mCapsuleCollider;
		private PlayerHUDIcons mPlayerHUDIcons;
		private Shader mDefaultShader;
		private Shader mOutlineShader;
		private Material mDrawEdgesMaterial;
		private InteractPrompt.PromptType _lastPromptType;

		/// <summary>
		/// Whether or not the set should display the outline.
		/// </summary>
		public bool DisplayOutline { get; private set; }

		public Color OutlineColor { get; private set; }

		public float OutlineSize { get; private set; }

		public int Count {
			get {
				return mVolumes.Count;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InteractionVolume.Set"/> class.
		/// </summary>
		/// <param name='character'>
		/// Owning character of the set. Any interaction volumes added
		/// to the set will place the owning character in the volume's
		/// character interaction list.
		/// </param>
		/// <param name='config'>
		/// Outline configuration providing the outline shader, the default
		/// shader to switch back to, the edges material and the outline
		/// color and size.
		/// </param>
		public Set (Character character, Config config)
		{
			mCharacter = character;
			mCharacterController = character.GetComponent<CharacterController>();
			mCapsuleCollider = character.GetComponent<CapsuleCollider>();
			mPlayerHUDIcons = mCharacter.GetComponent<PlayerHUDIcons>();

			// With neither component, GetActiveComponent checks the character against unexpanded
			// bounds.
			if (mCharacterController == null && mCapsuleCollider == null)
			{
				DMDebug.LogError("InteractionVolume.Set: Missing collider on character.");
			}

			if (config != null)
			{
				mDefaultShader = config.DefaultShader;
				mOutlineShader = config.OutlineShader;
				mDrawEdgesMaterial = config.DrawEdgesMaterial;
				DisplayOutline = config.DisplayOutline;
				OutlineColor = config.OutlineColor;
				OutlineSize = config.OutlineSize;
			}

			if (DisplayOutline)
			{
				// This feature is not supported. If it does we'll need to set mDrawEdgesMaterial
				// to something other than null. Sprites perform well for square edges.
				mDrawEdgesMaterial = null;
				if (mDrawEdgesMaterial == null)
				{
					DMDebug.ValidateObject(mDefaultShader, "InteractionVolume: Missing default shader.");
					DMDebug.ValidateObject(mOutlineShader, "InteractionVolume: Missing outline shader.");
				}
				else
				{
					DMDebug.ValidateObject(mDrawEdgesMaterial, "InteractionVolume: Missing edges shader.");
					// nullify the shaders so it doesn't break other stuff
					mOutlineShader = null;
					mDefaultShader = null;
				}

				// Outline stays enabled only with both shaders or an edges material. Since prompts
				// are shown only through the outline methods, prompts are disabled too when this
				// turns false.
				DisplayOutline &= (
						mDefaultShader != null && mOutlineShader != null ||
						mDrawEdgesMaterial != null);
			}
		}

		~Set ()
		{
			mVolumes.Clear ();
			mVolumes = null;
			mCharacter = null;
			mCharacterController = null;
			mCapsuleCollider = null;
			mPlayerHUDIcons = null;
		}

		public bool Contains( InteractionVolume vol )
		{
			return mVolumes.Contains(vol);
		}

		public T GetActiveComponent<T>() where T : MonoBehaviour
		{
			return GetActiveComponent<T>(true);
		}

		public T GetActiveComponentIgnoringPriority<T>() where T : MonoBehaviour
		{
			return GetActiveComponent<T>(false);
		}

		/// <summary>
		/// With respectPriority, the first validated volume in priority order decides even when its
		/// component is not a T, and `c as T` then yields null. Example: a priority 5 ladder volume
		/// and a priority 1 Interactable volume give null for
		/// GetActiveComponent&lt;Interactable&gt;(), while the ignoring-priority variant returns
		/// the Interactable.
		/// </summary>
		private T GetActiveComponent<T>(bool respectPriority) where T : MonoBehaviour
		{
			InteractionVolume badVolume = null;

			for (int i = 0; i < mVolumes.Count; ++i) {
				var vol = mVolumes[i];
				var c = vol.ValidateInteraction( mCharacter );
				var cIsType = ( c is T );

				if( c != null && ( cIsType || respectPriority ) )
				{
					// Ensure character is in trigger before returning valid
					var bounds = vol.VolumeBounds;
					if( mCharacterController != null )
					{
						// Expand grows the box size by the given amount. Example: radius 0.5 and
						// center (0,1,0) give 0.5 + 1 + 0.5 = 2, so each side moves out by 1.
						bounds.Expand( mCharacterController.radius + mCharacterController.center.magnitude + .5f );
					}
					else if( mCapsuleCollider != null )
					{
						bounds.Expand( mCapsuleCollider.radius + mCapsuleCollider.center.magnitude + .5f );
					}
					if( bounds.Contains( mCharacter.transform.position ) )
					{
						return c as T;
					}
					else
					{
						// A volume that validates while the character is outside it counts as
						// stale. Only the last such volume is removed per call.
						badVolume = vol;
					}
				}
			}
			
			// invalidate and disable a bad volume
			if( badVolume != null )
			{
				// Removes it from this set only; the volume's own character list still holds the
				// character.
				Remove( badVolume );
			}
			
			return (T)null;
		}

		/// <summary>
		/// Adds the volume to the set. Volumes are sorted based on
		/// their given priority and order of addition.
		/// Volumes with higher priority values greater than the current
		/// volume being added will searched for and the new
		/// volume inserted before it.
		/// </summary>
		/// <param name='volume'>
		/// Interaction volume reference.
		/// </param>
		public void Add (InteractionVolume volume)
		{
			// Inserted before the first volume with strictly lower priority, so the list runs
			// highest first and equal priorities keep their order of addition. Example: [5,3] plus
			// 3 gives [5,3,3new]; plus 4 gives [5,4,3].
			if (!mVolumes.Contains (volume)) {
				int priority = volume.Priority;
				int i = 0;
				for (i = 0; i < mVolumes.Count; ++i) {
					if (mVolumes [i].Priority < priority) {
						break;
					}
				}
				mVolumes.Insert (i, volume);
				UpdateOutline();
			}
		}

		/// <summary>
		/// Removes the volume from the set. This also
		/// removes the volume in the character's
		/// interaction volume list.
		/// </summary>
		/// <param name='volume'>
		/// Volume.
		/// </param>
		public void Remove (InteractionVolume volume)
		{
			if (mVolumes.Contains (volume)) {
				mVolumes.Remove (volume);
				RemoveOutlineShader (volume);
			}
		}

		public void UpdateFailsafe()
		{
			if (mCharacter != null && mVolumes != null)
			{
				// Squared 20-unit limit, so no square root is needed. It is measured from the
				// volume's transform position, not from its bounds.
				var badDistSq = 20.0f * 20.0f;
				// CharacterExit removes volumes from the character's set, which can be this list,
				// so iterating from the end keeps the indices valid.
				for (int i = mVolumes.Count - 1; i >= 0; --i)
				{
					var vol = mVolumes [i];
					if( vol != null )
					{
						var distSq = (mCharacter.transform.position - vol.transform.position).sqrMagnitude;
						if( distSq > badDistSq )
						{
							DMDebug.LogWarning("InteractionVolume: {0} failsafe exited {1}", mCharacter.name, vol.name);
							vol.CharacterExit(mCharacter);
						}
					}
				}
			}
		}

		public void ExitAll ()
		{
			if (mVolumes != null) {
				// Backwards for the same reason: each CharacterExit can shrink mVolumes.
				for (int i = mVolumes.Count - 1; i >= 0; --i) {
					if (mVolumes [i] != null) {
						mVolumes [i].CharacterExit (mCharacter);
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the outline for the interaction volumes
		/// should be displayed based on whether a valid component will
		/// call interact on a valid interaction volume. This method must
		/// be called in Update.
		/// </summary>
		public void UpdateOutline ()
		{
			// Meant to run every update. The shader swap itself happens only once per volume,
			// tracked by mShadersAreReplaced.
			if (IsDisplayOutline()) {
				for (int i = 0; i < mVolumes.Count; ++i) {
					InteractionVolume vol = mVolumes [i];

					if (vol.ShouldOutline (mCharacter)) {
						AddOutlineShader (vol);
					} else {
						RemoveOutlineShader (vol);
					}
				}
			}
		}

		public void OnDrawGizmos ()
		{
			Gizmos.color = Color.yellow;
			for (int i = 0; i < mVolumes.Count; ++i) {
				InteractionVolume vol = mVolumes [i];
				BoxCollider col = vol.GetComponent<BoxCollider> ();
				if (col != null) {
					Vector3 position = col.transform.position + col.center;
					Vector3 size = Vector3.Scale (col.size, col.transform.lossyScale);
					Gizmos.DrawWireCube (position, size);
				}
			}
		}

		public void DrawInteractionMeshEdges ()
		{
			if (mDrawEdgesMaterial != null && IsDisplayOutline()) {
				for (var i = 0; i < mVolumes.Count; ++i) {
					var vol = mVolumes [i];
					if (vol.ShouldOutline (mCharacter)) {
						var vestibule = vol.GetComponent<Vestibule> ();
						if (vestibule == null) {
							var meshfilters = vol.GetComponentsInChildren<MeshFilter> ();
							foreach (var mf in meshfilters) {
								var renderer = mf.GetComponent<Renderer> ();
								if (renderer == null) {
									continue;
								}
								Graphics.DrawMesh (mf.sharedMesh, renderer.transform.localToWorldMatrix, mDrawEdgesMaterial, mf.gameObject.layer);
							}
						}
					}
				}
			}
		}

		private bool IsDisplayOutline()
		{
			return DisplayOutline;
		}

		private void AddOutlineShader (InteractionVolume vol)
		{
			if (IsDisplayOutline()) {
				// Each volume in the loop shows or hides the single HUD prompt, so the last volume
				// processed decides what is on screen.
				SetInteractPrompt(true, vol);
				var vestibule = vol.mVestibule;
				if(vestibule)
				{
					if(vestibule.GetInteractionSide(mCharacter) == Vestibule.Side.Left)
					{
						vestibule.Highlight = Vestibule.HighlightSide.Left;
					}
					else
					{
						vestibule.Highlight = Vestibule.HighlightSide.Right;
					}
				}
				else if (mOutlineShader != null && vol.mShadersAreReplaced == false) {

					// Flagged before swapping so that later UpdateOutline calls do not swap again.
					vol.mShadersAreReplaced = true;

					var renderers = vol.GetComponentsInChildren<Renderer> ();
					foreach (var r in renderers) {
						// Renderer.materials returns per-renderer instances, so shared material
						// assets are not modified. Only materials currently using the default
						// shader are swapped.
						for (int i = 0; i < r.materials.Length; ++i) {
							if (r.materials [i].shader == mDefaultShader) {
								r.materials [i].shader = mOutlineShader;
								r.materials [i].SetColor("_OutlineColor", OutlineColor);
								r.materials [i].SetFloat("_OutlineSize", OutlineSize);
							}
						}
					}
				}
			}
		}

		private void SetInteractPrompt(bool show, InteractionVolume vol)
		{
			if(mPlayerHUDIcons != null)
			{
				var pt = InteractPrompt.PromptType.None;
				Transform t = null;
				if(show && vol != null)
				{
					t = vol.transform;
					var vestibule = vol.mVestibule;
					var interactable = vol.mInteractable;
					var ladder = vol.mLadder;
					if(vestibule != null)
					{
						t = vestibule.PickSyncPoint( mCharacter );
						pt = InteractPrompt.PromptType.Cover;
					}
					else if(interactable != null)
					{
						t = interactable.GetPromptIconBaseTransform( mCharacter );
						pt = interactable.GetPromptType();
					}
					else if(ladder != null)
					{
						var isBottom = false;
						ladder.GetClosestEndTransform(mCharacter.transform.position, out t, out isBottom);
						// The prompt points up at the bottom end of the ladder and down at the top
						// end.
						pt = isBottom ? InteractPrompt.PromptType.Ladder : InteractPrompt.PromptType.LadderDown;
					}
				}
				if(pt != InteractPrompt.PromptType.None)
				{
					// Remembered because hiding has no volume to take the type from; hide targets
					// the type shown last.
					_lastPromptType = pt;
					mPlayerHUDIcons.ShowInteractPrompt(t, pt);
				}
				else
				{
					mPlayerHUDIcons.HideInteractPrompt(_lastPromptType);
				}
			}
		}

		private void RemoveOutlineShader (InteractionVolume vol)
		{
			if (IsDisplayOutline()) {
				SetInteractPrompt(false, vol);
				if(vol.mVestibule)
				{
					vol.mVestibule.Highlight = Vestibule.HighlightSide.None;
				}
				else if (mOutlineShader != null && vol.mShadersAreReplaced == true) {
					
					var renderers = vol.GetComponentsInChildren<Renderer> ();
					foreach (var r in renderers) {
						for (int i = 0; i < r.materials.Length; ++i) {
							// Only materials currently on the outline shader are restored,
							// matching those swapped in AddOutlineShader.
							if (r.materials [i].shader == mOutlineShader) {
								r.materials [i].shader = mDefaultShader;
							}
						}
					}
					vol.mShadersAreReplaced = false;
				}
			}
		}
	}
}
