using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions {
    /// <summary>
    /// Receive events from a elevator object.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Receive events from a elevator object in the scene.")]
    public class ElevatorEvent : RefBase<Elevator>
    {
        [CheckForComponent(typeof(Elevator))]
        [Tooltip("The elevator game object that this action refers to.")]
        public FsmOwnerDefault ElevatorObject;
        
        [Tooltip("Event to send when the elevator is locked.")]
        public FsmEvent LockedEvent;
        
        [Tooltip("Event to send when the elevator is unlocked.")]
        public FsmEvent UnlockedEvent;
        
        [Tooltip("Event to send when the elevator is opened.")]
        public FsmEvent OpenedEvent;
        
        [Tooltip("Event to send when the elevator is closed.")]
        public FsmEvent ClosedEvent;

        /// <summary>
        /// Possible events to listen for.
        /// </summary>
        public enum Events
        {
            Locked,
            Unlocked,
            Opened,
            Closed
        }
        
        /// <summary>
        /// Static, so the Events enum is counted once and the count is shared by every
        /// ElevatorEvent. Each event class keeps its own count.
        /// </summary>
        private static int mEventsCount = 0;
        

        public override void Reset()
        {
            ElevatorObject = null;
            LockedEvent = null;
            UnlockedEvent = null;
            OpenedEvent = null;
            ClosedEvent = null;
        }

        // Code that runs when entering the state.
        public override void OnEnter()
        {
            // Base method must be called first.
            base.OnEnter();

            // setup arrays of valid event indexes
            if (mEventsCount == 0)
            {
                mEventsCount = System.Enum.GetNames(typeof(Events)).Length;
            }
            
            if (mEvents == null)
            {
                // The array is created once per action instance and reused on later entries. Only
                // its slots are refilled below.
                mEvents = new FsmEvent[mEventsCount];
            }

            // note: make sure we add these events in the proper order
            mEvents[(int)Events.Locked] = LockedEvent;
            mEvents[(int)Events.Unlocked] = UnlockedEvent;
            mEvents[(int)Events.Opened] = OpenedEvent;
            mEvents[(int)Events.Closed] = ClosedEvent;
            
            // Slots are filled before registering, so index 0 to 3 map to Locked, Unlocked, Opened
            // and Closed. Finish below does not end the registration, which lasts until OnExit.
            AddToRefComponent(ElevatorObject);
            
            this.Finish();
        }

        public override void OnExit()
        {
            // Base method must be called first.
            base.OnExit();

            // Must use the same ElevatorObject as OnEnter so that the registration made there is
            // the one removed.
            RemoveFromRefComponent(ElevatorObject);
        }
    }
}
