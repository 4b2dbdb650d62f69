/*
 * Adds an item to, or removes an item from, the Inventory on the Player-tagged object when the
 * state is entered. InvItem is a prefab. Adding spawns a copy and stores that copy. Removing looks
 * up the stored item by the prefab's name, takes it out and destroys its GameObject. The action
 * finishes on every path.
 */
using UnityEngine;
using System.Collections.Generic;
using HutongGames.PlayMaker;

namespace PmaActions {
    /// <summary>
    /// Execute an action on the player inventory.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Tell a inventory object in the scene to execute an action.")]
    public class InventoryAction : FsmStateAction
    {
        /// <summary>
        /// The specific actions our inventory can handle.
        /// </summary>
        public enum Actions
        {
            None,
            AddItem,
            RemoveItem,
        }

        [Tooltip("What the inventory should do.")]
        public Actions Action;
        
        /// <summary>
        /// The prefab needs an InventoryItem component, or neither action does anything beyond
        /// logging.
        /// </summary>
        [Tooltip("The prefab for the item that should be added or removed.")]
        [CheckForComponent(typeof(InventoryItem))]
        public FsmGameObject InvItem;
        
        public override void Reset()
        {
            Action = Actions.None;
            InvItem = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject thePlayer = GameObject.FindGameObjectWithTag("Player");
            Inventory inventory = null;
            if (thePlayer != null)
            {
            	inventory = thePlayer.GetComponent<Inventory>();
            }

			// With no Player-tagged object, or no Inventory on it, nothing is done and nothing is
			// logged.
			if (inventory != null)
			{
                // Both cases share this; it stays null unless a case finds a component.
                InventoryItem item = null;
                switch (Action)
                {
                    case Actions.None:
                        Debug.LogError("InventoryAction: No action specified.");
                        break;
                    case Actions.AddItem:

                        // The prefab is checked for InventoryItem before instantiating, so a
                        // prefab without one spawns nothing.
                        if (InvItem != null
                            && InvItem.Value != null
                            && InvItem.Value.GetComponent<InventoryItem>() != null)
                        {
                            // The inventory receives the spawned copy, never the prefab itself.
                            GameObject go = (GameObject)UnityEngine.Object.Instantiate(InvItem.Value);
                            item = go.GetComponent<InventoryItem>();
                        }

                        if (item != null)
                        {
						    inventory.Add(item);
                        }
					    else
					    {
						    Debug.LogError("InventoryAction: No Item to add to inventory.");
					    }
                        break;
                    case Actions.RemoveItem:
                        if (InvItem != null
                            && InvItem.Value != null)
                        {
                            // The prefab is not instantiated here; its component only supplies the
                            // name used for the lookup.
                            item = InvItem.Value.GetComponent<InventoryItem>();
                        }

                        if (item != null)
                        {
                            // If no stored item matches that name, nothing is removed and no error
                            // is logged.
                            InventoryItem realItem = inventory.GetItem(item.name);
                            if (realItem != null)
                            {
                                inventory.Remove(realItem);
                                // Remove runs first, while realItem still refers to a live object,
                                // and then its GameObject is destroyed.
                                UnityEngine.Object.Destroy(realItem.gameObject);
                            }
						}
                        else
                        {
                            Debug.LogError("InventoryAction: No Item to remove from inventory.");
                        }
                        break;
				}
			}

            this.Finish();
        }
    }
}
