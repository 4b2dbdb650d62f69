using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// DMUI Grid.  Similar to a UIGrid, but provides pagaing and the ability
/// to create the content dynamically.
/// </summary>
public class DMUIDraggableGrid : MonoBehaviour 
{
	// The delegate that will receive all of the overriden method calls this component will need.
	public Component delegateComponent;

	// If true, dragging is disabled for this grid.
	public bool disablableDragging;
	/// <summary>
	/// Looked up among the children in Start when left empty in the inspector; the same holds for
	/// grid.
	/// </summary>
	public UIDraggablePanel draggablePanel;
	public UIGrid grid;
	/// <summary>
	/// Copied onto each cell at build time as selectable, hoverable and highlightable; changing it
	/// later affects only cells built afterwards.
	/// </summary>
	public bool selectableCells;
	/// <summary>
	/// Copied onto each cell as pressable at build time.
	/// </summary>
	public bool pressableCells;
	/// <summary>
	/// When false nothing is built until UpdateDialogContent is called.
	/// </summary>
	public bool updateGridOnStart = true;
	public bool centerOnSelection;
	/// <summary>
	/// With wrapping, previous from the first cell goes to the last and next from the last goes to
	/// the first; without it the selection stops at the ends.
	/// </summary>
	public bool wrapAroundSelection;
	public AudioSet selectSound;
	public AudioSet pressSound;

	/// <summary>
	/// Indexed by cell order: UpdateDialogContent adds cell i at position i with order i, and the
	/// previous and next logic relies on that.
	/// </summary>
	private List<DMUIGridCell> _cells = new List<DMUIGridCell>();
	private Vector2 _storedScrollPosition;

	/// <summary>
	/// Gets the center on child component of the grid.
	/// </summary>
	/// <value>
	/// The center on child.
	/// </value>
	public UICenterOnChild centerOnChild { get; protected set; }

	/// <summary>
	/// Saves the view as fractions of the scrollable range so UpdateDialogContent(true) can restore
	/// it after a rebuild. Example: bounds x from 0 to 1000 with a 400-wide clip give left 200 and
	/// right 800; a clip center at 500 stores 0.5.
	/// </summary>
	public void StoreScrollPosition()
	{
		var bounds = draggablePanel.bounds;
		var panel = draggablePanel.GetComponentInChildren<UIPanel>();
		var clip = panel.clipRange;

		float halfWidth = clip.z * 0.5f;
		float halfHeight = clip.w * 0.5f;

		float left	= bounds.min.x + halfWidth;
		float right = bounds.max.x - halfWidth;
		float bottom = bounds.min.y + halfHeight;
		float top = bounds.max.y - halfHeight;

		float lerpX = (clip.x - left) / (right - left);
		// Y is inverted so 0 means the top: bounds y 0 to 1000, clip height 400 and clip.y 800
		// give 1 - (600 / 600) = 0.
		float lerpY = 1 - ((clip.y - bottom) / (top - bottom));

		// The Vector3 is narrowed to the Vector2 field, dropping z.
		_storedScrollPosition = new Vector3(lerpX, lerpY);
	}
	
	/// <summary>
	/// Scrolls up.
	/// </summary>
	public void ScrollUp() 
	{
		// Moves by exactly one cell height; ScrollLeft and ScrollRight use one cell width.
		Scroll(Vector3.up * -grid.cellHeight);
	}

	/// <summary>
	/// Scrolls down.
	/// </summary>
	public void ScrollDown() 
	{
		Scroll(Vector3.up * grid.cellHeight);
	}

	/// <summary>
	/// Scrolls left.
	/// </summary>
	public void ScrollLeft() 
	{
		Scroll(Vector3.left * -grid.cellWidth);
	}

	/// <summary>
	/// Scrolls right.
	/// </summary>
	public void ScrollRight() 
	{
		Scroll(Vector3.left * grid.cellWidth);
	}
	
