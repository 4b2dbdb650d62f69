/*
 * On Start, queues a shift to timeScale after delay and, when resetAfter is positive, a shift back
 * to normal speed after a further resetAfter seconds.
 */
using UnityEngine;

public class DramaTimeTrigger : MonoBehaviour {
    public float transitionDuration;

    public float delay = 0.1f;
    public float timeScale = 0.25f;

    public float resetAfter = 0.5f;
    public float resetTransitionDuration = 1f;

    private void Start() {
        // A delay of zero or less makes DramaTime apply this shift immediately.
        DramaTime.instance.QueueShiftTimeScale(delay, timeScale, transitionDuration);
        if (resetAfter > 0f) {
            // Both delays count from Start, so the defaults queue the reset at 0.6 s.
            DramaTime.instance.QueueShiftTimeScale(delay + resetAfter, 1f,
                resetTransitionDuration);
        }
    }
}
