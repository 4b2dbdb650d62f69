using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

// Attach to the high level object that encompasses all of the level objects inside the root area(s),
// such as the "CampLevel3(Clone)" or "SanFran2" objects.
public class ActivationVolumeManager : MonoBehaviour
{
	public static ActivationVolumeManager      Instance;
	
	public static List<ActivationVolume> AllActivationVolumes = new List<ActivationVolume>();
	public Dictionary<Type, List<UnityEngine.Object>> ComponentsByType = new Dictionary<Type, List<UnityEngine.Object>>();             // components grouped by type
	public List<UnityEngine.Object>              Components       = new List<UnityEngine.Object> ();                // All components
	private StringBuilder                        mDebugString     = null;
	private UILabel                              mDebugLabel      = null;
	
	private static Type[] mStaticActivationComponents = 
	{
		typeof(MeshRenderer),               // Mesh Renderers
		
		typeof(ParticleSystem),             // Particle Systems
		typeof(ParticleSystemProperties),
		
		typeof(CharacterSpawnPoint),        // AI spawners
		typeof(SpawnPointGroup),
		
		typeof(Interactable),               // Interactables
		
		typeof(SecurityCamera),             // Security cameras
		
		typeof(Animation),                  // Animations
		
		typeof(AudioEmitter),               // Sound Emitters
		 
		typeof(Breakable),	                // Breakable Components
	};
	
	
	// Accessors
	//---------------------------------------------------------------------------
	public bool DebugDisplayEnabled
	{
		get { return mDebugLabel != null && mDebugLabel.gameObject.activeInHierarchy; }
	}
	
	public void SetDebugLabel( UILabel label )
	{
		mDebugLabel = label;
	}
	
	// Implementation
	//---------------------------------------------------------------------------
	void Awake()
	{
		// A second manager logs an error and does not become Instance. It still hooks the level
		// start event below, and its OnDestroy leaves the shared lists untouched.
		if( Instance != null )
		{
			Debug.LogError ("More than one ActivationVolumeManager exists.");
		}
		else
		{
			Instance = this;
			
			DMUIDebugManager.instance.RegisterDebugElement( "Activation", "Mission/Debug/ActivationDebug" );
		}
		// Scene-wide gathering at level start is hooked only when the procedural level manager is
		// not initialized. AddRootObject is the other way to fill the lists.
		if ( !ProceduralLevelManager.initialized )
		{
			LevelFlow.Instance.RegisterLevelStartEvent( ReInitOnLevelStart, false );
		}
	}
	
	/// <summary>
	/// Drains every volume's Reinitialize in one frame. Components are gathered first because
	/// Reinitialize reads ComponentsByType.
	/// </summary>
	private void ReInitOnLevelStart( object sender, LevelFlowEventArgs args )
	{
		InitViaFindObjects();
		IEnumerator iter = ActivationVolume.ReinitializeAll();
		while ( iter.MoveNext() ){}
	}
	
	private void OnDestroy()
	{
		if( Instance == this )
		{
			Instance = null;
			
			// The static volume list outlives this instance and is cleared along with the
			// component lists.
			AllActivationVolumes.Clear();
			
			foreach ( List<UnityEngine.Object> valuesList in ComponentsByType.Values )
			{
				valuesList.Clear();
			}
			Components.Clear();
		}
		// Deregistration runs for every instance, including a rejected duplicate.
		if ( LevelFlow.Instance )
		{
			LevelFlow.Instance.DeRegisterStartEvent( ReInitOnLevelStart );
		}
	}
	
