/*
 * Shared base for the PlayMaker actions that work with a scene component implementing IRefObject.
 * Subclasses resolve that component from an FsmOwnerDefault and register themselves with it. The
 * component can then call SendEvent with an index into mEvents, and the subclass unregisters again
 * on exit. Null-checked helpers read and write FSM variables, logging an error and falling back to
 * a default when no variable is assigned.
 */
namespace PmaActions
{
	using HutongGames.PlayMaker;
	using UnityEngine;
	using System;

	public class RefBase<RefType> : FsmStateAction
		where RefType : MonoBehaviour, IRefObject
	{
		/// <summary>
		/// Filled by subclasses and indexed by their own Events enum; a null slot means no event is
		/// wired for that index.
		/// </summary>
		protected FsmEvent[] mEvents;

		public void SendEvent(int eventIndex)
		{
			// An out-of-range index or an unset array logs an error, while an in-range index whose
			// slot is null is silently ignored. For example, with 4 slots, index 4 logs and index
			// 2 with no event does nothing.
			if ((mEvents != null) && (eventIndex >= 0) && (eventIndex < mEvents.Length))
			{
				if (mEvents[eventIndex] != null)
				{
					Fsm.Event(mEvents[eventIndex]);
				}
			} 
			else
			{
				Debug.LogError("PmaInteractableEvent: invalid eventIndex.");
			}
		}

		/// <summary>
		/// Returns null both when the owner resolves to no GameObject (silently) and when the
		/// object lacks the component (logged), so callers must null-check the result.
		/// </summary>
		protected RefType GetRefComponent(FsmOwnerDefault owner)
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(owner);

			RefType component = null;

			if (go != null)
			{
				component = go.GetComponent<RefType>();

				if (component == null)
				{
					// In the format string, {0} is the object name and {1} is the component type
					// name, which is used twice.
					Debug.LogError(string.Format("{1}Action: Target object {0} doesn't have a {1} component.",
					                             go.name, typeof(RefType).Name));
				}
			}

			return component;
		}

		protected void AddToRefComponent(FsmOwnerDefault owner)
		{
			RefType component = GetRefComponent(owner);

			if (component != null)
			{
				// Registration is what lets the component call SendEvent on this action; pair it
				// with RemoveFromRefComponent when the state exits.
				component.AddPmaAction(this);
			}
		}

		protected void RemoveFromRefComponent(FsmOwnerDefault owner)
		{
			RefType component = GetRefComponent(owner);
			
			if (component != null)
			{
				component.RemovePmaAction(this);
			}
		}

		/////////// Variable setters/getters

		protected void SetBoolVariable(FsmBool variable, bool val, string actionName)
		{
			// IsNone is true when the field is set to no variable in the editor; both that and
			// null count as unassigned.
			if ((variable != null) && (!variable.IsNone))
			{
				variable.Value = val;
			}
			else
			{
				Debug.LogError(String.Format("{0}: No variable specified to store the boolean value in.", actionName));
			}
		}

		protected void SetIntVariable(FsmInt variable, int val, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				variable.Value = val;
			}
			else
			{
				Debug.LogError(String.Format("{0}: No variable specified to store the int value in.", actionName));
			}
		}

		protected void SetFloatVariable(FsmFloat variable, float val, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				variable.Value = val;
			}
			else
			{
				Debug.LogError(String.Format("{0}: No variable specified to store the float value in.", actionName));
			}
		}

		protected void SetGameObjectVariable(FsmGameObject variable, GameObject val, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				variable.Value = val;
			}
			else
			{
				Debug.LogError(String.Format("{0}: No variable specified to store the GameObject value in.", actionName));
			}
		}

		////////////

		protected bool GetBoolVariable(FsmBool variable, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				return variable.Value;
			}
			
			// After logging, the getters return the type's default (false, 0, 0.0f, null), so a
			// missing variable can't be told apart from a stored default by the returned value
			// alone.
			Debug.LogError(String.Format("{0}: No variable specified to get the boolean value.", actionName));
			return false;
		}

		protected int GetIntVariable(FsmInt variable, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				return variable.Value;
			}
			
			Debug.LogError(String.Format("{0}: No variable specified to get the int value.", actionName));
			return 0;
		}

		protected float GetFloatVariable(FsmFloat variable, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				return variable.Value;
			}
			
			Debug.LogError(String.Format("{0}: No variable specified to get the float value.", actionName));
			return 0.0f;
		}

		protected GameObject GetGameObjectVariable(FsmGameObject variable, string actionName)
		{
			if ((variable != null) && (!variable.IsNone))
			{
				return variable.Value;
			}
			
			Debug.LogError(String.Format("{0}: No variable specified to get the GameObject value.", actionName));
			return null;
		}
	}
}
