using UnityEngine;

/// <summary>
/// Add or subtract time from the level timer.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Level Timer Pickup")]
public class LevelTimerPickup : InventoryItem
{
    /// <summary>
    /// How much to change the timer by.
    /// </summary>
    public float TimerChange = 30f;

    /// <summary>
    /// On add
    /// </summary>
    public override bool OnAdd(Inventory inventory)
    {
        if(LevelGoalManager.Instance != null)
        {
            LevelGoalTimer timer = LevelGoalManager.Instance.FindGoal<LevelGoalTimer>();
            if(timer != null && timer.Timer != null)
            {
                // A negative TimerChange takes time away.
                timer.Timer.AddTime(TimerChange);
            }
        }

        // Destroyed even with no timer goal, so the pickup is spent either way.
        Destroy(gameObject);
        return false;
    }
}
