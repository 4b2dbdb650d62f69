/*
 * Marks an object as attachable under a slot name. When it is destroyed outside application quit,
 * it asks its owning Attachments to drop it.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Attachment/Attachable")]
public class Attachable : MonoBehaviour
{
	public string AttachName;
	public bool DestroyOnDeath = true;

	public Attachments Owner
	{
		get;
		set;
	}

	public bool IsAttached
	{
		get
		{
			return Owner != null;
		}
	}

	private bool mIsApplicationQuit;

    public void OnApplicationQuit()
	{
		mIsApplicationQuit = true;
	}

	public void OnDestroy()
	{
		if (!mIsApplicationQuit &&
			Owner != null &&
            gameObject != null)
		{	
			Owner.RemoveObject(gameObject);
		}
	}
}