	private void Scroll(Vector3 offset) 
	{
		// Disabled dragging also blocks these programmatic scrolls.
		if (disablableDragging == true)
		{
			return ;
		}

		var t = draggablePanel.panel.cachedTransform;
		
		var bounds = draggablePanel.bounds;
		// Tests where the content would land after the move so the offset can be corrected first.
		bounds.center += offset;

		var constraint = draggablePanel.panel.CalculateConstrainOffset(bounds.min, bounds.max);
		// Adds the correction that keeps the content inside the clip, so scrolling past an end
		// stops at the edge instead of overshooting.
		if (constraint.magnitude > 0.001f) 
		{
			offset += constraint;
		}

		// Momentum is cleared so leftover drag motion does not fight the spring.
		draggablePanel.currentMomentum = Vector3.zero;

		// Axes the panel cannot drag along are not moved.
		if (draggablePanel.scale.x == 0) 
		{
			offset.x = 0;
		}
		
		if (draggablePanel.scale.y == 0) 
		{
			offset.y = 0;
		}
		
		if (draggablePanel.scale.z == 0) 
		{
			offset.z = 0;
		}

		// Springs toward the target with strength 8 instead of jumping there.
		SpringPanel.Begin(draggablePanel.gameObject, t.localPosition + offset, 8f);
	}

	/// <summary>
	/// Gets the number of grid cells currently in the grid.
	/// </summary>
	public int gridCellCount 
	{
		get
		{
			return _cells.Count;
		}
	}

	/// <summary>
	/// Gets the currently selected grid cell.
	/// </summary>
	/// <value>
	/// The selected grid cell.  Null if nothing is selected yet.
	/// </value>
	public DMUIGridCell selectedGridCell { get; protected set; }

	/// <summary>
	/// Gets the index of the selected grid cell.
	/// </summary>
	/// <value>
	/// The selected grid index (order).  -1 if an item isn't currently selected.
	/// </value>
	public int selectedGridIndex { 
		get 
		{
			// Unity's bool test also treats a destroyed cell as unselected.
			return selectedGridCell ? selectedGridCell.order : -1;
		} 
	}

	/// <summary>
	/// Selects a grid cell that already exists in the grid based on an index.
	/// Cells can be found by using the order
	/// number of the cell.  This means you will need to pick a number between 0 and
	/// the number of cells in the grid to find the cell. 
	/// </summary>
	/// <param name='index'>The index of the cell (also know as order)</param>
	public DMUIGridCell SelectGridCell(int index) 
	{
		return SelectGridCell( index, false );
	}

	/// <summary>
	/// Selects a grid cell, but lets you ignore sound.  This can be done
	/// when temporarily mucking about with the grid quickly without needing to worry about
	/// sound features.
	/// </summary>
	/// <returns>
	/// Found grid cell.  Null if the index wasn't found.
	/// </returns>
	/// <param name='index'>The index of the cell (also know as order)</param>
	/// <param name='ignoreSound'>If set to <c>true</c> ignore sound.</param>
	public DMUIGridCell SelectGridCell( int index, bool ignoreSound ) 
	{
		// Out-of-range indices return null without changing the selection or the view.
		if (index >= 0 && index < _cells.Count) 
		{
			return SelectGridCell( _cells[index], ignoreSound );
		} 
		else 
		{
			return null;
		}
	}

	/// <summary>
	/// Gets a grid cell by index.
	/// </summary>
	/// <returns>
	/// The grid cell.
	/// </returns>
	/// <param name='index'>The index of the cell (also know as order)</param>
	public DMUIGridCell GetGridCell( int index ) 
	{
		if (index >= 0 && index < _cells.Count) 
		{
			return _cells[index];
		} 
		else 
		{
			return null;
		}
	}

	/// <summary>
	/// Selects a grid cell based off of an existing grid cell.
	/// Note on using this method - this is NOT a valid way to find a cell via its
	/// order index (which is also referred to just as index).  Doing so will
	/// lead to unspecified results.  In order to find a grid cell based
	/// off of an index, use SelectGridCell( index ) instead.
	/// </summary>
	/// <returns>
	/// The grid cell passed in.
	/// </returns>
	/// <param name='cell'>The grid cell to select.  Must not be null.</param>
	public DMUIGridCell SelectGridCell( DMUIGridCell cell ) 
	{
		return SelectGridCell( cell, false );
	}

