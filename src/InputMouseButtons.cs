/// <summary>
/// The mouse buttons, numbered as the engine numbers them (0 left, 1 right, 2 middle).
/// </summary>
public enum InputMouseButtons
{
	Left,
	Right,
	Middle,
}
