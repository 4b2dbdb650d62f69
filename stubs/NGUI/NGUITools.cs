// Stand-in for NGUI's NGUITools: helpers for finding components above an object, adding UI children and colour codes.
using System.Text;
using UnityEngine;

public static class NGUITools
{
	// The first T on the object or, failing that, on the nearest parent that has one.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	// A copy of prefab placed under parent at its origin (no rotation, unit scale) on parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// The colour as the six hexadecimal digits of a label colour code, e.g. "FF8000" (alpha left out).
	public static string EncodeColor(Color c)
	{
		return ToHex(c.r) + ToHex(c.g) + ToHex(c.b);
	}

	static string ToHex(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
	}

	// The text without its colour codes ([RRGGBB] and [-]).
	internal static string StripColorCodes(string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0)
		{
			return text ?? string.Empty;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
				{
					i += 3;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text, i + 1, 6))
				{
					i += 8;
					continue;
				}
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	static bool IsHex(string text, int start, int count)
	{
		for (int i = start; i < start + count; i++)
		{
			if (!System.Uri.IsHexDigit(text[i]))
			{
				return false;
			}
		}
		return true;
	}

	// The camera that draws the layer, preferring one with a UICamera.
	internal static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		Camera found = null;
		foreach (Camera cam in Camera.allCameras)
		{
			if ((cam.cullingMask & mask) == 0)
			{
				continue;
			}
			if (cam.GetComponent<UICamera>() != null)
			{
				return cam;
			}
			if (found == null)
			{
				found = cam;
			}
		}
		return found;
	}
}
