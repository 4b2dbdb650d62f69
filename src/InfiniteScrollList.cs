using UnityEngine;

/// <summary>
/// A list of any length shown through a few cells: the cells show the rows from VirtualIndex on,
/// and scrolling moves that index. The owner says which rows exist (CellDataRequest) and fills a
/// cell for a row (CellDataUpdate), or blanks it (CellDataForceUpdate).
/// </summary>
public class InfiniteScrollList : MonoBehaviour
{
	public delegate bool CellDataRequestHandler(int index);
	public delegate void CellDataUpdateHandler(int index, GameObject cell);

	public event CellDataRequestHandler CellDataRequest;
	public event CellDataUpdateHandler CellDataUpdate;
	public event CellDataUpdateHandler CellDataForceUpdate;

	/// <summary>
	/// The visible cells, top to bottom.
	/// </summary>
	public GameObject[] cells = new GameObject[0];

	/// <summary>
	/// Height of one row in UI pixels; Scroll moves by pixels.
	/// </summary>
	public float cellHeight = 40f;

	private float _offset;

	/// <summary>
	/// The row shown in the top cell.
	/// </summary>
	public int VirtualIndex
	{
		get { return Mathf.FloorToInt(_offset); }
	}

	/// <summary>
	/// Moves the list by pixels, down for positive amounts, no further than the first row at the
	/// top or the last row at the bottom. True when it moved.
	/// </summary>
	public bool Scroll(float amount)
	{
		float offset = Mathf.Max(0f, _offset + amount / cellHeight);
		if (amount > 0f)
		{
			// The bottom cell must still show a row.
			int lastVisible = Mathf.FloorToInt(offset) + cells.Length - 1;
			if (!HasRow(lastVisible))
			{
				offset = Mathf.Max(_offset, FindLastTopIndex());
			}
		}
		if (Mathf.Approximately(offset, _offset))
		{
			return false;
		}

		int previousIndex = VirtualIndex;
		_offset = offset;
		PlaceCells();
		if (VirtualIndex != previousIndex)
		{
			UpdateVisibleCells();
		}
		return true;
	}

	public void SetVirtualIndex(int index)
	{
		_offset = Mathf.Max(0, index);
		PlaceCells();
		UpdateVisibleCells();
	}

	public void UpdateVisibleCells()
	{
		if (CellDataUpdate == null)
		{
			return;
		}
		for (int i = 0; i < cells.Length; i++)
		{
			CellDataUpdate(VirtualIndex + i, cells[i]);
		}
	}

	public void ForceUpdateCells()
	{
		if (CellDataForceUpdate != null)
		{
			for (int i = 0; i < cells.Length; i++)
			{
				CellDataForceUpdate(VirtualIndex + i, cells[i]);
			}
		}
		UpdateVisibleCells();
	}

	/// <summary>
	/// Back to the top, every cell blanked.
	/// </summary>
	public void ForceResetPanel()
	{
		_offset = 0f;
		PlaceCells();
		if (CellDataForceUpdate != null)
		{
			for (int i = 0; i < cells.Length; i++)
			{
				CellDataForceUpdate(i, cells[i]);
			}
		}
	}

	private bool HasRow(int index)
	{
		return CellDataRequest != null && CellDataRequest(index);
	}

	/// <summary>
	/// The largest top row that still fills the cells, 0 for a short list.
	/// </summary>
	private int FindLastTopIndex()
	{
		int top = VirtualIndex;
		while (HasRow(top + cells.Length))
		{
			top++;
		}
		return top;
	}

	/// <summary>
	/// Cells sit one row apart, shifted up by the part of a row scrolled past.
	/// </summary>
	private void PlaceCells()
	{
		float fraction = _offset - VirtualIndex;
		for (int i = 0; i < cells.Length; i++)
		{
			Vector3 position = cells[i].transform.localPosition;
			position.y = -(i - fraction) * cellHeight;
			cells[i].transform.localPosition = position;
		}
	}
}
