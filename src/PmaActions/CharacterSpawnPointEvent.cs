/*
 * Passes a spawn point's events into the FSM. On entry it fills the inherited mEvents array,
 * indexed by the Events enum, and registers with the spawn point through AddToRefComponent. On
 * exit it unregisters.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Receive events from a spawn point object in the scene.")]
    public class CharacterSpawnPointEvent : RefBase<CharacterSpawnPoint>
    {
        [CheckForComponent( typeof( CharacterSpawnPoint ) )]
        [Tooltip("The spawn point game object that this action refers to.")]
        public FsmOwnerDefault SpawnPointObject;

        [Tooltip("Event to send when the spawn point instantiates the template.")]
        public FsmEvent SpawnedEvent;

        public enum Events
        {
            Spawned,
            Reset
        }

        private static int mEventsCount = 0;
        

        public override void Reset()
        {
            SpawnPointObject = null;
            SpawnedEvent = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The member count is worked out once and kept in a static that all instances share;
            // with Spawned and Reset it is 2.
            if (mEventsCount == 0)
            {
                mEventsCount = System.Enum.GetNames(typeof(Events)).Length;
            }
            
            if (mEvents == null)
            {
                mEvents = new FsmEvent[mEventsCount];
            }
            // Only the Spawned slot is filled here; no field supplies an event for the Reset slot.
            mEvents[(int)Events.Spawned] = SpawnedEvent;
            AddToRefComponent( SpawnPointObject );

            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            RemoveFromRefComponent( SpawnPointObject );
        }
    }
}
