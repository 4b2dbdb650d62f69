using UnityEngine;

using HutongGames.PlayMaker;

/// <summary>
/// DMUI Panel.
/// Extends addes functionality to the standard DMUI Element.
/// </summary>
public class DMUIPanel : DMUIElement 
{
	/// <summary>
	/// Delegate signature for responding to the hiding panel action.
	/// </summary>
	public delegate void PanelHideDelegate( DMUIPanel panel );

	///////////////////////////////////////////////////////////////////
	// This is the recommended depth for your panel.
	// Uses NGUI's setting so setting it does nothing other than create a convenient place to store the depth.
	public int panelDepth = 0;

	// At this time, setting this value to false does nothing.
	public bool hideOtherPanels;

	// If true, no clicks will get through this panel.
	public bool catchAllInput = false;

	// If true, don't remember the currently selected button when the panel is shown next.
	public bool ignoreLastSelection = false;

	// If ture, allows for buttons to be deselected, forcing them to be actively reselected.
	public bool allowEmptySelection = false;

	// The buttons found beneath this panel.
	private DMUIButton[] _buttons;

	// True while the panel is shown.
	private bool _showing;

	// If a panel is hidden when navigated backwards, this delegate
	// will be called.
	public PanelHideDelegate hidePanelDelegate { get; set; }

	// The object that will be selected when the panel is active.
	public GameObject forceSelection { get; set; }

	// The objecxt that was last selected in the panel.
	protected GameObject lastSelection { get; private set; }

	/// <summary>
	/// With reset the buttons are rebuilt and deselected; otherwise the previous selection is kept
	/// and, on PlayStation, restored unless ignoreLastSelection is set.
	/// </summary>
	public virtual void OnPanelShown( bool reset ) 
	{
		if (reset) 
		{
			InitializeButtons();
		} 
		else 
		{
			// While the panel is active, we never want it to change out from the selected object.
			UICamera.selectedObject = null;
			
			// Only queued here; Update applies forceSelection on the first frame after _showing is
			// set.
			if ((ignoreLastSelection == false) && (Configuration.Instance.InitialState.GameplayPlatform == Configuration.GameplayPlatforms.Playstation)) 
			{
				forceSelection = lastSelection;
			}			
		}
		
		_showing = true;
		
		// BroadcastMessage reaches this object and every child, so the panel's own scripts and its
		// buttons' scripts all receive the call.
		BroadcastMessage( "OnParentPanelShown", reset, SendMessageOptions.DontRequireReceiver );
	}
	
	public override void ElementHiding() 
	{
		base.ElementHiding();
		// Runs after the base hiding work and clears NGUI's selection, so no button stays
		// highlighted while the panel is hidden.
		ResetButtons();
	}
	
	public virtual void OnPanelHidden( bool forward ) 
	{
		_showing = false;
		
		// The delegate fires only when the panel is hidden by backward navigation.
		if (forward == false && hidePanelDelegate != null) 
		{
			hidePanelDelegate(this);
		}
		
		BroadcastMessage( "OnParentPanelHidden", forward, SendMessageOptions.DontRequireReceiver );
	}
	
	public virtual bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state) 
	{
		if (_buttons != null) 
		{
			foreach (DMUIButton button in _buttons) 
			{
				if (button != null) 
				{
					// Make sure this button is actually the one currently selected by NGUI.
					bool selected = UICamera.selectedObject == button.gameObject;
					// Every button is offered the key, not just the selected one; the first that
					// reports it handled stops the loop and skips the reselect fallback.
					if (button.HandleVirtualKey(key, state, selected)) 
					{
						return true;
					}
				}
			}
		}

		VirtualKeyReselectHack(key);

		return false;
	}

	/// Sometimes when a panel has no buttons selected, NGUI doesn't want to pick up buttons we actively reselect.
	/// This method is meant to work around that specific issue while keeping the hack public so it can be
	/// overridden if we find any conditions where it doesn't work in practice.
	protected virtual void VirtualKeyReselectHack(InputVirtualButtons key) 
	{
		// Only D-pad presses with nothing selected trigger a full reset, which on PlayStation
		// queues the startsSelected button again.
		if (		UICamera.selectedObject == null 
				&&	(
							key == InputVirtualButtons.DPadUp 
					||		key == InputVirtualButtons.DPadRight 
					||		key == InputVirtualButtons.DPadDown
					||		key == InputVirtualButtons.DPadLeft
				)
			)
		{
			InitializeButtons();
		}		
	}
	
	public void InitializeButtons() 
	{
		InitializeButtons(true);
	}

	/// <summary>
	/// Initialiizes the buttons.
	/// </summary>
	/// <param name='resetStates'>True to deselect all, false to leave them in their current state.</param>
	public void InitializeButtons(bool resetStates) 
	{
		// Refreshed on every call, so buttons added or removed since the last show are picked up.
		_buttons = GetComponentsInChildren<DMUIButton>();

		if (resetStates)
		{
			UICamera.selectedObject = null;

			foreach (DMUIButton button in _buttons) 
			{
				if (button != null) 
				{
					button.ResetState();

					// Without Configuration the buttons are still reset; only the PlayStation
					// start selection is skipped.
					if (Configuration.Instance == null) 
					{
						continue;
					}

					// If we're on PS, make sure buttons start with a selected state.
					var platform = Configuration.Instance.InitialState.GameplayPlatform;
					if (platform != Configuration.GameplayPlatforms.Playstation)
					{
						continue;
					}

					// If several buttons start selected, the last one found wins.
					if (button.startsSelected) 
					{
						forceSelection = lastSelection = button.gameObject;
					}			
				}
			}		
		}
	}

	private void ResetButtons() 
	{
		UICamera.selectedObject = null;
		
		if (_buttons != null) 
		{
			foreach (DMUIButton button in _buttons) 
			{
				if (button != null && button.gameObject.activeInHierarchy == true)
				{
					button.ResetState();
				}
			}
		}
	}
	
	protected virtual void Update() 
	{
		if (_showing == false) 
		{
			return;
		}
		
		// Applied once and then cleared, so NGUI can move the selection freely afterwards.
		if (forceSelection) 
		{
			UICamera.selectedObject = forceSelection;
			forceSelection = null;
		}
		
		GameObject selected = UICamera.selectedObject;
		// Only selections inside this panel's hierarchy are remembered; a destroyed object tests
		// false.
		if (selected && selected != lastSelection && selected.transform.IsChildOf(transform)) 
		{
			lastSelection = selected;
		}
	}
}
