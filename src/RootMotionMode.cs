/// <summary>
/// Which part of the authored root motion RootMotion passes on: nothing, movement along some axes,
/// or movement with rotation (yaw only for MovementRotationXZ).
/// </summary>
public enum RootMotionMode
{
	None,
	MovementZ,
	MovementXZ,
	MovementY,
	MovementXY,
	MovementFull,
	MovementRotationXZ,
	MovementRotationFull
}
