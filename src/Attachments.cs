/*
 * Keeps a fixed-capacity list of Attachable objects parented to named slots. AttachObject matches
 * the object's AttachName against AttachInfo, reparents it with that slot's offsets and records
 * it. AttachItem creates an inventory instance and sends it down the same path. RemoveObject swaps
 * the entry out and unparents it, and Attachable calls it when destroyed. Each LateUpdate
 * reapplies world or camera-relative rotations, and on destruction every still-owned object is
 * released and, if flagged, destroyed.
 */
using UnityEngine;

[System.Serializable]
public class AttachmentInfo
{
	public string AttachName;
	public Transform AttachTransform;
	public Vector3 AttachPosOffset;
	public Vector3 AttachRotOffset;
	public AttachmentTypes AttachmentType;
}

[AddComponentMenu("Welvidex/Systems/Attachment/Attachments")]
public class Attachments : MonoBehaviour
{
	/// <summary>
	/// Pairs the matched slot info with the object attached to it; entries are held by value in
	/// mAttachedObjects.
	/// </summary>
	private struct AttachData
	{
		public AttachmentInfo info;
		public Attachable attachable;
	}
	
	public int MaxAttachments = 4;
	public AttachmentInfo[] AttachInfo;

	// Variables
	private AttachData[] mAttachedObjects;
	/// <summary>
	/// Only the first mAttachedObjectCount entries are live; entries past it have null fields.
	/// </summary>
	private int mAttachedObjectCount = 0;
	private bool mIsApplicationQuit;

	public Attachments()
	{
		// Sized from the field's default before any inspector value is applied; AttachObject grows
		// the array when MaxAttachments ends up larger.
		mAttachedObjects = new AttachData[MaxAttachments];
	}

	/// <summary>
	/// Returns true only when obj has an unowned Attachable, a free slot exists and AttachInfo has
	/// a matching name with a transform. Every failure logs a warning and leaves obj unparented.
	/// </summary>
	public bool AttachObject(GameObject obj)
	{
		bool isAttahced = false;
		Attachable attachable = obj.GetComponent<Attachable>();
		if (attachable != null)
		{
			if (attachable.Owner != null)
			{
				DMDebug.LogWarning("Attachments: object " + attachable.name + " is already attached to " + attachable.Owner.name);
			}
			else if (mAttachedObjectCount < MaxAttachments)
			{
				if (mAttachedObjects.Length < MaxAttachments)
				{
					System.Array.Resize(ref mAttachedObjects, MaxAttachments);
				}
				// Only the first AttachInfo entry with the same name is used, even if it lacks a
				// transform.
				for (int i = 0; i < AttachInfo.Length; ++i)
				{
					if (AttachInfo[i].AttachName == attachable.AttachName)
					{
						if (AttachInfo[i].AttachTransform != null)
						{
							mAttachedObjects[mAttachedObjectCount].attachable = attachable;
							mAttachedObjects[mAttachedObjectCount].info = AttachInfo[i];

							// A struct copy, taken after the slot is filled so the steps below use
							// the stored values.
							AttachData data = mAttachedObjects[mAttachedObjectCount];
							++mAttachedObjectCount;

							attachable.Owner = this;
							// Parenting comes before the offsets so they are measured in the slot
							// transform's local space.
							attachable.transform.parent = data.info.AttachTransform;
							attachable.transform.localRotation = Quaternion.Euler(data.info.AttachRotOffset);
							attachable.transform.localPosition = data.info.AttachPosOffset;
							isAttahced = true;
						}
						else // info missing transform
						{
							DMDebug.LogWarning("Attachements: missing AttachTransform for attachment '" + attachable.AttachName + "' for object " + obj.ToString());
						}
						break;
					}
				}
				if (!isAttahced) // couldn't find attach info
				{
					DMDebug.LogWarning("Attachments: couldn't find AttachmentInfo " + attachable.AttachName + " for object " + obj.ToString());
				}
			}
			else // no room for more attachments
			{
				DMDebug.LogWarning("Attachements: Not enough attachement slots, increase MaxAttachments?");
			}
		}
		else // missing attachable component
		{
			DMDebug.LogWarning("Attachments: Missing Attachable component on " + obj.ToString())	;
		}

		return isAttahced;
	}
	
	/// <summary>
	/// Instantiates the item and returns it attached, or destroys it and returns null when it has
	/// no Attachable or AttachObject refuses it.
	/// </summary>
	public GameObject AttachItem(InventoryItemDef item)
	{
		GameObject attachedObj = item.CreateInstance();
		Attachable attachable = attachedObj.GetComponent<Attachable>();
		if(attachable)
		{
			// The layer is copied to the whole new hierarchy before it is attached.
			DMGameObject.SetLayerRecursively(attachedObj, gameObject.layer); // match layer of this obj		
			if (AttachObject(attachedObj))
			{
				return attachedObj;
			}
		}
		
		// Failed to attach
		Destroy(attachedObj);
		return null;
	}

