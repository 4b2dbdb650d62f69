using UnityEngine;

/// <summary>
/// Called when ScoreModel scores a stats event, with the points given and the combo counts then.
/// </summary>
public delegate void ScoreEventHandler(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int score, int stealthCombo, int streakCombo);
