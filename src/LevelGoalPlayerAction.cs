using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tutorial goal: met when the player performs the action it names (its Parameter in the level's
/// definition). The player's states report each action they start.
/// </summary>
public class LevelGoalPlayerAction : LevelGoal
{
	public enum Actions
	{
		Walk,
		Run,
		Stop,
		Crouch,
		Jump,
		Aim,
		Fire,
		Ladder,
		LedgeGrab,
		StealthKill,
		InteractCover,
		InteractDoor,
		InteractVent,
		Interact
	}

	public Actions Action;

	private static List<LevelGoalPlayerAction> sGoals = new List<LevelGoalPlayerAction>();

	public override void Setup(LevelDef.GoalData data)
	{
		base.Setup(data);
		Action = (Actions)Enum.Parse(typeof(Actions), data.Parameter);
	}

	public void OnEnable()
	{
		sGoals.Add(this);
	}

	public void OnDisable()
	{
		sGoals.Remove(this);
	}

	public static void ActionStarted(PlayerController controller, Actions action)
	{
		foreach (LevelGoalPlayerAction goal in sGoals.ToArray())
		{
			if (goal.Action == action)
			{
				goal.SetComplete(true);
			}
		}
	}

	/// <summary>
	/// The player started using an interactable other than a door, cover or vent.
	/// </summary>
	public static void InteractStarted(PlayerController controller, Interactable interactable)
	{
		ActionStarted(controller, Actions.Interact);
	}
}
