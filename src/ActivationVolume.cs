using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("Welvidex/Systems/ActivationVolume")]
public class ActivationVolume : ActivationBaseObj
{
	//-----------------------------------------------------------------------------
	// ActivationVolume
	//
	// Automatically manages the activation/deactivation of DynOgmo objects in real time using an ActivationVolumeManager.
	// Will activate/deactivate the Renderer on objects that have one.
	// Will activate/deactivate AI spawners from the respective points.
	//
	//	NOTE: All of the setting below are saved to the level file upon level file export.  
	//	      The object will re-initialize its mesh-renderers and particle-emitters enabled states upon clicking 
	//	      anywhere in the object inspector on any field change, so you can reinitialize the object without reloading the level.
	//
	// To setup an ActivationVolume, do the following:
	//
	// 1.) Attach an ActivationVolume script to an object in an imported DynOgmo level
	//
	// 2.) Ensure the object this script is attached to has a 3d collider.  This determines the size of the region where
	//     the level objects will be activated/deactivated.  Use the Initialize button from the context menu to initialize
	//     object states if you add the collider after you add this script.
	//
	// 3.) Set the Auto Initialize field to true if you want the objects to automatically initialize themselves
	//     on level start.  When this is enabled, the object will figure out if the player is already inside the
	//     the volume upon start, and objects in the level will already be activated accordingly.  Turn this off
	//     if you'd like the ActivationVolume to stay deactivated until it gets specifically told to reinitialize via
	//     Reinitialize().  Assigning a parent volume in the game automatically calls reinitialize.
	//     Auto Initialize can be useful if you enable and disable an ActivationVolume in the scene via script, as in the
	//     ActivationAssemblyVolume.
	//
	// 4.) Set the Parent Volume field if you'd like to hide objects inside a spawners in a volume as they get activated
	//     in a parent volume.  This is used in the ActivationAssemblyVolume to hide the spawners in other rooms.
	//
	// 5.) Set the Child Volumes field if you'd like to hide objects from a child volume volume if the player is
	//     inside this volume.  Use this for things like viewing through a window when the player is in between the two
	//     volumes you'd like to view beyond.
	//
	// 6.) For debugging purposes, the ActivationVolume also draws a wire box around the volume while it is active.
	//
	// 7.) By default, the activation volumes works with objects based on which root object they're attached to.
	//     To change this prefab options per level, just click the object "CampLevel3(Clone)" or "SanFran2(Clone)" when in the hierarchy
	//     and the default parameters are listed there.

	private const bool mIsDebug = false;        // True for verbose debugging log statements and displays

	public static ActivationVolumeEventHandler VolumeChangedEvent;        // Broadcast when a volume has changed its status
	public static ActivationVolumeEventHandler VolumePreDisableEvent;     // Broadcast before the deactivation process begins
	public static ActivationVolumeEventHandler VolumePostEnableEvent;     // Broadcast after an area becomes active and is all set up to display

	public static bool EnablePlayerActivation = true;
	public static List<ActivationVolume> ActiveVolumes = new List<ActivationVolume>();

	public List<UnityEngine.Object> Activators            = new List<UnityEngine.Object>();
	private List<ActivationVolume>  mOverlappingVolumes   = new List<ActivationVolume>();
	private List<GameObject>        mDisabledObjects      = new List<GameObject>();
	private HashSet<GameObject>     mStaticObjects        = new HashSet<GameObject>();
	private bool                    mIsPlayerInVolume     = false;
	private int                     mPlayerOutOfVolumeFrameCount = 0;
	private int                     mFailsafePlayerExitFrameCount = 0;
	private const int               mFailsafePlayerExitFrameThreshold = 5;
	private Collider                mCollider             = null;
	private float                   mRadius               = 0.0f;
	public ProceduralLevelManager.SpawnedAssembly mOwnerAssembly;
	
	private struct ActivationComponentInfo
	{
		public Type Type;
		public ActivationComponentCall Activate;
		public ActivationComponentCall Deactivate;
		public ActivationComponentInfo( Type type, ActivationComponentCall activate, ActivationComponentCall deactivate )
		{
			Type = type;
			Activate = activate;
			Deactivate = deactivate;
		}
	}
	private delegate void ActivationComponentCall( GameObject obj );
	
	//
	// This table specifies how components are activated/deactivated by component type.
	//
	private static ActivationComponentInfo[] mActivationComponents = new ActivationComponentInfo[0];

