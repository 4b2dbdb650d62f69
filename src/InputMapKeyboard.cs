/*
 * Reads keyboard keys and named axes into the state arrays inherited from InputMapBase each time
 * InputMap calls Update. Each button mapping's RealButtons are read as KeyCode values, and the
 * virtual button counts as held while any of them is held. Each axis mapping's RealAxis values
 * pick named axes through a fixed static table, and the largest-magnitude reading is kept.
 */
using UnityEngine;
using System.Collections.Generic;

#region Keyboard

/// <summary>
/// Lets the static table hash InputKeyboardAxis keys by integer value.
/// </summary>
internal class InputKeyboardAxisComparer : IEqualityComparer<InputKeyboardAxis>
{
    public static readonly InputKeyboardAxisComparer Instance = new InputKeyboardAxisComparer();
    
    public bool Equals(InputKeyboardAxis x, InputKeyboardAxis y)
    {
        return x == y;
    }
    
    public int GetHashCode(InputKeyboardAxis obj)
    {
        return (int)obj;
    }
}

/// <summary>
/// Input map keyboard.
/// </summary>
public class InputMapKeyboard : InputMapBase
{
    static Dictionary<InputKeyboardAxis, string> mRawAxisMap;
    
    static InputMapKeyboard()
    {
        var map = new Dictionary<InputKeyboardAxis, string>(InputKeyboardAxisComparer.Instance);
        
        // None maps to null, which Update skips, so an axis slot can be left unbound. A RealAxis
        // value missing from this table makes the lookup in Update throw.
        map.Add(InputKeyboardAxis.None, null);
        map.Add(InputKeyboardAxis.Cursor_Horizontal, "Horizontal");
        map.Add(InputKeyboardAxis.Cursor_Vertical, "Vertical");
        map.Add(InputKeyboardAxis.Keypad_Horizontal, "Keypad Horizontal");
        map.Add(InputKeyboardAxis.Keypad_Vertical, "Keypad Vertical");
        map.Add(InputKeyboardAxis.AD_Horizontal, "AD Horizontal");
        map.Add(InputKeyboardAxis.WS_Vertical, "WS Vertical");

        mRawAxisMap = map;
    }
    
    public override void Update()
    {
        // Rebuilt from Up every frame, so the result reflects only this frame. A mapping whose
        // RealButtons is null keeps its previous state and is left out of this result.
        mAnyButtonState = InputButtonStates.Up;
        
        string rawAxisName;
        
        if (ButtonMappings != null)
        {
            foreach (ButtonData buttonData in ButtonMappings)
            {
                if (buttonData.RealButtons != null)
                {
                    bool anyDown = false; // Test if any of the buttons are pressed for this virtual button

                    foreach (int keyCode in buttonData.RealButtons)
                    {
                        // The stored int passes through InputKeyboardButtons straight to KeyCode,
                        // so saved values must be KeyCode numbers.
                        InputKeyboardButtons value = (InputKeyboardButtons)keyCode;
						anyDown = (anyDown || mInput.GetKey((KeyCode)value));
                    }

                    if ((int)buttonData.VirtualButton < mButtonState.Length) // In case mapping doesn't match, just skip this step.
                    {
                        // Update the per-button state
						mButtonState[(int)buttonData.VirtualButton] = UpdateButtonState(mButtonState[(int)buttonData.VirtualButton], (anyDown));

                        // Perform aggregate phase transition on member
						mAnyButtonState = InputMap.CombineButtons(mAnyButtonState, mButtonState[(int)buttonData.VirtualButton]);
                    }
                    else
                    {
                        Debug.LogWarning("Corrupt input map!  Restart Unity to fix!");
                    }					
                }

            }
        }

        if (AxisMappings != null)
        {
            foreach (AxisData axisData in AxisMappings)
            {
                if (axisData.RealAxis != null)
                {
                    // Zeroing before the loop keeps last frame's value from winning the magnitude
                    // comparison.
                    mAxisState[(int)axisData.VirtualAxis] = 0.0f;
                    mAxisRawState[(int)axisData.VirtualAxis] = 0.0f;

                    foreach (int value in axisData.RealAxis)
                    {
                        var axis = (InputKeyboardAxis)value;
                        rawAxisName = mRawAxisMap[axis];

                        if (rawAxisName != null)
                        {
                            mAxisState[(int)axisData.VirtualAxis] = 
                                InputMap.CombineAxis(mAxisState[(int)axisData.VirtualAxis], mInput.GetAxis(rawAxisName));
                            
                            mAxisRawState[(int)axisData.VirtualAxis] = 
                                InputMap.CombineAxis(mAxisRawState[(int)axisData.VirtualAxis], mInput.GetAxisRaw(rawAxisName));
                        }
                    }
                }
            }
        }
    }
}

#endregion
