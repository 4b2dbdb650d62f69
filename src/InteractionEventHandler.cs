using System;

/// <summary>
/// Raised by an Interactable when a character starts or stops interacting with it.
/// </summary>
public delegate void InteractionEventHandler(object sender, EventArgs e);
