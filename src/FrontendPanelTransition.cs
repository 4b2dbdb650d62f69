/// <summary>
/// The side a frontend panel slides in from: Right when going deeper into the menus, Left when
/// going back.
/// </summary>
public enum FrontendPanelTransition
{
	None,
	Left,
	Right,
}
