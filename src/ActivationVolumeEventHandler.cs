/// <summary>
/// Raised by ActivationVolume.VolumeChangedEvent when the active volume changes.
/// </summary>
public delegate void ActivationVolumeEventHandler(object sender, ActivationVolumeEventArgs e);
