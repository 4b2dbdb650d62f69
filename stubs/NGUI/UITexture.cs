// Stand-in for NGUI's UITexture: a widget showing a whole texture through its material.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Material mMaterial;
	[SerializeField] Texture mTexture;

	public Material material
	{
		get { return mMaterial; }
		set
		{
			mMaterial = value;
			MarkChanged();
		}
	}

	public Texture mainTexture
	{
		get { return mTexture; }
		set
		{
			mTexture = value;
			if (mMaterial != null)
			{
				mMaterial.mainTexture = value;
			}
			MarkChanged();
		}
	}
}
