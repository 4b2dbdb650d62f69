/*
 * Shows the dossier collections as one vertical column of cells, each labelled with its progress,
 * and opens a detail panel when a completed dossier is pressed. Cell data comes from the inherited
 * collection list and file model. A press goes to the base handler first, and then OnViewPressed
 * pushes a ShowDossierMenuPanel for the selected entry.
 */
using UnityEngine;

#pragma warning disable 168

public class DossiersMenuPanel : CollectablesMenuPanel {
	public FrontendMenuItem viewButton;

	public override void ElementShowing() {
		// Assigns the entry sound only when none is set and the frontend is initialized, and does
		// so before the base call runs.
		if(showAudio == null && FrontendManager.initialized) {
			showAudio = FrontendManager.instance.audioSets.dossiersMenuEntrySound;
		}
		
		base.ElementShowing();
	}

	void OnViewPressed() {
		CollectionEntry groupEntry = mCollections[mSelectedCollectionEntry];
		// Only complete sets open the detail panel; pressing an incomplete one does nothing.
		bool found = fileModel.IsSetComplete(groupEntry.type, groupEntry.index);
		if(groupEntry != null && found) {
			ShowDossierMenuPanel newPanel = FrontendPanel.PushFrontendPanel("Frontend/ShowDossierMenuPanel", FrontendPanelTransition.Right) as ShowDossierMenuPanel;
			newPanel.SetCollectableIndex(mSelectedCollectionEntry);
		}
	}
	
	#region Grid
	override public GameObject GetGridCellPrefab() {
		return DMUIManager.LoadPrefab("Frontend/GridCells/DossierGridCell");
	}
	
	override public UIGrid.Arrangement GetGridDragDirection() {
		return UIGrid.Arrangement.Vertical;
	}
	
	override public UIGrid.Arrangement GetGridCellArrangement() {
		return UIGrid.Arrangement.Vertical;
	}
	
	override public int GetMaxGridCellsPerLine() {
		// Puts every collection on one line, so with vertical arrangement all the cells share a
		// single column.
		return mCollections.Count;
	}
	
	override public void UpdateGridCell(DMUIGridCell cell) {
		base.UpdateGridCell(cell);
		
		CollectionEntry groupEntry = mCollections[cell.order];
		int found = fileModel.GetSetFound(groupEntry.type, groupEntry.index);
		int total = fileModel.GetSetTotal(groupEntry.type, groupEntry.index);
		bool complete = fileModel.IsSetComplete(groupEntry.type, groupEntry.index);
		
		// Discovered sets show DOSSIERS_COMPLETE or a found/total count such as 2 / 5;
		// undiscovered ones hide both the total and the name.
		if(found > 0) {
			cell.SetLabel("Dossier Parts", complete?DMUIElement.GetUpperString("DOSSIERS_COMPLETE") : string.Concat(found, " / ", total));
			cell.SetLabel("Dossier Name", DMUIElement.GetUpperString(fileModel.GetSetName(groupEntry.type, groupEntry.index)));
		} else {
			cell.SetLabel("Dossier Parts", "0 / ?");
			cell.SetLabel("Dossier Name", GetUndiscoveredString());
		}
	}
	override public void OnPanelShown(bool reset) {
		// The view button is hidden before the base show runs.
		viewButton.gameObject.SetActive(false);
		base.OnPanelShown(reset);
	}
	
	public override bool GridCellPressed(DMUIGridCell cell) {
		bool success = base.GridCellPressed(cell);
		// Runs after the base handler, so mSelectedCollectionEntry is read once that handler has
		// finished; the base result is returned unchanged.
		OnViewPressed();
		return success;
	}
	#endregion
	
}
