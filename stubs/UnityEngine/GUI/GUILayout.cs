// Stand-in for Unity's GUILayout (UnityEngine): automatic-layout IMGUI controls; recorded like GUI's, without positions.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption("Width", width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption("Height", height);
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
			GUI.Record("Label", null, text);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			string name = GUI.Record("Button", null, text);
			return GUI.Clicked(name, text);
		}

		// A click flips the value.
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			string name = GUI.Record("Toggle", null, text + (value ? " (on)" : " (off)"));
			return GUI.Clicked(name, text) ? !value : value;
		}

		// The value is kept (the host does not drag sliders).
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			GUI.Record("HorizontalSlider", null, GUI.Number(value));
			return value;
		}

		public static void FlexibleSpace()
		{
		}

		/// <summary>
		/// BeginArea, the Horizontal and Vertical groups and FlexibleSpace lay nothing out in this
		/// stub, and options are ignored, while in Unity they place and size the controls.
		/// </summary>
		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			GUI.SetNextControlName(null);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}
	}
}
