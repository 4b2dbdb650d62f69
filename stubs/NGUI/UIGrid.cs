// Stand-in for NGUI's UIGrid: lays out its active children in rows (Horizontal) or columns (Vertical) of cells.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	// Cells in a row (Horizontal) or column (Vertical) before the next one starts; 0 = no limit.
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Children are laid out in order of sortedBy when it is set, else of their names; unsorted, in hierarchy order.
	public bool sorted;
	public Comparison<Transform> sortedBy;

	bool mRepositionLater;

	void Start()
	{
		Reposition(true);
	}

	void Update()
	{
		if (mRepositionLater)
		{
			Reposition(true);
		}
	}

	// Lays the children out now, or at this grid's next Update when now is false. Cell n of a line sits at
	// x = n * cellWidth (Horizontal) or y = -n * cellHeight (Vertical), lines follow each other the other way;
	// each child keeps its z.
	public void Reposition(bool now)
	{
		if (!now)
		{
			mRepositionLater = true;
			return;
		}
		mRepositionLater = false;

		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}
		if (sorted)
		{
			Comparison<Transform> comparison = sortedBy ?? CompareByName;
			// A stable sort, so equal keys keep their hierarchy order.
			List<Transform> unsorted = new List<Transform>(children);
			children.Sort((a, b) =>
			{
				int result = comparison(a, b);
				return result != 0 ? result : unsorted.IndexOf(a).CompareTo(unsorted.IndexOf(b));
			});
		}

		int along = 0;
		int across = 0;
		foreach (Transform child in children)
		{
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * across, z)
				: new Vector3(cellWidth * across, -cellHeight * along, z);
			along++;
			if (maxPerLine > 0 && along >= maxPerLine)
			{
				along = 0;
				across++;
			}
		}
	}

	static int CompareByName(Transform a, Transform b)
	{
		return string.CompareOrdinal(a.name, b.name);
	}
}
