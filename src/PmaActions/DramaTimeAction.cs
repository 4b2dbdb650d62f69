/*
 * Queues a time scale change on the DramaTime singleton when the state is entered, and optionally
 * a second queued change back to a scale of 1. Both requests are handed over at once and the
 * action finishes, so the timing is left to DramaTime.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions 
{
    /// <summary>
    /// Control drama time actions.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Trigger a drama time.")]
    public class DramaTimeAction : FsmStateAction
    {
        [Tooltip ("The delay before this transition starts (0 = start immediately).")]
        public float delay;

        [Tooltip ("The time scale to transition to (1 = realtime).")]
        public float timeScale;

        [Tooltip ("The duration to transition to the new time scale (0 = transition immediately).")]
        public float transitionDuration;

        /// <summary>
        /// This is counted from the same start as delay, so the reset is queued at delay +
        /// resetAfter.
        /// </summary>
        [Tooltip ("If this is greater than zero, the time scale will be reset this many seconds after start.")]
        public float resetAfter;

        [Tooltip ("The duration to transition for reset (0 = transition immediately).")]
        public float resetTransitionDuration;
        
        
        public override void Reset()
        {
            delay = 0.0f;
            timeScale = 1.0f;
            transitionDuration = 0.5f;
            resetAfter = 2.0f;
            resetTransitionDuration = 0.5f;
        }
        
        public override void OnEnter()
        {
            base.OnEnter();

            DramaTime.instance.QueueShiftTimeScale (delay, timeScale, transitionDuration);
            // With the defaults (delay 0, resetAfter 2) the reset to 1.0 is queued at 2 and fades
            // over 0.5; with delay 1 it is queued at 3. Zero or less queues only the first shift.
            if (resetAfter > 0.0f) {
                DramaTime.instance.QueueShiftTimeScale (delay + resetAfter, 1.0f, resetTransitionDuration);
            }
            
            this.Finish();
        }
    }
}
