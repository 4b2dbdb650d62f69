/*
 * Reads one boolean state of a Door into an FSM variable when the state is entered. The door is
 * resolved through GetRefComponent, the DoorBoolProperties value picks IsActive, IsLocked or
 * IsOpen to copy, and then the action finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Get Door properties
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Set a variable with the value of a door's property.")]
    public class DoorGetProperty : RefBase<Door>
    {
        [CheckForComponent(typeof(Door))]
        [Tooltip("The door game object to get properties from.")]
        public FsmOwnerDefault DoorObject;

        /// <summary>
        /// None leaves BoolResult untouched.
        /// </summary>
        [Tooltip("Which boolean property to return.")]
        public DoorBoolProperties BoolProperty;

        [UIHint(UIHint.Variable)]
        [Tooltip("The boolean variable to set with the property.")]
        public FsmBool BoolResult;
        
        public override void Reset()
        {
            DoorObject = null;
            BoolProperty = DoorBoolProperties.None;
            BoolResult = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Door d = GetRefComponent(DoorObject);
            // When no Door is resolved, nothing is read and BoolResult keeps its old value, but
            // the action still finishes.
            if (d != null)
            {
                switch (BoolProperty)
                {
                    case DoorBoolProperties.None:
                        break;
                    case DoorBoolProperties.IsActive:
                        SetBoolVariable(BoolResult, d.IsActive, "DoorGetProperty");
                        break;
                    case DoorBoolProperties.IsLocked:
                        SetBoolVariable(BoolResult, d.IsLocked, "DoorGetProperty");
                        break;
                    case DoorBoolProperties.IsOpen:
                        SetBoolVariable(BoolResult, d.IsOpen, "DoorGetProperty");
                        break;
                }
            }

            // This runs on every path, so the value is sampled once per entry and not tracked
            // afterwards.
            this.Finish();
        }
    }
}
