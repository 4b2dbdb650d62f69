using UnityEngine;

#region Mouse

/// <summary>
/// Input map mouse.
/// </summary>
public class InputMapMouse : InputMapBase
{
    /// <summary>
    /// Raw axis data for mapping GetAxis(name) calls to GetAxis(name, scale) calls.
    /// </summary>
    class RawAxisData
    {
        public string AxisName;
        public float Scale;
        /// <summary>
        /// Scale is stored as given, and no range is enforced here.
        /// </summary>
        public RawAxisData(string name, float scale)
        {
            AxisName = name;
            Scale = scale;
        }
    }

    /// <summary>
    /// Maps pairs of buttons to axes.
    /// </summary>
    class ButtonToAxisData
    {
        public InputMouseButtons PositiveButton;
        public InputMouseButtons NegativeButton;
        
        /// <summary>
        /// Arguments are taken positive first, then negative.
        /// </summary>
        public ButtonToAxisData(InputMouseButtons pos, InputMouseButtons neg)
        {
            PositiveButton = pos;
            NegativeButton = neg;
        }
    }

    public override void Update()
    {
        mAnyButtonState = InputButtonStates.Up;

        if (ButtonMappings != null)
        {
            foreach (ButtonData buttonData in ButtonMappings)
            {
                if (buttonData.RealButtons != null)
                {
                    // Any of the bound mouse buttons held holds the virtual button.
                    bool anyDown = false;

                    foreach (int value in buttonData.RealButtons)
                    {
                        InputMouseButtons button = (InputMouseButtons)value;
                        anyDown = anyDown || mInput.GetKey(KeyCode.Mouse0 + (int)button);
                    }

                    int index = (int)buttonData.VirtualButton;
                    mButtonState[index] = UpdateButtonState(mButtonState[index], anyDown);
                    mAnyButtonState = InputMap.CombineButtons(mAnyButtonState, mButtonState[index]);
                }
            }
        }
    }
}
#endregion
