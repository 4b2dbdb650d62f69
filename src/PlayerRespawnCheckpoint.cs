using UnityEngine;

/// <summary>
/// Sets the respawn point for the player on the death behavior
/// </summary>
public class PlayerRespawnCheckpoint : MonoBehaviour
{

	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name='other'>
	/// Other.
	/// </param>
	void OnTriggerEnter(Collider other)
	{
		// Only the player's CharacterController counts. The respawn point becomes this trigger's
		// position, not the player's.
		if ((other is CharacterController) && (other.tag == "Player"))
		{
			ContinueOnDeath cod = other.GetComponent<ContinueOnDeath>();
			if (cod != null)
			{
				cod.CurrentRespawnPoint = transform.position;
			}
		}
	}

	void OnDrawGizmos()
	{
		if (Application.isPlaying)
		{
			// Needs a BoxCollider and draws only in play mode.
			BoxCollider bc = GetComponent<BoxCollider>();
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(transform.position + bc.center, bc.size);
		}
	}
}
