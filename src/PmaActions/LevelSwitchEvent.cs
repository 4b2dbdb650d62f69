using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions {
    /// <summary>
    /// Receive events from a LevelSwitch object.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Receive events from a level switch object in the scene.")]
    public class LevelSwitchEvent : RefBase<LevelSwitch>
    {
        [Tooltip("The level switch game object that this action refers to.")]
        public FsmOwnerDefault LevelSwitchObject;
        
        [Tooltip("Event to send when the player presses the switch.")]
        public FsmEvent PressedEvent;
        
        [Tooltip("Event to send when the switch changes to state 1.")]
        public FsmEvent State1Event;
        
        [Tooltip("Event to send when the switch changes to state 2.")]
        public FsmEvent State2Event;
        
        [Tooltip("Event to send when the switch changes to state 3.")]
        public FsmEvent State3Event;

        /// <summary>
        /// Possible events to listen for.
        /// </summary>
        public enum Events
        {
            Pressed,
            State1,
            State2,
            State3
        }

        /// <summary>
        /// Static, so the Events enum is counted once and the count is shared by every
        /// LevelSwitchEvent. Each event class keeps its own count.
        /// </summary>
        private static int mEventsCount = 0;

        public override void Reset()
        {
            LevelSwitchObject = null;
            PressedEvent = null;
            State1Event = null;
            State2Event = null;
            State3Event = null;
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
            mEvents[(int)Events.Pressed] = PressedEvent;
            mEvents[(int)Events.State1] = State1Event;
            mEvents[(int)Events.State2] = State2Event;
            mEvents[(int)Events.State3] = State3Event;

            // Slots are filled before registering, so index 0 to 3 map to Pressed, State1, State2
            // and State3. Finish below does not end the registration, which lasts until OnExit.
            AddToRefComponent(LevelSwitchObject);

            this.Finish();
        }

        public override void OnExit()
        {
            // Base method must be called first.
            base.OnExit();

            // Must use the same LevelSwitchObject as OnEnter so that the registration made there
            // is the one removed.
            RemoveFromRefComponent(LevelSwitchObject);
        }
    }
}
