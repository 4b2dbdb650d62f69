using UnityEngine;

/// <summary>
/// Layer masks from layer names.
/// </summary>
public static class DMLayerMask
{
	/// <summary>
	/// The mask holding only the named layer; an unknown name gives an empty mask.
	/// </summary>
	public static LayerMask LayerToMask(string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		LayerMask mask = layer < 0 ? 0 : 1 << layer;
		return mask;
	}

	/// <summary>
	/// The mask holding every layer except the named one.
	/// </summary>
	public static LayerMask LayerToInverseMask(string layerName)
	{
		LayerMask mask = ~(int)LayerToMask(layerName);
		return mask;
	}
}
