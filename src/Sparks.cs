using UnityEngine;

/// <summary>
/// Sparks from gunfire and bullet impacts: they set off the explosives (SparksIgnite) they land
/// in.
/// </summary>
public static class Sparks
{
	/// <summary>A spark at a world position, made by the owner's gun.</summary>
	public static void Spark(Vector3 position, GameObject owner)
	{
		foreach (SparksIgnite igniter in SparksIgnite.Active)
		{
			if (igniter != null && igniter.enabled && igniter.IsInRange(position))
			{
				igniter.Ignite(owner);
			}
		}
	}
}
