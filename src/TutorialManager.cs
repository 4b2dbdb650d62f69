/// <summary>
/// The tutorial's side of the help dialogs the tutorial level shows its lessons in.
/// </summary>
public class TutorialManager : SingletonMonoBehaviour<TutorialManager>
{
	/// <summary>
	/// Called when a help dialog closes. Nothing in the tutorial waits on it.
	/// </summary>
	public void HelpDialogHidden(HelpDialog dialog)
	{
	}
}
