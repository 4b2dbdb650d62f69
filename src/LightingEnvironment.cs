using System;
using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Awake, OnEnable and OnDisable also run in the editor. Edits to the
/// inherited values therefore reach child renderers without entering play mode.
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("Welvidex/Rendering/Lighting Environment")]
public class LightingEnvironment : MaterialSnapshot
{
	private MaterialPropertyBlock m_OverridePropertyBlock = null;
	
	void Awake()
	{
		m_OverridePropertyBlock = new MaterialPropertyBlock();
	}
	
	void OnEnable()
	{
		UpdatePropertyBlock();
	}
	
	void OnDisable()
	{
		// The block is set to null before applyToChildren runs, so every child renderer receives
		// null and its override is cleared.
		m_OverridePropertyBlock = null;
		applyToChildren();
	}
	
	/// <summary>
	/// Determines whether or not the given child should be excluded in setting the property block.
	/// </summary>
	/// <returns>
	/// Always returns false.
	/// </returns>
	public bool IsChildExcluded(GameObject child)
	{
		return false;
	}
	
	/// <summary>
	/// Force an reset/update of all material properties.
	/// </summary>
	public void UpdatePropertyBlock()
	{
		updatePropertyBlockInternal();
	}
	
	private void updatePropertyBlockInternal()
	{
		if(m_OverridePropertyBlock == null) m_OverridePropertyBlock = new MaterialPropertyBlock();
		// Clear drops the values added by the previous call before the current fields are added
		// again.
		m_OverridePropertyBlock.Clear();
		UpdatePropertyBlock(m_OverridePropertyBlock);
		applyToChildren();
	}
	
	private void applyToChildren()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
		
		foreach(Renderer render in renderers)
		{
			if(render != null)
			{
				render.SetPropertyBlock(m_OverridePropertyBlock);
			}
		}
	}
}
