/// <summary>
/// Kinds of collectable file (CollectableFileDef.FileType): pieces that make up a blueprint,
/// dossier, formula or launch plan.
/// </summary>
public enum CollectableFileTypes
{
	Blueprint,
	Dossier,
	Formula,
	LaunchPlan
}
