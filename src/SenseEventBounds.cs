using UnityEngine;

/// <summary>
/// Assigns sensing bounds so AI can hear noise that a player is making.
/// </summary>
public class SenseEventBounds : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector; nothing here looks it up, so it stays null until assigned.
    /// </summary>
    public DMBounds BoundsObject;
}
