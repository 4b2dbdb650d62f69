using UnityEngine;

/// <summary>
/// One cell of a DMUIDraggableGrid. The grid sets its order (its index in the grid's data), what
/// it may do (select, hover, press, highlight), and routes its button message to the grid.
/// </summary>
public class DMUIGridCell : DMUIButton
{
	/// <summary>
	/// The cell's index in the data the grid was built from, and its sort key.
	/// </summary>
	public int order;

	/// <summary>
	/// The message that tells the grid this cell was pressed.
	/// </summary>
	public UIButtonMessage buttonMessage;

	/// <summary>
	/// Lets the cell drag the grid's scrolling panel.
	/// </summary>
	public UIDragPanelContents dragPanelContents;

	/// <summary>
	/// The cell's size, from its collider, used to scroll it into view.
	/// </summary>
	public Vector2 size
	{
		get
		{
			BoxCollider box = GetComponent<BoxCollider>();
			return box != null ? new Vector2(box.size.x, box.size.y) : Vector2.zero;
		}
	}
}
