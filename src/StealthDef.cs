/*
 * Defines how one stealth event type is sensed: the event, sense and reaction types, its reach
 * (radius, maximum distance, on-screen or custom bounds), a line-of-sight option and timing.
 * Validate runs the base checks, logs each missing setting separately, and returns false if any
 * check fails.
 */
using System;
using UnityEngine;

[Serializable]
public class StealthDef : Definition
{
	public enum StealthEventType
	{
		None = 0,
		BulletImpact = 1,
		GunShot = 2,
		Explosion = 3,
		CharacterDied = 4,
		PlayerFootstep = 5,
		AIWarnOfPlayer = 6,
		SearchableExplosion = 7
	}

	public enum StealthReactionType
	{
		None = 0,
		Alert = 1,
		Attack = 2
	}

	public StealthEventType EventType;

	public StealthReactionType ReactionType;

	public Senses.SenseEventType SenseType;

	public float Radius;

	public float AbsoluteMaxDistance;

	public bool CheckLineOfSight;

	public bool IncludeOnScreen;

	public bool IncludeCustomAlertBounds;

	public float SenseDelay;

	public float SenseStaggerLength;

	public override bool Validate()
	{
		bool valid = base.Validate();
		if (EventType == StealthEventType.None)
		{
			Debug.LogError($"StealthDef: No EventType set for Definition {Identifier}.");
			valid = false;
		}
		if (SenseType == Senses.SenseEventType.None)
		{
			Debug.LogError($"StealthDef: No SenseType set for Definition {Identifier}.");
			valid = false;
		}
		if (ReactionType == StealthReactionType.None)
		{
			Debug.LogError($"StealthDef: No ReactionType set for Definition {Identifier}.");
			valid = false;
		}
		// An event needs some reach: a positive radius, or one of the two Include flags.
		if (Radius <= 0f && !IncludeOnScreen && !IncludeCustomAlertBounds)
		{
			Debug.LogError($"StealthDef: No event radius or Include type set for Definition {Identifier}.");
			valid = false;
		}
		return valid;
	}
}
