using System;

/// <summary>
/// LevelFlow's mode and state when it raised an event, and how the level ended.
/// </summary>
public class LevelFlowEventArgs : EventArgs
{
	public LevelFlowModes CurrentMode;
	public LevelFlowStates CurrentState;
	public LevelCompleteType CompleteType;

	public LevelFlowEventArgs(LevelFlowModes mode, LevelFlowStates state, LevelCompleteType completeType)
	{
		CurrentMode = mode;
		CurrentState = state;
		CompleteType = completeType;
	}
}
