using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Set the alert state of an AI in the Scene.")]
    public class AISetAlertState : AIActionBase
    {
        [Tooltip("SetAlertState Action - What alert state to set on the AI.")]
        public AIController.AlertStates NewAlertState;

        public override void Reset()
        {
            base.Reset();
            NewAlertState = AIController.AlertStates.Normal;
        }

        protected override void ExecuteAIAction(AIController ai)
        {
            ai.AlertState = NewAlertState;

            // Depends on enum order: Alert and every state declared after it also add the
            // Player-tagged object as a target of the AI's senses.
            if (NewAlertState >= AIController.AlertStates.Alert)
            {
                Senses senses = ai.GetComponent<Senses>();
                if (senses != null)
                {
                    senses.AddTarget(GameObject.FindGameObjectWithTag("Player"));
                }
            }
        }
    }
}