	private void InitViaFindObjects()
	{
		// Grab all static components (components that don't move relative to the root object) and store them by type
		foreach( Type componentType in mStaticActivationComponents )
		{
			// Be sure dictionary entries exist
			if ( !ComponentsByType.ContainsKey( componentType ) )
			{
				ComponentsByType[componentType] = new List<UnityEngine.Object>();
			}
			UnityEngine.Object[] objsOfType = UnityEngine.Object.FindObjectsOfType( componentType );
			// Lists are appended and never deduplicated. Gathering the same objects twice, or
			// through both paths, lists them twice. Components is the flat union of all typed
			// lists.
			ComponentsByType[componentType].AddRange( objsOfType );
			Components.AddRange( objsOfType );
		}
	}
	public void AddRootObject( GameObject obj )
	{
		if ( obj != null )
		{
			// Grab all static components (components that don't move relative to the root object) and store them by type
			foreach( Type componentType in mStaticActivationComponents )
			{
				// Be sure dictionary entries exist
				if ( !ComponentsByType.ContainsKey( componentType ) )
				{
					ComponentsByType[componentType] = new List<UnityEngine.Object>();
				}
				// GetComponentsInChildren(Type) skips inactive children, so components under
				// inactive objects are not gathered.
				UnityEngine.Object[] objsOfType = obj.GetComponentsInChildren( componentType );
				ComponentsByType[componentType].AddRange( objsOfType );
				Components.AddRange( objsOfType );
			}
		}
	}
	
	private void Update()
	{
		// Update player activation
		ActivationVolume.UpdatePlayerActivation();
		
		UpdateDebugLabel();
	}
	
	private void UpdateDebugLabel ()
	{
		if ( DebugDisplayEnabled )
		{
			if ( mDebugString == null )
			{
				mDebugString = new StringBuilder();
			}
			else
			{
				// Reuses one builder each frame to avoid reallocating it.
				mDebugString.Length = 0;
			}
			
			if ( ProceduralLevelManager.initialized )
			{
				for( int trackerIndex = 0; trackerIndex < AssemblyActivationTracker.AllAssemblyTrackers.Count; ++trackerIndex )
				{
					AssemblyActivationTracker tracker = AssemblyActivationTracker.AllAssemblyTrackers[trackerIndex];
					if( tracker != null )
					{
						// Each tracker always gets a header line. Its volumes are listed only when
						// one of them is active.
						bool anyActive = tracker.AnyActive;
						mDebugString.AppendFormat( "{0} (AI Spawned: {1})\n", tracker.gameObject.name, tracker.SpawnedAICount );
						
						// Show active volumes
						if ( anyActive )
						{
							AddVolumesToDebugString( tracker.Volumes, mDebugString );
						}
					}
				}
			}
			else
			{
				AddVolumesToDebugString( AllActivationVolumes, mDebugString );
			}
			
			mDebugLabel.text = mDebugString.ToString();
		}
	}
	
	private void AddVolumesToDebugString( List<ActivationVolume> volumes, StringBuilder stringBuilder )
	{
		if ( volumes != null )
		{
			// Two passes print volumes containing the player first, then active volumes held only
			// by other activators. Inactive volumes are skipped.
			List<ActivationVolume> deferredActivators = new List<ActivationVolume>();
			
			// Do once with only volumes that contain the player, so they are printed first.
			for( int volIndex = 0; volIndex < volumes.Count; ++volIndex )
			{
				ActivationVolume vol = volumes[volIndex];
				if ( vol != null && vol.IsActive )
				{
					if ( vol.IsPlayerInVolume )
					{
						AddVolumeToDebugString( vol, stringBuilder );
					}
					else
					{
						deferredActivators.Add( vol );
					}
				}
			}
			
			// Do again with remaining active volumes
			for( int volIndex = 0; volIndex < deferredActivators.Count; ++volIndex )
			{
				ActivationVolume vol = deferredActivators[volIndex];
				AddVolumeToDebugString( vol, stringBuilder );
			}
		}
	}
	
	private void AddVolumeToDebugString( ActivationVolume vol, StringBuilder stringBuilder )
	{
		// Example: "    Hall (2)", then one indented line per activator, with "(null)" for a
		// destroyed one.
		stringBuilder.AppendFormat( "    {0} ({1})\n", vol.name, vol.ActivationCount );
		for ( int activatorIndex = 0; activatorIndex < vol.Activators.Count; ++activatorIndex )
		{
			UnityEngine.Object activator = vol.Activators[activatorIndex];
			stringBuilder.AppendFormat( "            {0}\n", activator != null ? activator.name : "(null)" );
		}
	}
}
