// Stand-in for NGUI's UIAtlas: the list of named sprites (with their pixel sizes) packed in one texture.
using System;
using System.Collections.Generic;

public class UIAtlas : UnityEngine.MonoBehaviour
{
	// One sprite of the atlas: its name and size in pixels.
	[Serializable]
	public class Sprite
	{
		public string name = string.Empty;
		public float width;
		public float height;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	public bool HasSprite(string spriteName)
	{
		return FindSprite(spriteName) != null;
	}

	internal Sprite FindSprite(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName))
		{
			return null;
		}
		foreach (Sprite sprite in spriteList)
		{
			if (sprite != null && sprite.name == spriteName)
			{
				return sprite;
			}
		}
		return null;
	}
}
