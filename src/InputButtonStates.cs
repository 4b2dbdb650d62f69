/// <summary>
/// The state of a button in one frame. Pressed and Released last the single frame the button
/// went down or came up; Down and Up hold in between. Up is the zero value, so a new state array
/// reads every button as Up.
/// </summary>
public enum InputButtonStates
{
	Up,
	Pressed,
	Down,
	Released,
}
