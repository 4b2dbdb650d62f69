using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Base class for interactable script events
    /// </summary>
    public class InteractableEvent : InteractableAction
    {
        /// <summary>
        /// We store our events here.
        /// </summary>
        protected FsmEvent[] mEvents;

        /// <summary>
        /// Sends an event based on an index.
        /// </summary>
        /// <param name="eventIndex">
        /// Index of the event in the mEvents array.
        /// </param>
        public void SendEvent(int eventIndex)
        {
            // Indexes come from each subclass's Events enum. An index outside the array, or an
            // array not yet created, is logged rather than thrown.
            if (mEvents != null && eventIndex >= 0 && eventIndex < mEvents.Length)
            {
                if (mEvents[eventIndex] != null)
                {
                    // The event is sent to this action's own FSM.
                    base.Fsm.Event(mEvents[eventIndex]);
                }
                else
                {
                    // A slot is null when its event field was left empty in the action.
                    Debug.LogError("PmaInteractableEvent: missing event for index " + eventIndex);
                }
            }
            else
            {
                Debug.LogError("PmaInteractableEvent: invalid eventIndex.");
            }
        }

        /// <summary>
        /// Add this event's PMA events to an interactable object.
        /// </summary>
        protected void AddToInteractable<T>(FsmOwnerDefault owner)  where T : Interactable
        {
            T i = GetInteractable<T>(owner);

            if (i != null)
            {
                // Registration is skipped when the component is missing, and GetInteractable has
                // already logged that case.
                i.AddPmaAction(this);
            }
        }

        /// <summary>
        /// Remove this action and its events from an interactable object.
        /// </summary>
        /// <param name="owner">
        /// The interactable object.
        /// </param>
        protected void RemoveFromInteractable<T>(FsmOwnerDefault owner) where T : Interactable
        {
            T i = GetInteractable<T>(owner);
            
            if (i != null)
            {
                // Must be given the same owner as the matching AddToInteractable call.
                i.RemovePmaAction(this);
            }
        }
    }
}
