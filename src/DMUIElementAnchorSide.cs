/// <summary>
/// Where a DMUIElement is anchored on screen. The names also name the UIAnchor objects
/// DMUIManager finds or makes, so they must stay as they are.
/// </summary>
public enum DMUIElementAnchorSide
{
	None,
	Center,
	Left,
	Right,
	Top,
	Bottom,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight,
	Unanchored3D,
}
