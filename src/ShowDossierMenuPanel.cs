/*
 * Shows a dossier collectable's name and text in a scrollable view and lets the menu Up and Down
 * keys scroll it by SCROLL_AMOUNT, springing the view to a target kept inside the panel's limits.
 */
using UnityEngine;

public class ShowDossierMenuPanel : ShowCollectableMenuPanel
{
	//----------------------------------------------------------------------------------------------------------

	private const float SCROLL_AMOUNT = 100f;
	private UIDraggablePanel _draggablePanel;

	//----------------------------------------------------------------------------------------------------------

	public override void	OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		// The draggable panel is looked up once, on first show, and reset to its start position on
		// every show.
		if (_draggablePanel == null)
		{
			_draggablePanel = GetComponentInChildren<UIDraggablePanel>();
		}
		_draggablePanel.ResetPosition();
	}

	public override void	UpdateUI()
	{
		SetLabel("Report Name", DMUIElement.GetUpperString(fileModel.GetSetName(Type, collectableIndex)));
		SetLabel("Report Content", "\n" + DMUIElement.GetString(fileModel.GetSetDescription(Type, collectableIndex)));
	}

	//----------------------------------------------------------------------------------------------------------

	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		// Both Pressed and Down states scroll; any other key or state goes to the base handler.
		if (state == InputButtonStates.Pressed || state == InputButtonStates.Down)
		{
			if (key == InputVirtualButtons.MenuUp)
			{
				ScrollUp();
				return true;
			}
			else if (key == InputVirtualButtons.MenuDown)
			{
				ScrollDown();
				return true;
			}
		}
		return base.OnVirtualKey(key, state);
	}

	public void ScrollUp()
	{
		Scroll(Vector3.up * -SCROLL_AMOUNT);
	}

	public void ScrollDown()
	{
		Scroll(Vector3.up * SCROLL_AMOUNT);
	}

	private void Scroll(Vector3 offset)
	{
		if (_draggablePanel == null)
		{
			return;
		}

		Transform tr = _draggablePanel.panel.cachedTransform;
		Bounds b = _draggablePanel.bounds;
		// Moves a copy of the content bounds by the offset and asks the panel how far they would
		// sit outside its clip area; adding that correction keeps the target in range, so a
		// 100-unit step near the end shrinks to the distance left.
		b.center += offset;
		
		Vector3 constraint = _draggablePanel.panel.CalculateConstrainOffset(b.min, b.max);
		if (constraint.magnitude > 0.001f)
		{
			offset += constraint;
		}

		// Momentum is cleared so leftover drag motion does not fight the spring, and any axis
		// whose drag scale is zero is not moved.
		_draggablePanel.currentMomentum = Vector3.zero;
		
		if (_draggablePanel.scale.x == 0f) offset.x = 0f;
		if (_draggablePanel.scale.y == 0f) offset.y = 0f;
		if (_draggablePanel.scale.z == 0f) offset.z = 0f;

		// Springs the panel to its current position plus the corrected offset at strength 8.
		SpringPanel.Begin(_draggablePanel.gameObject, tr.localPosition + offset, 8f);
	}

	//----------------------------------------------------------------------------------------------------------
}
//==============================================================================================================
