/*
 * Holds one set of lighting parameters for ambient light, depth tint and a colour ramp, and writes
 * them to shaders under property names equal to the field names. UpdatePropertyBlock fills a
 * MaterialPropertyBlock for per-renderer overrides. UpdateMaterial sets the same values on a
 * Material directly. CopyPropertiesFrom takes every value from another snapshot. All three methods
 * list the same twenty fields, so a new parameter has to be added to each of them.
 */
using UnityEngine;

/// <summary>
/// Specific material-provided depth tint generator.
/// </summary>
public class MaterialSnapshot : MonoBehaviour
{
	public Color _AmbientColorN = new Color(1, 1, 1);
	
	public Color _AmbientColorF = new Color(1, 1, 1);
	
	public Color _AmbientColorBack = new Color(1, 1, 1);
	
	public float _AmbientZNear = 0;
	
	public float _AmbientZFar = 10;
	
	public float _AmbientCosine = 1;
	
	public float _AmbientIntensity = 1;
	
	/// <summary>
	/// Assigned from a Vector4; the implicit conversion drops w. The default points equally up and
	/// towards negative z, with length about 1 (0.707² + 0.707² ≈ 1.0).
	/// </summary>
	public Vector3 _AmbientDir = new Vector4(0, 0.707f, -0.707f, 0.0f);
	
	public Color _DepthTintFar = new Color(0.90f, 0.90f, 0.90f);
	
	public Color _DepthTintMid = new Color(1.0f, 1.0f, 1.0f);
	
	public Color _DepthTintNear = new Color(1.0f, 1.0f, 1.0f);
	
	public float _DepthTintSmooth = 0.10f;
	
	public float _DepthTintFarZ = 20;
	
	/// <summary>
	/// Near end of the depth tint range, paired with _DepthTintFarZ; the default range runs from -5
	/// to 20.
	/// </summary>
	public float _DepthTintNearZ = -5;
	
	public Color _RampColor0 = Color.white;
	
	public Color _RampColor1 = Color.white;
	
	public Color _RampColor2 = Color.white;
	
	public float _RampIntensity1 = 0.33f;
	
	public float _RampIntensity2 = 0.66f;
	
	public float _RampScaling = 1.0f;
	
	/// <summary>
	/// Updates the property block.
	/// </summary>
	/// <param name='propertyBlock'>
	/// Property block.
	/// </param>
	public void UpdatePropertyBlock(MaterialPropertyBlock propertyBlock)
	{
		// The block is not cleared here; LightingEnvironment clears its block before calling this.
		// Each name string must match the shader's property name exactly.
		propertyBlock.AddColor("_AmbientColorN", _AmbientColorN);
		propertyBlock.AddColor("_AmbientColorF", _AmbientColorF);
		propertyBlock.AddColor("_AmbientColorBack", _AmbientColorBack);
		propertyBlock.AddFloat("_AmbientZNear", _AmbientZNear);
		propertyBlock.AddFloat("_AmbientZFar", _AmbientZFar);
		propertyBlock.AddFloat("_AmbientCosine", _AmbientCosine);
		propertyBlock.AddFloat("_AmbientIntensity", _AmbientIntensity);
		// The Vector3 widens to a Vector4 with w set to 0.
		propertyBlock.AddVector("_AmbientDir", (_AmbientDir));
		
		propertyBlock.AddColor("_DepthTintFar", _DepthTintFar);
		propertyBlock.AddColor("_DepthTintMid", _DepthTintMid);
		propertyBlock.AddColor("_DepthTintNear", _DepthTintNear);
		propertyBlock.AddFloat("_DepthTintSmooth", _DepthTintSmooth);
		propertyBlock.AddFloat("_DepthTintFarZ", _DepthTintFarZ);
		propertyBlock.AddFloat("_DepthTintNearZ", _DepthTintNearZ);
		
		propertyBlock.AddColor("_RampColor0", _RampColor0);
		propertyBlock.AddColor("_RampColor1", _RampColor1);
		propertyBlock.AddColor("_RampColor2", _RampColor2);
		propertyBlock.AddFloat("_RampIntensity1", _RampIntensity1);
		propertyBlock.AddFloat("_RampIntensity2", _RampIntensity2);
		propertyBlock.AddFloat("_RampScaling", _RampScaling);
	}
	
	/// <summary>
	/// Updates the material.
	/// </summary>
	/// <param name='material'>
	/// Material.
	/// </param>
	public void UpdateMaterial(Material material)
	{
		// Changes the Material itself, so every renderer sharing it is affected, unlike the
		// per-renderer property block.
		material.SetColor("_AmbientColorN", _AmbientColorN);
		material.SetColor("_AmbientColorF", _AmbientColorF);
		material.SetColor("_AmbientColorBack", _AmbientColorBack);
		material.SetFloat("_AmbientZNear", _AmbientZNear);
		material.SetFloat("_AmbientZFar", _AmbientZFar);
		material.SetFloat("_AmbientCosine", _AmbientCosine);
		material.SetFloat("_AmbientIntensity", _AmbientIntensity);
		material.SetVector("_AmbientDir", (_AmbientDir));
		
		material.SetColor("_DepthTintFar", _DepthTintFar);
		material.SetColor("_DepthTintMid", _DepthTintMid);
		material.SetColor("_DepthTintNear", _DepthTintNear);
		material.SetFloat("_DepthTintSmooth", _DepthTintSmooth);
		material.SetFloat("_DepthTintFarZ", _DepthTintFarZ);
		material.SetFloat("_DepthTintNearZ", _DepthTintNearZ);
		
		material.SetColor("_RampColor0", _RampColor0);
		material.SetColor("_RampColor1", _RampColor1);
		material.SetColor("_RampColor2", _RampColor2);
		material.SetFloat("_RampIntensity1", _RampIntensity1);
		material.SetFloat("_RampIntensity2", _RampIntensity2);
		material.SetFloat("_RampScaling", _RampScaling);
	}
	
	/// <summary>
	/// Copies all values from another MaterialSnapshot.  Useful for data sharing and blending instances.
	/// </summary>
	/// <param name='other'>
	/// The MaterialSnapshot to copy from.
	/// </param>
	public void CopyPropertiesFrom(MaterialSnapshot other)
	{
		// Every field is a value type, so the two snapshots share nothing afterwards; other must
		// not be null.
		_AmbientColorN = other._AmbientColorN;
		_AmbientColorF = other._AmbientColorF;
		_AmbientColorBack = other._AmbientColorBack;
		_AmbientZNear = other._AmbientZNear;
		_AmbientZFar = other._AmbientZFar;
		_AmbientCosine = other._AmbientCosine;
		_AmbientIntensity = other._AmbientIntensity;
		_AmbientDir = other._AmbientDir;
		
		_DepthTintFar = other._DepthTintFar;
		_DepthTintMid = other._DepthTintMid;
		_DepthTintNear = other._DepthTintNear;
		_DepthTintSmooth = other._DepthTintSmooth;
		_DepthTintFarZ = other._DepthTintFarZ;
		_DepthTintNearZ = other._DepthTintNearZ;
		
		_RampColor0 = other._RampColor0;
		_RampColor1 = other._RampColor1;
		_RampColor2 = other._RampColor2;
		_RampIntensity1 = other._RampIntensity1;
		_RampIntensity2 = other._RampIntensity2;
		_RampScaling = other._RampScaling;
	}
}
