/*
 * Merges input from several device maps into one set of virtual buttons and axes. InputMap holds
 * an array of InputMapBase assets. Awake hands each one the IDMInput service. Each enabled Update
 * ages any simulated presses, then calls each map's Update, which advances that map's own button
 * and axis arrays. Queries go through the static Instance, walk the maps and fold their results
 * with CombineButtons (most active state wins) and CombineAxis (largest magnitude wins). Before
 * Awake, or after ResetInputAxes until the next enabled Update, every query returns Up or zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

// IMPORTANT:
//
// Unity doesn't like subclasses of the class being serialized more than one level deep.
//
// Therefore we serialize the ButtonData and AxisData classes inside the InputMapBase class.
// 

#region InputVirtualButtonsComparer

internal class InputVirtualButtonsComparer : IEqualityComparer<InputVirtualButtons>
{
    /// <summary>
    /// Shared comparer for the simulated-button dictionary; equality and hash both use the enum's
    /// integer value.
    /// </summary>
    public static readonly InputVirtualButtonsComparer Instance = new InputVirtualButtonsComparer();
    
    public bool Equals(InputVirtualButtons x, InputVirtualButtons y)
    {
        return x == y;
    }
    
    public int GetHashCode(InputVirtualButtons obj)
    {
        return (int)obj;
    }
}

#endregion

#region InputMap : MonoBehaviour

/// <summary>
/// Combines all registered input maps into a single set of virtual buttons and axes.
/// </summary>
[AddComponentMenu("Welvidex/Input/Input Map")]
public class InputMap : MonoBehaviour, IInputMap, IService
{
    /// <summary>
    /// Device maps are queried in array order. Null entries are skipped everywhere. A null array
    /// makes every query neutral and makes Update return early.
    /// </summary>
    public InputMapBase[] Maps;
    
    public static Type[] TypeList = new Type[]
    {
        typeof(InputMapPS3),
    };
    
    public bool IsPersistent
    {
        get { return true; }
    }
    
    /// <summary>
    /// Set only through SetInstance and cleared in OnDestroy. Every static query below dereferences
    /// it, so SetInstance must have been called before any of them runs.
    /// </summary>
    public static InputMap Instance
    {
        get;
        protected set;
    }
    
    /// <summary>
    /// True only when a label was given through SetDebugLabel and its GameObject is active in the
    /// hierarchy; otherwise UpdateDebugLabel does nothing.
    /// </summary>
    public bool DebugDisplayEnabled
    {
        get { return mDebugLabel != null && mDebugLabel.gameObject.activeInHierarchy; }
    }
    
    public void SetDebugLabel(UILabel label)
    {
        mDebugLabel = label;
    }
    
    /// <summary>
    /// When false, Update returns at once: maps are not advanced, simulated presses do not age, and
    /// a pending ResetInputAxes stays in effect.
    /// </summary>
    public bool Enabled
    {
        get { return mbEnabled; }
        set { mbEnabled = value; }
    }
    
    #region Static Interface
    
    public static bool IsButtonUp(InputVirtualButtons button)
    {
        return Instance.GetButtonImpl(button) == InputButtonStates.Up;
    }
    
    /// <summary>
    /// Counts every state except Up, so Pressed, Down and Released all return true.
    /// </summary>
    public static bool IsButtonDown(InputVirtualButtons button)
    {
        return Instance.GetButtonImpl(button) != InputButtonStates.Up;
    }
    
    public static bool IsButtonPressed(InputVirtualButtons button)
    {
        return Instance.GetButtonImpl(button) == InputButtonStates.Pressed;
    }
    
    public static bool IsButtonReleased(InputVirtualButtons button)
    {
        return Instance.GetButtonImpl(button) == InputButtonStates.Released;
    }
    
    public static InputButtonStates GetButtonState(InputVirtualButtons button)
    {
        return Instance.GetButtonImpl(button);
    }
    
    public static bool IsAnyButtonUp()
    {
        return Instance.GetAnyButtonImpl() == InputButtonStates.Up;
    }
    
    public static bool IsAnyButtonDown()
    {
        return Instance.GetAnyButtonImpl() != InputButtonStates.Up;
    }
    
    public static bool IsAnyButtonPressed()
    {
        return Instance.GetAnyButtonImpl() == InputButtonStates.Pressed;
    }
    
    public static bool IsAnyButtonReleased()
    {
        return Instance.GetAnyButtonImpl() == InputButtonStates.Released;
    }
    
    public static float GetAxis(InputVirtualAxis axis)
    {
        return Instance.GetAxisImpl(axis);
    }
    
    public static float GetAxisRaw(InputVirtualAxis axis)
    {
        return Instance.GetAxisRawImpl(axis);
    }
    
    public static float GetAxisByType<T>(InputVirtualAxis axis) where T : InputMapBase
    {
        return Instance.GetAxisByTypeImpl<T>(axis);
    }
    
    public static float GetAxisRawByType<T>(InputVirtualAxis axis) where T : InputMapBase
    {
        return Instance.GetAxisRawByTypeImpl<T>(axis);
    }
    
    /// <summary>
    /// The simulated press reads as Pressed until the next Update, as Released for one frame after
    /// that, and is then removed.
    /// </summary>
    public static void SimulateButton(InputVirtualButtons button)
    {
        Instance.SimulateButtonImpl(button);
    }
    
    /// <summary>
    /// All queries return neutral values until the next Update in which the component is enabled
    /// and Maps is set.
    /// </summary>
    public static void ResetInputAxes()
    {
        Instance.ResetInputAxesImpl();
    }
    
    #endregion
    
    #region Implementation
    
    /// <summary>
    /// Returns Up while a reset is pending or before Awake. Otherwise it folds each map's state for
    /// the button, then any simulated state, into one result.
    /// </summary>
    public InputButtonStates GetButtonImpl(InputVirtualButtons button)
    {
        if (mResetInput)
        {
            return InputButtonStates.Up;
        }
        
        InputButtonStates state = InputButtonStates.Up;
        
        if (mIsInitialized && Maps != null)
        {
            // The swap replaces the requested button before both the map lookups and the simulated
            // lookup, so asking for Back reads a simulated Enter press.
            if (Configuration.IsEnabled(Configuration.Features.SwapMenuAdvanceButton))
            {
                // Swap the meaning of the menu advance and back buttons
                if (button == InputVirtualButtons.Enter)
                {
                    button = InputVirtualButtons.Back;
                }
                else if (button == InputVirtualButtons.Back)
                {
                    button = InputVirtualButtons.Enter;
                }
            }
            
            foreach (InputMapBase map in Maps)
            {
                if (map != null)
                {
                    state = CombineButtons(state, map.GetButton(button));
                }
            }
            
            InputButtonStates simulatedState;
            // Skipping Up entries changes nothing, because combining with Up leaves any state as
            // it was.
            if (mSimulatedButtons.TryGetValue(button, out simulatedState) && simulatedState != InputButtonStates.Up)
            {
                state = CombineButtons(state, simulatedState);
            }
        }
        
        return state;
    }
    
    /// <summary>
    /// Uses each map's aggregate any-button state; the Enter/Back swap and simulated presses play
    /// no part here.
    /// </summary>
    public InputButtonStates GetAnyButtonImpl()
    {
        if (mResetInput)
        {
            return InputButtonStates.Up;
        }
        
        InputButtonStates state = InputButtonStates.Up;
        
        if (mIsInitialized && Maps != null)
        {
            foreach (InputMapBase map in Maps)
            {
                if (map != null)
                {
                    state = CombineButtons(state, map.GetAnyButton());
                }
            }
        }
        
        return state;
    }
    
    /// <summary>
    /// Starts from zero and keeps the largest-magnitude value across maps, so opposite inputs do
    /// not cancel: -0.8 from one map and 0.5 from another give -0.8.
    /// </summary>
    public float GetAxisImpl(InputVirtualAxis axis)
    {
        if (mResetInput)
        {
            return 0.0f;
        }
        
        float value = 0.0f;
        
        if (mIsInitialized && Maps != null)
        {
            foreach (InputMapBase map in Maps)
            {
                if (map != null)
                {
                    value = CombineAxis(value, map.GetAxis(axis));
                }
            }
        }
        
        return value;
    }
    
    /// <summary>
    /// Same folding as GetAxisImpl, over each map's raw axis array.
    /// </summary>
    public float GetAxisRawImpl(InputVirtualAxis axis)
    {
        if (mResetInput)
        {
            return 0.0f;
        }
        
        float value = 0.0f;
        
        if (mIsInitialized && Maps != null)
        {
            foreach (InputMapBase map in Maps)
            {
                if (map != null)
                {
                    value = CombineAxis(value, map.GetAxisRaw(axis));
                }
            }
        }
        
        return value;
    }
    
    /// <summary>
    /// Like GetAxisImpl, but only over maps whose runtime type is T or derives from it; with no
    /// such map the result is 0.
    /// </summary>
    public float GetAxisByTypeImpl<T>(InputVirtualAxis axis) where T : InputMapBase
    {
        if (mResetInput)
        {
            return 0.0f;
        }
        
        float value = 0.0f;
        
        if (mIsInitialized && Maps != null)
        {
            foreach (InputMapBase map in Maps)
            {
                if (map != null && map is T)
                {
                    value = CombineAxis(value, map.GetAxis(axis));
                }
            }
        }
        
        return value;
    }
    
    public float GetAxisRawByTypeImpl<T>(InputVirtualAxis axis) where T : InputMapBase
    {
        if (mResetInput)
        {
            return 0.0f;
        }
        
        float value = 0.0f;
        
        if (mIsInitialized && Maps != null)
        {
            foreach (InputMapBase map in Maps)
            {
                if (map != null && map is T)
                {
                    value = CombineAxis(value, map.GetAxisRaw(axis));
                }
            }
        }
        
        return value;
    }
    
    /// <summary>
    /// Merges two button states into the most active one.
    /// </summary>
    public static InputButtonStates CombineButtons(InputButtonStates s1, InputButtonStates s2)
    {
        InputButtonStates result = InputButtonStates.Up;
        
        // s1 is the state gathered so far and s2 the next map's. Up on either side leaves the
        // other unchanged, and Down absorbs everything. A press edge mixed with a release edge or
        // with Down yields Down. Example: Pressed with Released gives Down, while Pressed with Up
        // or with Pressed stays Pressed.
        switch (s1)
        {
            case InputButtonStates.Up:
                result = s2;
                break;
            
            case InputButtonStates.Pressed:
                result = (s2 == InputButtonStates.Down || s2 == InputButtonStates.Released)
                    ? InputButtonStates.Down
                    : InputButtonStates.Pressed;
                break;
            
            case InputButtonStates.Released:
                result = (s2 == InputButtonStates.Down || s2 == InputButtonStates.Pressed)
                    ? InputButtonStates.Down
                    : InputButtonStates.Released;
                break;
            
            case InputButtonStates.Down:
                result = InputButtonStates.Down;
                break;
        }
        
        return result;
    }
    
    /// <summary>
    /// Keeps whichever axis value has the larger magnitude.
    /// </summary>
    public static float CombineAxis(float a1, float a2)
    {
        // Ties keep a1, so with equal magnitudes the earlier map wins: CombineAxis(0.5, -0.5)
        // returns 0.5.
        return (Mathf.Abs(a2) > Mathf.Abs(a1)) ? a2 : a1;
    }
    
    public void SimulateButtonImpl(InputVirtualButtons button)
    {
        // Overwrites any existing entry, so simulating a button that is already Released restarts
        // it at Pressed.
        mSimulatedButtons[button] = InputButtonStates.Pressed;
    }
    
    public void ResetInputAxesImpl()
    {
        // Cleared at the top of the next enabled Update, so the reset covers every query made
        // until then.
        mResetInput = true;
    }
    
    public void SetInstance()
    {
        Instance = this;
    }
    
    #endregion
    
    #region MonoBehaviour Interface
    
    /// <summary>
    /// Each map receives the IDMInput service here and validates its button mappings.
    /// mIsInitialized is set even when Maps is null; queries still return neutral values through
    /// their own Maps null check.
    /// </summary>
    public void Awake()
    {
        SingletonMonoBehaviour<DMUIDebugManager>.instance.RegisterDebugElement("Input", "Mission/Debug/InputDebug");
        
        if (Maps != null)
        {
            IDMInput input = Services.Get<IDMInput>();
            
            foreach (InputMapBase map in Maps)
            {
                if (map != null)
                {
                    map.Initialize(input);
                }
            }
        }
        
        mIsInitialized = true;
    }
    
    public void Start()
    {
    }
    
    public void Update()
    {
        if (Maps == null || !mbEnabled)
        {
            return;
        }
        
        // Clearing the reset here makes input read later in this frame live again.
        mResetInput = false;
        
        if (mSimulatedButtons.Count > 0)
        {
            // Simulated presses last one frame, then release, then go away
            List<InputVirtualButtons> toRemove = null;
            // Changes are gathered first and applied after the loop, because a Dictionary cannot
            // be modified while it is being enumerated.
            List<InputVirtualButtons> toRelease = null;
            
            foreach (KeyValuePair<InputVirtualButtons, InputButtonStates> pair in mSimulatedButtons)
            {
                switch (pair.Value)
                {
                    // A Pressed or Down entry becomes Released this frame. A Released entry found
                    // now was released last frame and is dropped.
                    case InputButtonStates.Pressed:
                    case InputButtonStates.Down:
                        if (toRelease == null)
                        {
                            toRelease = new List<InputVirtualButtons>();
                        }
                        toRelease.Add(pair.Key);
                        break;
                    
                    case InputButtonStates.Released:
                        if (toRemove == null)
                        {
                            toRemove = new List<InputVirtualButtons>();
                        }
                        toRemove.Add(pair.Key);
                        break;
                }
            }
            
            if (toRelease != null)
            {
                foreach (InputVirtualButtons button in toRelease)
                {
                    mSimulatedButtons[button] = InputButtonStates.Released;
                }
            }
            
            if (toRemove != null)
            {
                foreach (InputVirtualButtons button in toRemove)
                {
                    mSimulatedButtons.Remove(button);
                }
            }
        }
        
        // Each map samples its devices after the simulated states are aged, so queries made after
        // this point see this frame's input.
        foreach (InputMapBase map in Maps)
        {
            if (map != null)
            {
                map.Update();
            }
        }
        
        UpdateDebugLabel();
    }
    
    public void OnDestroy()
    {
        // Clears the static reference only when it still points here, so destroying another
        // InputMap leaves the active one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    #endregion
    
    #region Private
    
    private StringBuilder mDebugString;
    private UILabel mDebugLabel;
    private bool mIsInitialized;
    private bool mResetInput;
    private bool mbEnabled = true;
    /// <summary>
    /// Simulated presses keyed by virtual button; the custom comparer hashes by integer value.
    /// </summary>
    private Dictionary<InputVirtualButtons, InputButtonStates> mSimulatedButtons =
        new Dictionary<InputVirtualButtons, InputButtonStates>(InputVirtualButtonsComparer.Instance);
    
    /// <summary>
    /// Reuses one StringBuilder by truncating it instead of allocating each frame. Axis values are
    /// read through the static Instance.
    /// </summary>
    private void UpdateDebugLabel()
    {
        if (!DebugDisplayEnabled)
        {
            return;
        }
        
        if (mDebugString == null)
        {
            mDebugString = new StringBuilder();
        }
        else
        {
            mDebugString.Length = 0;
        }
        
        mDebugString.AppendFormat("L_Horiz {0}\n", GetAxis(InputVirtualAxis.Horizontal));
        mDebugString.AppendFormat("L_Vert {0}\n", GetAxis(InputVirtualAxis.Vertical));
        mDebugString.AppendFormat("R_Horiz {0}\n", GetAxis(InputVirtualAxis.HorizontalAim));
        mDebugString.AppendFormat("R_Vert {0}\n", GetAxis(InputVirtualAxis.VerticalAim));
        mDebugString.AppendFormat("Raw L_Horiz {0}\n", GetAxisRaw(InputVirtualAxis.Horizontal));
        mDebugString.AppendFormat("Raw L_Vert {0}\n", GetAxisRaw(InputVirtualAxis.Vertical));
        mDebugString.AppendFormat("Raw R_Horiz {0}\n", GetAxisRaw(InputVirtualAxis.HorizontalAim));
        mDebugString.AppendFormat("Raw R_Vert {0}\n", GetAxisRaw(InputVirtualAxis.VerticalAim));
        
        mDebugLabel.text = mDebugString.ToString();
    }
    
    #endregion
}

#endregion

#region InputMapBase : ScriptableObject

/// <summary>
/// Input map base.
/// </summary>
public class InputMapBase : ScriptableObject
{
    /// <summary>
    /// One virtual button's binding. Validate uses Name to link the entry to an enum value. Each
    /// subclass gives RealButtons its own meaning; the keyboard map casts them to KeyCode.
    /// </summary>
    [Serializable]
    public class ButtonData
    {
        public string Name;
        public InputVirtualButtons VirtualButton;
        public int[] RealButtons;
    } 
    /// <summary>
    /// One virtual axis's binding; each subclass interprets the RealAxis identifiers in its own
    /// way.
    /// </summary>
    [Serializable]
    public class AxisData
    {
        public string Name;
        public InputVirtualAxis VirtualAxis; 
        public int[] RealAxis;
    } 
    
    /// <summary>
    /// Indexed by virtual enum value after construction and after Validate.
    /// </summary>
    public ButtonData[] ButtonMappings;
    public AxisData[] AxisMappings;
    
    /// <summary>
    /// Axis names passed to mInput.GetAxis by DebugDisplayJoystickAxis.
    /// </summary>
    public static string[] DefaultJoystickAxisNames = new string[]
    { 
        "Axis 1",
        "Axis 2",
        "Axis 3",
        "Axis 4",
        "Axis 5",
        "Axis 6",
        "Axis 7",
        "Axis 8",
        "Axis 9",
        "Axis 10"
    };
    
    /// <summary>
    /// Sizes the state arrays to the number of virtual buttons and axes, and fills one default
    /// mapping per enum value at index (int)value. This needs the enum values to run from 0 to
    /// count-1 without gaps, or the indexing throws.
    /// </summary>
    public InputMapBase()
    {
        var buttonValues = Enum.GetValues(typeof(InputVirtualButtons));
        var axisValues = Enum.GetValues(typeof(InputVirtualAxis));
        mButtonState = new InputButtonStates[buttonValues.Length];
        mAxisState = new float[axisValues.Length];
        mAxisRawState = new float[axisValues.Length];
        ButtonMappings = new ButtonData[buttonValues.Length];
        
        foreach (InputVirtualButtons value in buttonValues)
        {
            ButtonMappings[(int)value] = new ButtonData();
            ButtonMappings[(int)value].VirtualButton = value;
            ButtonMappings[(int)value].Name = value.ToString();
        }
        
        AxisMappings = new AxisData[axisValues.Length];
        
        foreach (InputVirtualAxis value in axisValues)
        {
            AxisMappings[(int)value] = new AxisData();
            AxisMappings[(int)value].VirtualAxis = value;
            AxisMappings[(int)value].Name = value.ToString();
        }
    }
        
    /// <summary>
    /// Indexes by the enum's integer value and only reads what the subclass Update last wrote.
    /// </summary>
    public InputButtonStates GetButton(InputVirtualButtons button)
    {
        return mButtonState[(int)button];
    }
    
    public InputButtonStates GetAnyButton()
    {
        return mAnyButtonState;
    }

    public float GetAxis(InputVirtualAxis axis)
    {
        return mAxisState[(int)axis];
    }
    
    public float GetAxisRaw(InputVirtualAxis axis)
    {
        return mAxisRawState[(int)axis];
    }
    
    /// <summary>
    /// Rebuilds ButtonMappings in enum order, matching saved entries by Name so their RealButtons
    /// survive reordered or added enum values. Saved entries whose Name matches no enum value are
    /// dropped, and the first of any duplicates wins. Enum values with no entry get a new one with
    /// no RealButtons. Example: saved [Back, Enter] with Enter declared first becomes [Enter,
    /// Back]. Axis mappings are not rebuilt.
    /// </summary>
    public void Validate()
    {
        int buttonMapSize = ButtonMappings.Length;
        var buttonValues = (InputVirtualButtons[])Enum.GetValues(typeof(InputVirtualButtons));
        int buttonEnumSize = buttonValues.Length;

        // Find or create ButtonData for all enum values
        ButtonData[] newMappings = new ButtonData[buttonEnumSize];
        
        for (int i = 0; i < buttonEnumSize; i++)
        {
            InputVirtualButtons enumValue = buttonValues[i];
            for (int j = 0; j < buttonMapSize; j++)
            {
                ButtonData buttonData = ButtonMappings[j];
                if (buttonData.Name == enumValue.ToString())
                {
                    buttonData.VirtualButton = enumValue;
                    newMappings[i] = buttonData;
                    break;
                }
            }
            
            // Not found - make a new one
            if (newMappings[i] == null)
            {
                ButtonData buttonData = new ButtonData();
                buttonData.Name = enumValue.ToString();
                buttonData.VirtualButton = enumValue;
                newMappings[i] = buttonData;
            }
        }
        
        ButtonMappings = newMappings;
    }
    
    /// <summary>
    /// Must run before Update, since subclasses read devices through mInput; InputMap.Awake calls
    /// it for each map.
    /// </summary>
    public virtual void Initialize(IDMInput input)
    {
        DMDebug.ValidateObject(input, "InputMapBase: Missing IDMInput service.");
        mInput = input;
        Validate();
    }
    
    public virtual void Update()
    {
    }
    
    #region Protected
    
    protected IDMInput mInput;
    protected InputButtonStates[] mButtonState;
    protected float[] mAxisState;
    protected float[] mAxisRawState;
    protected InputButtonStates mAnyButtonState;
    #endregion
    
    #region Helper Functions
    
    /// <summary>
    /// State Machine for Button States.
    /// </summary>
    protected InputButtonStates UpdateButtonState(InputButtonStates current, bool isDown)
    {
        InputButtonStates next = current;
        
        // Pressed and Released each last one call. A button held for three updates and then let go
        // reads Pressed, Down, Down, Released, Up. Pressing again right after a release goes
        // straight from Released to Pressed.
        switch (current)
        {
            case InputButtonStates.Up:
            {
                if (isDown)
                {
                    next = InputButtonStates.Pressed;
                }
            }
            break;
            
            case InputButtonStates.Pressed:
            {
                if (isDown)
                {
                    next = InputButtonStates.Down;
                }
                else
                {
                    next = InputButtonStates.Released;
                }
            }
            break;
            
            case InputButtonStates.Down:
            {
                if (!isDown)
                {
                    next = InputButtonStates.Released;
                }
            }
            break;
            
            case InputButtonStates.Released:
            {
                if (isDown)
                {
                    next = InputButtonStates.Pressed;
                }
                else
                {
                    next = InputButtonStates.Up;
                }
            }
            break;
        }
        
        return next;
    }
    
    #endregion

    #region Debug Helpers

    /// <summary>
    /// Logs the names of any held keys among KeyCode.JoystickButton0 through JoystickButton19, and
    /// writes nothing when none are held.
    /// </summary>
    protected void DebugDisplayJoystickButtons()
    {
        var s = new StringBuilder();
        bool buttonPressed = false;
        // JOY0_BUTTON0
        for (int i=(int)(KeyCode.JoystickButton0); i <= (int)(KeyCode.JoystickButton19); i++)
        {
			if (mInput.GetKey((KeyCode)i))
            {
                buttonPressed = true;
                s.AppendFormat(" {0}", ((KeyCode)i).ToString());
            }
        }

        if (buttonPressed)
        {
            DMDebug.Log(s.ToString());
        }
    }
    
    protected void DebugDisplayJoystickAxis()
    {
        var s = new StringBuilder();
        bool axisActivated = false;
        foreach (string axisName in DefaultJoystickAxisNames)
        {
            float axisValue = mInput.GetAxis(axisName);
            // Readings within 0.1 of zero are left out, so resting sticks do not flood the log.
            if (Mathf.Abs(axisValue) > 0.1f)
            {
                axisActivated = true;
                s.AppendFormat(" {0}:{1}", axisName, axisValue);
            }
        }
        if (axisActivated)
        {
            DMDebug.Log(s.ToString());
        }
    }
    
    #endregion
}
#endregion
