/// <summary>
/// The keyboard axes an InputMapKeyboard binding may name. Each has an entry in
/// InputMapKeyboard's table of input manager axis names; None reads nothing.
/// </summary>
public enum InputKeyboardAxis
{
	None,
	Cursor_Horizontal,
	Cursor_Vertical,
	Keypad_Horizontal,
	Keypad_Vertical,
	AD_Horizontal,
	WS_Vertical,
}
