/*
 * Tests the input service through the Engine harness. The constructor binds keyboard, mouse and
 * pad maps, boots a scene holding DMInput, InputMap and a TouchInput, and keeps that TouchInput.
 * Each test sets raw keys, axes or touches on Engine, calls Frame to run one engine frame and then
 * the touch processing, and reads virtual buttons and axes through InputMap's static queries.
 */
using UnityEngine;
using Xunit;

// The input service and the virtual-button maps as the boot object holds them (Services, DMInput,
// InputMap with a keyboard, a mouse and a pad map), and TouchInput, fed through the engine's Input.
public class InputTests
{
	readonly TouchInput touch;

	public InputTests()
	{
		Engine.Reset();
		InputMapKeyboard keyboard = ScriptableObject.CreateInstance<InputMapKeyboard>();
		// Keyboard and pad both bind Jump and Horizontal, which lets the axis test compare
		// readings across maps.
		Bind(keyboard, InputVirtualButtons.Jump, (int)KeyCode.Space);
		Bind(keyboard, InputVirtualButtons.Enter, (int)KeyCode.Return);
		Bind(keyboard, InputVirtualButtons.Back, (int)KeyCode.Backspace);
		Bind(keyboard, InputVirtualAxis.Horizontal, (int)InputKeyboardAxis.Cursor_Horizontal);
		InputMapMouse mouse = ScriptableObject.CreateInstance<InputMapMouse>();
		Bind(mouse, InputVirtualButtons.Aim, (int)InputMouseButtons.Right);
		InputMapPS3 pad = ScriptableObject.CreateInstance<InputMapPS3>();
		Bind(pad, InputVirtualButtons.Jump, (int)InputPS3Buttons.Cross);
		Bind(pad, InputVirtualButtons.Fire, (int)InputPS3Buttons.R2);
		Bind(pad, InputVirtualButtons.MoveUp, (int)InputPS3Buttons.LStick_Up);
		Bind(pad, InputVirtualButtons.MoveDown, (int)InputPS3Buttons.LStick_Down);
		Bind(pad, InputVirtualButtons.MoveRight, (int)InputPS3Buttons.LStick_Right);
		Bind(pad, InputVirtualAxis.Horizontal, (int)InputPS3Axis.LStick_Horizontal);
		Bind(pad, InputVirtualAxis.VerticalAim, (int)InputPS3Axis.RStick_Vertical);

		Engine.Scenes.Clear();
		Engine.Scenes.Add("Boot");
		Engine.SceneBuilder = name =>
		{
			new GameObject("Configuration").AddComponent<Configuration>();
			new GameObject("Services").AddComponent<Services>();
			var input = new GameObject("Input");
			input.AddComponent<DMInput>();
			// The maps are given in the order keyboard, mouse, pad.
			input.AddComponent<InputMap>().Maps = new InputMapBase[] { keyboard, mouse, pad };
			new GameObject("Touch").AddComponent<TouchInput>();
		};
		Application.LoadLevel("Boot");
		Engine.Frame();
		touch = (TouchInput)Object.FindObjectOfType(typeof(TouchInput));
	}

	static void Bind(InputMapBase map, InputVirtualButtons button, params int[] realButtons)
	{
		// Writes the codes into the slot indexed by the virtual button, so the enum value has to
		// fall inside the map's ButtonMappings; params allows several codes, though these tests
		// pass one.
		map.ButtonMappings[(int)button].RealButtons = realButtons;
	}

	static void Bind(InputMapBase map, InputVirtualAxis axis, params int[] realAxes)
	{
		map.AxisMappings[(int)axis].RealAxis = realAxes;
	}

	// One frame, then the touch processing the player controller runs in its Update.
	void Frame()
	{
		Engine.Frame();
		// Touch processing runs after the frame, so it reads the touches set for that frame.
		touch.ProcessTouches();
	}

	static Touch Finger0(float x, float y, TouchPhase phase)
	{
		// Only the position and the phase change between calls.
		return new Touch(0, new Vector2(x, y), Vector2.zero, 1f / 30f, 1, phase);
	}

