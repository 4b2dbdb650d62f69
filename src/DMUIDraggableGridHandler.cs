using UnityEngine;

using HutongGames.PlayMaker;

/// <summary>
/// Base for the component set as a grid's delegateComponent. The grid forwards its queries and
/// events here, trying DraggableGridMenuPanel first, so a component that is both receives the menu
/// panel calls.
/// </summary>
public class DMUIDraggableGridHandler : MonoBehaviour 
{
	/// <summary>
	/// The underlying grid in question.  This is filled automatically before
	/// the call to UpdateGrid, and will be available when UpdateGridCell is called
	/// as well.
	/// </summary>
	/// <value>
	/// The grid.
	/// </value>
	public DMUIDraggableGrid grid { get; protected set; }

	/// <summary>
	/// Updates the grid.  This will be called when a grid loads.
	/// Anything your panel needs to do to update itself based on the
	/// grid contents (such as setting a title on the panel) should be done here.
	/// </summary>
	/// <param name='grid'>Same as grid.</param>
	public virtual void UpdateGrid(DMUIDraggableGrid grid) 
	{
		// Set from the grid's UpdateDialogContent before any other callback, so grid is null until
		// the first build and OnVirtualKey relies on a build having happened.
		this.grid = grid;
	}

	/// <summary>
	/// Called when a grid has been updated as well as everything beneath it
	/// such as updating each cell and repositioning.  
	/// </summary>
	/// <param name='grid'>Grid.</param>
	public virtual void GridUpdated(DMUIDraggableGrid grid) 
	{
	}

	/// <summary>
	/// Your panel will need to return true from this if each grid cell will
	/// need a different prefab.  In this case, an index will be passed to GetGridCellPrefab
	/// so you can return the correct prefab for that cell.
	/// 
	/// The default is to return false.
	/// </summary>
	/// <returns>
	/// <c>true</c> if it has dynamic grid cell prefabs; otherwise, <c>false</c>.
	/// </returns>
	public virtual bool HasDynamicGridCellPrefabs() 
	{
		// When false the grid asks only the parameterless GetGridCellPrefab; when true it asks
		// once per index, and the first cell's BoxCollider still sets the size for every cell.
		return false;
	}
	
	/// <summary>
	/// Gets the grid cell prefab.  You must provide a prefab of
	/// type DMUIGridCell.  Note that you can override GetGridCellPrefab( int )
	/// to override this method and add the ability to have
	/// multiple cell prefabs.
	/// </summary>
	/// <returns>
	/// The grid cell prefab.  The default is null, which indicates
	/// the panel has no cells.
	/// </returns>
	public virtual GameObject GetGridCellPrefab() 
	{
		// Null makes the grid build nothing, though it still clears existing cells and calls
		// GridUpdated.
		return null;
	}

	/// <summary>
	/// Gets the grid cell prefab.  This is only called when
	/// HasDynamicGridCellPrefabs returns true, otherwise GetGridCellPrefab
	/// is called.  You may return a different prefab, or the same
	/// prefab depending on what your panel needs.
	/// </summary>
	/// <returns>
	/// The grid cell prefab.
	/// </returns>
	/// <param name='index'>
	/// Index.  Similar to the index, this is not sorted so cells will
	/// be in correct order based on what you're passing.
	/// </param>
	public virtual GameObject GetGridCellPrefab(int index) 
	{
		// Falls back to the parameterless overload, so a handler that overrides only that one gets
		// the same prefab in both modes.
		return GetGridCellPrefab();
	}

	/// <summary>
	/// Gets the max grid cells per line.  Override this to add
	/// multiple cell rows or columns.  The default is 0
	/// which means have the grid have as many per lineas possible
	/// to fit on the screen.
	/// </summary>
	/// <returns>
	/// The max grid cells per line.
	/// </returns>
	public virtual int GetMaxGridCellsPerLine() 
	{
		// Assigned straight to UIGrid.maxPerLine on each build.
		return 0;
	}

	/// <summary>
	/// Gets grid drag direction.  Grids can either support horizontal dragging or vertical dragging.  Return
	/// one of those from this method to dertermine your grid's drag direction.
	/// </summary>
	/// <returns>
	/// The grid drag direction.
	/// </returns>
	public virtual UIGrid.Arrangement GetGridDragDirection() 
	{
		// Horizontal by default
		return UIGrid.Arrangement.Horizontal;
	}

	/// <summary>
	/// Gets the grid cell arrangement.  This is the actual arrangement of the grid cells and not the drag direction.
	/// 
	/// Note that in reality only horizontal cell arrangement is supported and your drag will always be in the opposite
	/// orientation.  For example, giving a grid cell arrangement of Horizontal will cause your grid cells to
	/// be positioned left to right, but because you'll always have the drag direction be the opposite of the arangement
	/// you'll be able to only drag vertically.
	/// </summary>
	/// <returns>
	/// The grid cell arrangement.
	/// </returns>
	public virtual UIGrid.Arrangement GetGridCellArrangement() 
	{
		// Horizontal by default
		return UIGrid.Arrangement.Horizontal;
	}

