// Stand-in for Unity's immediate-mode GUI (UnityEngine): nothing is drawn; each frame's controls are recorded
// (read through Engine.GuiDrawn) and a button answers true when the host clicked it (Engine.ClickGui).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class GUI
	{
		// The controls of the current frame, as "Kind (x, y, width, height) content" ("Kind content" for GUILayout).
		internal static readonly List<string> drawn = new List<string>();
		// Clicks asked for by the host, for the next frame; then the clicks of this frame, each used once.
		internal static readonly List<string> pendingClicks = new List<string>();
		private static readonly List<string> sClicks = new List<string>();

		private static string sNextControlName;
		private static string sFocusedControl = string.Empty;
		private static GUISkin sSkin;
		private static Matrix4x4 sMatrix = Matrix4x4.identity;

		// While false, controls are shown disabled and ignore clicks.
		public static bool enabled { get; set; } = true;

		public static Matrix4x4 matrix
		{
			get { return sMatrix; }
			set { sMatrix = value; }
		}

		public static GUISkin skin
		{
			get
			{
				if (sSkin == null)
				{
					sSkin = ScriptableObject.CreateInstance<GUISkin>();
				}
				return sSkin;
			}
		}

		// Names the next control, so that FocusControl and Engine.ClickGui can find it by that name.
		public static void SetNextControlName(string name)
		{
			sNextControlName = name;
		}

		public static void FocusControl(string name)
		{
			sFocusedControl = name ?? string.Empty;
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", position, text);
		}

		public static void Box(Rect position, Texture image, GUIStyle style)
		{
			Record("Box", position, "texture " + (image != null ? image.name : "null"));
		}

		public static void Label(Rect position, string text)
		{
			Record("Label", position, text);
		}

		public static bool Button(Rect position, string text)
		{
			string name = Record("Button", position, text);
			return Clicked(name, text);
		}

		// The value is kept (the host does not drag scrollbars).
		public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue)
		{
			Record("HorizontalScrollbar", position, Number(value));
			return value;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			sNextControlName = null;
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		// Called by Engine.Frame before the OnGUI pass: starts a new record, takes the host's clicks for this frame,
		// resets the GUI state as Unity does for each OnGUI, and lists the GUIText objects on show.
		internal static void BeginFrame()
		{
			drawn.Clear();
			sClicks.Clear();
			sClicks.AddRange(pendingClicks);
			pendingClicks.Clear();
			sNextControlName = null;
			enabled = true;
			sMatrix = Matrix4x4.identity;
			GUIText.all.RemoveAll(guiText => guiText == null);
			foreach (GUIText guiText in GUIText.all)
			{
				if (guiText.enabled && !guiText.gameObject.isAsset && guiText.gameObject.activeInHierarchy)
				{
					drawn.Add("GUIText " + guiText.text);
				}
			}
		}

		internal static void Reset()
		{
			drawn.Clear();
			pendingClicks.Clear();
			sClicks.Clear();
			sNextControlName = null;
			sFocusedControl = string.Empty;
			sSkin = null;
			sMatrix = Matrix4x4.identity;
			enabled = true;
		}

		// Records a control (position null for GUILayout) and returns its name (the pending control name, if any).
		internal static string Record(string kind, Rect? position, string content)
		{
			string name = sNextControlName;
			sNextControlName = null;
			string entry = kind;
			if (position.HasValue)
			{
				Rect r = position.Value;
				entry += " (" + Number(r.x) + ", " + Number(r.y) + ", " + Number(r.width) + ", " + Number(r.height) + ")";
			}
			if (!string.IsNullOrEmpty(content))
			{
				entry += " " + content;
			}
			if (!enabled)
			{
				entry += " (disabled)";
			}
			drawn.Add(entry);
			return name;
		}

		// True when the host clicked this control (by its name or its text) for this frame and it is enabled.
		internal static bool Clicked(string name, string text)
		{
			if (!enabled)
			{
				return false;
			}
			return (name != null && sClicks.Remove(name)) || (text != null && sClicks.Remove(text));
		}

		internal static string Number(float value)
		{
			return value.ToString("0.###", CultureInfo.InvariantCulture);
		}
	}
}
