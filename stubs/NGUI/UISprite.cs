// Stand-in for NGUI's UISprite: a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = string.Empty;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				MarkChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			string newName = value ?? string.Empty;
			if (mSpriteName != newName)
			{
				mSpriteName = newName;
				MarkChanged();
			}
		}
	}

	// Scales the transform to the sprite's size in pixels (x and y; z is kept) when the atlas knows the sprite.
	public void MakePixelPerfect()
	{
		UIAtlas.Sprite sprite = (mAtlas != null) ? mAtlas.FindSprite(mSpriteName) : null;
		if (sprite == null)
		{
			return;
		}
		Vector3 scale = transform.localScale;
		scale.x = sprite.width;
		scale.y = sprite.height;
		transform.localScale = scale;
		MarkChanged();
	}
}
