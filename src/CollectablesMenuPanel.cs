/*
 * Lists the collection sets of one collectable file type in a draggable grid. UpdateGrid rebuilds
 * mCollections with one entry per set index from the shared collectable model. Each cell then
 * reads its entry by cell.order and shows either the set's uppercase name, once every piece is
 * found, or a found/total count. Pressing or selecting a cell records its order as the current
 * selection. For the Blueprint type, showing the panel schedules a help event half a second later,
 * and hiding the panel cancels it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectablesMenuPanel : DraggableGridMenuPanel
{
	public CollectableFileTypes fileType;

	protected CollectableFileModel mFileModel = null;
	/// <summary>
	/// Holds one entry per set index of fileType, and cell.order indexes it directly, so it has to
	/// be rebuilt before cells are updated.
	/// </summary>
	protected List<CollectionEntry> mCollections = new List<CollectionEntry>();
	/// <summary>
	/// Stays at -1 until a cell is pressed or selected.
	/// </summary>
	protected int mSelectedCollectionEntry = -1;
	
	public class CollectionEntry
	{
		public CollectableFileTypes type;
		public int index;
	}

	public CollectableFileModel fileModel
	{
		// Read from GameStateManager on every access rather than kept in a field.
		get { return GameStateManager.collectableFileModel; }
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		if (fileType == CollectableFileTypes.Blueprint)
		{
			// give the menu a half second to actually be shown before presenting the dialog
			Invoke("ShowBlueprintsHelpEvent", 0.5f);
		}	
	}

	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);

		// Cancels the pending delayed call, so closing the panel within the half second keeps the
		// help event from appearing afterwards.
		CancelInvoke("ShowBlueprintsHelpEvent");
	}
	
	private void ShowBlueprintsHelpEvent()
	{
		HelpEventsModel.Show(HelpEvents.IntelMenu);
	}

	protected void UpdateCollections()
	{
		// Cleared first so repeated updates don't append duplicate entries; a count of zero leaves
		// the list empty and the grid with no cells.
		mCollections.Clear();

		int count = fileModel.GetCount(fileType);
		for (int i = 0; i < count; i++)
		{
			CollectionEntry entry = new CollectionEntry();
			entry.type = this.fileType;
			entry.index = i;
			mCollections.Add(entry);
		}
	}
	
	public override void UpdateGrid(DMUIDraggableGrid grid)
	{
		base.UpdateGrid(grid);

		// Rebuilt on every grid update so the cell count follows the model's current number of
		// sets.
		UpdateCollections();
	}

	public override int GetGridCellCount()
	{
		return mCollections.Count;
	}

	/// <summary>
	/// The panel lists the blueprints itself: a plain cell a set, named once complete, else its
	/// pieces found of the total. The formula and dossier lists have cells of their own.
	/// </summary>
	public override GameObject GetGridCellPrefab()
	{
		return DMUIManager.LoadPrefab("Frontend/GridCells/BlueprintGridCell");
	}

	public override void UpdateGridCell(DMUIGridCell cell)
	{
		CollectionEntry entry = mCollections[cell.order];
		int found = fileModel.GetSetFound(entry.type, entry.index);
		int total = fileModel.GetSetTotal(entry.type, entry.index);
		// For example, 3 of 5 found shows "3/5", while 5 of 5 shows the uppercased set name; a set
		// with 0 of 0 also counts as complete and shows its name.
		cell.SetLabel((found == total) ? DMUIElement.GetUpperString(fileModel.GetSetName(entry.type, entry.index)) : found + "/" + total);
	}
	
	public override bool GridCellPressed(DMUIGridCell cell)
	{
		bool result = base.GridCellPressed(cell);
		mSelectedCollectionEntry = cell.order;
		// The same order is copied into the inherited initialSelectedCellIndex; GridCellSelected
		// below does likewise.
		initialSelectedCellIndex = mSelectedCollectionEntry;
		return result;
	}

	public override void GridCellSelected(DMUIGridCell cell)
	{
		base.GridCellSelected(cell);

		mSelectedCollectionEntry = cell.order;
		initialSelectedCellIndex = mSelectedCollectionEntry;
	}	
}
