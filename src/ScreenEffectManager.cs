using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the post effect camera and draws the screen effects (bloom, CRT...) over its image in
/// their Order, then the camera transition the CameraManager gives it.
/// ScreenEffects are prefabs: each is instantiated under this object when the manager is enabled
/// (or added through AddScreenEffect) and the instance does the drawing.
/// </summary>
[AddComponentMenu("Welvidex/Rendering/Screen Effect Manager")]
public class ScreenEffectManager : MonoBehaviour
{
	public ScreenEffect[] ScreenEffects = new ScreenEffect[0];

	private List<ScreenEffect> mEffects = new List<ScreenEffect>();
	private List<ScreenEffect> mEffectPrefabs = new List<ScreenEffect>();
	private CameraTransition mTransition;
	private RenderTexture mScreenCopy;

	/// <summary>
	/// Instantiates the prefabs of ScreenEffects not instantiated yet, so an array changed while
	/// the camera was off takes effect when it comes back on.
	/// </summary>
	public void OnEnable()
	{
		if (ScreenEffects == null)
		{
			return;
		}

		foreach (ScreenEffect prefab in ScreenEffects)
		{
			if (prefab != null && !mEffectPrefabs.Contains(prefab))
			{
				CreateEffect(prefab);
			}
		}
	}

	/// <summary>
	/// Adds an effect made from the prefab. False when the prefab is missing, already added, or its
	/// effect cannot be created on this platform.
	/// </summary>
	public bool AddScreenEffect(ScreenEffect prefab)
	{
		if (prefab == null || mEffectPrefabs.Contains(prefab))
		{
			return false;
		}

		if (!CreateEffect(prefab))
		{
			return false;
		}

		List<ScreenEffect> effects = new List<ScreenEffect>(ScreenEffects ?? new ScreenEffect[0]);
		effects.Add(prefab);
		ScreenEffects = effects.ToArray();
		return true;
	}

	/// <summary>
	/// The transition drawn over the image; null ends it. A new transition takes its copy of the
	/// screen (the image it moves away from) on the next frame drawn.
	/// </summary>
	public void SetTransition(CameraTransition transition)
	{
		if (transition != mTransition && mScreenCopy != null)
		{
			RenderTexture.ReleaseTemporary(mScreenCopy);
			mScreenCopy = null;
		}
		mTransition = transition;
	}

	public void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		Camera postCamera = GetComponent<Camera>();
		RenderTexture current = source;
		List<RenderTexture> temporaries = new List<RenderTexture>();

		foreach (ScreenEffect effect in mEffects)
		{
			if (effect == null || !effect.enabled || !effect.gameObject.activeInHierarchy)
			{
				continue;
			}

			RenderTexture target = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default);
			temporaries.Add(target);

			effect.PreRender(postCamera, current);
			if (!effect.ReplacesDestination())
			{
				// The effect draws over the image, so the image goes first.
				Graphics.Blit(current, target);
			}
			effect.Draw(postCamera, current, target);
			effect.PostRender(postCamera);
			current = target;
		}

		Graphics.Blit(current, destination);

		if (mTransition != null)
		{
			if (mScreenCopy == null)
			{
				mScreenCopy = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.Default);
				Graphics.Blit(current, mScreenCopy);
			}
			mTransition.PreRender(postCamera, mScreenCopy);
			mTransition.DrawTransition(mScreenCopy, destination);
			mTransition.PostRender(postCamera);
		}

		foreach (RenderTexture temporary in temporaries)
		{
			RenderTexture.ReleaseTemporary(temporary);
		}
	}

	public void OnDestroy()
	{
		foreach (ScreenEffect effect in mEffects)
		{
			if (effect != null)
			{
				effect.Destroy();
			}
		}
		mEffects.Clear();
		mEffectPrefabs.Clear();

		if (mScreenCopy != null)
		{
			RenderTexture.ReleaseTemporary(mScreenCopy);
			mScreenCopy = null;
		}
	}

	private bool CreateEffect(ScreenEffect prefab)
	{
		GameObject instance = (GameObject)Instantiate(prefab.gameObject);
		instance.transform.parent = transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;

		ScreenEffect effect = instance.GetComponent<ScreenEffect>();
		if (effect == null || !effect.Create())
		{
			Debug.LogWarning("ScreenEffectManager: cannot create screen effect " + prefab.name);
			Destroy(instance);
			return false;
		}

		mEffectPrefabs.Add(prefab);
		mEffects.Add(effect);
		// Lower Order draws first.
		mEffects.Sort();
		return true;
	}
}
