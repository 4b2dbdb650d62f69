// Stand-in engine entry (no Unity counterpart): what the IMGUI drew in the last frame, and clicks on its buttons.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Engine
	{
		// The controls drawn by OnGUI in the last frame, in order, e.g. "Box (50, 430, 200, 100) texture instr",
		// "Label (10, 10, 100, 20) Hello", "Button Play" (GUILayout controls have no position), "Toggle Options (off)",
		// "HorizontalSlider 0.25", "GUIText Pistol"; " (disabled)" ends the entry of a control drawn while GUI.enabled
		// was false. Cleared when the next frame's OnGUI pass starts.
		public static IReadOnlyList<string> GuiDrawn
		{
			get { return GUI.drawn.AsReadOnly(); }
		}

		// Clicks, in the next frame, the first enabled GUI/GUILayout Button or Toggle whose text or control name
		// (GUI.SetNextControlName) is textOrName: that Button returns true, that Toggle flips. One control per call.
		public static void ClickGui(string textOrName)
		{
			GUI.pendingClicks.Add(textOrName);
		}

		// Engine.Reset: the GUI, gizmo, render-setting, shader and render-target statics back to their start.
		static partial void ResetRender()
		{
			GUI.Reset();
			Gizmos.Reset();
			RenderSettings.Reset();
			Shader.Reset();
			RenderTexture.Reset();
		}
	}
}
