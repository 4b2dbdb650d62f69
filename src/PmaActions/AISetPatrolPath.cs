/*
 * Gives the AI's AIPathFollow state a new patrol path, and can also set the AI's ForcePathFollow
 * flag.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
	[ActionCategory("Welvidex")]
    [Tooltip("Set a new Patrol Path for the AI.")]
    public class AISetPatrolPath : AIActionBase
    {
        [Tooltip("SetPatrolPath Action - New Patrol Path to follow.")]
        public AIMovementPath NewPatrolPath;

        public bool ForcePathFollow;

        public override void Reset()
        {
            base.Reset();
            NewPatrolPath = null;
        }

        protected override void ExecuteAIAction( AIController ai )
        { 
            // A null path skips the assignment, but the flag below is still applied.
            if ( NewPatrolPath != null )
            {
                AIPathFollow pathFollow = ai.State<AIPathFollow>();
                if (pathFollow != null)
                {
                    pathFollow.CurrentPath = NewPatrolPath;
                }
            }
            // Leaving this unchecked never clears a flag that is already set on the AI.
            if (ForcePathFollow)
            {
                ai.ForcePathFollow = true;
            }
        }
    }
}
