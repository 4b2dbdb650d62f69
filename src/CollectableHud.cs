/*
 * Draws an on-screen tally of collectables, one line per key in
 * CollectablePickup.CollectableMaxCounts, showing how many the player's Inventory holds against
 * the maximum. Start finds the player object once if none is assigned, and logs an error when it
 * finds no Inventory. OnGUI fetches the Inventory again on every call and draws through DMGui, so
 * MenuRect is in DMGui's base coordinates rather than screen pixels.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/Collectable Hud")]
public class CollectableHud : MonoBehaviour
{
	public GameObject PlayerObject;

	public Rect MenuRect = new Rect(170f, 130f, 150f, 50f);

	public float LineHeight = 15f;

	public float Border = 2f;

	public CollectableHud()
	{
	}

	private void Start()
	{
		if (this.PlayerObject == null)
		{
			PlayerController playerController = Object.FindObjectOfType(typeof(PlayerController)) as PlayerController;
			this.PlayerObject = ((!(playerController != null)) ? null : playerController.gameObject);
		}
		Inventory inventory = (!this.PlayerObject) ? null : this.PlayerObject.GetComponent<Inventory>();
		if (inventory == null)
		{
			Debug.LogError("CollectableHud: Missing player or inventory.");
		}
	}

	private void OnGUI()
	{
		// The tally is hidden while the pause menu is showing.
		if (PauseMenu.Instance.ShowMenu)
		{
			return;
		}
		Inventory inventory = (!this.PlayerObject) ? null : this.PlayerObject.GetComponent<Inventory>();
		if (inventory == null)
		{
			return;
		}
		if (CollectablePickup.CollectableMaxCounts == null)
		{
			return;
		}
		int count = CollectablePickup.CollectableMaxCounts.Keys.Count;
		Rect mMenuRect = this.MenuRect;
		// The box is tall enough for every line plus a border at top and bottom: with 3 keys, 3 *
		// 15 + 2 * 2 = 49.
		mMenuRect.height = (float)count * this.LineHeight + this.Border * 2f;
		DMGui.Box(mMenuRect, string.Empty);
		// The box rect is inset by Border on the left, top and right, then reused as a single line
		// slot that moves down by LineHeight for each key.
		mMenuRect.x += this.Border;
		mMenuRect.y += this.Border;
		mMenuRect.width -= this.Border * 2f;
		mMenuRect.height = this.LineHeight;
		foreach (string current in CollectablePickup.CollectableMaxCounts.Keys)
		{
			int maxCount = CollectablePickup.CollectableMaxCounts[current];
			int heldCount = CollectablePickup.InventoryCount(inventory, current);
			DMGui.Label(mMenuRect, string.Concat(new object[]
			{
				current,
				": ",
				heldCount,
				"/",
				maxCount
			}));
			mMenuRect.y += this.LineHeight;
		}
	}
}
