using UnityEngine;

/// <summary>
/// Called when a button of a ConfirmDialog is pressed, with the dialog and the button pressed.
/// </summary>
public delegate void ConfirmDialogDelegate(ConfirmDialog dialog, GameObject button);
