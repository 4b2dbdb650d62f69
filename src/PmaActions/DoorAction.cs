/*
 * Gets a Door through the inherited GetRefComponent, applies one chosen command to it, and
 * finishes on the same frame. Activate and Deactivate set the door's IsActive flag directly. Lock,
 * Unlock, Open and Close call the matching Door methods. If no door is found, the action does
 * nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Tell a door object in the scene to execute an action.")]
    public class DoorAction : RefBase<Door>
    {
        [CheckForComponent( typeof( Door ) )]
        [Tooltip("The door game object that should execute the action.")]
        public FsmOwnerDefault DoorObject;

        [Tooltip("What the door should do.")]
        public Actions Action;

        public override void Reset()
        {
            DoorObject = null;
            Action = Actions.None;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            Door door = GetRefComponent(DoorObject);
            if (door != null)
            {
                switch ( Action )
                {
                    // None is the Reset default, so an unconfigured action logs an error instead
                    // of doing nothing quietly.
                    case Actions.None:
                        Debug.LogError("DoorAction: No action specified.");
                        break;
                    case Actions.Activate:
                        door.IsActive = true;
                        break;
                    case Actions.Deactivate:
                        door.IsActive = false;
                        break;
                    case Actions.Lock:
                        door.Lock();
                        break;
                    case Actions.Unlock:
                        door.Unlock();
                        break;
                    case Actions.Open:
                        door.Open();
                        break;
                    case Actions.Close:
                        door.Close();
                        break;
                    // All seven members have their own case, so only an integer cast outside the
                    // enum reaches this.
                    default:
                        break;
                }
            }

            Finish();
        }

        public enum Actions
        {
            None,
            Activate,
            Deactivate,
            Lock,
            Unlock,
            Open,
            Close
        }
    }
}