	public int ActivationCount
	{
		get { return Activators.Count; }
	}
	
	public bool IsActive
	{
		get { return Activators.Count > 0; }
	}
	
	public bool IsPlayerInVolume
	{
		get { return mIsPlayerInVolume; }
	}
	
	public void RemoveActivationObject( GameObject obj )
	{
		mDisabledObjects.Remove( obj );
		mStaticObjects.Remove( obj );
	}
	
	public static IEnumerator ReinitializeAll()
	{
		foreach ( ActivationVolume volume in ActivationVolumeManager.AllActivationVolumes )
		{
			volume.Reinitialize();
			// Yields after each volume so a coroutine can spread the work across frames.
			yield return null;
		}
		foreach ( ActivationVolume volume in ActivationVolumeManager.AllActivationVolumes )
		{
			volume.UpdateOverlappingVolumes();
		}
	}
	
	public static T[] FindAllDeactivatedObjects<T>() where T: UnityEngine.Component
	{
		List<T> deactivatedObjects = new List<T>();
		
		// An object recorded by more than one volume is returned once per volume. Destroyed
		// objects and those without T are skipped.
		foreach ( ActivationVolume volume in ActivationVolumeManager.AllActivationVolumes )
		{
			foreach( GameObject obj in volume.mDisabledObjects )
			{
				if ( obj != null )
				{
					T component = obj.GetComponent<T>();
					if ( component != null )
					{
						deactivatedObjects.Add( component );
					}
				}
			}
		}
		
		return deactivatedObjects.ToArray();
	}
	
	public void Awake()
	{
		ActivationVolumeManager.AllActivationVolumes.Add( this );
	}
	
	public void OnDestroy()
	{
		ActivationVolumeManager.AllActivationVolumes.Remove( this );
		ActiveVolumes.Remove( this );
		mOwnerAssembly = null;
		Activators.Clear();
		mOverlappingVolumes.Clear();
		mDisabledObjects.Clear();
		mStaticObjects.Clear();
		
		if ( ChildVolumes != null )
		{
			Array.Clear( ChildVolumes, 0, ChildVolumes.Length );
			ChildVolumes = null;
		}
	}
	
	private void Update()
	{
		UpdateFailsafePlayerExit();
	}
	
	private static Bounds GetPlayerBounds( PlayerController playerControl )
	{
		if ( playerControl != null && playerControl.PlayerCharacterController != null )
		{
			return playerControl.PlayerCharacterController.bounds;
		}
		else
		{
			// Without a character controller, a 0.6 x 0.6 x 1.8 box centred on the pivot stands in
			// for the player.
			return new Bounds( playerControl.transform.position, new Vector3( 0.6f, 0.6f, 1.8f ) );
		}
	}

	private bool CheckPlayerIsInBounds( PlayerController playerControl )
	{
		Bounds playerBounds = GetPlayerBounds( playerControl );
		return mCollider.bounds.Intersects( playerBounds );
	}
	