	/// <summary>
	/// Selects a grid cell, but lets you ignore sound.  This can be done
	/// when temporarily mucking about with the grid quickly without needing to worry about
	/// sound features.  Note that when just using the spring motion to 
	/// get a GridCell into position, this method  is not called at all since the underying 
	/// way the scrolling is done is Unity doesn't callback anything to let this
	/// method take over.  
	/// 
	/// Note on using this method - this is NOT a valid way to find a cell via its
	/// order index (which is also referred to just as index).  Doing so will
	/// lead to unspecified results.  In order to find a grid cell based
	/// off of an index, use SelectGridCell( index ) instead.
	/// </summary>
	/// <returns>
	/// The grid cell.
	/// </returns>
	/// <param name='cell'>The grid cell.  Must not be null.</param>
	/// <param name='ignoreSound'>If set to <c>true</c> ignore sound.</param>
	public DMUIGridCell SelectGridCell( DMUIGridCell cell, bool ignoreSound ) 
	{
		// Scrolling the cell into view is skipped when dragging is disabled; the selection below
		// still happens.
		if (disablableDragging == false) 
		{
			Vector4 clip = draggablePanel.panel.clipRange;
			Transform t = draggablePanel.panel.cachedTransform;
			
			draggablePanel.currentMomentum = Vector3.zero;

			// The cell's position in the panel's local space; cell must not be null.
			Vector3 constraint = t.InverseTransformPoint(cell.transform.position);
			Vector3 point = Vector3.zero;

			if (centerOnSelection) 
			{
				// Centered mode targets the clip center, so every selection recenters the view on
				// the cell.
				point = new Vector3( clip.x, clip.y, 0 );
			} 
			else 
			{
				// Range of cell centers that keep the whole cell inside the clip. Example: clip
				// center x 0, width 400 and cell width 100 give -150 to 150.
				Vector4 minmax = new Vector4(
					(cell.size.x - clip.z) * 0.5f + clip.x, 
					(cell.size.y - clip.w) * 0.5f + clip.y,
					(-cell.size.x + clip.z) * 0.5f + clip.x, 
					(-cell.size.y + clip.w) * 0.5f + clip.y);

				// Clamping leaves an already visible cell where it is; a cell at x 250 clamps to
				// 150, so the panel moves 100 and the cell lands against the edge.
				point = new Vector3( 
					Mathf.Clamp(constraint.x, minmax.x, minmax.z),
					Mathf.Clamp(constraint.y, minmax.y, minmax.w), 0f );
			}
			
			Vector3 O = constraint - point;
			
			if (draggablePanel.scale.x == 0f) 
			{
				O.x = 0f;
			}
			
			if (draggablePanel.scale.y == 0f) 
			{
				O.y = 0f;
			}
			
			if (draggablePanel.scale.z == 0f) 
			{
				O.z = 0f;
			}
			
			// Moving the panel by -O carries the cell from its current spot to the target point.
			SpringPanel.Begin(draggablePanel.gameObject, t.localPosition - O, 8f);		
		}

		// NGUI's selection is set on every call, even for the current cell, so a lost selection
		// can be restored by reselecting.
		UICamera.selectedObject = cell.gameObject;
		// The select sound and the GridCellSelected callback happen only when the selection
		// actually changes.
		if (selectedGridCell != cell) 
		{
			selectedGridCell = cell;

			if (!ignoreSound && selectSound != null) 
			{
				DMUIManager.instance.Play( selectSound, true );
			}

			if (delegateComponent != null) 
			{
				// DraggableGridMenuPanel is checked before DMUIDraggableGridHandler; the same
				// order repeats in every forwarding method below, and a delegate of neither type
				// gets the defaults.
				if (delegateComponent as DraggableGridMenuPanel) 
				{					
					(delegateComponent as DraggableGridMenuPanel).GridCellSelected( cell );
				} 
				else if (delegateComponent as DMUIDraggableGridHandler) 
				{
					(delegateComponent as DMUIDraggableGridHandler).GridCellSelected( cell );
				}
			}			
		}

		return cell;
	}

	/// <summary>
	/// Selects the previous grid cell, or the last cell if we were
	/// on the first one.
	/// </summary>
	/// <returns>
	/// True if the cell was found and selected, false if no cell was selected (such as when we hit
	/// the end of the line.)
	/// </returns>
	public DMUIGridCell SelectPreviousGridCell() 
	{
		if (_cells.Count > 0) 
		{
			DMUIGridCell current = selectedGridCell;
			if (current) 
			{
				// Example with 5 cells: wrapping from order 0 gives (0 + 5 - 1) % 5 = 4; without
				// wrapping it stays 0 and reselects the same cell without sound.
				int selectedIndex = wrapAroundSelection 
					? (current.order + _cells.Count - 1) % _cells.Count 
					: Mathf.Max(0, current.order - 1);
				
				return SelectGridCell( _cells[selectedIndex] );
			} 
			else 
			{
				// If no cell was already selected, just select the last one.
				return SelectGridCell( _cells[ _cells.Count - 1] );
			}
		}
		else 
		{
			return null;
		}

	}
	
