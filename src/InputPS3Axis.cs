/// <summary>
/// The analog axes of the PS3 pad. Each has an entry in InputMapPS3's raw axis table; None reads
/// nothing.
/// </summary>
public enum InputPS3Axis
{
	None,
	LStick_Horizontal,
	LStick_Vertical,
	RStick_Horizontal,
	RStick_Vertical,
	DPad_Horizontal,
	DPad_Vertical,
	L2,
	R2,
}
