/// <summary>
/// The touch gesture a prompt asks for. None shows no gesture.
/// </summary>
public enum InputMobileGestures
{
	None,
	Tap,
	DoubleTap,
}
