using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Base class for interactable actions.
    /// </summary>
    public class InteractableAction : FsmStateAction
    {
        /// <summary>
        /// Retrieve a specific interactable component.
        /// </summary>
        /// <param name="owner">
        /// The interactable gameObject.
        /// </param>
        /// <typeparam name="T">
        /// This is the specific interactable component type (must be a componet of Interactable)
        /// </typeparam>
        protected T GetInteractable<T>(FsmOwnerDefault owner) where T : Interactable
        {
            // Resolves the owner setting to either this FSM's object or a specified one. If that
            // gives no object, null is returned without a log entry.
            GameObject o = base.Fsm.GetOwnerDefaultTarget(owner);
            T interactable = null;
            if (o != null)
            {
                // Only an object that exists but lacks T is logged, naming both the type and the
                // object.
                interactable = o.GetComponent<T>();
                if (interactable == null)
                {
                    Debug.LogError("" + typeof(T).Name + "Action: Target object " + o.name + " doesn't have a " + typeof(T).Name + " component.");
                }
            }

            // Callers must check for null, since it is returned both for a missing object and for
            // a missing component.
            return interactable;
        }

        /// <summary>
        /// Sets the bool variable value only if the variable is not 'none' and reports any errors if it is.
        /// </summary>
        /// <param name="variable">
        /// The bool variable to set.
        /// </param>
        /// <param name="val">
        /// The new value.
        /// </param>
        /// <param name="actionName">
        /// The name of the action.
        /// </param>
        protected void SetBoolVariable(FsmBool variable, bool val, string actionName)
        {
            // variable itself must not be null. A variable set to None is reported rather than
            // written, and its previous value stays as it was.
            if (!variable.IsNone)
            {
                variable.Value = val;
            }
            else
            {
                Debug.LogError(string.Format("{0}: No variable specified to store the boolean value in.", actionName));
            }
        }
        
        /// <summary>
        /// Sets the int variable value only if the variable is not 'none' and reports any errors if it is.
        /// </summary>
        /// <param name="variable">
        /// The int variable to set.
        /// </param>
        /// <param name="val">
        /// The new value.
        /// </param>
        /// <param name="actionName">
        /// The name of the action.
        /// </param>
        protected void SetIntVariable(FsmInt variable, int val, string actionName)
        {
            // Same rule as SetBoolVariable: a None variable is logged, not written.
            if (!variable.IsNone)
            {
                variable.Value = val;
            }
            else
            {
                Debug.LogError(string.Format("{0}: No variable specified to store the int value in.", actionName));
            }
        }
        
        /// <summary>
        /// Sets the float variable value only if the variable is not 'none' and reports any errors if it is.
        /// </summary>
        /// <param name="variable">
        /// The float variable to set.
        /// </param>
        /// <param name="val">
        /// The new value.
        /// </param>
        /// <param name="actionName">
        /// The name of the action.
        /// </param>
        protected void SetFloatVariable(FsmFloat variable, float val, string actionName)
        {
            // Same rule as SetBoolVariable: a None variable is logged, not written.
            if (!variable.IsNone)
            {
                variable.Value = val;
            }
            else
            {
                Debug.LogError(string.Format("{0}: No variable specified to store the float value in.", actionName));
            }
        }
    }
}