	[Fact]
	public void KeyHeldGoesThroughPressedDownReleasedUp()
	{
		Engine.SetKey(KeyCode.Space, true);
		Frame();
		// A held key reads Pressed on its first frame, Down after that, Released on the first
		// frame after it is let go, and Up afterwards; Interact, bound in no map, reads Up.
		Assert.Equal(InputButtonStates.Pressed, InputMap.GetButtonState(InputVirtualButtons.Jump));
		Assert.True(InputMap.IsAnyButtonPressed());
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Interact));

		Frame();
		Assert.Equal(InputButtonStates.Down, InputMap.GetButtonState(InputVirtualButtons.Jump));

		Engine.SetKey(KeyCode.Space, false);
		Frame();
		Assert.True(InputMap.IsButtonReleased(InputVirtualButtons.Jump));

		Frame();
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Jump));
	}

	[Fact]
	public void MouseButtonPressesItsVirtualButton()
	{
		Engine.SetMouseButton(1, true);
		Frame();
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.Aim));
		// Fire is bound only on the pad, so the mouse leaves it up.
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Fire));
	}

	[Fact]
	public void PadButtonsAndAxesPastHalfPressTheirVirtualButtons()
	{
		Engine.SetKey(KeyCode.JoystickButton0, true);
		Engine.SetAxis("Axis 10", 0.8f);
		Engine.SetAxis("Axis 2", -0.7f);
		Engine.SetAxis("Axis 1", 0.3f);
		Frame();
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.Jump));
		// Jump follows the pad button, and Fire follows an analog reading of 0.8, which is past
		// half; the 0.3 horizontal reading stays under half and leaves MoveRight up.
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.Fire));
		// The stick's vertical axis is turned over: the device's -0.7 is up.
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.MoveUp));
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.MoveDown));
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.MoveRight));
	}

	[Fact]
	public void AxisTakesTheLargestReadingOfAllMaps()
	{
		Engine.SetAxis("Axis 1", 0.5f);
		Engine.SetAxis("Axis 5", 0.4f);
		Frame();
		Assert.Equal(0.5f, InputMap.GetAxis(InputVirtualAxis.Horizontal));
		Assert.Equal(0.5f, InputMap.GetAxisRaw(InputVirtualAxis.Horizontal));
		// The device's 0.4 comes out as -0.4, so VerticalAim is turned over like the stick's
		// vertical axis.
		Assert.Equal(-0.4f, InputMap.GetAxis(InputVirtualAxis.VerticalAim));

		Engine.SetKey(KeyCode.A, true);
		Frame();
		// The keyboard's -1 is larger in size than the pad's 0.5, so GetAxis returns it, while
		// GetAxisByType reads the pad map alone.
		Assert.Equal(-1f, InputMap.GetAxis(InputVirtualAxis.Horizontal));
		Assert.Equal(0.5f, InputMap.GetAxisByType<InputMapPS3>(InputVirtualAxis.Horizontal));
	}

	[Fact]
	public void SimulatedButtonIsPressedUntilTheNextUpdateThenReleasedForOneFrame()
	{
		InputMap.SimulateButton(InputVirtualButtons.Pause);
		// The press shows at once, before any frame has run.
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.Pause));
		// Simulated presses are not part of any map's aggregate state.
		Assert.False(InputMap.IsAnyButtonDown());

		Frame();
		Assert.True(InputMap.IsButtonReleased(InputVirtualButtons.Pause));

		Frame();
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Pause));
	}

	[Fact]
	public void ResetInputAxesReadsNothingUntilTheNextUpdate()
	{
		Engine.SetKey(KeyCode.Space, true);
		Engine.SetAxis("Axis 1", 0.5f);
		Frame();
		InputMap.ResetInputAxes();
		// ResetInputAxes takes effect at once; on the next frame the still-held key reads Down,
		// not Pressed, and the axis is back at 0.5.
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Jump));
		Assert.Equal(0f, InputMap.GetAxis(InputVirtualAxis.Horizontal));

		Frame();
		Assert.True(InputMap.IsButtonDown(InputVirtualButtons.Jump));
		Assert.Equal(0.5f, InputMap.GetAxis(InputVirtualAxis.Horizontal));
	}

	[Fact]
	public void SwappedMenuButtonsReadEnterAsBack()
	{
		Configuration.SetEnabled(Configuration.Features.SwapMenuAdvanceButton, true);
		Engine.SetKey(KeyCode.Return, true);
		Frame();
		// With the feature on, Return, bound to Enter, reports Back pressed and leaves Enter up.
		Assert.True(InputMap.IsButtonPressed(InputVirtualButtons.Back));
		Assert.True(InputMap.IsButtonUp(InputVirtualButtons.Enter));
	}

	[Fact]
	public void SwipeAcrossTheScreenFiresItsDirectionOnce()
	{
		Frame();
		Engine.SetTouches(Finger0(100f, 300f, TouchPhase.Began));
		Frame();
		Assert.True(touch.IsDown(Finger.Index0));
		Assert.False(touch.IsSwipeRight());

		Engine.SetTouches(Finger0(300f, 300f, TouchPhase.Moved));
		Frame();
		// A 200-pixel move to the right with no vertical change fires the right swipe alone, not
		// the diagonal.
		Assert.True(touch.IsSwipeRight());
		Assert.False(touch.IsSwipeUpRight());

		Engine.SetTouches(Finger0(300f, 300f, TouchPhase.Stationary));
		Frame();
		Assert.False(touch.IsSwipeRight());
		// One frame later IsSwipeRight clears, while WasSwipeRight still reports the swipe.
		Assert.True(touch.WasSwipeRight());
	}

	[Fact]
	public void SecondTapWithinTheDoubleTapTimeIsADoubleTap()
	{
		Frame();
		Engine.SetTouches(Finger0(100f, 100f, TouchPhase.Began));
		Frame();
		Engine.SetTouches();
		for (int i = 0; i < 15; i++)
		{
			Frame();
		}
		Engine.SetTouches(Finger0(100f, 100f, TouchPhase.Began));
		Frame();
		// Fifteen empty frames between the taps are too long for a double tap.
		Assert.False(touch.IsDoubleTap(Finger.Index0));

		Engine.SetTouches();
		Frame();
		Engine.SetTouches(Finger0(100f, 100f, TouchPhase.Began));
		Frame();
		// With one empty frame between the taps it is a double tap, and the flag lasts only for
		// the frame of the second tap.
		Assert.True(touch.IsDoubleTap(Finger.Index0));

		Frame();
		Assert.False(touch.IsDoubleTap(Finger.Index0));
	}
}
