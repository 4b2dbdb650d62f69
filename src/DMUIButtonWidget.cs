using System;
using UnityEngine;

/// <summary>
/// One widget of a DMUIButton that changes colour with the button's state: its own colour when
/// idle, a palette colour when selected, hovered, pressed or highlighted.
/// </summary>
[Serializable]
public class DMUIButtonWidget
{
	public UIWidget widget;
	public Color normalColor = Color.white;
	public FrontendLayout.LayoutColor selectedColorPal = FrontendLayout.LayoutColor.Primary1;
	public FrontendLayout.LayoutColor hoverColorPal = FrontendLayout.LayoutColor.Primary2;
	public FrontendLayout.LayoutColor pressedColorPal = FrontendLayout.LayoutColor.Primary4;
	public FrontendLayout.LayoutColor highlightedColorPal = FrontendLayout.LayoutColor.Primary2;
}
