// Stand-in for Unity's legacy GUIText (UnityEngine): screen text; while shown, each frame's Engine.GuiDrawn lists it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUIText : GUIElement
	{
		// Every GUIText made (pruned once destroyed), for GUI.BeginFrame.
		internal static readonly List<GUIText> all = new List<GUIText>();

		public GUIText()
		{
			all.Add(this);
		}

		public string text { get; set; } = string.Empty;
	}
}
