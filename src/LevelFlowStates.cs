/// <summary>
/// LevelFlow's state within its mode: loading the scene, playing (Active), the level ended and its
/// result is showing (Complete), or the game state being saved on the way back.
/// </summary>
public enum LevelFlowStates
{
	Loading,
	Active,
	Complete,
	Saving
}
