using UnityEngine;

public partial class RootMotion
{
	/// <summary>
	/// Keeps the axes of the authored movement that Mode passes on: none for None, Z for
	/// MovementZ, X and Z for MovementXZ and MovementRotationXZ, Y for MovementY, X and Y for
	/// MovementXY, and all of it for MovementFull and MovementRotationFull.
	/// </summary>
	private void ClampDeltaForMode(ref Vector3 deltaPos)
	{
		switch (Mode)
		{
			case RootMotionMode.None:
				deltaPos = Vector3.zero;
				break;

			case RootMotionMode.MovementZ:
				deltaPos = new Vector3(0f, 0f, deltaPos.z);
				break;

			case RootMotionMode.MovementXZ:
			case RootMotionMode.MovementRotationXZ:
				deltaPos = new Vector3(deltaPos.x, 0f, deltaPos.z);
				break;

			case RootMotionMode.MovementY:
				deltaPos = new Vector3(0f, deltaPos.y, 0f);
				break;

			case RootMotionMode.MovementXY:
				deltaPos = new Vector3(deltaPos.x, deltaPos.y, 0f);
				break;
		}
	}
}
