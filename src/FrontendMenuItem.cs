using System;
using UnityEngine;

/// <summary>
/// A frontend menu button whose behaviour is a list of actions, each run by one key: Enter runs
/// on a click (or Enter on the selected item), the menu keys on key presses while the item is
/// selected. An action moves the selection to another item, opens, replaces or closes a panel,
/// opens a popup, or sends a message to the panel.
/// </summary>
public class FrontendMenuItem : DMUIButton
{
	public enum ActionType
	{
		Select,
		PushPanel,
		ShowPanel,
		PopPanel,
		ShowPopup,
		SendMessage,
	}

	[Serializable]
	public class MenuAction
	{
		public InputVirtualButtons key = InputVirtualButtons.Enter;
		public ActionType type = ActionType.Select;
		/// <summary>
		/// Select: the item selected. SendMessage: the receiver; unset, the scene object named
		/// targetName (a view cannot point at the scene), else the item's panel.
		/// </summary>
		public GameObject targetObject;
		public string targetName;
		public string functionName;
		public string panelName;
		public FrontendPanelTransition transition = FrontendPanelTransition.Right;
		/// <summary>
		/// The key is bound to the item itself and runs the action whether or not it is selected
		/// (Pause on the pause button).
		/// </summary>
		public bool unselected;
	}

	public MenuAction[] actions = new MenuAction[0];

	/// <summary>
	/// Enter is left to the click, so that the item's button messages run with the actions.
	/// </summary>
	public override bool HandleVirtualKey(InputVirtualButtons key, InputButtonStates state, bool selected)
	{
		if (state != InputButtonStates.Pressed || key == InputVirtualButtons.Enter)
		{
			return false;
		}
		return RunActions(key, selected);
	}

	protected virtual void OnClick()
	{
		RunActions(InputVirtualButtons.Enter, true);
	}

	/// <summary>
	/// Runs every action of the key, in order (only those bound unselected when the item is not
	/// selected). True when one ran. A disabled item runs none.
	/// </summary>
	protected bool RunActions(InputVirtualButtons key, bool selected)
	{
		if (disabled)
		{
			return false;
		}

		bool handled = false;
		foreach (MenuAction action in actions)
		{
			if (action.key == key && (selected || action.unselected) && RunAction(action))
			{
				handled = true;
			}
		}
		return handled;
	}

	private bool RunAction(MenuAction action)
	{
		switch (action.type)
		{
			case ActionType.Select:
				// A hidden target (e.g. a menu entry switched off on this platform) cannot take the
				// selection; the key is then left to others.
				if (action.targetObject == null || action.targetObject.activeInHierarchy == false)
				{
					return false;
				}
				UICamera.selectedObject = action.targetObject;
				return true;

			case ActionType.PushPanel:
				FrontendPanel.PushFrontendPanel(action.panelName, action.transition);
				return true;

			case ActionType.ShowPanel:
				FrontendPanel.ShowFrontendPanel(action.panelName, action.transition);
				return true;

			case ActionType.PopPanel:
				// What stands above this button's panel (a banner) goes first, so its panel is popped.
				DMUIManager.instance.PopPanelToDepth(NGUITools.FindInParents<DMUIPanel>(gameObject).panelDepth);
				FrontendPanel.PopFrontendPanel();
				return true;

			case ActionType.ShowPopup:
				DMUIManager.instance.ShowPopup(action.panelName);
				return true;

			case ActionType.SendMessage:
				GameObject receiver = action.targetObject;
				if (receiver == null && string.IsNullOrEmpty(action.targetName) == false)
				{
					receiver = GameObject.Find(action.targetName);
				}
				if (receiver == null)
				{
					DMUIPanel panel = NGUITools.FindInParents<DMUIPanel>(gameObject);
					receiver = panel != null ? panel.gameObject : gameObject;
				}
				receiver.SendMessage(action.functionName, gameObject, SendMessageOptions.DontRequireReceiver);
				return true;
		}
		return false;
	}
}
