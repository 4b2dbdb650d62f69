/// <summary>
/// The buttons of the PS3 pad. Face, shoulder and stick-click buttons are read as joystick keys;
/// L2, R2, the d-pad and the stick directions are read from axes past a threshold (see
/// InputMapPS3). None is no button.
/// </summary>
public enum InputPS3Buttons
{
	None,
	Cross,
	Circle,
	Square,
	Triangle,
	Select,
	Start,
	L1,
	L2,
	L3,
	R1,
	R2,
	R3,
	Up,
	Down,
	Left,
	Right,
	LStick_Up,
	LStick_Down,
	LStick_Left,
	LStick_Right,
	RStick_Up,
	RStick_Down,
	RStick_Left,
	RStick_Right,
}
