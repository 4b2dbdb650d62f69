using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pieces of a locked blueprint or formula on the loadout screens: one cell per piece, the
/// found ones revealed. Each cell has a "Revealed" and a "Locked" child, one of them shown.
/// </summary>
public class LoadoutImagesGrid : MonoBehaviour
{
	public GameObject partPrefab;
	public UIGrid grid;

	private List<GameObject> _parts = new List<GameObject>();

	/// <summary>
	/// Makes exactly total cells, all locked.
	/// </summary>
	public void UpdateGrid(int total)
	{
		while (_parts.Count > total)
		{
			GameObject part = _parts[_parts.Count - 1];
			_parts.RemoveAt(_parts.Count - 1);
			Destroy(part);
		}
		while (_parts.Count < total)
		{
			GameObject part = DMGameObject.Instantiate(grid.gameObject, partPrefab);
			part.name = "Part " + (_parts.Count + 1);
			_parts.Add(part);
		}
		RevealParts(0);
		grid.Reposition(true);
	}

	/// <summary>
	/// The first found cells are revealed, the others locked.
	/// </summary>
	public void RevealParts(int found)
	{
		for (int i = 0; i < _parts.Count; i++)
		{
			bool revealed = i < found;
			DMGameObject.FindChildByName(_parts[i], "Revealed").SetActive(revealed);
			DMGameObject.FindChildByName(_parts[i], "Locked").SetActive(!revealed);
		}
	}
}
