using UnityEngine;

/// <summary>
/// A frontend panel built around a DMUIDraggableGrid whose delegate it is: the grid asks it for
/// the cell prefab, the cell count and each cell's content, and tells it of selection and
/// presses. When the grid is rebuilt, the cell at initialSelectedCellIndex is selected.
/// </summary>
public class DraggableGridMenuPanel : FrontendPanel
{
	/// <summary>
	/// Set by the grid the first time it builds (UpdateGrid).
	/// </summary>
	public DMUIDraggableGrid draggableGrid;

	public int initialSelectedCellIndex = 0;

	public int gridCellCount
	{
		get { return draggableGrid != null ? draggableGrid.gridCellCount : 0; }
	}

	public DMUIGridCell selectedGridCell
	{
		get { return draggableGrid != null ? draggableGrid.selectedGridCell : null; }
	}

	public int selectedGridIndex
	{
		get { return draggableGrid != null ? draggableGrid.selectedGridIndex : -1; }
	}

	/// <summary>
	/// A panel shown again rebuilds its grid, so it shows the data as it is now. The first build
	/// is the grid's own, when it starts.
	/// </summary>
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		if (reset && draggableGrid != null)
		{
			UpdateDialogContent();
		}
	}

	public void UpdateDialogContent()
	{
		draggableGrid.UpdateDialogContent();
	}

	public void UpdateGridCells()
	{
		draggableGrid.UpdateGridCells();
	}

	public virtual void UpdateGrid(DMUIDraggableGrid grid)
	{
		draggableGrid = grid;
		grid.wrapAroundSelection = GetAllowScrollWrap();
	}

	/// <summary>
	/// Selects the cell at initialSelectedCellIndex, or the last one when there are fewer cells.
	/// </summary>
	public virtual void GridUpdated(DMUIDraggableGrid grid)
	{
		int count = grid.gridCellCount;
		if (count > 0)
		{
			grid.SelectGridCell(Mathf.Clamp(initialSelectedCellIndex, 0, count - 1), true);
		}
	}

	public virtual bool HasDynamicGridCellPrefabs()
	{
		return false;
	}

	public virtual GameObject GetGridCellPrefab()
	{
		return null;
	}

	public virtual GameObject GetGridCellPrefab(int index)
	{
		return GetGridCellPrefab();
	}

	public virtual int GetMaxGridCellsPerLine()
	{
		return 0;
	}

	public virtual UIGrid.Arrangement GetGridDragDirection()
	{
		return UIGrid.Arrangement.Horizontal;
	}

	public virtual UIGrid.Arrangement GetGridCellArrangement()
	{
		return UIGrid.Arrangement.Horizontal;
	}

	public virtual int GetGridCellCount()
	{
		return 0;
	}

	/// <summary>
	/// Whether moving past the last cell comes back to the first; the grid's own setting unless a
	/// panel decides.
	/// </summary>
	public virtual bool GetAllowScrollWrap()
	{
		return draggableGrid != null && draggableGrid.wrapAroundSelection;
	}

	public virtual void UpdateGridCell(DMUIGridCell cell)
	{
	}

	public virtual void UpdatePanelSize()
	{
	}

	public virtual void GridCellSelected(DMUIGridCell cell)
	{
	}

	public virtual bool GridCellPressed(DMUIGridCell cell)
	{
		return false;
	}

	public virtual bool GridCellButtonPressed(DMUIGridCell cell, GameObject button)
	{
		return false;
	}

	public virtual bool GridCellCheckboxPressed(DMUIGridCell cell, UICheckbox checkbox)
	{
		return false;
	}

	/// <summary>
	/// Up/left select the previous cell, down/right the next, before the panel's buttons get
	/// the key.
	/// </summary>
	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		if (draggableGrid != null && state == InputButtonStates.Pressed && gridCellCount > 0)
		{
			bool horizontal = GetGridCellArrangement() == UIGrid.Arrangement.Horizontal;
			InputVirtualButtons previous = horizontal ? InputVirtualButtons.MenuLeft : InputVirtualButtons.MenuUp;
			InputVirtualButtons next = horizontal ? InputVirtualButtons.MenuRight : InputVirtualButtons.MenuDown;
			if (key == previous)
			{
				draggableGrid.SelectPreviousGridCell();
				return true;
			}
			if (key == next)
			{
				draggableGrid.SelectNextGridCell();
				return true;
			}
		}
		return base.OnVirtualKey(key, state);
	}
}
