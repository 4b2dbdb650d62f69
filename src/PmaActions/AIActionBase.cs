/*
 * Base for PlayMaker actions that run one immediate command on an AI. On entering the state it
 * gets the AIController through the inherited GetRefComponent, calls the subclass's
 * ExecuteAIAction only when one is found, and then finishes on the same frame.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    public abstract class AIActionBase : RefBase<AIController>
    {
        [CheckForComponent(typeof(AIController))]
        [Tooltip("The AI game object that should execute the action.")]
        public FsmOwnerDefault AIObject;

        public override void Reset()
        {
            AIObject = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            AIController ai = GetRefComponent(AIObject);
            if (ai != null)
            {
                ExecuteAIAction(ai);
            }
            Finish();
        }

        protected abstract void ExecuteAIAction(AIController ai);
    }
}
