/*
 * Once AIActionBase has found the AIController, this looks up the AI's AIRadio state and forces a
 * radio call. An AI without that state is left unchanged.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Force the AI to call in on the radio.")]
    public class AIForceRadio : AIActionBase
    {
        protected override void ExecuteAIAction( AIController ai )
        {
            if (ai != null)
            {
                AIRadio radio = ai.State<AIRadio>();
                if (radio != null)
                {
                    radio.ForceAIRadio();
                }
            }
        }
    }
}
