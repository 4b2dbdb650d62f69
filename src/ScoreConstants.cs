/*
 * Editable asset holding per-event score values such as hit, headshot, kill and money pickup.
 */
using UnityEngine;

public class ScoreConstants : ScriptableObject
{
    public float ShotFiredScore = 0.0f;
    public float ShotHitScore = 1.0f;
    public float HeadShotScore = 50.0f;
    public float EnemyKillScore = 100.0f;

    public float MoneyCollectedScore = 1;
}
