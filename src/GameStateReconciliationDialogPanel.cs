/*
 * Dialog for when the server save and the local save conflict. On showing, it labels both options
 * with their save descriptions, clears any earlier choice and sets the static IsActive flag.
 * OnSelectServer and OnSelectLocal record the choice, highlight only that option, hide the prompt
 * indicator and retitle and focus the select button. OnSelectPressed then hides the popup and
 * reconciles toward the chosen save, and does nothing while no save is chosen.
 */
using UnityEngine;

public class GameStateReconciliationDialogPanel : FrontendPanel
{
    private enum SaveSelection
    {
        None,
        Server,
        Local
    };

    public UILabel messageLabel;
    public UILabel serverTitleLabel;
    public DMUIButton serverSaveButton;
    public UILabel localTitleLabel;
    public DMUIButton localSaveButton;

    public FrontendMenuItem selectButton;
    public GameObject selectSaveIndicator;

    private SaveSelection _selection = SaveSelection.None;

    /// <summary>
    /// Static flag other code can check to see whether this dialog is up; in this class it is only
    /// set, to true, when the panel is shown.
    /// </summary>
    public static bool IsActive
    {
        get;
        set;
    }
    
    protected override void Awake ()
    {
        base.Awake();
    }

    public override void OnPanelShown(bool reset)
    {
        base.OnPanelShown(reset);

        messageLabel.text = DMUIElement.GetUpperString("SERVER_CONFLICT_MESSAGE");
        serverTitleLabel.text = DMUIElement.GetUpperString("RECONCILE_DIALOG_SERVER");
        localTitleLabel.text = DMUIElement.GetUpperString("RECONCILE_DIALOG_LOCAL");

        var saveDescription = GameStateManager.Instance.ServerStateDescription;
        serverSaveButton.SetLabel("Description Label", DMUIElement.ToUpperString(saveDescription));

        var saveDescription2 = GameStateManager.Instance.BuildDescription();
        localSaveButton.SetLabel("Description Label", DMUIElement.ToUpperString(saveDescription2));

        selectSaveIndicator.SetActive(true);

        // Every showing starts with no selection and neither option highlighted, so pressing
        // select right away does nothing.
        _selection = SaveSelection.None;
        UpdateServer(false);
        UpdateLocal(false);

        selectButton.SetSelected(false);
        selectButton.SetLabel(DMUIElement.GetUpperString("BUTTON_CHOOSE_SAVE"));

        IsActive = true;
    }

    public override void OnPanelHidden(bool forward)
    {
        base.OnPanelHidden(forward);
    }

    private void AbortToFrontend()
    {
        // Only abort to the frontend if we are loading the frontend.
        if ((LevelFlow.Instance.Mode == LevelFlowModes.Frontend)
            && (LevelFlow.Instance.State == LevelFlowStates.Saving))
        {
            LevelFlow.Instance.AbortLevelLoad();
        }
    }

    private void UpdateServer(bool highlighted)
    {
        serverSaveButton.SetHighlighted(highlighted);
    }

    private void UpdateLocal(bool highlighted)
    {
        localSaveButton.SetHighlighted(highlighted);
    }

    /// <summary>
    /// Hides the "choose a save" indicator and moves UI focus onto the select button so it can be
    /// confirmed at once.
    /// </summary>
    private void ActivateSelectButton(string text)
    {
        selectSaveIndicator.SetActive(false);

        selectButton.SetLabel(text);
        UICamera.selectedObject = selectButton.gameObject;
    }

    private void OnSelectServer()
    {
        _selection = SaveSelection.Server;

        UpdateServer(true);
        UpdateLocal(false);
        
        ActivateSelectButton( DMUIElement.GetUpperString("BUTTON_SELECT_SERVER_SAVE") );
    }

    private void OnSelectLocal()
    {
        _selection = SaveSelection.Local;

        UpdateServer(false);
        UpdateLocal(true);

        ActivateSelectButton( DMUIElement.GetUpperString("BUTTON_SELECT_LOCAL_SAVE") );
    }

    private void OnSelectPressed(GameObject button)
    {
        switch (_selection)
        {
            // Choosing the server save also calls AbortToFrontend, which aborts the level load
            // only while in frontend mode and in the Saving state; the local choice skips this
            // step.
            case SaveSelection.Server:
                SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
                GameStateManager.Instance.ReconcileServer();
                AbortToFrontend();
                break;

            case SaveSelection.Local:
                SingletonMonoBehaviour<DMUIManager>.instance.HidePopup();
                GameStateManager.Instance.ReconcileClient();
                break;
        }
    }
}
