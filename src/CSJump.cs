using UnityEngine;

/// <summary>
/// A jump. After a short grounded launch the character leaves the ground with an upward speed that
/// reaches Config.JumpHeight, and for Forward and Diagonal jumps a speed along the jump direction.
/// A ledge within reach at launch becomes the target: the character grabs it (CSLedgeGrab) at the
/// top of the jump. Otherwise the jump ends in CSLand near the ground; PCJump hands a long drop to
/// CSFall.
/// </summary>
public class CSJump : Character.CharacterFSM.CharState
{
	/// <summary>
	/// Vertical jumps in place and becomes Up when it targets a ledge above; Forward jumps along
	/// the given direction. Standard and Diagonal are the jumps taken just after leaving the
	/// ground (PCJump), in place and along the direction.
	/// </summary>
	public enum JumpTypes
	{
		Vertical,
		Up,
		Forward,
		Diagonal,
		Standard
	}

	public enum Phase
	{
		Launch,
		InAir
	}

	[System.Serializable]
	public class Config
	{
		public float LaunchTime = 0.1f;
		public float JumpHeight = 1.5f;
		public float ForwardSpeed = 4.0f;
		public float LedgeReach = 2.0f;

		public float CollisionRadius = 0.25f;
		public float JumpForwardLandHeight = 0.5f;
		public float JumpUpLandHeight = 0.5f;
		public float LandInterruptTime = 0.2f;
		public Transform PelvisTransform;
	}

	Config mConfig;
	CSLedgeGrab.Config mLedgeConfig;
	Vector3 mDirection;
	Ledge mTargetLedge;
	float mTargetLedgeHangHeight;

	public CSJump(Character.CharacterFSM fsm, Character character, Config config, CSLedgeGrab.Config ledgeConfig) : base(fsm, character)
	{
		mConfig = config;
		mLedgeConfig = ledgeConfig;
	}

	public Phase CurrentPhase { get; private set; }
	public JumpTypes JumpType { get; private set; }

	/// <summary>
	/// The character's velocity when the jump was left, for the state that follows.
	/// </summary>
	public Vector3 ExitVelocity { get; private set; }

	/// <summary>
	/// Where the character stood when the jump started.
	/// </summary>
	public Vector3 LaunchPosition { get; private set; }

	/// <summary>
	/// The pelvis' local position when the jump started.
	/// </summary>
	public Vector3 PelvisPosition { get; private set; }

	public bool HasTargetLedge
	{
		get { return mTargetLedge != null; }
	}

	public void Activate(JumpTypes type, Vector3 direction)
	{
		JumpType = type;
		mDirection = direction - Vector3.Project(direction, Vector3.up);
		mDirection = mDirection.sqrMagnitude > 0f ? mDirection.normalized : mCharacter.transform.forward;
		Activate();
	}

	protected override void Enter(FSMState previousState)
	{
		LaunchPosition = mCharacter.transform.position;
		if (mConfig.PelvisTransform != null)
		{
			PelvisPosition = mConfig.PelvisTransform.localPosition;
		}
		ExitVelocity = Vector3.zero;

		mTargetLedge = FindTargetLedge();
		if (mTargetLedge != null && (JumpType == JumpTypes.Vertical || JumpType == JumpTypes.Standard))
		{
			JumpType = JumpTypes.Up;
		}

		if (IsAlongDirection)
		{
			mCharacter.transform.forward = mDirection;
			mCharacterAnim.Play("jump_forward");
		}
		else
		{
			mCharacterAnim.Play("jump_up");
		}
		mCharacterAnim.Mode = RootMotionMode.None;

		CurrentPhase = Phase.Launch;
	}

	public override void Update()
	{
		switch (CurrentPhase)
		{
			case Phase.Launch:
				if (TimeActive >= mConfig.LaunchTime)
				{
					Vector3 velocity = Vector3.up * Mathf.Sqrt(2f * mCharacterAnim.Gravity * mConfig.JumpHeight);
					if (IsAlongDirection)
					{
						velocity += mDirection * mConfig.ForwardSpeed;
					}
					mCharacterAnim.AddVelocity = velocity;
					CurrentPhase = Phase.InAir;
				}
				break;

			case Phase.InAir:
				if (mTargetLedge != null)
				{
					// The grab starts at the hanging height or, short of it, at the top of the jump.
					if (mCharacter.transform.position.y >= mTargetLedgeHangHeight || mCharacterAnim.AddVelocity.y <= 0f)
					{
						State<CSLedgeGrab>().Activate(mTargetLedge);
					}
				}
				else if (mCharacterAnim.AddVelocity.y <= 0f)
				{
					CSLand land = State<CSLand>();
					if (mCharacterAnim.IsGrounded || land.IsLandHeight(JumpType))
					{
						land.Activate(JumpType);
					}
				}
				break;
		}
	}

	protected override void Exit(FSMState newState)
	{
		ExitVelocity = mCharacterAnim.AddVelocity;
		mCharacterAnim.Mode = RootMotionMode.MovementZ;
		mTargetLedge = null;
	}

	bool IsAlongDirection
	{
		get { return JumpType == JumpTypes.Forward || JumpType == JumpTypes.Diagonal; }
	}

	/// <summary>
	/// The nearest ledge the jump can reach: the character would hang from it (at the ledge
	/// config's StartOffset) above the launch point and no higher than JumpHeight, it lies within
	/// LedgeReach, and the character is behind it (the ledge faces away from the character).
	/// A jump along a direction only takes ledges ahead of it.
	/// </summary>
	Ledge FindTargetLedge()
	{
		Ledge best = null;
		float bestDistance = float.MaxValue;
		Vector3 origin = LaunchPosition;
		foreach (Ledge ledge in Object.FindObjectsOfType<Ledge>())
		{
			Vector3 hang = ledge.transform.position + ledge.transform.rotation * mLedgeConfig.StartOffset;
			if (hang.y <= origin.y || hang.y > origin.y + mConfig.JumpHeight)
			{
				continue;
			}
			Vector3 toLedge = ledge.transform.position - origin;
			Vector3 flat = toLedge - Vector3.Project(toLedge, Vector3.up);
			if (flat.magnitude > mConfig.LedgeReach || Vector3.Dot(ledge.transform.forward, flat) < 0f)
			{
				continue;
			}
			if (IsAlongDirection && Vector3.Dot(flat, mDirection) < 0f)
			{
				continue;
			}
			if (flat.magnitude < bestDistance)
			{
				best = ledge;
				bestDistance = flat.magnitude;
				mTargetLedgeHangHeight = hang.y;
			}
		}
		return best;
	}
}
