using UnityEngine;

/// <summary>
/// Base of the goals a level is played for. A goal completes once, met or failed, and tells the
/// LevelGoalManager, which ends the level when its goals are met or one has failed.
/// </summary>
public abstract class LevelGoal : MonoBehaviour
{
	public string StringIdDescription;
	public string StringIdProgressSuccess;
	public string StringIdProgressFail;

	public bool IsComplete { get; private set; }
	public bool IsSuccessful { get; private set; }

	/// <summary>
	/// Whether the level needs this goal met to succeed; other goals can only fail it.
	/// </summary>
	public virtual bool IsRequired
	{
		get { return true; }
	}

	/// <summary>
	/// Takes the goal's strings and setting from the level's definition.
	/// </summary>
	public virtual void Setup(LevelDef.GoalData data)
	{
		StringIdDescription = data.StringIdDescription;
		StringIdProgressSuccess = data.StringIdProgressSuccess;
		StringIdProgressFail = data.StringIdProgressFail;
	}

	protected void SetComplete(bool success)
	{
		if (IsComplete)
		{
			return;
		}
		IsComplete = true;
		IsSuccessful = success;
		if (LevelGoalManager.Instance != null)
		{
			LevelGoalManager.Instance.OnGoalComplete(this);
		}
	}
}
