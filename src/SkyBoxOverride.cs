/*
 * Swaps an assigned skybox material into the scene's render settings on Awake.
 */
using UnityEngine;

public class SkyBoxOverride : MonoBehaviour
{
	public Material SkyBoxMaterial;
	
	public void Awake()
	{
		if(SkyBoxMaterial != null)
		{
			RenderSettings.skybox = SkyBoxMaterial;
		}
	}
}
