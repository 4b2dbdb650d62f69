using System;

/// <summary>
/// Arguments of LevelTimer's events; the sender is the timer.
/// </summary>
public class LevelTimerEventArgs : EventArgs
{
}
