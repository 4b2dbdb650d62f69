using UnityEngine;

/// <summary> Manages the spawn pool for gun VFX objects (bullet impact, muzzle flash, etc) </summary>
public class GunVFXPool : VFXPool
{
	//
	// Public
	//
	
	/// <summary> Name of the VFX pool. </summary>
	public const string PoolName = "GunVFX";
	
	/// <summary> Number of bullets to preload. </summary>
	public const int BulletPreload = 6;
	/// <summary> Number of bullets to cull above. </summary>
	public const int BulletCull = BulletPreload;
	
	/// <summary> Number of heat shimmer effects to preload. </summary>
	public const int BackfirePreload = 2;
	/// <summary> Number of heat shimmer effects to cull above (no, not a typo, there aren't many HS effects). </summary>
	public const int BackfireCull = BackfirePreload;

	/// <summary> Max time a bullet hole can last. </summary>
	public const float BulletHoleMaxDuration = 6.0f;
	/// <summary> Max time an impact can last. </summary>
	public const float ImpactMaxDuration = 0.4f;


	
	//
	// Public
	//


	/// <summary> Initializes (or re-initializes) the pool for a VFX. </summary>
	/// <param name="prefab">Prefab for the VFX.</param>
	/// <param name="preloadAmount">Initial number of the VFX to make.</param>
	/// <param name="cullAbove">When the current count is greater than this, start deleting spawns when they are done.</param>
	/// <param name="limitType">Whether to Refuse or delete the oldest (FIFO) when the max is reached.</param>
	public static void InitPool( GameObject prefab, int preloadAmount, int cullAbove, PoolLimitType limitType = PoolLimitType.FIFOLimit )
	{
		// Every gun effect shares the one pool named PoolName. When cull equals preload, as in the
		// constant pairs above, the pool trims back to its preloaded size, e.g. 6 bullets.
		VFXPool.InitPool( PoolName, prefab, preloadAmount, cullAbove, limitType );
	}
	
	/// <summary> Spawn a VFX. </summary>
	/// <param name="prefab">Prefab for the VFX.</param>
	/// <param name="position">World position.</param>
	/// <param name="rotation">World rotation.</param>
	public static UnityEngine.GameObject Spawn( UnityEngine.GameObject prefab, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation )
	{
		UnityEngine.GameObject obj = Spawn( PoolName, prefab, position, rotation );
		return obj;
	}
	
	/// <summary> Despawn a VFX. </summary>
	/// <param name="obj">VFX to despawn.</param>
	public static void Despawn( UnityEngine.GameObject obj )
	{
		Despawn( PoolName, obj );
	}
	
	/// <summary> Despawn all currently active VFX. </summary>
	public static void DespawnAllActive()
	{
		// Does nothing when the pool was never created.
		SpawnPool pool = GetPool( PoolName );
		if ( pool != null )
		{
			pool.DespawnAllActive();
		}
	}
	
	/// <summary> Determine if a VFX is spawned. </summary>
	/// <param name="obj">VFX to test.</param>
	public static bool IsSpawned( UnityEngine.GameObject obj )
	{
		SpawnPool pool = GetPool( PoolName );
		// Returns false for a null object or before the pool exists, instead of throwing.
		return ( obj != null ) && ( pool != null ) && pool.IsSpawned( obj.transform );
	}
	
	/// <summary> Destroys the spawn pools. </summary>
	public static void DestroySpawnPools()
	{
		SpawnPool pool = GetPool( PoolName );
		if ( pool != null )
		{
			// Everything is despawned before the pool object goes. Unity defers Destroy until the
			// end of the current frame.
			pool.DespawnAll();
			UnityEngine.Object.Destroy( pool.gameObject );
		}
	}
}
