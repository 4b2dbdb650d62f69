/*
 * Turns the Senses component on the AI's object on or off by setting its enabled flag to Enable.
 * An AI without Senses is left alone.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Turn the senses on/off.")]
    public class AISetSensesEnabled : AIActionBase
    {
        public bool Enable;

        protected override void ExecuteAIAction(AIController ai)
        {
            if (ai != null)
            {
                Senses senses = ai.GetComponent<Senses>();
                if (senses != null)
                {
                    senses.enabled = Enable;
                }
            }
        }
    }
}
