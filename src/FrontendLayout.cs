using UnityEngine;

/// <summary>
/// The frontend's look in one place: the colour palette the menus take their colours from, and
/// the screen scale the player chose, applied to the UI root.
/// </summary>
public class FrontendLayout : SingletonMonoBehaviour<FrontendLayout>
{
	/// <summary>
	/// Palette entries; the colours array is indexed by these values.
	/// </summary>
	public enum LayoutColor
	{
		Base1,
		Base2,
		Base3,
		Base4,
		Base5,
		Primary1,
		Primary2,
		Primary3,
		Primary4,
		Secondary1,
		Secondary2,
		East,
		West,
		Money,
		MoneyPurchase,
		Score,
		View1Accent,
		View4ColorEast,
		View4ColorWest,
		HighlightBase,
		DimmerHighlight,
		WHITE,
		GREY,
	}

	/// <summary>
	/// One colour per LayoutColor, in the enum's order. A palette left short falls back to the
	/// default palette for the missing entries.
	/// </summary>
	public Color[] colors = DefaultColors();

	private UIRoot mRoot;
	private int mRootHeight;

	private static Color[] DefaultColors()
	{
		return new Color[]
		{
			new Color(0.08f, 0.09f, 0.10f, 1f),	// Base1
			new Color(0.20f, 0.22f, 0.24f, 1f),	// Base2
			new Color(0.55f, 0.58f, 0.60f, 1f),	// Base3
			new Color(0.75f, 0.77f, 0.78f, 1f),	// Base4
			new Color(0.40f, 0.40f, 0.40f, 1f),	// Base5
			new Color(0.91f, 0.30f, 0.12f, 1f),	// Primary1
			new Color(1.00f, 0.45f, 0.20f, 1f),	// Primary2
			new Color(0.96f, 0.93f, 0.86f, 1f),	// Primary3
			new Color(0.70f, 0.20f, 0.08f, 1f),	// Primary4
			new Color(0.25f, 0.70f, 0.85f, 1f),	// Secondary1
			new Color(0.15f, 0.45f, 0.60f, 1f),	// Secondary2
			new Color(0.85f, 0.15f, 0.15f, 1f),	// East
			new Color(0.20f, 0.45f, 0.90f, 1f),	// West
			new Color(0.45f, 0.85f, 0.30f, 1f),	// Money
			new Color(0.95f, 0.80f, 0.20f, 1f),	// MoneyPurchase
			new Color(1.00f, 0.85f, 0.35f, 1f),	// Score
			new Color(0.91f, 0.30f, 0.12f, 1f),	// View1Accent
			new Color(0.85f, 0.15f, 0.15f, 0.5f),	// View4ColorEast
			new Color(0.20f, 0.45f, 0.90f, 0.5f),	// View4ColorWest
			new Color(1.00f, 1.00f, 1.00f, 0.25f),	// HighlightBase
			new Color(1.00f, 1.00f, 1.00f, 0.10f),	// DimmerHighlight
			Color.white,							// WHITE
			Color.grey,								// GREY
		};
	}

	public Color GetColor(LayoutColor color)
	{
		int index = (int)color;
		if (colors != null && index < colors.Length)
		{
			return colors[index];
		}
		return DefaultColors()[index];
	}

	/// <summary>
	/// The root whose size the screen scale changes. The height the root was set up with is kept,
	/// so the scale always applies to the designed size and never to an already scaled one.
	/// </summary>
	public void SetRoot(UIRoot root)
	{
		if (root != mRoot)
		{
			mRoot = root;
			mRootHeight = root != null ? root.manualHeight : 0;
		}
		UpdateScreenScale();
	}

	/// <summary>
	/// A larger screen scale makes the UI bigger: the root then spans fewer virtual pixels, e.g. a
	/// root of 720 at scale 1.2 spans 600.
	/// </summary>
	public void UpdateScreenScale()
	{
		if (mRoot == null)
		{
			return;
		}

		float scale = SettingsStateModel.DEFAULT_SCREEN_SCALE;
		// The settings model lives on the game state object; found by type so the layout does not
		// need the game state manager itself.
		SettingsStateModel settings = (SettingsStateModel)FindObjectOfType(typeof(SettingsStateModel));
		if (settings != null)
		{
			scale = settings.ScreenScale;
		}

		int height = mRootHeight > 0 ? mRootHeight : Screen.height;
		mRoot.manualHeight = Mathf.RoundToInt(height / scale);
	}

	/// <summary>
	/// Reapplies the palette to every layout text and the screen scale to the root.
	/// </summary>
	public void ForceUpdateAll()
	{
		foreach (FrontendLayoutText text in FindObjectsOfType(typeof(FrontendLayoutText)))
		{
			text.UpdateLayout();
		}
		UpdateScreenScale();
	}
}