	/// <summary>
	/// Selects the next grid cell, or the first cell if we were
	/// on the last one and wrap was set to true.
	/// </summary>
	/// <returns>
	/// True if the cell was found and selected, false if no cell was selected (such as when we hit
	/// the end of the line.)
	/// </returns>
	public DMUIGridCell SelectNextGridCell() 
	{
		if (_cells.Count > 0) 
		{
			DMUIGridCell current = selectedGridCell;
			if (current) 
			{
				// Example with 5 cells: wrapping from order 4 gives (4 + 1) % 5 = 0; without
				// wrapping it stays at 4.
				int selectedIndex = wrapAroundSelection 
					? (current.order + 1) % _cells.Count 
					: Mathf.Min(_cells.Count-1, current.order + 1);
				
				return SelectGridCell( _cells[selectedIndex] );
			} 
			else 
			{
				// If no cell was already selected, just select the first one.
				return SelectGridCell( _cells[0] );
			}
		}
		else 
		{
			return null;
		}
	}

	/// <summary>
	/// Updates the grid.  Whatever needs to be updated for the grid
	/// in order to get the data for how the grid will be shown 
	/// will be done here, but you'll want to implement this in the
	/// panel.
	/// </summary>
	protected virtual void UpdateGrid() 
	{
		if (delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				(delegateComponent as DraggableGridMenuPanel).UpdateGrid( this );
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				(delegateComponent as DMUIDraggableGridHandler).UpdateGrid( this );
			} 
		}
	}

	protected virtual void GridUpdated() 
	{
		if (delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				(delegateComponent as DraggableGridMenuPanel).GridUpdated( this );
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				(delegateComponent as DMUIDraggableGridHandler).GridUpdated( this );
			} 
		}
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
	protected virtual bool HasDynamicGridCellPrefabs() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).HasDynamicGridCellPrefabs();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).HasDynamicGridCellPrefabs();
			} 
		}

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
	protected virtual GameObject GetGridCellPrefab() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetGridCellPrefab();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetGridCellPrefab();
			} 
		}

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
	protected virtual GameObject GetGridCellPrefab(int index) 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetGridCellPrefab(index);
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetGridCellPrefab(index);
			} 
		}
		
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
	protected virtual int GetMaxGridCellsPerLine() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetMaxGridCellsPerLine();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetMaxGridCellsPerLine();
			} 
		}
		return 0 ;
	}

	/// <summary>
	/// Gets grid drag direction.  Grids can either support horizontal dragging or vertical dragging.  Return
	/// one of those from this method to dertermine your grid's drag direction.
	/// </summary>
	/// <returns>
	/// The grid drag direction.
	/// </returns>
	protected virtual UIGrid.Arrangement GetGridDragDirection() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetGridDragDirection();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetGridDragDirection();
			} 
		}
		
		return UIGrid.Arrangement.Horizontal ;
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
	protected virtual UIGrid.Arrangement GetGridCellArrangement() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetGridCellArrangement();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetGridCellArrangement();
			} 
		}
		
		return UIGrid.Arrangement.Horizontal ;
	}
	
	/// <summary>
	/// Gets the grid cell count.  This tells the grid how many
	/// grid cells to expect.  Obviously this is 0 by default which
	/// will result in an empty panel.
	/// </summary>
	/// <returns>
	/// The grid cell count.
	/// </returns>
	protected virtual int GetGridCellCount() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				return (delegateComponent as DraggableGridMenuPanel).GetGridCellCount();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				return (delegateComponent as DMUIDraggableGridHandler).GetGridCellCount();
			} 
		}
		
		return 0 ;
	}
	
	/// <summary>
	/// Updates the grid cell.  This will be called after a cell is created
	/// and can be used to insert data to the panel.
	/// </summary>
	/// <param name='cell'>The grid cell that was created.  Populate this with whatever
	/// it is that your cell will be filled with.</param>
	protected virtual void UpdateGridCell(DMUIGridCell cell) 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				(delegateComponent as DraggableGridMenuPanel).UpdateGridCell( cell );
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				(delegateComponent as DMUIDraggableGridHandler).UpdateGridCell( cell );
			} 
		}
	}

	/// <summary>
	/// Called when sorting the cells for a grid.  Sorts by order value.
	/// </summary>
	/// <returns>
	/// The by order.
	/// </returns>
	/// <param name='a'>
	/// A.
	/// </param>
	/// <param name='b'>
	/// B.
	/// </param>
	public static int SortByOrder( Transform a, Transform b )
	{
		DMUIGridCell ad = a.gameObject.GetComponent<DMUIGridCell>() ;
		DMUIGridCell bd = b.gameObject.GetComponent<DMUIGridCell>() ;
		
		return ad.order.CompareTo( bd.order );
	}
	
	
	/// <summary>
	/// Updates the size of the panel based on its contents.  This
	/// is so that panels can have different sized cells.  Obviously
	/// this would cause NGUI's default method of figuring the size
	/// to break, so you can set this to return the correct size.
	/// Keep in mind this is the size of the panel that your grid
	/// is contained in, not the gride cells themselves.
	/// </summary>
	protected virtual void UpdatePanelSize() 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				(delegateComponent as DraggableGridMenuPanel).UpdatePanelSize();
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				(delegateComponent as DMUIDraggableGridHandler).UpdatePanelSize();
			} 
		}
	}


	public void UpdateDialogContent() 
	{
		UpdateDialogContent(false);
	}

	/// <summary>
	/// Updates the dialog content.
	/// </summary>
	public void UpdateDialogContent(bool useStoredScroll) 
	{
		// UpdateGrid runs first because the handler stores its grid reference there;
		// UpdatePanelSize runs before any cell of this build exists.
		UpdateGrid();
		UpdatePanelSize();

		UIGrid grid = this.grid;

		if (grid) 
		{
			// The whole grid is rebuilt on every call; old children are removed and the list is
			// emptied.
			DMGameObject.RemoveAllChildren( grid );

			_cells.Clear();
			
			int gridCount = GetGridCellCount();

			if (gridCount > 0) 
			{
				GameObject cellPrefab = null ;
				bool hasDynamicPrefabs = HasDynamicGridCellPrefabs();
				
				if (hasDynamicPrefabs) 
				{
					// With dynamic prefabs the first cell's prefab is fetched here only to size
					// the grid.
					cellPrefab = GetGridCellPrefab(0);
				} 
				else 
				{
					cellPrefab = GetGridCellPrefab();
				}

				if (cellPrefab) 
				{
					// Cell size comes from this collider, so with dynamic prefabs all cells share
					// the first prefab's size.
					BoxCollider collider = cellPrefab.GetComponent<BoxCollider>();
					
					if (collider == null) 
					{
						Debug.LogWarning( "No BoxCollider component found on grid cell: " + cellPrefab + ".  Halting grid creation." );
						// Returning here also skips GridUpdated.
						return;
					}

					grid.cellWidth = collider.size.x;
					grid.cellHeight = collider.size.y;
					grid.maxPerLine = GetMaxGridCellsPerLine();
					grid.arrangement = GetGridCellArrangement();
					
					// Calculate the drag direction depending on the orientation.
					UIGrid.Arrangement dragDirection = GetGridDragDirection();
					bool isVertical = dragDirection == UIGrid.Arrangement.Vertical ;
					// Only Vertical drags up and down; any other value drags sideways.
					draggablePanel.scale = isVertical ? Vector3.up : Vector3.right;
					
					if (disablableDragging) 
					{
						// A zero scale stops user dragging on every axis.
						draggablePanel.scale = Vector3.zero;
					}

					for(int index = 0; index < gridCount; ++index) 
					{
						if (hasDynamicPrefabs) 
						{
							cellPrefab = GetGridCellPrefab(index);
						}

						GameObject cellContainer = DMGameObject.Instantiate(grid, cellPrefab, true);
						DMUIGridCell cell = cellContainer.GetComponent<DMUIGridCell>();

						if (cell == null) 
						{
							Debug.Log( "Couldn't find a DMUIGridCell Component, did you add it to your cell?" );
						}

						UIPanel panel = cellContainer.GetComponent<UIPanel>();
						if (panel != null) 
						{
							// A UIPanel on the cell would draw and clip its widgets on its own
							// rather than through the scrolling panel, so it is removed; Destroy
							// takes effect at the end of the frame.
							Object.Destroy(panel);
						}

						// Order doubles as the list index and the sort key used by Reposition.
						cell.order = index;
						cell.selectable = selectableCells;
						cell.hoverable = selectableCells;
						cell.pressable = pressableCells;
						cell.highlightable = selectableCells;

						if (cell.dragPanelContents != null)
						{
							cell.dragPanelContents.draggablePanel = draggablePanel;
						}

						if (cell.buttonMessage != null) 
						{
							cell.buttonMessage.target = this.gameObject ;
							cell.buttonMessage.functionName = "OnGridCellPressed" ;
							// Names are one-based, so order 0 becomes "Item 1".
							cell.name = "Item " + (index + 1);
						}

						UIButtonMessage[] subMessages = cell.GetComponentsInChildren<UIButtonMessage>() ;

						foreach (UIButtonMessage subMessage in subMessages) 
						{
							// Only sub-buttons with no target on the prefab are routed to the
							// grid; prefab-assigned targets are kept.
							if (subMessage.target == null) 
							{
								subMessage.target = this.gameObject;
								subMessage.functionName = "OnGridCellButtonPressed" ;
							}
						}

						UICheckbox[] checkboxes = cell.GetComponentsInChildren<UICheckbox>() ;
						foreach (UICheckbox checkbox in checkboxes) 
						{
							// Every checkbox is routed to the grid, replacing any receiver set on
							// the prefab.
							checkbox.eventReceiver = this.gameObject ;
							checkbox.functionName = "OnGridCellCheckboxPressed" ;
						}

						// Called after order, flags and routing are set but before the cell joins
						// _cells, so gridCellCount does not yet include it.
						UpdateGridCell(cell);

						_cells.Add( cell );
					}
					
					grid.sorted = true;
					// SortByOrder reads a DMUIGridCell from every child, so the grid should
					// contain only cells.
					grid.sortedBy = SortByOrder ;
					grid.Reposition(true);

					if (useStoredScroll)
					{
						float x = _storedScrollPosition.x;
						float y = _storedScrollPosition.y;
						
						// A zero scroll range divides by zero in StoreScrollPosition; NaN falls
						// back to 0.
						if( float.IsNaN(x) )
						{
							x = 0f;
						}
						
						if( float.IsNaN(y) )
						{
							y = 0f;
						}
						
						draggablePanel.SetDragAmount(x, y, false);
					}
					else
					{
						// Without a stored scroll the panel goes back to its start position.
						draggablePanel.ResetPosition();
					}
					
					if (this.centerOnChild) 
					{
						// Recentering comes after positioning, so the snapped child matches the
						// final layout.
						this.centerOnChild.Recenter();
					}
				}
			}
		}

		// Called even when no grid, no prefab or zero cells were found.
		GridUpdated();
	}

	/// <summary>
	/// Updates the grid cells.
	/// </summary>
	public void UpdateGridCells() 
	{
		// Refreshes content in place without rebuilding; searches the hierarchy rather than
		// _cells.
		DMUIGridCell[] cells = GetComponentsInChildren<DMUIGridCell>();
		
		foreach (DMUIGridCell cell in cells) 
		{
			UpdateGridCell( cell );
		}
	}
	
	/// <summary>
	/// Raises the grid cell checkbox pressed event.  This occurs when
	/// the cell had a checkbox and it was checked;
	/// </summary>
	/// <param name='checkbox'>Checkbox.</param>
	private void OnGridCellCheckboxPressed( UICheckbox checkbox ) 
	{
		DMUIGridCell cell = NGUITools.FindInParents<DMUIGridCell>(checkbox.gameObject);
		if (cell)
		{
			if (GridCellCheckboxPressed(cell, checkbox)) 
			{
				return;
			}
		}
	}

	/// <summary>
	/// Called when checkbox is pressed.
	/// </summary>
	/// <param name="cell">Cell.</param>
	/// <param name="checkbox">Checkbox.</param>
	protected virtual bool GridCellCheckboxPressed(DMUIGridCell cell, UICheckbox checkbox) 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				if ((delegateComponent as DraggableGridMenuPanel).GridCellCheckboxPressed(cell, checkbox)) 
				{
					return true;
				}
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				if ((delegateComponent as DMUIDraggableGridHandler).GridCellCheckboxPressed(cell, checkbox)) 
				{
					return true;
				}
			}
			
		}

		return false;
	}

	/// <summary>
	/// Raises the grid cell pressed event.
	/// </summary>
	/// <param name='button'>Button.</param>
	void OnGridCellPressed( GameObject button ) 
	{
		// The cell must be on the pressed object itself; sub-buttons go through
		// OnGridCellButtonPressed, which searches parents.
		DMUIGridCell cell = button.GetComponent<DMUIGridCell>();
		
		if (cell) 
		{
			GridCellPressed( cell ) ;
		}
	}
	
	/// <summary>
	/// Called when a grid cell is pressed.
	/// </summary>
	/// <param name="cell">The grid cell.</param>
	protected virtual bool GridCellPressed(DMUIGridCell cell) 
	{
		// With no delegate nothing happens, not even the selection.
		if (this.delegateComponent != null) 
		{
			// Prevents a second sound when the press also changed the selection.
			bool playedSound = false ;
			
			// Pressing selects the cell without scrolling it into view or changing NGUI's
			// selection, unlike SelectGridCell.
			if (cell.selectable) 
			{
				if (selectedGridCell != cell) 
				{
					selectedGridCell = cell;
					
					if (selectSound != null) 
					{
						DMUIManager.instance.Play( selectSound, true );
						playedSound = true ;
					}
					
					if (delegateComponent != null) 
					{
						if (delegateComponent as DraggableGridMenuPanel) 
						{					
							(delegateComponent as DraggableGridMenuPanel).GridCellSelected( cell );
						} 
						else if (delegateComponent as DMUIDraggableGridHandler) 
						{
							(delegateComponent as DMUIDraggableGridHandler).GridCellSelected( cell );
						}
					}			
				}
			}
			
			if (delegateComponent != null) 
			{
				if (delegateComponent as DraggableGridMenuPanel) 
				{
					if ((delegateComponent as DraggableGridMenuPanel).GridCellPressed( cell)) 
					{
						if (pressSound != null && playedSound == false) 
						{
							// The press sound plays only when the delegate reports it handled the
							// press.
							DMUIManager.instance.Play( pressSound, true );
						}

						return true;
					}
				} 
				else if (delegateComponent as DMUIDraggableGridHandler) 
				{
					if ((delegateComponent as DMUIDraggableGridHandler).GridCellPressed( cell)) 
					{
						if (pressSound != null && playedSound == false) 
						{
							DMUIManager.instance.Play( pressSound, true );
						}

						return true;
					}
				} 
			}
		}

		return false;
	}
	
	
	/// <summary>
	/// Raises the grid cell button pressed event.
	/// </summary>
	/// <param name='button'>Button.</param>
	private void OnGridCellButtonPressed( GameObject button ) 
	{
		DMUIGridCell cell = NGUITools.FindInParents<DMUIGridCell>(button);
		
		if (cell) 
		{
			GridCellButtonPressed( cell, button ) ;
		}
	}
	
	
	/// <summary>
	/// Called when a grid cell is pressed.
	/// </summary>
	/// <param name="cell">The grid cell.</param>
	protected virtual bool GridCellButtonPressed(DMUIGridCell cell, GameObject button) 
	{
		if (this.delegateComponent != null) 
		{
			if (delegateComponent as DraggableGridMenuPanel) 
			{
				if ((delegateComponent as DraggableGridMenuPanel).GridCellButtonPressed( cell, button )) 
				{
					return true;
				}
			} 
			else if (delegateComponent as DMUIDraggableGridHandler) 
			{
				if ((delegateComponent as DMUIDraggableGridHandler).GridCellButtonPressed( cell, button )) 
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Called on Start.  Sets the panel on the Grid
	/// and calls updatedDialogContent.
	/// </summary>
	private void Start() 
	{
		if (draggablePanel == null) 
		{
			draggablePanel = GetComponentInChildren<UIDraggablePanel>();
		}

		if (grid == null) 
		{
			grid = GetComponentInChildren<UIGrid>();
		}

		if (grid != null)
		{
			// Found before UpdateDialogContent so the first build can recenter.
			centerOnChild = grid.GetComponentInChildren<UICenterOnChild>();
		}
		
		if (updateGridOnStart) 
		{
			UpdateDialogContent();
		}
	}

	/// <summary>
	/// Called when this component is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		delegateComponent = null;
		draggablePanel = null;
		grid = null;
		_cells.Clear();
		// The list is set to null, so any grid method that reads it throws after destruction.
		_cells = null;
		selectedGridCell = null;
	}
}
