/*
 * Sets and starts the countdown of the level's timer goal when the state is entered. The duration
 * is read from an FSM float, the goal is found through LevelGoalManager, and the action finishes
 * at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Control level goal timer actions.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Trigger a level countdown timer.")]
    public class LevelTimerAction : FsmStateAction
    {
        [Tooltip("How long the countdown timer should be in seconds.")]
        public FsmFloat Duration;

        public override void Reset()
        {
            // The default of 30 seconds is assigned through FsmFloat's conversion from float.
            Duration = 30.0f;
        }
        
        public override void OnEnter()
        {
            base.OnEnter();

            // Without a LevelGoalManager instance, nothing happens and nothing is logged.
            if (LevelGoalManager.Instance != null)
            {
                float d = 0.0f;
                if (Duration != null && !Duration.IsNone)
                {
                    // If Duration is unset, an error is logged, but d stays 0 and the timer below
                    // is still set to 0 and activated.
                    d = Duration.Value;
                }
                else
                {
                    DMDebug.LogError("LevelTimerAction: No value specified for Duration.");
                }

                LevelGoalTimer goal = LevelGoalManager.Instance.FindGoal<LevelGoalTimer>();
                if (goal != null && goal.Timer != null)
                {
                    goal.Timer.SetTime(d);
                    // Activate comes after SetTime, so the new time is already in place.
                    goal.Timer.Activate();
                }
                else
                {
                    DMDebug.LogError("LevelTimerAction: No Timer level goal.  Add timer goal to Levels spreadsheet.");
                }
            }
            
            this.Finish();
        }
    }
}
