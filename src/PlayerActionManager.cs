/// <summary>
/// Asked by the player's states before each action they start. The player does nothing of his own
/// while a level cutscene plays.
/// </summary>
public static class PlayerActionManager
{
	public enum PlayerAction
	{
		Walk,
		Run,
		Stop,
		Crouch,
		Jump,
		Dive,
		Aim,
		Fire,
		Ladder,
		StealthKill,
		InteractCover,
		InteractVent
	}

	public static bool Perform(PlayerController controller, PlayerAction action)
	{
		return controller != null && LevelCutscene.ActiveCutscene == null;
	}

	/// <summary>
	/// Using an interactable (a searchable, a switch...).
	/// </summary>
	public static bool Perform(PlayerController controller, Interactable interactable)
	{
		return controller != null && interactable != null && LevelCutscene.ActiveCutscene == null;
	}
}
