/// <summary>
/// Where LevelFlow is: in the frontend menus or playing a level.
/// </summary>
public enum LevelFlowModes
{
	Frontend,
	Level
}
