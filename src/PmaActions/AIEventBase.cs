/*
 * Base for PlayMaker actions that pass an AI event into the FSM. On entry it puts TheEvent into
 * slot 0 of the inherited mEvents array and registers with the AI through AddToRefComponent. On
 * exit it unregisters.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    public abstract class AIEventBase : RefBase<AIController>
    {
        [CheckForComponent( typeof( AIController ) )]
        [Tooltip( "The AI game object that will trigger this event." )]
        public FsmOwnerDefault AIObject;

        public FsmEvent TheEvent;

        public override void Reset()
        {
            AIObject = null;
            TheEvent = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The array is made once and then reused; slot 0 is rewritten on every entry, so a
            // changed TheEvent still takes effect.
            if (mEvents == null)
            {
                mEvents = new FsmEvent[1];
            }
            mEvents[0] = TheEvent;
            AddToRefComponent( AIObject );

            Finish();
        }

        public override void OnExit()
        {
            base.OnExit();
            RemoveFromRefComponent( AIObject );
        }
    }
}
