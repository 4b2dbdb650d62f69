/// <summary>
/// Lists formula collections in a grid of four cells per row, scrolling vertically, using the base
/// class's mCollections and fileModel. A set is complete when its found count equals its total; a
/// complete set shows its skill icon, built from "Icon_Skill_" plus the set's sprite name, and its
/// upper-cased name. Any other set shows a lock and a count such as "3/5", and both the lock and
/// the label are drawn at half alpha while nothing is found. Before showing, the entry sound is
/// taken from FrontendManager if none is set and the manager is initialized. Pressing a cell runs
/// the base handling, then pushes the formula detail panel from the right, passing the selected
/// index.
/// </summary>
public class FormulasMenuPanel : CollectablesMenuPanel
{
	public FrontendMenuItem viewButton;

	public override void ElementShowing()
	{
		if (showAudio == null 
			&& SingletonMonoBehaviour<FrontendManager>.initialized)
		{
			showAudio = SingletonMonoBehaviour<FrontendManager>.instance.audioSets.formulasMenuEntrySound;
		}
		
		base.ElementShowing();
	}
	
	public override UnityEngine.GameObject GetGridCellPrefab()
	{
		return DMUIManager.LoadPrefab("Frontend/GridCells/FormulaGridCell");
	}
	
	public override UIGrid.Arrangement GetGridDragDirection()
	{
		return UIGrid.Arrangement.Vertical;
	}
	
	public override UIGrid.Arrangement GetGridCellArrangement()
	{
		return UIGrid.Arrangement.Horizontal;
	}
	
	public override int GetMaxGridCellsPerLine()
    {
        return 4;
    }
	
	public override void UpdateGridCell(DMUIGridCell cell)
	{
		base.UpdateGridCell(cell);

		CollectionEntry collection = mCollections[cell.order];
		
		int found = fileModel.GetSetFound(collection.type, collection.index);
		int total = fileModel.GetSetTotal(collection.type, collection.index);
		
		UISprite sprite = cell.GetSprite("Skill Icon");
		UIWidget lockWidget = cell.GetWidget("Lock");

		if (found == total) 
		{
			lockWidget.gameObject.SetActive(false);
			sprite.gameObject.SetActive(true);

			string spriteName = fileModel.GetSetSpriteName(collection.type, collection.index);
			
			if (string.IsNullOrEmpty(spriteName) == false)
			{
				spriteName = "Icon_Skill_" + spriteName;
				sprite.spriteName = spriteName;
				sprite.MakePixelPerfect();
			}
			else
			{
				UnityEngine.Debug.LogError("No sprite icon associated with this formula!");
			}
		}
		else
		{
			lockWidget.gameObject.SetActive(true);
			lockWidget.alpha = (found > 0) ? 1.0f : 0.5f;
			sprite.gameObject.SetActive(false);
		}
		
		string label = (found == total) ? DMUIElement.GetUpperString(fileModel.GetSetName(collection.type, collection.index)) : found + "/" + total;
		cell.SetLabel(label).alpha = (found > 0) ? 1.0f : 0.5f;
	}

	public override void OnPanelShown(bool reset)
	{
		viewButton.gameObject.SetActive(false);
		
		base.OnPanelShown(reset);
	}

	public override bool GridCellPressed(DMUIGridCell cell)
	{
		var continueGridSelect		= base.GridCellPressed(cell);
		
		OnViewPressed();
		
		return continueGridSelect;
	}

	private void OnViewPressed()
	{
		CollectionEntry entry = mCollections[mSelectedCollectionEntry];
		
		if (entry != null)
		{
			ShowCollectableProgressMenuPanel panel =  FrontendPanel.PushFrontendPanel("Frontend/ShowFormulaMenuPanel", FrontendPanelTransition.Right) as ShowCollectableProgressMenuPanel;

			panel.SetCollectableIndex(mSelectedCollectionEntry);
		}		
	}	
}