	/// <summary>
	/// Gets the grid cell count.  This tells the grid how many
	/// grid cells to expect.  Obviously this is 0 by default which
	/// will result in an empty panel.
	/// </summary>
	/// <returns>
	/// The grid cell count.
	/// </returns>
	public virtual int GetGridCellCount() 
	{
		// With 0 no cells are built, yet GridUpdated is still called.
		return 0;
	}

	/// <summary>
	/// Updates the grid cell.  This will be called after a cell is created
	/// and can be used to insert data to the panel.
	/// </summary>
	/// <param name='cell'>The grid cell that was created.  Populate this with whatever
	/// it is that your cell will be filled with.</param>
	public virtual void UpdateGridCell(DMUIGridCell cell) 
	{
	}

	/// <summary>
	/// Updates the size of the panel based on its contents.  This
	/// is so that panels can have different sized cells.  Obviously
	/// this would cause NGUI's default method of figuring the size
	/// to break, so you can set this to return the correct size.
	/// Keep in mind this is the size of the panel that your grid
	/// is contained in, not the gride cells themselves.
	/// </summary>
	public virtual void UpdatePanelSize() 
	{
	}

	/// <summary>
	/// Called when a grid cell is selected.  This will occur when the grid cell
	/// scrolls into place as well as if the user clicks on a cell with a controller
	/// or a mouse.
	/// </summary>
	/// <param name='cell'>The grid cell that was selected.</param>
	public virtual void GridCellSelected(DMUIGridCell cell) 
	{
	}

	/// <summary>
	/// Called when a checkbox on the grid cell has been pressed.  
	/// This will only occur if there's a checkbox attached to the cell.
	/// </summary>
	/// <returns>
	/// True if the checkbox was handled, false otherwise.  Cells
	/// will try listening to the panel and if true is returned
	/// it will stop processing.
	/// </returns>
	/// <param name='cell'>The grid cell</param>
	/// <param name='checkbox'>The checkbox that was pressed.  This
	/// is whatever checkbox you created on the prefab.</param>
	public virtual bool GridCellCheckboxPressed(DMUIGridCell cell, UICheckbox checkbox) 
	{
		// The grid routes every checkbox under each cell here, replacing any event receiver set on
		// the prefab.
		return false;
	}

	/// <summary>
	/// Called when a grid cell is pressed.  Grid cells have to actively
	/// opt into receiving presses, and this will only get called if
	/// the cell has been set to do that already.  This would normally happen
	/// from the GridCellSelected method, or if it is always pressable
	/// you can simply set that in the grid cell when your UpdateGridCell
	/// gets called.
	/// </summary>
	/// <returns>
	/// True if we handled the press, false otherwise.  Cells will first
	/// try their own listening and then will pass this to their panel.
	/// If this returns true it will stop processing.
	/// </returns>
	/// <param name='cell'>The grid cell that was pressed.</param>
	public virtual bool GridCellPressed(DMUIGridCell cell) 
	{
		// Returning true makes the grid play pressSound, unless the select sound already played
		// for this same press.
		return false;
	}
	
	/// <summary>
	/// Called when a grid cell's button has been pressed.  This will include
	/// the sub buttons on the grid cell, so there maybe mutiple instances of
	/// this per grid cell.  You may receive null here when the framework doesn't
	/// know which button was pressed but instead on the top cell.
	/// </summary>
	/// <returns>
	/// True if we handled the press, false otherwise.  Cells will first
	/// try their own listening and then will pass this to their panel.
	/// If this returns true it will stop processing.
	/// </returns>
	/// <param name="cell">The grid cell that was pressed.</param>
	/// <param name="button">The button that was pressed.</param>
	public virtual bool GridCellButtonPressed(DMUIGridCell cell, GameObject button) 
	{
		// Only sub-buttons whose message target was empty on the prefab are routed here.
		return false;
	}

	/// <summary>
	/// Apply your panel's virtual key handling here.
	/// </summary>
	/// <returns>
	/// True if we handled the key, false otherwise.  This will first go
	/// to the cell and then to the panel.  If the cell returns false,
	/// the panel will be tried, and if it returns true it will stop processing.
	/// </returns>
	/// <param name="key">The button that was pressed.</param>
	public virtual bool OnVirtualKey(InputVirtualButtons key) 
	{
		// MenuLeft and DPadUp step back, MenuRight and MenuDown step forward; any other key
		// returns false so the caller can handle it. Each step goes through SelectGridCell, so it
		// also scrolls and plays the select sound.
		if (key == InputVirtualButtons.MenuLeft) 
		{
			grid.SelectPreviousGridCell();
			return true;
		} 
		else if (key == InputVirtualButtons.MenuRight) 
		{
			grid.SelectNextGridCell();
			return true;
		} 
		else if (key == InputVirtualButtons.DPadUp) 
		{
			grid.SelectPreviousGridCell();
			return true;
		} 
		else if (key == InputVirtualButtons.MenuDown) 
		{
			grid.SelectNextGridCell();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Called when this component is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		grid = null;
	}
}