	public static void UpdatePlayerActivation()
	{
		GameObject playerObj = GameObject.FindGameObjectWithTag( "Player" );
		if( playerObj != null )
		{
			PlayerController playerControl = playerObj.GetComponent<PlayerController>();
			if ( playerControl != null )
			{
				Bounds playerBounds = GetPlayerBounds( playerControl );
				
				for ( int i = 0; i < ActivationVolumeManager.AllActivationVolumes.Count; ++i )
				{
					ActivationVolume volume = ActivationVolumeManager.AllActivationVolumes[i];
					if ( volume != null && volume.mCollider != null )
					{
						// Both sides are axis-aligned boxes, so a rotated or non-box collider also
						// counts the empty corners of its world bounds as inside.
						bool playerIntersectsVolume = volume.mCollider.bounds.Intersects( playerBounds );
						if ( playerIntersectsVolume )
						{
							volume.mPlayerOutOfVolumeFrameCount = 0;
							if ( !volume.mIsPlayerInVolume )
							{
								volume.PlayerEntered( playerControl );
							}
						}
						else
						{
							volume.mPlayerOutOfVolumeFrameCount += 1;
							// The player must be outside on 4 consecutive frames (count above 3)
							// before the exit runs. Any intersecting frame resets the count, so a
							// brief gap does not toggle the volume.
							if ( volume.mIsPlayerInVolume && (volume.mPlayerOutOfVolumeFrameCount > 3) )
							{
								volume.PlayerExited( playerControl );
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Child volumes are activated, with this volume as their activator, before this volume
	/// activates for the player.
	/// </summary>
	private void PlayerEntered( PlayerController playerControl )
	{
		mIsPlayerInVolume = true;
		mFailsafePlayerExitFrameCount = 0;
		ActivateChildren();
		Activate( playerControl );
	}
	
	/// <summary>
	/// Child volumes are released before this volume deactivates.
	/// </summary>
	private void PlayerExited( PlayerController playerControl )
	{
		mIsPlayerInVolume = false;
		DeactivateChildren();
		Deactivate( playerControl );
	}
	
	public void OnDrawGizmos()
	{
		if ( Application.isPlaying && IsActive )
		{
			// Draws the transform's unit cube, which matches the volume only when the collider is
			// a unit box on this transform.
			Gizmos.matrix = transform.localToWorldMatrix;

			Gizmos.color = new Color( 0.0f, 0.5f, 0.0f, 0.75f );
			Gizmos.DrawWireCube( Vector3.zero, Vector3.one );
		}
	}
	
	public void OnDrawGizmosSelected()
	{
		if ( !Application.isPlaying )
		{
			foreach ( ActivationVolume vol in ActivationVolumeManager.AllActivationVolumes )
			{
				if ( vol != this )
				{
					Gizmos.matrix = vol.transform.localToWorldMatrix;
					
					Gizmos.color = new Color( 0.0f, 0.5f, 0.0f, 0.75f );
					Gizmos.DrawWireCube( Vector3.zero, Vector3.one );
				}
			}
		}
	}
	
	public void Activate( UnityEngine.Object activator )
	{
		Activators.Add( activator );
		// Activators works as a reference count and may hold duplicates. Only the first activator
		// enables objects and raises the post-enable event, while VolumeChangedEvent fires on
		// every call.
		if ( Activators.Count == 1 )
		{
			ActiveVolumes.Add( this );
			EnableActivationObjects();
			if ( VolumePostEnableEvent != null )
			{
				VolumePostEnableEvent( this, new ActivationVolumeEventArgs( this ) );
			}
		}
		if ( VolumeChangedEvent != null )
		{
			VolumeChangedEvent( this, new ActivationVolumeEventArgs( this ) );
		}
	}
	
	public void Deactivate( UnityEngine.Object activator )
	{
		// Removes one occurrence. Objects are disabled only when the list reaches zero, and that
		// path also runs when the activator was not listed and the list was already empty.
		Activators.Remove( activator );
		if ( Activators.Count == 0 )
		{
			ActiveVolumes.Remove( this );
			if ( VolumePreDisableEvent != null )
			{
				VolumePreDisableEvent( this, new ActivationVolumeEventArgs( this ) );
			}
			DisableActivationObjects();
			if ( VolumeChangedEvent != null )
			{
				// The event argument carries null on disable and the volume itself on activation.
				VolumeChangedEvent( this, new ActivationVolumeEventArgs( null ) );
			}
		}
	}
	
	private void Reinitialize()
	{
		mCollider = collider;
		// Trigger colliders on this object and its children move to the Ignore Raycast layer.
		int ignoreRaycastLayer = LayerMask.NameToLayer( "Ignore Raycast" );
		foreach( Collider c in GetComponentsInChildren<Collider>() ) {
			if( c.isTrigger ) c.gameObject.layer = ignoreRaycastLayer;
		}
		
		DMDebug.ValidateObject( mCollider, "ActivationVolume: Missing collider for volume: " + name );
		mRadius = GetRadius();
		BuildStaticObjectsList();
		// The count is reset to the player alone without calling Activate, so no objects are
		// enabled and no activation events are raised. Activations from parent volumes are discarded too.
		bool wasActive = IsActive;
		bool wasPlayerInVolume = mIsPlayerInVolume;
		Activators.Clear();
		GameObject playerObj = GameObject.FindGameObjectWithTag( "Player" );
		if( playerObj != null )
		{
			mIsPlayerInVolume = CheckPlayerIsInBounds( playerObj.GetComponent<PlayerController>() );
			if( mIsPlayerInVolume )
			{
				Activators.Add( playerObj.GetComponent<PlayerController>() );
			}
		}
		if ( wasPlayerInVolume && !mIsPlayerInVolume )
		{
			DeactivateChildren();
		}
		if ( wasActive && !IsActive )
		{
			// Runs the regular disable path; with the list already empty it disables at once.
			Deactivate( this );
		}
		
		if ( mOwnerAssembly != null && mCollider != null )
		{
			// Grows the owning assembly's combined bounds, which UpdateOverlappingVolumes compares
			// between assemblies.
			mOwnerAssembly.fullBounds.Encapsulate( mCollider.bounds );
		}
	}

	
	public bool CheckIfPlayerInVolume()
	{
		GameObject playerObj = GameObject.FindGameObjectWithTag( "Player" );
		if( playerObj != null )
		{
			return CheckPlayerIsInBounds( playerObj.GetComponent<PlayerController>() );
		}
		else
		{
			return false; 
		}
	}
	
	// Implementation
	//-----------------------------------------------------------------------------

	private void ActivateChildren()
	{
		if ( ChildVolumes != null )
		{
			foreach( ActivationVolume vol in ChildVolumes )
			{
				if( vol != null ) vol.Activate( this );
			}
		}
	}
	
	private void DeactivateChildren()
	{
		if ( ChildVolumes != null )
		{
			foreach( ActivationVolume vol in ChildVolumes )
			{
				if( vol != null ) vol.Deactivate( this );
			}
		}
	}
	
	private void DisableActivationObjects()
	{
		// Records from an earlier pass are kept (the enable pass clears the list), so a second
		// pass does not lose objects it no longer sees as active. With no collider nothing is
		// disabled or recorded.
		if ( mCollider == null )
		{
			return;
		}
		
		// AI runs first and is despawned rather than disabled, so it is never recorded in
		// mDisabledObjects and the enable pass does not bring it back.
		DisableAI();
		
		foreach ( ActivationComponentInfo activationComp in mActivationComponents )
		{
			DisableNonStaticObjectsByType( activationComp );
		}
		
		// Disable static objects, filtered by overlapping volumes
		foreach ( GameObject mStaticObject in mStaticObjects )
		{
			if ( ShouldDisable( mStaticObject ) )
			{
				DisableObject( mStaticObject );
			}
		}
	}
	
	private void DisableAI()
	{
		
		// Get each AI with a controller and kill if the controller intersects
		if( AIManager.Instance != null )
		{
			// ai can get despawned when it is disabled, 
			// so we count down instead of going forward to make sure we don't
			// overstep our bounds and get an index out of range exception.
			for ( int i = AIManager.Instance.AllSpawnedAI.Count - 1; i >= 0; --i )
			{
				AIController ai = AIManager.Instance.AllSpawnedAI[i];
				if ( ai != null )
				{
					if ( ShouldDisable( ai.gameObject ) )
					{
						DespawnAI( ai );
					}
				}
			}
		}
	}
	
	private void DisableNonStaticObjectsByType( ActivationComponentInfo activationComp )
	{
		foreach ( Component component in ComponentIter.OverlapSphere( activationComp.Type, transform.position, mRadius ) )
		{
			GameObject componentObj = component.gameObject;
			if ( ShouldDisable( componentObj ) && activationComp.Deactivate != null )
			{
				activationComp.Deactivate( componentObj );
			}
		}
	}
	
	private void EnableActivationObjects()
	{
		if ( mCollider == null )
		{
			return;
		}
		
		// The list is cleared after this loop, but EnableObject switches on only objects still
		// inside this volume. One that has moved out stays off and is no longer tracked.
		foreach ( GameObject disabledObject in mDisabledObjects )
		{
			EnableObject( disabledObject );
		}
		mDisabledObjects.Clear();
		
		// Go through the overlapping volumes and re-enable any disabled objects that are inside the bounds.
		foreach( ActivationVolume overlappingVol in mOverlappingVolumes )
		{
			// Walks backwards because matched entries are removed from the other volume's list in
			// place. Each object there is enabled once and is no longer held as disabled by that
			// volume.
			for ( int i = overlappingVol.mDisabledObjects.Count-1; i >= 0; --i )
			{
				GameObject overlappingDisabledObject = overlappingVol.mDisabledObjects[i];
				if ( ShouldEnable( overlappingDisabledObject ) )
				{
					EnableObject( overlappingDisabledObject );
					overlappingVol.mDisabledObjects.RemoveAt( i );
				}
			}
		}
	}
	
	private void DisableObject( GameObject obj )
	{
		bool hadNoComponents = true;
		
		// Disable the renderer
		MeshRenderer rendererComponent = obj.GetComponent<MeshRenderer>();
		if ( rendererComponent != null )
		{
			rendererComponent.enabled = false;
			hadNoComponents = false;
		}
		
		// Disable animation
		Animation animationComponent = obj.GetComponent<Animation>();
		if ( animationComponent != null )
		{
			animationComponent.enabled = false;
		}
		
		// Disable script components
		SecurityCamera securityCamComponent = obj.GetComponent<SecurityCamera>();	
		if( securityCamComponent != null )
		{
			hadNoComponents = false;
		}
		
		ParticleSystem particleSystemComponent = obj.GetComponent<ParticleSystem>();
		if ( particleSystemComponent != null )
		{
			hadNoComponents = false;
		}
			
		AnimationControl animControlComponent = obj.GetComponent<AnimationControl>();
		if( animControlComponent != null )
		{
			hadNoComponents = false;
		}
			
		CharacterSpawnPoint spawnerComponent = obj.GetComponent<CharacterSpawnPoint>();
		if( spawnerComponent != null )
		{
			hadNoComponents = false;
		}
			
		SpawnPointGroup spawnPointGroup = obj.GetComponent<SpawnPointGroup>();
		if( spawnPointGroup != null )
		{
			spawnPointGroup.enabled = false;
		}
	
		DamageTargets targets = obj.GetComponent<DamageTargets>();
		if( targets != null )
		{
			targets.enabled = false;
		}
		
		// Sent before SetActive, while the object is still active, because Unity does not deliver
		// SendMessage to inactive objects.
		obj.SendMessage( "OnActivationVolumeDisable", SendMessageOptions.DontRequireReceiver );
		
		// Only objects with none of a renderer, security camera, particle system, AnimationControl
		// or spawn point stay active. Every object is recorded either way, so the enable pass also
		// restores the Animation, SpawnPointGroup and DamageTargets switched off above.
		obj.SetActive( hadNoComponents );
		if ( !mDisabledObjects.Contains( obj ) )
		{
			mDisabledObjects.Add( obj );
		}
	}
	
	private void EnableObject( GameObject obj )
	{
		if ( obj != null && IsInBounds( obj ) )
		{
			// Enable the renderer
			obj.SetActive (true);
			MeshRenderer rendererComponent = obj.GetComponent<MeshRenderer>();
			if ( rendererComponent != null )
			{
				rendererComponent.enabled = true;
			}
			
			// Enable animation
			Animation animationComponent = obj.GetComponent<Animation>();
			if ( animationComponent != null )
			{
				animationComponent.enabled = true;
			}
				
			SpawnPointGroup spawnPointGroup = obj.GetComponent<SpawnPointGroup>();
			if( spawnPointGroup != null )
			{
				spawnPointGroup.enabled = true;
			}
				
				
			DamageTargets targets = obj.GetComponent<DamageTargets>();
			if( targets != null )
			{
				targets.enabled = true;
			}
				
			obj.SendMessage( "OnActivationVolumeEnable", SendMessageOptions.DontRequireReceiver );
		}
	}
	
	// Returns true if the object passed in is inside the activation volume.
	private bool IsInBounds( GameObject obj )
	{
		if ( obj == null || mCollider == null )
		{
			return false;
		}
		Vector3 pos = obj.transform.position;
		
		Renderer renderer = obj.GetComponent<Renderer>();
		if ( renderer != null )
		{
			// Other renderer types, such as skinned meshes, skip this test and fall through to the
			// audio or pivot checks.
			if ( renderer is MeshRenderer || renderer is ParticleRenderer )
			{
				// If the volume contains the point, return true.
				if ( mCollider.bounds.Contains( pos ) )
				{
					return true;
				}
				
				// If the volume intersects any of the object's bounds, return true
				return mCollider.bounds.Intersects( obj.renderer.bounds );
			}
		}
		
		AudioEmitter audioEmitter = obj.GetComponent<AudioEmitter>();
		if ( audioEmitter != null && audioEmitter.audio != null )
		{
			Bounds bounds = mCollider.bounds;
			// Expand adds maxDistance to the full size, so a maxDistance of 20 widens each side by
			// 10. The emitter's pivot must fall inside the enlarged box.
			bounds.Expand( audioEmitter.audio.maxDistance );
			return bounds.Contains( pos );
		}
		
		// Just return true if the object is anchored in the volume
		return mCollider.bounds.Contains( pos );
	}
	
	private float GetRadius()
	{
		Vector3 size = Vector3.one;
		if ( mCollider != null )
		{
			// Example: bounds size (2, 1, 2) at unit scale gives a radius of 3, the full diagonal.
			// It is used as the sphere radius for the non-static lookups.
			size = Vector3.Scale( mCollider.bounds.size, transform.lossyScale );
		}
		else
		{
			size = transform.lossyScale;
		}
		Vector3 abs = new Vector3( Mathf.Abs( size.x ), Mathf.Abs( size.y ), Mathf.Abs( size.z ) );
		float radius = abs.magnitude;
		return ( radius );
	}
	
	private void UpdateOverlappingVolumes()
	{
		mOverlappingVolumes.Clear();
		if ( mCollider != null )
		{
			foreach ( ActivationVolume vol in ActivationVolumeManager.AllActivationVolumes )
			{
				// Skip self
				if( vol == this ) continue;
				
				// Skip non-overlapping bounds
				if( mOwnerAssembly != vol.mOwnerAssembly && mOwnerAssembly != null && vol.mOwnerAssembly != null && !mOwnerAssembly.fullBounds.Intersects( vol.mOwnerAssembly.fullBounds ) ) continue;
				
				// Add any other overlapping volume to the overlapping volume list (by shared set of static objects)
				foreach( GameObject mStaticObject in mStaticObjects )
				{
					if( vol.mStaticObjects.Contains( mStaticObject ) )
					{
						mOverlappingVolumes.Add( vol );
						break;
					}
				}
			}
		}
	}
	
	// preps static lists for fast access when deactivating static objects
	private void BuildStaticObjectsList()
	{
		// Mask of the three GUI layers. Only MeshRenderers on them are kept out of the set; other
		// component types on those layers are not filtered.
		int guiLayer = 1 << LayerMask.NameToLayer( "GUI" );
		guiLayer |= 1 << LayerMask.NameToLayer( "GUI3D" );
		guiLayer |= 1 << LayerMask.NameToLayer( "GUI Debug" );
		
		// Reads the manager's lists, so the manager must exist and have gathered components before
		// any Reinitialize.
		var componentsByType = ActivationVolumeManager.Instance.ComponentsByType;
		
		// Go through and build list of static components that are within the box
		foreach ( KeyValuePair<Type,List<UnityEngine.Object>> typeAndObjListPair in componentsByType )
		{
			Type type = typeAndObjListPair.Key;
			List<UnityEngine.Object> objList = typeAndObjListPair.Value;
			foreach ( Component comp in objList )
			{
				GameObject obj = comp != null ? comp.gameObject : null;
				if ( obj == null ) { continue; }
				
				// Does not intersect; so not inside.
				if( !IsInBounds( obj ) ) continue;
				
				
				// Add to set if not a GUI renderer.
				if ( type != typeof( MeshRenderer ) || 
				    ((1 << obj.layer) & guiLayer) == 0 )
				{
					// The HashSet stores an object once even when several of its component types
					// match. It is never cleared here, so an object stays in it after leaving the
					// bounds.
					mStaticObjects.Add( obj );
				}
			}
		}
	}
	
	private bool ShouldEnable( GameObject obj )
	{
		if ( obj == null )
		{
			return false;
		}
		
		if ( !IsInBounds ( obj ) )
		{
			return false;
		}
		
		return true;
	}
	
	// Determine if a particular static object candidate for activation should actually disable.
	// Don't disable if: 
	//     - It's not in the inner volume
	//     - It's contained in an overlapping volume that is active (i.e., the player can view this object from an overlapping volume)
	//     - It's the player
	private bool ShouldDisable( GameObject obj )
	{
		// Objects that are already inactive are left alone and never recorded, so re-enabling
		// cannot switch on something that was off before.
		if ( obj == null || !obj.activeSelf )
		{
			return false;
		}
		
		CharacterSpawnPoint playerSpawnPoint = obj.GetComponent<CharacterSpawnPoint>();
		// Player spawn points are never disabled.
		if ( playerSpawnPoint != null && playerSpawnPoint.CharacterType == CharacterSpawnPoint.CharTypes.Player )
		{
			return false;
		}
		
		// Don't disable dying screen effects
		FX_ScreenController screenEffect = obj.GetComponent<FX_ScreenController>();
		if ( screenEffect != null && screenEffect.deactivateOnFinish && screenEffect.IsDeactivationInProgress ) {
			return false;
		}
		
		// We don't disable static scene objects outside of the bounds radius
		if ( !IsInBounds( obj ) )
		{
			return false;
		}
		
		// Don't disable objects in our set if they're also in the volume of an active overlapping volume 
		bool noDisable = false;
		// An object also inside an active overlapping volume stays on.
		foreach ( ActivationVolume otherVol in mOverlappingVolumes )
		{
			if ( otherVol.IsActive && otherVol.IsInBounds( obj ) )
			{
				noDisable = true;
				break;
			}
		}
		if ( noDisable )
		{
			return false;
		}
		
		return true;		
	}
	
	private static void DespawnAI( GameObject obj )
	{
		DespawnAI( obj.GetComponent<AIController>() );
	}
	
	private static void DespawnAI( AIController ai )
	{
		if( ai != null )
		{
			// Despawned through the spawn point that created it.
			ai.SourceSpawnPoint.Despawn( ai, true );
		}
	}
	
	// The player character's Character Controller is disabled periodically by the game code
	// for performance reasons.  sometimes the player will despawn as a result of still inside
	// the activation volume, with PlayerEntered() never called.
	// We can avoid this problem by performing a state check and enforcing the state here.
	private void UpdateFailsafePlayerExit()
	{
		PlayerController playerController = null;
		bool playerWithinVolume = true;
		// Checked only while the player is marked inside and the level is in active play.
		if ( mIsPlayerInVolume  &&
		     LevelFlow.Instance != null && 
		     LevelFlow.Instance.Mode == LevelFlowModes.Level &&
		     LevelFlow.Instance.State == LevelFlowStates.Active )
		{	
			for ( int i = 0; i < Activators.Count; ++i )
			{
				playerController = Activators[i] as PlayerController;
				if ( playerController != null )
				{	
					CharacterController charController = playerController.PlayerCharacterController;
					if ( charController != null )
					{
						// Bounds.Expand adds to the full size, so each face moves out by half.
						// Radius 0.5 and height 2 give maxDim 3, which is 1.5 per side.
						float maxDim = 1.5f * Mathf.Max( charController.radius, charController.height );
						Bounds bounds = mCollider.bounds;
						bounds.Expand( maxDim );
						if ( !bounds.Contains( charController.transform.TransformPoint( charController.center ) ) )
						{
							playerWithinVolume = false;
						}
					}
					// Only the first PlayerController among the activators is checked.
					break;
				}
			}
		}
		
		if ( playerController == null || playerWithinVolume )
		{
			// Reset count if player is fine
			mFailsafePlayerExitFrameCount = 0;
		}
		else
		{
			mFailsafePlayerExitFrameCount += 1;
			// The exit is forced after 5 consecutive frames with the controller centre outside the
			// padded bounds. A frame with no player activator, or with the player within bounds,
			// resets the count.
			if ( mFailsafePlayerExitFrameCount >= mFailsafePlayerExitFrameThreshold )
			{
				Debug.LogWarning ( "Failsafe Activation Volume Exit" );
				PlayerExited( playerController );
			}
		}
	}
	
	public static void DEBUG_ActivateAll()
	{
		for ( int i = 0; i < ActiveVolumes.Count; ++i )
		{
			ActivationVolume activeVol = ActiveVolumes[i];
			// Re-enables only what each active volume has recorded.
			activeVol.EnableActivationObjects();
		}
	}
	
	public static void DEBUG_DisableStaticObjectByType( Type type )
	{
		for ( int i = 0; i < ActiveVolumes.Count; ++i )
		{
			ActivationVolume activeVol = ActiveVolumes[i];
			// Disable nonstatic
			for ( int actEntryIndex = 0; actEntryIndex < mActivationComponents.Length; ++actEntryIndex )
			{
				if ( mActivationComponents[actEntryIndex].Type == type )
				{
					activeVol.DisableNonStaticObjectsByType( mActivationComponents[actEntryIndex] );
				}
			}

			// Disable static
			foreach ( GameObject obj in activeVol.mStaticObjects )
			{
				if ( obj != null && obj.GetComponent( type ) != null )
				{
					activeVol.DisableObject( obj );
				}
			}
		}
	}
}
