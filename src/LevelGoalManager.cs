using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the goals of the level being played: those its LevelDef lists, made here, and those placed
/// in its rooms. Each completed goal is shown on the HUD; the level succeeds when all its required
/// goals are met and fails as soon as one goal fails.
/// </summary>
public class LevelGoalManager : MonoBehaviour
{
	public static LevelGoalManager Instance { get; private set; }

	private List<LevelGoal> mGoals = new List<LevelGoal>();

	public void Awake()
	{
		Instance = this;
	}

	public void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void ApplyGoals(LevelDef level)
	{
		if (level.Goals != null)
		{
			foreach (LevelDef.GoalData data in level.Goals)
			{
				Type type = Type.GetType(data.GoalType ?? string.Empty);
				if (type == null || !typeof(LevelGoal).IsAssignableFrom(type))
				{
					DMDebug.LogError("LevelGoalManager: Unknown goal type {0} in level {1}.", data.GoalType, level.Identifier);
					continue;
				}
				LevelGoal goal = gameObject.AddComponent(type) as LevelGoal;
				goal.Setup(data);
			}
		}

		foreach (LevelGoal goal in FindObjectsOfType(typeof(LevelGoal)))
		{
			if (!mGoals.Contains(goal))
			{
				mGoals.Add(goal);
			}
		}
	}

	public T FindGoal<T>() where T : LevelGoal
	{
		foreach (LevelGoal goal in mGoals)
		{
			T found = goal as T;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The descriptions of the level's goals, one a line.
	/// </summary>
	public string GetLevelGoalDescription()
	{
		StringBuilder builder = new StringBuilder();
		foreach (LevelGoal goal in mGoals)
		{
			if (DMString.IsSpecified(goal.StringIdDescription))
			{
				builder.AppendLine(StringTable.GetEntry(goal.StringIdDescription));
			}
		}
		return builder.ToString();
	}

	public void OnGoalComplete(LevelGoal goal)
	{
		if (!mGoals.Contains(goal))
		{
			mGoals.Add(goal);
		}
		if (EventsMenuController.Instance != null)
		{
			EventsMenuController.Instance.AddLevelGoalEvent(goal);
		}
		if (LevelFlow.Instance == null)
		{
			return;
		}

		if (!goal.IsSuccessful)
		{
			LevelFlow.Instance.SetLevelSuccess(LevelCompleteType.Failure);
			return;
		}
		foreach (LevelGoal other in mGoals)
		{
			if (other.IsRequired && !(other.IsComplete && other.IsSuccessful))
			{
				return;
			}
		}
		LevelFlow.Instance.SetLevelSuccess(LevelCompleteType.Success);
	}
}
