/*
 * Maps PS3 controller buttons and axes, named by the InputPS3Buttons and InputPS3Axis enums, onto
 * the virtual buttons and axes of InputMapBase. A static constructor fills four lookup tables
 * once: buttons to key codes, axes to named input axes with a scale, buttons emulated from an axis
 * past a threshold, and axes emulated from a button pair. Each Update walks ButtonMappings and ORs
 * every real button bound to a virtual button, feeding the result to UpdateButtonState. It then
 * walks AxisMappings, resetting each virtual axis and combining all of its real axes. The two
 * equality comparers key these tables by the enums' integer values.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Comparer for InputPS3Buttons
/// </summary>
class InputPS3ButtonsComparer : IEqualityComparer<InputPS3Buttons>
{
    /// <summary>
    /// Shared, stateless instance handed to every button-keyed dictionary in InputMapPS3.
    /// </summary>
    public static readonly InputPS3ButtonsComparer Instance = new InputPS3ButtonsComparer();

    public bool Equals(InputPS3Buttons x, InputPS3Buttons y)
    {
        return x == y;
    }

    public int GetHashCode(InputPS3Buttons obj)
    {
        // The hash is the enum's integer value, so distinct members hash apart and the hash agrees
        // with Equals.
        return (int)obj;
    }
} // InputPS3ButtonsComparer

/// <summary>
/// Comparer for InputPS3Axis
/// </summary>
class InputPS3AxisComparer : IEqualityComparer<InputPS3Axis>
{
    /// <summary>
    /// Shared, stateless instance handed to every axis-keyed dictionary in InputMapPS3.
    /// </summary>
    public static readonly InputPS3AxisComparer Instance = new InputPS3AxisComparer();

    public bool Equals(InputPS3Axis x, InputPS3Axis y)
    {
        return x == y;
    }

    public int GetHashCode(InputPS3Axis obj)
    {
        return (int)obj;
    }
} // InputPS3AxisComparer

/// <summary>
/// PS3 InputMap
/// </summary>
public class InputMapPS3 : InputMapBase
{
    private const float MIN_PRESS_EVENT_TIME = 0.1f;

    // PS3 Input
    static Dictionary<InputPS3Buttons, KeyCode> mRawButtonMap;

    // Raw axis
    static Dictionary<InputPS3Axis, RawAxisData> mRawAxisMap;

    // Button - Axis
    static Dictionary<InputPS3Buttons, AxisToButtonData> mAxisToButtonMap;

    // Axis - Button
    static Dictionary<InputPS3Axis, ButtonToAxisData> mButtonToAxisMap;

    /// <summary>
    /// Constructor
    /// </summary>
    public InputMapPS3()
    {
    }

    /// <summary>
    /// Static constructor
    /// </summary>
    static InputMapPS3()
    {
        // Raw button map
        mRawButtonMap = new Dictionary<InputPS3Buttons, KeyCode>(InputPS3ButtonsComparer.Instance);
        // Dictionary.Add throws on a repeated key, so each button may appear only once. Buttons
        // given KeyCode.None here have no joystick key, and Update reads them through
        // mAxisToButtonMap instead.
        mRawButtonMap.Add(InputPS3Buttons.None, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.Cross, KeyCode.JoystickButton0);
        mRawButtonMap.Add(InputPS3Buttons.Circle, KeyCode.JoystickButton1);
        mRawButtonMap.Add(InputPS3Buttons.Square, KeyCode.JoystickButton2);
        mRawButtonMap.Add(InputPS3Buttons.Triangle, KeyCode.JoystickButton3);
        mRawButtonMap.Add(InputPS3Buttons.Select, KeyCode.JoystickButton6);
        mRawButtonMap.Add(InputPS3Buttons.Start, KeyCode.JoystickButton7);
        mRawButtonMap.Add(InputPS3Buttons.L1, KeyCode.JoystickButton4);
        // The triggers have no key code; Update reads them as the L2 and R2 axes through
        // mAxisToButtonMap.
        mRawButtonMap.Add(InputPS3Buttons.L2, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.L3, KeyCode.JoystickButton8);
        mRawButtonMap.Add(InputPS3Buttons.R1, KeyCode.JoystickButton5);
        mRawButtonMap.Add(InputPS3Buttons.R2, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.R3, KeyCode.JoystickButton9);
        mRawButtonMap.Add(InputPS3Buttons.Up, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.Down, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.Left, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.Right, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.LStick_Up, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.LStick_Down, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.LStick_Left, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.LStick_Right, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.RStick_Up, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.RStick_Down, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.RStick_Left, KeyCode.None);
        mRawButtonMap.Add(InputPS3Buttons.RStick_Right, KeyCode.None);

        // Raw axis map
        mRawAxisMap = new Dictionary<InputPS3Axis, RawAxisData>(InputPS3AxisComparer.Instance);
        // The null entry for None is what sends Update's axis loop into the button-generated
        // branch.
        mRawAxisMap.Add(InputPS3Axis.None, null);
        mRawAxisMap.Add(InputPS3Axis.LStick_Horizontal, new RawAxisData("Axis 1", 1.0f));
        // A scale of -1 inverts the vertical stick reading, so after scaling a positive value
        // means up, which matches the positive LStick_Up threshold below.
        mRawAxisMap.Add(InputPS3Axis.LStick_Vertical, new RawAxisData("Axis 2", -1.0f));
        mRawAxisMap.Add(InputPS3Axis.RStick_Horizontal, new RawAxisData("Axis 4", 1.0f));
        mRawAxisMap.Add(InputPS3Axis.RStick_Vertical, new RawAxisData("Axis 5", -1.0f));
        mRawAxisMap.Add(InputPS3Axis.DPad_Horizontal, new RawAxisData("Axis 6", 1.0f));
        mRawAxisMap.Add(InputPS3Axis.DPad_Vertical, new RawAxisData("Axis 7", 1.0f));
        mRawAxisMap.Add(InputPS3Axis.L2, new RawAxisData("Axis 9", 1.0f));
        mRawAxisMap.Add(InputPS3Axis.R2, new RawAxisData("Axis 10", 1.0f));

        // Axis to button map
        mAxisToButtonMap = new Dictionary<InputPS3Buttons, AxisToButtonData>(InputPS3ButtonsComparer.Instance);
        // The sign of the threshold picks the direction: positive means the scaled axis must
        // exceed it, negative means it must fall below it. For example, a raw vertical reading of
        // -0.8 scaled by -1 gives 0.8, which is above 0.5, so LStick_Up counts as pressed, while
        // LStick_Down, which needs less than -0.5, does not.
        mAxisToButtonMap.Add(InputPS3Buttons.LStick_Up, new AxisToButtonData(InputPS3Axis.LStick_Vertical, 0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.LStick_Down, new AxisToButtonData(InputPS3Axis.LStick_Vertical, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.LStick_Left, new AxisToButtonData(InputPS3Axis.LStick_Horizontal, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.LStick_Right, new AxisToButtonData(InputPS3Axis.LStick_Horizontal, 0.5f));

        mAxisToButtonMap.Add(InputPS3Buttons.RStick_Up, new AxisToButtonData(InputPS3Axis.RStick_Vertical, 0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.RStick_Down, new AxisToButtonData(InputPS3Axis.RStick_Vertical, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.RStick_Left, new AxisToButtonData(InputPS3Axis.RStick_Horizontal, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.RStick_Right, new AxisToButtonData(InputPS3Axis.RStick_Horizontal, 0.5f));

        mAxisToButtonMap.Add(InputPS3Buttons.L2, new AxisToButtonData(InputPS3Axis.L2, 0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.R2, new AxisToButtonData(InputPS3Axis.R2, 0.5f));

        mAxisToButtonMap.Add(InputPS3Buttons.Up, new AxisToButtonData(InputPS3Axis.DPad_Vertical, 0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.Down, new AxisToButtonData(InputPS3Axis.DPad_Vertical, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.Left, new AxisToButtonData(InputPS3Axis.DPad_Horizontal, -0.5f));
        mAxisToButtonMap.Add(InputPS3Buttons.Right, new AxisToButtonData(InputPS3Axis.DPad_Horizontal, 0.5f));

        // button to axis map
        mButtonToAxisMap = new Dictionary<InputPS3Axis, ButtonToAxisData>(InputPS3AxisComparer.Instance);
        // The only button-generated axis is None, with both buttons None, so in Update it
        // contributes 0.
        mButtonToAxisMap.Add(InputPS3Axis.None, new ButtonToAxisData(InputPS3Buttons.None, InputPS3Buttons.None));
    }

    /// <summary>
    /// Update
    /// </summary>
    public override void Update()
    {
        // Update button states
        mAnyButtonState = InputButtonStates.Up;
        // The any-button state starts at Up each frame and is built up from every mapped virtual
        // button below.
        if (ButtonMappings != null)
        {
            foreach (ButtonData map in ButtonMappings)
            {
                if (map.RealButtons != null)
                {
                    bool buttonPressed = false;

                    KeyCode rawButton;
                    RawAxisData rawAxisData;
                    // Presses are ORed, so a virtual button bound to several real buttons is
                    // pressed if any one of them is. Short-circuiting skips further reads once a
                    // press is found.
                    foreach (InputPS3Buttons button in map.RealButtons)
                    {
                        // Get raw button data
                        rawButton = mRawButtonMap[button];

                        // Get virtual button data
                        if (rawButton != KeyCode.None)
                        {
                            buttonPressed = buttonPressed || mInput.GetKey(rawButton);
                        }
                        else if (button != InputPS3Buttons.None)
                        {
                            // Reached only for buttons without a key code; the indexer throws if
                            // such a button has no entry in mAxisToButtonMap.
                            AxisToButtonData data = mAxisToButtonMap[button];
                            rawAxisData = mRawAxisMap[data.Axis];
                            // A threshold of exactly zero falls into the negative branch, which
                            // tests for a scaled value below zero.
                            if (data.Threshold > 0)
                            {
                                // Positive axis button
                                buttonPressed = buttonPressed || (mInput.GetAxis(rawAxisData.AxisName) * rawAxisData.Scale) > data.Threshold;
                            }
                            else
                            {
                                // Negative axis button
                                buttonPressed = buttonPressed || (mInput.GetAxis(rawAxisData.AxisName) * rawAxisData.Scale) < data.Threshold;
                            }
                        }
                    }

                    // Update virtual button map
                    int btnIndex = (int)map.VirtualButton;
                    // The previous state is passed in so UpdateButtonState can derive this frame's
                    // state from last frame's.
                    mButtonState[btnIndex] = UpdateButtonState(mButtonState[btnIndex], buttonPressed);

                    // Accumulate the state of any button
                    mAnyButtonState = InputMap.CombineButtons(mAnyButtonState, mButtonState[btnIndex]);
                }
            }
        }

        // Update axis states
        if (AxisMappings != null)
        {
            foreach (AxisData map in AxisMappings)
            {
                if (map.RealAxis != null)
                {
                    // The virtual axis enum value indexes the state arrays directly.
                    int axisIndex = (int)map.VirtualAxis;

                    // Reset axis
                    mAxisState[axisIndex] = 0f;
                    // Zeroing first keeps last frame's value out of the combination. Axes whose
                    // RealAxis is null are skipped and keep their old values.
                    mAxisRawState[axisIndex] = 0f;

                    // Combine all real axis
                    RawAxisData rawAxisData;
                    foreach (InputPS3Axis axis in map.RealAxis)
                    {
                        rawAxisData = mRawAxisMap[axis];
                        if (rawAxisData != null)
                        {
                            // The smoothed and unsmoothed readings are both multiplied by the same
                            // scale so their signs agree.
                            mAxisState[axisIndex] = InputMap.CombineAxis(mAxisState[axisIndex], mInput.GetAxis(rawAxisData.AxisName) * rawAxisData.Scale);
                            mAxisRawState[axisIndex] = InputMap.CombineAxis(mAxisRawState[axisIndex], mInput.GetAxisRaw(rawAxisData.AxisName) * rawAxisData.Scale);
                        }
                        else
                        {
                            // Special axis, generated from buttons
                            float axisValue = 0f;
                            ButtonToAxisData data = mButtonToAxisMap[axis];
                            // The positive button wins when both are held, giving 1 rather than
                            // -1.
                            if (data.PositiveButton != InputPS3Buttons.None && mInput.GetKey(mRawButtonMap[data.PositiveButton]))
                            {
                                axisValue = 1.0f;
                            }
                            else if (data.NegativeButton != InputPS3Buttons.None && mInput.GetKey(mRawButtonMap[data.NegativeButton]))
                            {
                                axisValue = -1.0f;
                            }

                            mAxisState[axisIndex] = InputMap.CombineAxis(mAxisState[axisIndex], axisValue);
                            // Button-built axes have no separate raw reading, so the raw state
                            // copies the combined value.
                            mAxisRawState[axisIndex] = mAxisState[axisIndex];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Axis - Button data
    /// </summary>
    private class AxisToButtonData
    {
        /// <summary>
        /// The axis whose scaled value is tested against Threshold.
        /// </summary>
        public InputPS3Axis Axis;
        public float Threshold;

        public AxisToButtonData(InputPS3Axis axis, float threshold)
        {
            Axis = axis;
            Threshold = threshold;
        }
    } // AxisToButtonData

    /// <summary>
    /// Button - Axis data
    /// </summary>
    private class ButtonToAxisData
    {
        /// <summary>
        /// The button whose key yields +1; NegativeButton yields -1, and None disables that side.
        /// </summary>
        public InputPS3Buttons PositiveButton;
        public InputPS3Buttons NegativeButton;

        public ButtonToAxisData(InputPS3Buttons pos, InputPS3Buttons neg)
        {
            PositiveButton = pos;
            NegativeButton = neg;
        }
    } // ButtonToAxisData

    /// <summary>
    /// Raw axis data
    /// </summary>
    private class RawAxisData
    {
        /// <summary>
        /// The name of the input axis read through mInput.GetAxis and GetAxisRaw.
        /// </summary>
        public string AxisName;
        /// <summary>
        /// A multiplier applied to every reading of this axis; a value of -1 flips its direction.
        /// </summary>
        public float Scale;

        public RawAxisData(string name, float scale)
        {
            AxisName = name;
            Scale = scale;
        }
    } // RawAxisData
}
