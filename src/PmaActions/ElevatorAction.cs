/*
 * Applies one chosen command to an Elevator component when the state is entered. The elevator is
 * resolved through GetRefComponent, and the Actions value picks either a write to IsActive or one
 * of the elevator's own methods. The action finishes straight away whatever happens.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions {
    /// <summary>
    /// Execute an action on a elevator object.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Tell a elevator object in the scene to execute an action.")]
    public class ElevatorAction : RefBase<Elevator>
    {
        [CheckForComponent(typeof(Elevator))]
        [Tooltip("The elevator game object that should execute the action.")]
        public FsmOwnerDefault ElevatorObject;

        /// <summary>
        /// The specific actions our elevator can handle.
        /// </summary>
        public enum Actions
        {
            /// <summary>
            /// This is the value Reset sets, and choosing it only logs an error.
            /// </summary>
            None,
            Activate,
            Deactivate,
            Lock,
            Unlock,
            Open,
            Close
        }

        [Tooltip("What the elevator should do.")]
        public Actions Action;

        public override void Reset()
        {
            ElevatorObject = null;
            Action = Actions.None;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Elevator elevator = GetRefComponent(ElevatorObject);
            // If no Elevator is resolved, the command is skipped with no message here and the
            // action still finishes.
            if (elevator != null)
            {
                switch (Action)
                {
                    case Actions.None:
                        Debug.LogError("ElevatorAction: No action specified.");
                        break;
                    case Actions.Activate:
                        // Activate and Deactivate write IsActive directly, while Lock, Unlock,
                        // Open and Close call the elevator's methods.
                        elevator.IsActive = true;
                        break;
                    case Actions.Deactivate:
                        elevator.IsActive = false;
                        break;
                    case Actions.Lock:
                        elevator.Lock();
                        break;
                    case Actions.Unlock:
                        elevator.Unlock();
                        break;
                    case Actions.Open:
                        elevator.Open();
                        break;
                    case Actions.Close:
                        elevator.Close();
                        break;
                }
            }

            // This runs on every path, so each state entry issues the command once.
            this.Finish();
        }
    }
}
