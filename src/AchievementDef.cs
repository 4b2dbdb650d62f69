/// <summary>
/// See the Achievements.html file for instructions on hooking up a new
/// achievement.
/// </summary>
[System.Serializable]
public class AchievementDef : Definition 
{
	public string Name = string.Empty;
	public string Description = string.Empty;
	
	public AchievementType ListenerType;
	public int EventCount;
	public bool ShowProgress;
	/// <summary>
	/// None is the default, meaning no stats event is linked.
	/// </summary>
	public StatsEventTypes StatsEventType = StatsEventTypes.None;

    /// <summary>
    /// Indicates whether the achievement can be enabled in a tutorial level. Defaults to true
    /// so that out of the box, achievements can be enabled on a tutorial. If, during development,
    /// a new achievement would not work on a tutorial (e.g. requires the ThreatHandler to be active)
    /// then this property should be set to false.
    /// </summary>
    public bool AllowOnTutorial = true;

    //cross-platform cloud achievement IDs
    public string GameCenterIdentifier = string.Empty;
    /// <summary>
    /// -1 is the unset default, matching the empty strings for the other platform IDs.
    /// </summary>
    public int PSNIdentifier = -1;
    public string GameCircleIdentifier = string.Empty;
}
