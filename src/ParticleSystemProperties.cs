/*
 * Stores a snapshot of a particle system hierarchy's settings and reapplies it to a spawned or
 * given object. Data holds one node's settings; child nodes are reached either through the older
 * nested ChildrenData or, after Upgrade, through ChildrenIndices into the shared
 * ChildrenPropertyData array. LinkFlatList must run before applying so each node can resolve its
 * indices, which is why both spawning and ApplyToGameObject call it first. Applying walks the
 * target's children by name, matching them to the stored nodes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleSystemProperties : MonoBehaviour
{
	[System.Serializable]
	public class Data
	{
		// Top Common Properties
		public string Name;
		public GameObject PrefabRef;
		[System.Obsolete]
		public Data[] ChildrenData;
		/// <summary>
		/// Positions in the owning component's ChildrenPropertyData, filled by Upgrade.
		/// </summary>
		public int[] ChildrenIndices;
		/// <summary>
		/// Not saved; set by LinkFlatList at run time so ChildrenIndices can be resolved.
		/// </summary>
		[System.NonSerialized]
		internal Data[] FlatList;
		
		// Root specific properties.
		public bool  Enabled;
		public float GravityModifier;
		public bool  Loop;
		public ParticleSystemSimulationSpace SimulationSpace;
		public float StartDelay;
		public float StartRotation;
		
		// GameObject Properties
		public Vector3 Position = Vector3.zero;
		public Quaternion Rotation = Quaternion.identity;
		public Vector3 Scale = Vector3.one;
		
		// ParticleSystem Properties
		public float EmissionRate = -1;
		public int   MaxParticles = 10;
		public float PlaybackSpeed = 1;
		public Color StartColor = Color.white;
		public float StartLifetime = 1;
		public float StartSize = 1;
		public float StartSpeed = 1;
		public bool  PlayOnAwake = true;

		/// <summary>
		/// Builds a node recursively from source: copies the transform and particle settings if
		/// source has a ParticleSystem, and makes child nodes only for direct children that have
		/// one, so other children and their subtrees are skipped. Results land in the nested
		/// ChildrenData, not in indices.
		/// </summary>
		public Data(GameObject source)
		{
			if (source != null)
			{
				int nullPartCount = 0;
				
				Name = source.name;
				Enabled = source.activeSelf;
				
				// Populate particle system properties...
				ParticleSystem partsys = source.GetComponent<ParticleSystem>();
				if (partsys != null)
				{	
					Position = source.transform.localPosition;
					Rotation = source.transform.localRotation;
					Scale    = source.transform.localScale;
				
					EmissionRate = partsys.emissionRate;
					GravityModifier = partsys.gravityModifier;
					Loop = partsys.loop;
					MaxParticles = partsys.maxParticles;
					PlaybackSpeed = partsys.playbackSpeed;
					SimulationSpace = partsys.simulationSpace;
					StartColor = partsys.startColor;
					StartDelay = partsys.startDelay;
					StartLifetime = partsys.startLifetime;
					StartRotation = partsys.startRotation;
					StartSize = partsys.startSize;
					StartSpeed = partsys.startSpeed;
					PlayOnAwake = partsys.playOnAwake;
				}
				else
				{
					nullPartCount++;
				}
				
				// Populate children dara...
				if (source.transform.childCount > 0)
				{
					List<Data> childrenList = new List<Data>();
					for (int i = 0; i < source.transform.childCount; i++)
					{
						ParticleSystem ps = source.transform.GetChild(i).GetComponent<ParticleSystem>();
						if (ps != null)
						{
							Data d = new Data(ps.gameObject);
							childrenList.Add(d);
						}
					}
					
					ChildrenData = childrenList.ToArray();
				}
				else
				{
					ChildrenData = null;
					nullPartCount++;
				}

				if (nullPartCount >= 2)
				{
					Debug.LogWarning("[ParticleSystemProperties] Top parent doesn't have a ParticleSystem component nor children! Something went wrong?\nAsk Morgan about this.");
				}
			}
		}
		
		public void ApplyToParticleSystem(ParticleSystem target, bool ignoreTransform = true)
		{
			if (target != null)
			{
				// A prefix match lets instances whose names carry a suffix still pass; a mismatch
				// is logged but applying continues.
				if ( ! target.name.StartsWith(Name) )
				{
					Debug.LogError("[ParticleSystemProperties] Name mismatch: got '"+target.name+"', was looking for '"+Name+"'\nAsk Morgan about this!");
				}
				
				// The root is applied with ignoreTransform true so its spawn placement is kept;
				// children are applied with false and take their stored local transforms.
				if (!ignoreTransform)
				{
					target.transform.localPosition = Position;
					target.transform.localRotation = Rotation;
					target.transform.localScale    = Scale;
				}
				target.gameObject.SetActive(Enabled);
				target.emissionRate	     = EmissionRate;
				target.gravityModifier   = GravityModifier;
				target.loop			     = Loop;
				target.maxParticles	     = MaxParticles;
				target.playbackSpeed     = PlaybackSpeed;
				target.simulationSpace   = SimulationSpace;
				target.startColor	     = StartColor;
				target.startDelay	     = StartDelay;
				target.startLifetime     = StartLifetime;
				target.startRotation     = StartRotation;
				target.startSize	     = StartSize;
				target.startSpeed	     = StartSpeed;
				target.playOnAwake	     = PlayOnAwake;

				// Set each children properties...
				ApplyToChildren(target.transform);
			}
		}
		
		public void ApplyToChildren(Transform target)
		{
			Data[] childrenData = ChildrenData;
			// Nested data wins when present; otherwise indices are resolved through FlatList,
			// which stays null unless LinkFlatList ran.
			if (childrenData == null && ChildrenIndices != null && FlatList != null)
			{
				childrenData = new Data[ChildrenIndices.Length];
				for (int i = 0; i < ChildrenIndices.Length; i++)
				{
					childrenData[i] = FlatList[ChildrenIndices[i]];
				}
			}
			if (childrenData != null)
			{
				if (target.childCount != childrenData.Length)
				{
					Debug.LogError("[ParticleSystemProperties] Target ParticleSystem doesn't have the same number of children.\n"+
						"Target: "+target.childCount+", Source: "+childrenData.Length+"\nAsk Morgan about this!");
				}
				else
				{
					for (int i = 0; i < childrenData.Length; i++)
					{
						// Children are matched by stored name via Find, not by order.
						Transform child = target.Find(childrenData[i].Name);
						if (child != null)
						{
							ParticleSystem partsys = child.GetComponent<ParticleSystem>();
							
							if (partsys == null)
							{
								Debug.LogError("[ParticleSystemProperties] Missing ParticleSystem in child: '"+child.name+"'\nAsk Morgan about this!");
							}
							else
							{
								childrenData[i].ApplyToParticleSystem(partsys, false);
							}
						}
						else
						{
							Debug.LogWarning("[ParticleSystemProperties] Child not found: "+childrenData[i].Name);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("[ParticleSystemProperties] ApplyToChildren: ChildrenData is null\nAsk Morgan about this!");
			}
		}
	}
	
	public Data PropertyData;
	/// <summary>
	/// Flat array of every descendant node after Upgrade; ChildrenIndices of any node point into
	/// it.
	/// </summary>
	public Data[] ChildrenPropertyData;
	
	GameObject mActiveParticleSystem;
	
	void Awake()
	{
		if (PropertyData.ChildrenData != null
			&& PropertyData.ChildrenData.Length  > 0)
		{
			Debug.LogWarning("ParticleSystem needs upgrading. (Click this particle system in editor to upgrade.)", this);
		}
	}
	
	public void Upgrade()
	{
		if (PropertyData.ChildrenData != null
			&& PropertyData.ChildrenData.Length  > 0)
		{
			List<Data> list = new List<Data>();
			// Flattening must happen before FixIndices, because FixIndices clears ChildrenData as
			// it goes.
			FlattenOldData(PropertyData, list);
			ChildrenPropertyData = list.ToArray();
			
			FixIndices(PropertyData, ChildrenPropertyData);
			
			Debug.Log("Upgraded ParticleSystemProperties to flat list");
		}
	}
	
	static void FlattenOldData(Data parent, List<Data> list)
	{
		foreach (Data data in parent.ChildrenData)
		{
			list.Add(data);
			FlattenOldData(data, list);
		}
	}
	
	/// <summary>
	/// Replaces each node's nested children with their positions in list, recursing before clearing
	/// so descendants are converted too; IndexOf compares by reference since Data does not override
	/// Equals. Example: root children A and B, A with child C, flatten to [A, C, B], so root gets
	/// indices 0 and 2 and A gets 1.
	/// </summary>
	void FixIndices(Data data, IList<Data> list)
	{
		int count				 = data.ChildrenData.Length;
		data.ChildrenIndices = new int[count];
		
		for (int i = 0; i < count; i++)
		{
			data.ChildrenIndices[i] = list.IndexOf( data.ChildrenData[i] );
			if (data.ChildrenData[i].ChildrenData != null)
			{
				FixIndices(data.ChildrenData[i], list);
			}
		}
	
		data.ChildrenData = null;
	}
	
	void LinkFlatList()
	{
		if (ChildrenPropertyData == null)
			return;
		PropertyData.FlatList = ChildrenPropertyData;
		foreach (Data d in ChildrenPropertyData)
			d.FlatList = ChildrenPropertyData;
	}
	
	/// <summary>
	/// Spawns only if nothing is active, so repeated enable calls keep one instance; the instance
	/// is parented to this object and gets the stored settings.
	/// </summary>
	public void OnActivationVolumeEnable()
	{
		// Spawn Particle System...
		if (mActiveParticleSystem == null)
		{
			LinkFlatList();
			mActiveParticleSystem = AssemblyVFXPool.Spawn(PropertyData.PrefabRef, transform.position, transform.rotation);
			if (mActiveParticleSystem != null)
			{
				mActiveParticleSystem.transform.parent = transform;
				
				PropertyData.ApplyToParticleSystem( mActiveParticleSystem.GetComponent<ParticleSystem>(), true );
			}
		}
	}
	
	/// <summary>
	/// Returns the instance to the pool and clears the reference so the next enable spawns again.
	/// </summary>
	public void OnActivationVolumeDisable()
	{
		if (mActiveParticleSystem != null)
		{
			AssemblyVFXPool.Despawn(mActiveParticleSystem);
			mActiveParticleSystem = null;
		}
	}
	
	public void ApplyToGameObject(GameObject root)
	{
		LinkFlatList();
		// If root has no ParticleSystem, only its children are configured, using the stored root's
		// child list.
		ParticleSystem root_partsys = root.GetComponent<ParticleSystem>();
		
		// Do you have what it takes?
		if (root_partsys != null)
		{
			PropertyData.ApplyToParticleSystem(root_partsys, true);
		}
		else
		{
			PropertyData.ApplyToChildren(root.transform);
		}
	}
}
