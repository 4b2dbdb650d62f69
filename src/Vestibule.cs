/*
 * Describes a cover spot with up to two sync transforms, one for each facing side, and chooses
 * which side a character or AI should use. PickSyncPoint compares each sync's forward with the
 * character's facing, and the character's signed distance along that forward. ValidateInteraction
 * accepts a character only when the spot is free or already theirs and a sync exists. Awake
 * prepares the object at runtime: it refreshes camera object references, hides triggers from
 * raycasts, turns off child cameras and indicators, resolves the switch input direction, and
 * checks that the AI destinations lie inside the interaction volume.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Vestibules/Vestibule")]
public class Vestibule : MonoBehaviour
{
	public enum Type
	{
		High,
		Low,
		Standing,
		Relaxed
	}
	
	public Type CoverType = Type.Low;

	public enum Side
    {
		Left,
		Right,
		
		/// <summary>
		/// Count equals the number of real sides, 2, and is not itself a side.
		/// </summary>
		Count
	}

	public static Side Opposite(Side s)
	{
		// Valid for Left and Right only: 1 - 0 gives Right and 1 - 1 gives Left.
		return (Side)(1 - (int)s);
	}

	public enum HighlightSide
	{
		None,
		Left,
		Right
	}

	public enum SwitchInputDirection
	{
		Auto,
		Normal,
		Reverse
	};

    public bool IsSwitchAllowed;
	public bool IsCoverSwitchAllowed = true;
	public bool IsAIAllowed = true;

	public SwitchInputDirection SwitchInputDir = SwitchInputDirection.Auto;
	public bool ReverseSwitchInputDirection { get { return mReverseSwitchInput; } }
	/// <summary>
	/// Written only in Awake. It stays false unless switching is allowed and both syncs exist.
	/// </summary>
	private bool mReverseSwitchInput = false;
	
	/// <summary>
	/// Subtracted from every sync distance. This moves the plane that decides which side of a sync
	/// the character is on forward by this many units.
	/// </summary>
	public float SyncDistanceOffset = 1;

	public bool CameraClearToBlack = true;
    public CameraManager.BlendModes CameraBlendMode = CameraManager.BlendModes.Slerp;
    public float CameraBlendTime = .2f;

	public Transform FaceLeftSync;
	public Transform FaceRightSync;

	public Camera FaceLeftCamera;
	public GameObject FaceLeftCameraObject;
	public Camera FaceRightCamera;    
	public GameObject FaceRightCameraObject;
	
	public GameObject AimLeftCameraObject;
	public GameObject AimRightCameraObject;

	public PlayerController.AimClamp FaceLeftAimClamp;
	public PlayerController.AimClamp FaceRightAimClamp;
	
	public float FaceLeftOffsetLeft = .75f;
	public float FaceLeftOffsetRight = .75f;
	public float FaceRightOffsetLeft = .75f;
	public float FaceRightOffsetRight = .75f;

	public GameObject FaceLeftIndicator;
	public GameObject FaceRightIndicator;

    public AnimationCurve CameraBlendCurve;

    public GameObject CoverModel;
    public GameObject CoverInteractionVolume;
    Character mOwner = null;

	HighlightSide mHighlightSide = HighlightSide.None;
	public HighlightSide Highlight
	{
		get { return mHighlightSide; }
		set
		{
			// Indicators change only when the value changes. At most one indicator is shown, and
			// None hides both.
			if (mHighlightSide != value)
			{
				mHighlightSide = value;
				if (FaceLeftIndicator)
				{
					FaceLeftIndicator.SetActive(value == HighlightSide.Left);
				}
				if (FaceRightIndicator)
				{
					FaceRightIndicator.SetActive(value == HighlightSide.Right);
				}
			}
		}
	}
    
    public Character Owner
    {
        get
        {
            return mOwner;
        }
        set
        {
			// only clear ai-requester if we're actually occupied
			if (value)
			{
				AIRequester = null;
			}

            mOwner = value;
        }
    }

    public Character AIRequester { get; set; }

    public Vestibule ValidateInteraction(Character character)
    {
        if (Owner == null || Owner == character)
        {
            // PickSyncPoint returns null only when both syncs are unset, so any vestibule with a
            // sync passes this test.
            if (PickSyncPoint(character) != null)
            {
                return this;
            }
        }
        return null;
    }

	public Side GetInteractionSide(Character character)
	{
		var facing = PickSyncPoint(character);
		// Any result other than FaceLeftSync reports Right, including null when neither sync
		// exists.
		return (facing == FaceLeftSync) ? Side.Left : Side.Right;
	}
	
	public Transform PickSyncPoint(Character character)
	{
		bool hasFaceLeftSync = FaceLeftSync != null;
		float faceLeftDot = 0;
		float faceLeftDist = 0;
		if (hasFaceLeftSync == true)
		{
			faceLeftDot = Vector3.Dot(FaceLeftSync.forward, character.transform.forward);
			faceLeftDist = SyncDistance(FaceLeftSync, character.transform.position);
		}
		
		bool hasFaceRightSync = FaceRightSync != null;
		float faceRightDot = 0;
		float faceRightDist = 0;
		if (hasFaceRightSync == true)
		{
			faceRightDot = Vector3.Dot(FaceRightSync.forward, character.transform.forward);
			faceRightDist = SyncDistance(FaceRightSync, character.transform.position);
		}
		
		Transform newFace = null;

		// prefer sync faced toward character
		if (faceLeftDot > 0 && faceLeftDist < 0)
		{
			newFace = FaceLeftSync;
		}
		else if (faceRightDot > 0 && faceRightDist < 0)
		{
			newFace = FaceRightSync;
		}

		// prefer sync in back of character
		if (newFace == null)
		{
			if (faceLeftDot < 0 && faceLeftDist < 0)
			{
				newFace = FaceLeftSync;
			}
			else if (faceRightDot < 0 && faceRightDist < 0)
			{
				newFace = FaceRightSync;
			}
		}
		
		// default to code-specified default
		if (newFace == null)
		{
			// The fallback ignores facing and distance, so Left wins whenever it exists.
			if (hasFaceLeftSync == true)
			{
				newFace = FaceLeftSync;
			}
			else if (hasFaceRightSync == true)
			{
				newFace = FaceRightSync;
			}
		}
		
		return newFace;
	}

	
    // gets distance from character to longitudinal plane
    float SyncDistance(Transform sync, Vector3 position)
	{
		var delta = position - sync.position;
		
		// Signed distance along the sync's forward. A positive value means the position is in
		// front of the sync.
		float distance = Vector3.Dot(sync.forward, delta);
		
		return distance - SyncDistanceOffset;
	}
    
	// returns the distance to the side sync

	public float GetSyncDistance(Side side, Vector3 position)
	{
		Transform sync = (side == Side.Left) ? FaceLeftSync : FaceRightSync;
		if (sync)
		{
			return SyncDistance(sync, position);
		}
		else
		{
			// A missing sync reads as infinitely far away.
			return float.MaxValue;
		}
	}
   
	public Vector3 GetAINavigationTarget(GameObject enemy)
	{
		// Picks the first sync, left before right, that has the enemy in front of it.
		Transform newFace = null;

		Vector3 delta = Vector3.zero;
		if (FaceLeftSync != null)
		{
			delta = enemy.transform.position - FaceLeftSync.position;
			if (Vector3.Dot(FaceLeftSync.forward, delta) > 0)
			{
				newFace = FaceLeftSync;
			}
		}

		if (newFace == null)
		{
			if (FaceRightSync != null)
			{
				delta = enemy.transform.position - FaceRightSync.position;
				if (Vector3.Dot(FaceRightSync.forward, delta) > 0)
				{
					newFace = FaceRightSync;
				}
			}
		}

		Vector3 targetPoint = transform.position;
		if (newFace != null)
		{
			// Half a unit behind the sync. Awake checks that this same point lies inside the
			// interaction volume.
			targetPoint = newFace.position - (newFace.forward * .5f);
		}

		return targetPoint;
	}

    public void Awake()
    {
        if (NeedsUpgrade() == true)
        {
            // Copies each Camera's GameObject into the matching camera object field when the two
            // disagree.
            UpgradeObject();
            DMDebug.Log("Vestibule{0}: upgrading at runtime.", name);
        }

		int layer = LayerMask.NameToLayer("Ignore Raycast");
		Collider[] children = GetComponentsInChildren<Collider>();
		foreach (Collider child in children)
		{
			if (child.isTrigger == true)
			{
				child.gameObject.layer = layer;
			}
		}
		
		var cameras = GetComponentsInChildren<Camera>();
		foreach (var camera in cameras)
		{
			// Every child camera is disabled. Unless a camera sits on this object itself, its
			// GameObject is deactivated too.
			camera.enabled = false;
			
			if (camera.gameObject != gameObject)
			{
				camera.gameObject.SetActive(false);
			}
		}
		
		if (FaceLeftIndicator != null)
		{
			FaceLeftIndicator.SetActive(false);
		}
		
		if (FaceRightIndicator != null)
		{
			FaceRightIndicator.SetActive(false);
		}
		
		if ((IsSwitchAllowed == true)
				&& (FaceLeftSync != null)
				&& (FaceRightSync != null))
		{
			switch (SwitchInputDir)
			{
			case SwitchInputDirection.Normal:
				mReverseSwitchInput = false;
				break;
			case SwitchInputDirection.Reverse:
				mReverseSwitchInput = true;
				break;
			case SwitchInputDirection.Auto:		
				// Auto reverses the input only when both syncs face roughly the same way, meaning
				// their forwards have a positive dot product. Otherwise it stays false.
				bool sameFacingDirection = Vector3.Dot(FaceLeftSync.transform.forward, FaceRightSync.transform.forward) > 0;
				if (sameFacingDirection == true)
				{
					mReverseSwitchInput = true;
				}
				break;
			default:
				Debug.LogError("Unhandled case for Switch Input setting in Vestibule.Awake(). This is a code problem.");
				mReverseSwitchInput = false;
				break;
			}
		}

        if (!CoverInteractionVolume || !CoverInteractionVolume.collider)
        {
			Debug.LogError("Missing interaction volume", this);
		}
		else
		{
			// The volume's collider must be a BoxCollider, or this cast throws.
			var volume = (BoxCollider)CoverInteractionVolume.collider;
			if (FaceLeftSync)
			{
				var destination = FaceLeftSync.transform.position - (FaceLeftSync.transform.forward * .5f);
				if (IsInside(destination, volume) == false)
				{
					Debug.LogError("AI navigation destination (left) is outside the interaction volume.", this);
				}
			}
			if (FaceRightSync)
			{
				var destination = FaceRightSync.transform.position - (FaceRightSync.transform.forward * .5f);
				if (IsInside(destination, volume) == false)
				{
					Debug.LogError("AI navigation destination (right) is outside the interaction volume.", this);
				}
			}
		}
	}

	// test box contains
	static bool IsInside(Vector3 worldPoint, BoxCollider box)
    {
        // Moves the point into the box's local space relative to its center. Example: a size x of
        // 2 accepts local x offsets strictly between -2 and 2.
        var point = box.transform.InverseTransformPoint(worldPoint);
        point -= box.center;
        return Mathf.Abs(point.x) < box.size.x
            && Mathf.Abs(point.y) < box.size.y
            && Mathf.Abs(point.z) < box.size.z;
    }

	public void OnDrawGizmosSelected()
	{
        if (FaceLeftSync != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(FaceLeftSync.position, .25f);
			// A side offset is drawn as a small sphere along the sync's right axis only when it is
			// non-zero. The line that follows shows the sync's forward over 1.5 units.
			if (FaceLeftOffsetLeft != 0)
            {
				Gizmos.DrawSphere(FaceLeftSync.position - (FaceLeftSync.right * FaceLeftOffsetLeft), .15f);
            }
			if (FaceLeftOffsetRight != 0)
            {
				Gizmos.DrawSphere(FaceLeftSync.position + (FaceLeftSync.right * FaceLeftOffsetRight), .15f);
            }
            Gizmos.DrawLine(FaceLeftSync.position, FaceLeftSync.position + FaceLeftSync.forward * 1.5f);
			Gizmos.DrawLine(FaceLeftSync.position, transform.position);
		}
		if (FaceRightSync != null)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(FaceRightSync.position, .25f);
			if (FaceRightOffsetLeft != 0)
            {
				Gizmos.DrawSphere(FaceRightSync.position - (FaceRightSync.right * FaceRightOffsetLeft), .15f);
            }
			if (FaceRightOffsetRight != 0)
            {
				Gizmos.DrawSphere(FaceRightSync.position + (FaceRightSync.right * FaceRightOffsetRight), .15f);
            }			
            Gizmos.DrawLine(FaceRightSync.position, FaceRightSync.position + FaceRightSync.forward * 1.5f);
			Gizmos.DrawLine(FaceRightSync.position, transform.position);
		}
	}

    public bool NeedsUpgrade()
    {
        bool needsUpgrade = false;
        // An upgrade is needed when either Camera reference is set but its GameObject differs from
        // the stored camera object field.
        needsUpgrade |= (FaceLeftCamera != null && FaceLeftCamera.gameObject != FaceLeftCameraObject) ? true : false;
        needsUpgrade |= (FaceRightCamera != null && FaceRightCamera.gameObject != FaceRightCameraObject) ? true : false;
        return needsUpgrade;
    }

    public bool UpgradeObject()
    {
        //update camera objects
        if (FaceLeftCamera != null && FaceLeftCamera.gameObject != FaceLeftCameraObject)
        {
            FaceLeftCameraObject = FaceLeftCamera.gameObject;
        }

        if (FaceRightCamera != null && FaceRightCamera.gameObject != FaceRightCameraObject)
        {
            FaceRightCameraObject = FaceRightCamera.gameObject;
        }

        // Returns true whether or not anything changed.
        return true;
    }
}
