/// <summary>
/// Raised by an AssemblyActivationTracker when its activation changes.
/// </summary>
public delegate void ActivationTrackerChanged(AssemblyActivationTracker tracker);