	/// <summary>
	/// Does nothing unless obj's Attachable is owned by this component.
	/// </summary>
	public void RemoveObject(GameObject obj)
	{
		Attachable attachable = obj.GetComponent<Attachable>();

		if (attachable != null)
		{
			if (attachable.Owner == this)
			{
				for (int i = 0; i < mAttachedObjectCount; ++i)
				{
					if (mAttachedObjects[i].attachable == attachable)
					{
						--mAttachedObjectCount;
						// Swap-remove: with three entries, removing index 0 moves entry 2 into
						// slot 0, drops the count to 2 and clears slot 2, so order is not kept.
						mAttachedObjects[i] = mAttachedObjects[mAttachedObjectCount];
						mAttachedObjects[mAttachedObjectCount].attachable = null;
						mAttachedObjects[mAttachedObjectCount].info = null;
						break;
					}
				}
				// Clearing Owner means the attachable's own OnDestroy will not call RemoveObject
				// again.
				attachable.Owner = null;
                attachable.transform.parent = null;
			}
		}
	}

	public bool IsAttached(GameObject obj)
	{
		Attachable attachable = obj.GetComponent<Attachable>();

		if (attachable != null &&
			attachable.Owner == this)	
		{
			return true;
		}

		return false;
	}

	public bool HasAttachData(string attachName)
	{
		foreach (AttachmentInfo info in AttachInfo)
		{
			if (info.AttachName == attachName)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds AttachInfo with the new slot appended; a duplicate name is kept, but AttachObject
	/// only ever matches the earlier entry.
	/// </summary>
	public void AddAttachData(string attachName, Transform attachTrans, Vector3 posOffset, Vector3 rotOffset, AttachmentTypes attachType)
	{
		System.Collections.Generic.List<AttachmentInfo> attachInfoList = new System.Collections.Generic.List<AttachmentInfo>(AttachInfo);

		AttachmentInfo info = new AttachmentInfo();
		info.AttachName = attachName;
		info.AttachTransform = attachTrans;
		info.AttachPosOffset = posOffset;
		info.AttachRotOffset = rotOffset;
		info.AttachmentType = attachType;
		attachInfoList.Add(info);

		AttachInfo = attachInfoList.ToArray();
	}

	public void PositionAllObjects()
	{
		for (int i = 0; i < mAttachedObjectCount; ++i)
		{
			PositionObject(mAttachedObjects[i]);
		}
	}

    public void Start()
    {
    }
    
	public void OnDestroy()
	{
		Reset();
	}

	public void OnApplicationQuit()
	{
		mIsApplicationQuit = true;
	}

	/// <summary>
	/// Runs after every Update this frame, so rotation overrides land on top of that frame's
	/// movement.
	/// </summary>
	public void LateUpdate()
	{
		PositionAllObjects();
	}

	void PositionObject(AttachData data)
	{
		switch (data.info.AttachmentType)
		{
		// Local-space objects keep the offsets set at attach time and simply follow the parent.
		case AttachmentTypes.LocalSpace:  
			break;

		case AttachmentTypes.WorldSpaceRotation:
			{
				// Replaces the inherited rotation, so the offset becomes a fixed world rotation.
				data.attachable.transform.rotation = Quaternion.Euler(data.info.AttachRotOffset);
			}
			break;

		case AttachmentTypes.ScreenSpaceRotation:
			{
				Camera cam = CameraManager.LiveCamera;
				if (cam != null)
				{
					// The offset rotation is combined with the live camera's rotation, so the
					// object holds an orientation relative to the view; skipped when no camera is
					// live.
					data.attachable.transform.rotation = Quaternion.Euler(data.info.AttachRotOffset) * cam.transform.rotation;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Releases entries from the end of the list; skipped entirely during application quit.
	/// </summary>
	void Reset()
	{
		if (!mIsApplicationQuit)
		{
			while (mAttachedObjectCount > 0)
			{
				Attachable attachable = mAttachedObjects[mAttachedObjectCount - 1].attachable;
				// RemoveObject pops this last entry and lowers the count. Destroy is deferred, so
				// the attachable's OnDestroy later finds no owner.
				if (attachable != null && attachable.gameObject != null && attachable.Owner == this)
				{
					RemoveObject(attachable.gameObject);
					if (attachable.DestroyOnDeath)
					{
						Destroy(attachable.gameObject);
					}
				}
				else
				{
					// Entries already destroyed or owned elsewhere are dropped here, so the loop
					// always ends.
					--mAttachedObjectCount;
				}
			}
		}
	}
}
