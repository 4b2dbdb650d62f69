using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A menu button. It follows NGUI's hover, select and press messages, colours its widgets by its
/// state, and can be disabled (its button messages stop) or highlighted by the menu code.
/// </summary>
public class DMUIButton : DMUIElement
{
	/// <summary>
	/// On PlayStation the panel selects this button when it is shown.
	/// </summary>
	public bool startsSelected = false;

	public bool selectable = true;
	public bool hoverable = true;
	public bool pressable = true;
	public bool highlightable = true;

	public List<DMUIButtonWidget> widgets = new List<DMUIButtonWidget>();

	/// <summary>
	/// Faded to this share of the normal alpha while disabled.
	/// </summary>
	private const float DISABLED_ALPHA = 0.4f;

	public bool disabled { get; private set; }
	public bool pressed { get; private set; }
	public bool selected { get; private set; }

	private bool hovered;
	private bool highlighted;

	protected override void Awake()
	{
		base.Awake();
		UpdateWidgets();
	}

	/// <summary>
	/// Offered every key the panel gets; selected tells whether this button has NGUI's selection.
	/// True stops the panel offering the key to the other buttons. A plain button handles none:
	/// Enter reaches it as a click.
	/// </summary>
	public virtual bool HandleVirtualKey(InputVirtualButtons key, InputButtonStates state, bool selected)
	{
		return false;
	}

	/// <summary>
	/// Drops hover, press and selection, keeping the disabled and highlighted states the menu
	/// code set.
	/// </summary>
	public void ResetState()
	{
		pressed = false;
		hovered = false;
		selected = false;
		UpdateWidgets();
	}

	public void SetDisabled(bool value)
	{
		disabled = value;
		if (value)
		{
			pressed = false;
			hovered = false;
		}
		// The button's own messages stop while disabled, so a click does nothing.
		foreach (UIButtonMessage message in GetComponents<UIButtonMessage>())
		{
			message.enabled = !value;
		}
		UpdateWidgets();
	}

	public void SetHighlighted(bool value)
	{
		highlighted = value && highlightable;
		UpdateWidgets();
	}

	/// <summary>
	/// Gives this button NGUI's selection, or takes it away when it has it.
	/// </summary>
	public void SetSelected(bool value)
	{
		if (value)
		{
			if (selectable)
			{
				UICamera.selectedObject = gameObject;
			}
		}
		else if (UICamera.selectedObject == gameObject)
		{
			UICamera.selectedObject = null;
		}
	}

	protected virtual void OnSelect(bool isSelected)
	{
		selected = isSelected && selectable;
		UpdateWidgets();
	}

	protected virtual void OnHover(bool isOver)
	{
		hovered = isOver && hoverable && !disabled;
		UpdateWidgets();
	}

	protected virtual void OnPress(bool isPressed)
	{
		pressed = isPressed && pressable && !disabled;
		UpdateWidgets();
	}

	/// <summary>
	/// Disabled wins over every other state, then pressed, selected, hovered and highlighted.
	/// </summary>
	protected void UpdateWidgets()
	{
		foreach (DMUIButtonWidget entry in widgets)
		{
			if (entry == null || entry.widget == null)
			{
				continue;
			}
			Color color = entry.normalColor;
			if (disabled)
			{
				color.a *= DISABLED_ALPHA;
			}
			else if (pressed)
			{
				color = FrontendLayout.instance.GetColor(entry.pressedColorPal);
			}
			else if (selected)
			{
				color = FrontendLayout.instance.GetColor(entry.selectedColorPal);
			}
			else if (hovered)
			{
				color = FrontendLayout.instance.GetColor(entry.hoverColorPal);
			}
			else if (highlighted)
			{
				color = FrontendLayout.instance.GetColor(entry.highlightedColorPal);
			}
			entry.widget.color = color;
		}
	}
}
