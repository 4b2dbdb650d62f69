using UnityEngine;

/// <summary>
/// A trigger volume inside an FX_ActivationVolumeExcluder's volume: while the player is in here
/// the excluder's objects stay off. Active while the player is inside; each change makes the
/// excluders that use this volume check their objects again.
/// </summary>
public class FX_ExcluderVolume : MonoBehaviour
{
	protected bool mIsActive = false;

	public bool IsActive
	{
		get { return mIsActive; }
	}

	public void Awake()
	{
		PlayerController player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		mIsActive = (player != null && collider != null && collider.bounds.Contains(player.transform.position));
	}

	public void OnTriggerEnter(Collider other)
	{
		if (!mIsActive && other.GetComponent<PlayerController>() != null)
		{
			mIsActive = true;
			UpdateExcluders();
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (mIsActive && other.GetComponent<PlayerController>() != null)
		{
			mIsActive = false;
			UpdateExcluders();
		}
	}

	private void UpdateExcluders()
	{
		foreach (FX_ActivationVolumeExcluder volume in FindObjectsOfType(typeof(FX_ActivationVolumeExcluder)))
		{
			if (volume.excluder == this)
			{
				volume.TriggerActivation();
			}
		}
	}
}
