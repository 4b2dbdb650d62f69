/*
 * Reads one boolean state of an Elevator into an FSM variable when the state is entered. The
 * elevator is resolved through GetRefComponent, the ElevatorBoolProperties value picks IsActive,
 * IsLocked or IsOpen to copy, and then the action finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Get Elevator properties
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Set a variable with the value of a elevator's property.")]
    public class ElevatorGetProperty : RefBase<Elevator>
    {
        [Tooltip("The elevator game object to get properties from.")]
        [CheckForComponent(typeof(Elevator))]
        public FsmOwnerDefault ElevatorObject;

        /// <summary>
        /// None leaves BoolResult untouched.
        /// </summary>
        [Tooltip("Which boolean property to return.")]
        public ElevatorBoolProperties BoolProperty;

        [Tooltip("The boolean variable to set with the property.")]
        [UIHint(UIHint.Variable)]
        public FsmBool BoolResult;
        
        public override void Reset()
        {
            ElevatorObject = null;
            BoolProperty = ElevatorBoolProperties.None;
            BoolResult = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Elevator elevator = GetRefComponent(ElevatorObject);
            // When no Elevator is resolved, nothing is read and BoolResult keeps its earlier
            // value, but the action still finishes.
            if (elevator != null)
            {
                switch (BoolProperty)
                {
                    case ElevatorBoolProperties.None:
                        break;
                    case ElevatorBoolProperties.IsActive:
                        SetBoolVariable(BoolResult, elevator.IsActive, "ElevatorGetProperty");
                        break;
                    case ElevatorBoolProperties.IsLocked:
                        SetBoolVariable(BoolResult, elevator.IsLocked, "ElevatorGetProperty");
                        break;
                    case ElevatorBoolProperties.IsOpen:
                        SetBoolVariable(BoolResult, elevator.IsOpen, "ElevatorGetProperty");
                        break;
                }
            }

            // This runs on every path, so the value is sampled once per entry and not kept in sync
            // afterwards.
            this.Finish();
        }
    }
}
