/*
 * Copies a level switch's active flag and state index into FSM variables when the state is
 * entered. The switch is resolved through GetRefComponent, then two independent selections decide
 * whether each value is copied, and the action finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Get LevelSwitch properties
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Set a variable with the value of a level switch's property.")]
    public class LevelSwitchGetProperty : RefBase<LevelSwitch>
    {
        [Tooltip("The level switch game object to get properties from.")]
        [CheckForComponent(typeof(LevelSwitch))]
        public FsmOwnerDefault LevelSwitchObject;

        [Tooltip("Which boolean property to return.")]
        public LevelSwitchBoolProperties BoolProperty;

        [Tooltip("The boolean variable to set with the property.")]
        [UIHint(UIHint.Variable)]
        public FsmBool BoolResult;

        /// <summary>
        /// This is independent of BoolProperty, so one entry can fill both variables or just one of
        /// them.
        /// </summary>
        [Tooltip("Which integer property to return.")]
        public LevelSwitchIntProperties IntProperty;

        [Tooltip("The integer variable to set with the property.")]
        [UIHint(UIHint.Variable)]
        public FsmInt IntResult;
        
        public override void Reset()
        {
            LevelSwitchObject = null;
            BoolProperty = LevelSwitchBoolProperties.None;
            BoolResult = null;
            IntProperty = LevelSwitchIntProperties.None;
            IntResult = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            LevelSwitch levelSwitch = GetRefComponent(LevelSwitchObject);
            // With no switch resolved, neither variable is written, and both keep their old
            // values.
            if (levelSwitch != null)
            {
                // None in either switch skips only that variable.
                switch (BoolProperty)
                {
                    case LevelSwitchBoolProperties.None:
                        break;
                    case LevelSwitchBoolProperties.IsActive:
                        SetBoolVariable(BoolResult, levelSwitch.IsActive, "LevelSwitchGetProperty");
                        break;
                }

                switch (IntProperty)
                {
                    case LevelSwitchIntProperties.None:
                        break;
                    case LevelSwitchIntProperties.StateIndex:
                        // This is read once per entry, so later state changes are not reflected
                        // until the state is entered again.
                        SetIntVariable(IntResult, levelSwitch.StateIndex, "LevelSwitchGetProperty");
                        break;
                }
            }

            this.Finish();
        }
    }
}
