using UnityEngine;

/// <summary>
/// Threat reducer pickup.  Adjusts the threat count or adds time to the countdown timer.
/// </summary>
[AddComponentMenu("Welvidex/Object/Pickups/Threat Reducer")]
public class ThreatReducerPickup : InventoryItem
{
	public float				ThreatChange = -1.0f;		//How much the threat count will be adjusted on pick-up.
	public float				TimerPauseSeconds = 10.0f;	//How many second the timer gets paused for if we picked up this threat reducer without needing it.

	/// <summary>
	/// Always true, so whenever a ThreatMeter is found the pickup is consumed immediately instead
	/// of being stored.
	/// </summary>
	private static readonly bool ApplyImmediately = true;

	/// <summary>
	/// Called by Inventory for validating an item pickup event. 
	/// If you want to do stackable crap or other tricky operations you'd do it here and return false.
	/// Override per item derivation as necessary.
	/// </summary>
	/// <returns><c>true</c>, if add was called, <c>false</c> otherwise.</returns>
	/// <param name="inventory">Inventory.</param>
	public override bool OnAdd(Inventory inventory)
	{
		if (ApplyImmediately)
		{
			ThreatMeter threatMeter = ((inventory != null) ? inventory.GetComponent<ThreatMeter>() : null);
			if (threatMeter != null)
			{
				// Threat is reduced only below the maximum. At the maximum, an active timer is
				// paused instead, and the pickup is despawned in that branch too.
				if (threatMeter.CurrentThreatValue < threatMeter.MaxThreatValue)
				{
					// Clamped to the range 1 to MaxThreatValue, e.g. current 2 with a change of -3
					// gives 1, never 0 or below.
					float newThreat = Mathf.Clamp(threatMeter.CurrentThreatValue + ThreatChange, 1.0f, threatMeter.MaxThreatValue);
					threatMeter.CurrentThreatValue = newThreat;

					CharacterSpawnPool.Despawn(gameObject);
				}
				else if ((TimerPauseSeconds > 0) && (threatMeter.Timer != null) && threatMeter.Timer.IsActive)
				{
					threatMeter.Timer.Delay(TimerPauseSeconds, false);

					CharacterSpawnPool.Despawn(gameObject);
				}

				// With a meter present the item never enters the inventory. Without one, true is
				// returned and it is kept as an ordinary item.
				return false;
			}
		}

		return true;
	}
}
