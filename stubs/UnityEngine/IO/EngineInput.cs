// Stand-in engine entry (no Unity counterpart): feeding input to Input (the next Engine.Frame() reads it); reset of the I/O parts.
namespace UnityEngine
{
	public static partial class Engine
	{
		// Holds or releases a key (mouse buttons are KeyCode.Mouse0...Mouse6).
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				Input.fedKeys.Add(key);
			}
			else
			{
				Input.fedKeys.Remove(key);
			}
		}

		// Holds or releases a virtual button by name ("Fire1", "Jump", or any name the game asks for).
		public static void SetButton(string name, bool down)
		{
			if (down)
			{
				Input.fedButtons.Add(name);
			}
			else
			{
				Input.fedButtons.Remove(name);
			}
		}

		// Sets an axis value; when not 0 it wins over the axis keys.
		public static void SetAxis(string name, float value)
		{
			Input.fedAxes[name] = value;
		}

		public static void SetMouseButton(int button, bool down)
		{
			SetKey(KeyCode.Mouse0 + button, down);
		}

		// Replaces the touches on the screen; each is reported as given, phase included, until the next call.
		public static void SetTouches(params Touch[] touches)
		{
			Input.fedTouches = (Touch[])touches.Clone();
		}

		// Engine.Reset: input released, screen size back to default, loaded assets forgotten, PlayerPrefs read again from disk.
		static partial void ResetInput()
		{
			Input.Reset();
			Screen.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
		}
	}
}
