/*
 * Base panel for showing one collectable set: SetCollectableIndex stores the set index, asks the
 * shared collectable file model whether that set is complete for this panel's Type, then calls the
 * virtual UpdateUI hook that subclasses override to redraw.
 */
using UnityEngine;

public class ShowCollectableMenuPanel : FrontendPanel
{
	//----------------------------------------------------------------------------------------------------------

	public CollectableFileTypes	Type;

	protected CollectableFileModel	mFileModel;

	//----------------------------------------------------------------------------------------------------------

	public int collectableIndex		{ get; private set; }
	public bool completed			{ get; private set; }

	public CollectableFileModel fileModel
	{
		get
		{
			return GameStateManager.collectableFileModel;
		}
	}

	//----------------------------------------------------------------------------------------------------------

	public void	SetCollectableIndex(int index)
	{
		collectableIndex	= index;
		// Computed before UpdateUI because overrides read it there.
		completed			= fileModel.IsSetComplete(Type, collectableIndex);

		UpdateUI();
	}

	public virtual void	UpdateUI()
	{
	}
}
//==============================================================================================================
