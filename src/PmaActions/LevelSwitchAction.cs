/*
 * Sets a LevelSwitch active or inactive when the state is entered. The switch is resolved through
 * GetRefComponent, the Actions value picks the write to IsActive, and the action finishes on every
 * path.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
	/// <summary>
	/// Change the state of a level switch object.
	/// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Tell a level switch object in the scene to execute an action.")]
    public class LevelSwitchAction : RefBase<LevelSwitch>
    {
        [Tooltip("The level switch game object that should execute the action.")]
        [CheckForComponent(typeof(LevelSwitch))]
        public FsmOwnerDefault LevelSwitchObject;

        /// <summary>
        /// The specific actions our level switch can handle.
        /// </summary>
        public enum Actions
        {
            /// <summary>
            /// This is the value Reset sets, and choosing it only logs an error.
            /// </summary>
            None,
            Activate,
            Deactivate
        }

        [Tooltip("What the level switch should do.")]
        public Actions Action;

        public override void Reset()
        {
            LevelSwitchObject = null;
            Action = Actions.None;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            LevelSwitch levelSwitch = GetRefComponent(LevelSwitchObject);
            // If no switch is resolved, the write is skipped with no message here.
            if (levelSwitch != null)
            {
                switch (Action)
                {
                    case Actions.None:
                        Debug.LogError("LevelSwitchAction: No action specified.");
                        break;
                    case Actions.Activate:
                        levelSwitch.IsActive = true;
                        break;
                    case Actions.Deactivate:
                        levelSwitch.IsActive = false;
                        break;
                }
            }

            // This runs whether or not anything was written, so each entry acts once.
            this.Finish();
        }
    }
}
