// Stand-in for Unity's Input (UnityEngine): keys, virtual buttons, axes, mouse and touches, fed through Engine.Set*.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Fed state: what Engine.Set* last said. It is read only by BeginFrame.
		internal static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
		internal static readonly HashSet<string> fedButtons = new HashSet<string>();
		internal static readonly Dictionary<string, float> fedAxes = new Dictionary<string, float>();
		internal static Vector3 fedMousePosition;
		internal static Touch[] fedTouches = new Touch[0];

		// This frame's state, taken from the fed state at the start of the frame, and the last frame's.
		private static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
		private static HashSet<string> buttons = new HashSet<string>();
		private static HashSet<string> lastButtons = new HashSet<string>();
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static Vector3 mouse;
		private static Touch[] frameTouches = new Touch[0];

		// Unity's default input settings: each virtual button and the keys that press it.
		private static readonly Dictionary<string, KeyCode[]> defaultButtons = new Dictionary<string, KeyCode[]>
		{
			{ "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
			{ "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
			{ "Fire3", new[] { KeyCode.LeftCommand, KeyCode.Mouse2 } },
			{ "Jump", new[] { KeyCode.Space } },
		};

		// Default axes: negative keys and positive keys.
		private static readonly Dictionary<string, KeyCode[][]> defaultAxes = new Dictionary<string, KeyCode[][]>
		{
			{ "Horizontal", new[] { new[] { KeyCode.A, KeyCode.LeftArrow }, new[] { KeyCode.D, KeyCode.RightArrow } } },
			{ "Vertical", new[] { new[] { KeyCode.S, KeyCode.DownArrow }, new[] { KeyCode.W, KeyCode.UpArrow } } },
		};

		private static Dictionary<string, KeyCode> keyNames;

		public static bool GetKey(KeyCode key)
		{
			return keys.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keys.Contains(key) && !lastKeys.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !keys.Contains(key) && lastKeys.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return GetKey(KeyFromName(name));
		}

		public static bool GetKeyDown(string name)
		{
			return GetKeyDown(KeyFromName(name));
		}

		public static bool GetKeyUp(string name)
		{
			return GetKeyUp(KeyFromName(name));
		}

		/// <summary>
		/// This stub accepts any name, and a name that is neither fed nor in defaultButtons reads
		/// false; Unity throws an ArgumentException for a button that is not set up in the input
		/// settings.
		/// </summary>
		public static bool GetButton(string buttonName)
		{
			return buttons.Contains(buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return buttons.Contains(buttonName) && !lastButtons.Contains(buttonName);
		}

		// The fed value when it is not 0, otherwise -1/0/+1 from the axis keys (no smoothing).
		// No smoothing here, so the raw value is the same as GetAxis.
		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			if (axes.TryGetValue(axisName, out value) && value != 0f)
			{
				return value;
			}
			KeyCode[][] axisKeys;
			if (!defaultAxes.TryGetValue(axisName, out axisKeys))
			{
				// An axis that is neither fed nor in defaultAxes reads 0 in this stub, while Unity
				// throws an ArgumentException for an axis that is not set up; Unity's default axes
				// such as "Mouse X" exist here only when fed.
				return 0f;
			}
			float result = 0f;
			if (AnyHeld(axisKeys[0]))
			{
				result -= 1f;
			}
			if (AnyHeld(axisKeys[1]))
			{
				result += 1f;
			}
			return result;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static int touchCount
		{
			get { return frameTouches.Length; }
		}

		public static Touch GetTouch(int index)
		{
			return frameTouches[index];
		}

		// Called by Engine.Frame at the start of each frame: the fed state becomes this frame's state,
		// so a key fed before frame N reads GetKeyDown during frame N only.
		internal static void BeginFrame()
		{
			HashSet<KeyCode> oldKeys = lastKeys;
			lastKeys = keys;
			keys = oldKeys;
			keys.Clear();
			keys.UnionWith(fedKeys);

			HashSet<string> oldButtons = lastButtons;
			lastButtons = buttons;
			buttons = oldButtons;
			buttons.Clear();
			buttons.UnionWith(fedButtons);
			foreach (KeyValuePair<string, KeyCode[]> pair in defaultButtons)
			{
				if (AnyHeld(pair.Value))
				{
					buttons.Add(pair.Key);
				}
			}

			axes.Clear();
			foreach (KeyValuePair<string, float> pair in fedAxes)
			{
				axes[pair.Key] = pair.Value;
			}
			mouse = fedMousePosition;
			frameTouches = fedTouches;
		}

		// Called by Engine.Reset: nothing fed, nothing held.
		internal static void Reset()
		{
			fedKeys.Clear();
			fedButtons.Clear();
			fedAxes.Clear();
			fedMousePosition = Vector3.zero;
			fedTouches = new Touch[0];
			keys.Clear();
			lastKeys.Clear();
			buttons.Clear();
			lastButtons.Clear();
			axes.Clear();
			mouse = Vector3.zero;
			frameTouches = fedTouches;
		}

		private static bool AnyHeld(KeyCode[] codes)
		{
			foreach (KeyCode code in codes)
			{
				if (keys.Contains(code))
				{
					return true;
				}
			}
			return false;
		}

		// Unity's key names ("a", "1", "up", "left ctrl", "[+]", "mouse 0", "f1", "escape"...).
		private static KeyCode KeyFromName(string name)
		{
			if (keyNames == null)
			{
				keyNames = MakeKeyNames();
			}
			KeyCode key;
			if (!keyNames.TryGetValue(name, out key))
			{
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			}
			return key;
		}

		private static Dictionary<string, KeyCode> MakeKeyNames()
		{
			Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>();
			for (int i = 0; i < 26; i++)
			{
				names[((char)('a' + i)).ToString()] = KeyCode.A + i;
			}
			for (int i = 0; i < 10; i++)
			{
				names[i.ToString()] = KeyCode.Alpha0 + i;
				names["[" + i + "]"] = KeyCode.Keypad0 + i;
			}
			for (int i = 0; i < 15; i++)
			{
				names["f" + (i + 1)] = KeyCode.F1 + i;
			}
			for (int i = 0; i < 7; i++)
			{
				names["mouse " + i] = KeyCode.Mouse0 + i;
			}
			names["up"] = KeyCode.UpArrow;
			names["down"] = KeyCode.DownArrow;
			names["left"] = KeyCode.LeftArrow;
			names["right"] = KeyCode.RightArrow;
			names["[.]"] = KeyCode.KeypadPeriod;
			names["[/]"] = KeyCode.KeypadDivide;
			names["[*]"] = KeyCode.KeypadMultiply;
			names["[-]"] = KeyCode.KeypadMinus;
			names["[+]"] = KeyCode.KeypadPlus;
			names["[equals]"] = KeyCode.KeypadEquals;
			names["enter"] = KeyCode.KeypadEnter;
			names["right shift"] = KeyCode.RightShift;
			names["left shift"] = KeyCode.LeftShift;
			names["right ctrl"] = KeyCode.RightControl;
			names["left ctrl"] = KeyCode.LeftControl;
			names["right alt"] = KeyCode.RightAlt;
			names["left alt"] = KeyCode.LeftAlt;
			names["right cmd"] = KeyCode.RightCommand;
			names["left cmd"] = KeyCode.LeftCommand;
			names["backspace"] = KeyCode.Backspace;
			names["tab"] = KeyCode.Tab;
			names["return"] = KeyCode.Return;
			names["escape"] = KeyCode.Escape;
			names["space"] = KeyCode.Space;
			names["delete"] = KeyCode.Delete;
			names["insert"] = KeyCode.Insert;
			names["home"] = KeyCode.Home;
			names["end"] = KeyCode.End;
			names["page up"] = KeyCode.PageUp;
			names["page down"] = KeyCode.PageDown;
			names["numlock"] = KeyCode.Numlock;
			names["caps lock"] = KeyCode.CapsLock;
			names["scroll lock"] = KeyCode.ScrollLock;
			names["pause"] = KeyCode.Pause;
			names["clear"] = KeyCode.Clear;
			names["!"] = KeyCode.Exclaim;
			names["\""] = KeyCode.DoubleQuote;
			names["#"] = KeyCode.Hash;
			names["$"] = KeyCode.Dollar;
			names["&"] = KeyCode.Ampersand;
			names["'"] = KeyCode.Quote;
			names["("] = KeyCode.LeftParen;
			names[")"] = KeyCode.RightParen;
			names["*"] = KeyCode.Asterisk;
			names["+"] = KeyCode.Plus;
			names[","] = KeyCode.Comma;
			names["-"] = KeyCode.Minus;
			names["."] = KeyCode.Period;
			names["/"] = KeyCode.Slash;
			names[":"] = KeyCode.Colon;
			names[";"] = KeyCode.Semicolon;
			names["<"] = KeyCode.Less;
			names["="] = KeyCode.Equals;
			names[">"] = KeyCode.Greater;
			names["?"] = KeyCode.Question;
			names["@"] = KeyCode.At;
			names["["] = KeyCode.LeftBracket;
			names["\\"] = KeyCode.Backslash;
			names["]"] = KeyCode.RightBracket;
			names["^"] = KeyCode.Caret;
			names["_"] = KeyCode.Underscore;
			names["`"] = KeyCode.BackQuote;
			return names;
		}
	}
}
