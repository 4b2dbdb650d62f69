/// <summary>
/// The game's axes: movement and aim. The values run from 0 with no gaps: InputMapBase indexes its
/// axis arrays by them.
/// </summary>
public enum InputVirtualAxis
{
	Horizontal,
	Vertical,
	HorizontalAim,
	VerticalAim,
}
