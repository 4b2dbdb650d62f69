/*
 * Defines a screen transition that is created, given a completion fraction each frame until it
 * reports done, and drawn from a copy of the old image. The cross-fade draws that copy with alpha
 * falling from 1 to 0.
 */
using UnityEngine;


public abstract class CameraTransition : MonoBehaviour
{
	public float PercentComplete { get; protected set; }

	public abstract bool Create();
	/// <summary>
	/// Removes only this component, not its GameObject.
	/// </summary>
	public virtual void Destroy()						{ Destroy(this); }
	public abstract bool UpdateCompletion(float percentComplete);

	public virtual void PreRender(Camera postCamera, RenderTexture screenCopy) { /* Empty */ }
	public abstract void DrawTransition(RenderTexture imageCopy, RenderTexture destination);
	public virtual void PostRender(Camera postCamera) { /* Empty */ }
}


public class CameraTransitionCrossFade : CameraTransition
{
	private Material blitMaterial;

	public override bool Create()
	{
		this.blitMaterial	= DMShaderUtil.CreateShaderMaterial("Hidden/Blit");

		return (this.blitMaterial != null);
	}

	public override bool UpdateCompletion(float percentComplete)
	{
		this.PercentComplete = percentComplete;

		// Returns true while the transition is still running; a fraction of 1.0 or more ends it.
		return this.PercentComplete < 1.0f;
	}

	public override void DrawTransition(RenderTexture imageCopy, RenderTexture destination)
	{
		RenderTexture.active	= destination;

		this.blitMaterial.SetTexture("_MainTex",	imageCopy);
		// Alpha is 1 - PercentComplete, so at 0.25 complete the old image is drawn at 0.75.
		this.blitMaterial.SetVector("_Color",		new Vector4(1.0f, 1.0f, 1.0f, 1.0f - PercentComplete));

		Graphics.Blit(imageCopy, destination, this.blitMaterial);
	}
}
