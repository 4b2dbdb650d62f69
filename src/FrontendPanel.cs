using UnityEngine;

/// <summary>
/// Base of the frontend's menu panels. Panels are opened by their resource name: pushed on top of
/// the current one (which comes back when the new one is closed), shown in its place, or the top
/// one closed. Back closes the panel while its back button is on, and a panel that is closed
/// saves the game unless it has turned that off.
/// </summary>
public class FrontendPanel : DMUIPanel
{
	private const string BACK_BUTTON_NAME = "Back Button";

	/// <summary>
	/// Cleared by panels that save on their own or have nothing to save.
	/// </summary>
	public bool shouldSaveOnPanelHidden = true;

	/// <summary>
	/// The side this panel came in from when last opened.
	/// </summary>
	public FrontendPanelTransition transition { get; private set; }

	/// <summary>
	/// The side the panel being opened comes in from, read by its ElementShowing.
	/// </summary>
	private static FrontendPanelTransition sOpening = FrontendPanelTransition.None;

	public static FrontendPanel PushFrontendPanel(string resourcePath, FrontendPanelTransition transition)
	{
		return OpenPanel(resourcePath, transition, true);
	}

	public static FrontendPanel ShowFrontendPanel(string resourcePath, FrontendPanelTransition transition)
	{
		return OpenPanel(resourcePath, transition, false);
	}

	/// <summary>
	/// Closes the top panel; the one below comes back from the left.
	/// </summary>
	public static void PopFrontendPanel()
	{
		sOpening = FrontendPanelTransition.Left;
		DMUIManager.instance.PopPanel();
		sOpening = FrontendPanelTransition.None;
	}

	private static FrontendPanel OpenPanel(string resourcePath, FrontendPanelTransition transition, bool push)
	{
		sOpening = transition;
		FrontendPanel panel = DMUIManager.instance.ShowPanel(resourcePath, push) as FrontendPanel;
		sOpening = FrontendPanelTransition.None;
		return panel;
	}

	/// <summary>
	/// Position tweens slide in from the side of the transition: from the right for Right, from
	/// the left for Left.
	/// </summary>
	public override void ElementShowing()
	{
		transition = sOpening;
		if (showTweens != null && transition != FrontendPanelTransition.None)
		{
			float side = transition == FrontendPanelTransition.Right ? 1f : -1f;
			foreach (UITweener tween in showTweens)
			{
				TweenPosition slide = tween as TweenPosition;
				if (slide != null)
				{
					Vector3 from = slide.from;
					from.x = Mathf.Abs(from.x) * side;
					slide.from = from;
				}
			}
		}
		base.ElementShowing();
	}

	/// <summary>
	/// Saves when the panel is closed, not when another panel is pushed over it.
	/// </summary>
	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);

		if (forward == false && shouldSaveOnPanelHidden && GameStateManager.IsInitialized)
		{
			GameStateManager.Instance.Save();
		}
	}

	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		if (base.OnVirtualKey(key, state))
		{
			return true;
		}

		if (key == InputVirtualButtons.Back && state == InputButtonStates.Pressed && IsBackButtonActive())
		{
			PopFrontendPanel();
			return true;
		}
		return false;
	}

	public void SetBackButtonActive(bool active)
	{
		GameObject backButton = GetChild(BACK_BUTTON_NAME);
		if (backButton != null)
		{
			backButton.SetActive(active);
		}
	}

	private bool IsBackButtonActive()
	{
		GameObject backButton = GetChild(BACK_BUTTON_NAME);
		return backButton != null && backButton.activeSelf;
	}

	/// <summary>
	/// The text shown in place of anything the player has not found yet.
	/// </summary>
	public string GetUndiscoveredString()
	{
		return DMUIElement.GetUpperString("MENU_UNDISCOVERED");
	}
}
