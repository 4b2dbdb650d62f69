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
}
#endregion
