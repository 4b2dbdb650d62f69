/*
 * Static wrappers around Unity's immediate-mode GUI that take rectangles in a fixed 480x320 base
 * space and scale them to the screen by a whole-number ratio, centred by an offset. Init must run
 * before drawing; until then CoordRatio is 0 and every rect maps to zero size. Each wrapper picks
 * a font for the current ratio, converts its rect with BaseToNative and then calls the matching
 * GUI method.
 */
using UnityEngine;

public class DMGui
{
	public static Font SmallFont;

	private static bool mInit;

	public DMGui()
	{
	}

	public static Font DefaultFont = null;

	public static Rect CoordBase
	{
		get;
		private set;
	}

	public static int CoordRatio
	{
		get;
		private set;
	}

	public static Vector2 CoordOffset
	{
		get;
		private set;
	}

	public static void Init()
	{
		// Only the first call computes the mapping; later calls keep the old values even if the
		// screen size has changed.
		if (DMGui.mInit)
		{
			return;
		}
		DMGui.mInit = true;
		DMGui.CoordBase = new Rect(0f, 0f, 480f, 320f);
		Resolution currentResolution = Screen.currentResolution;
		currentResolution.width = Screen.width;
		currentResolution.height = Screen.height;
		int ratio = 1;
		Rect coordBase = DMGui.CoordBase;
		// The ratio grows while the next multiple of 480x320 still fits both screen dimensions. On
		// 1920x1080, 2x (960x640) and 3x (1440x960) fit, but 4x (1920x1280) is too tall, so the
		// ratio is 3.
		for (;;)
		{
			Rect nextCoordBase = new Rect(0f, 0f, DMGui.CoordBase.width * (float)(ratio + 1), DMGui.CoordBase.height * (float)(ratio + 1));
			if (nextCoordBase.width > (float)currentResolution.width || nextCoordBase.height > (float)currentResolution.height)
			{
				break;
			}
			ratio++;
			coordBase = nextCoordBase;
		}
		DMGui.CoordRatio = ratio;
		// Centres the scaled base area; in the 1920x1080 case the offset is ((1920 - 1440) / 2,
		// (1080 - 960) / 2) = (240, 60).
		DMGui.CoordOffset = new Vector2(((float)currentResolution.width - coordBase.width) / 2f, ((float)currentResolution.height - coordBase.height) / 2f);
		// A screen smaller than 480x320 leaves the ratio at 1 with a negative offset, so the base
		// area overhangs the screen; this case is only logged.
		if (DMGui.CoordOffset.x < 0f || DMGui.CoordOffset.y < 0f)
		{
			Debug.LogError("Screen resolution: " + currentResolution + " is too small for CoordBase: " + coordBase);
		}
	}

	public static Rect BaseToNative(Rect src)
	{
		Rect result = new Rect(src.x * (float)DMGui.CoordRatio, src.y * (float)DMGui.CoordRatio, src.width * (float)DMGui.CoordRatio, src.height * (float)DMGui.CoordRatio);
		result.x += DMGui.CoordOffset.x;
		result.y += DMGui.CoordOffset.y;
		return result;
	}

	public static void Box(Rect position, string text)
	{
		DMGui.SetFont();
		GUI.Box(DMGui.BaseToNative(position), text);
	}

	public static void Label(Rect position, string text)
	{
		DMGui.SetFont();
		GUI.Label(DMGui.BaseToNative(position), text);
	}

	public static bool Button(Rect position, string text)
	{
		DMGui.SetFont();
		return GUI.Button(DMGui.BaseToNative(position), text);
	}

	public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
	{
		DMGui.SetFont();
		return GUI.HorizontalScrollbar(DMGui.BaseToNative(position), value, size, leftValue, rightValue);
	}

	public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
	{
		DMGui.SetFont();
		// Only the two rects are converted; scrollPosition is passed and returned in native
		// pixels.
		return GUI.BeginScrollView(DMGui.BaseToNative(position), scrollPosition, DMGui.BaseToNative(viewRect));
	}

	public static void EndScrollView()
	{
		DMGui.SetFont();
		GUI.EndScrollView();
	}

	private static void SetFont()
	{
		// The small font is used only at the unscaled 1x ratio. Otherwise DefaultFont applies when
		// it is set, and if neither applies the skin keeps its current font.
		if (DMGui.CoordRatio == 1 && DMGui.SmallFont != null)
		{
			GUI.skin.font = DMGui.SmallFont;
		}
		else if (DMGui.DefaultFont != null)
		{
			GUI.skin.font = DMGui.DefaultFont;
		}
	}
}
