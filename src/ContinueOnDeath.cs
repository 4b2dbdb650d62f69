using UnityEngine;

/// <summary>
/// Lets the player continue after dying: once the death animation has ended the player comes back
/// at the last respawn point (set by the PlayerRespawnCheckpoint volumes) with full health. Each
/// continue is a stats event, which raises the threat.
/// </summary>
[AddComponentMenu("Welvidex/Characters/Continue On Death")]
public class ContinueOnDeath : MonoBehaviour
{
	private bool mIsRespawning;

	/// <summary> Where the player comes back; the start position until a checkpoint is reached. </summary>
	public Vector3 CurrentRespawnPoint { get; set; }

	void Awake()
	{
		CurrentRespawnPoint = transform.position;
	}

	/// <summary>
	/// Called by the dying state on every frame after the death animation; the first call
	/// respawns the player.
	/// </summary>
	public void OnDeathAnimEnd()
	{
		if (mIsRespawning)
		{
			return;
		}
		mIsRespawning = true;

		HudThreatTimer threatTimer = FindObjectOfType(typeof(HudThreatTimer)) as HudThreatTimer;
		if (threatTimer != null)
		{
			threatTimer.OnPlayerWillRespawn();
		}

		Respawn();

		if (threatTimer != null)
		{
			threatTimer.OnPlayerRespawn();
		}
		mIsRespawning = false;
	}

	private void Respawn()
	{
		transform.position = CurrentRespawnPoint;

		Health health = GetComponent<Health>();
		if (health != null)
		{
			health.OnCreated();
		}

		// Clears the character's dying state and puts it back to idle.
		Character character = GetComponent<Character>();
		if (character != null)
		{
			character.OnDespawned();
			character.OnSpawned();
			character.State<CSIdle>().Activate();
		}

		StatsModel statsModel = GameStateManager.statsModel;
		if (statsModel != null)
		{
			statsModel.AddEvent(StatsEventTypes.ContinueOnDeath, 1, gameObject);
		}
	}
}
