using UnityEngine;

/// <summary>
/// Put on the respawn checkpoints between rooms: the first time the player passes one while the
/// countdown runs, the countdown gets ExtraTime more seconds.
/// </summary>
public class LevelTimerExtender : MonoBehaviour
{
	public float ExtraTime = 15f;

	private bool mUsed;

	void OnTriggerEnter(Collider other)
	{
		if (mUsed || !(other is CharacterController) || other.tag != "Player")
		{
			return;
		}
		LevelTimer timer = LevelTimer.Instance;
		if (timer != null && timer.IsActive)
		{
			timer.AddTime(ExtraTime);
			mUsed = true;
		}
	}
}
