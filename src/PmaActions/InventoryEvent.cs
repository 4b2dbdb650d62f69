/*
 * Turns add and remove notifications from the Player-tagged object's Inventory into FSM events,
 * optionally limited to one pickup type and one item name. Entering the state subscribes two
 * handlers and keeps the inventory, and leaving the state unsubscribes them from that same
 * instance. The action finishes on entry, yet the handlers keep sending events until the state
 * exits. Each handler passes the event data through FilterItem and sends only when it returns an
 * item.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace PmaActions {
    /// <summary>
    /// Receive events from a inventory object.
    /// </summary>
    [ActionCategory("Welvidex")]
    [Tooltip("Receive events from a inventory object in the scene.")]
    public class InventoryEvent : FsmStateAction
    {
        /// <summary>
        /// The different item types we can listen for.
        /// </summary>
        public enum ItemTypes
        {
            Any,            // Any InventoryItem
            Ammo,           // AmmoPickup
            Health,         // HealthPickup
            Collectable     // CollectablePickup
        }

        [Tooltip("Event to send when an item is added to the inventory.")]
        public FsmEvent AddItemEvent;
        
        [Tooltip("Event to send when an item is removed from the inventory.")]
        public FsmEvent RemoveItemEvent;

        /// <summary>
        /// Any passes every item; each other value keeps only that subclass.
        /// </summary>
        [Tooltip("Which type of object to send an event for.")]
        public ItemTypes ItemType;

        /// <summary>
        /// This is compared with the item's name as an exact, case-sensitive match.
        /// </summary>
        [Tooltip("Limit the events to items with a specific name. Leave blank for any item.")]
        public FsmString ItemName;

        /// <summary>
        /// This is kept from entry so OnExit unsubscribes from the inventory that was actually
        /// subscribed to.
        /// </summary>
        Inventory mInventory;
        
        // event handlers

        void OnAddItem(object sender, Inventory.InventoryEventArgs e)
        {
			InventoryItem item = FilterItem(e);
			if (item != null)
			{
	            base.Fsm.Event (AddItemEvent);
			}
        }
        
        void OnRemoveItem(object sender, Inventory.InventoryEventArgs e)
        {
			InventoryItem item = FilterItem(e);
			if (item != null)
			{
	            base.Fsm.Event(RemoveItemEvent);
			}
        }

		InventoryItem FilterItem(Inventory.InventoryEventArgs e)
		{
            InventoryItem item = null;
            switch (ItemType)
            {
                case ItemTypes.Any:
                    item = e.Item;
                    break;
                case ItemTypes.Ammo:
                    // The as casts give null for items of another type, which drops them.
                    item = e.Item as AmmoPickup;
                    break;
                case ItemTypes.Health:
                    item = e.Item as HealthPickup;
                    break;
                case ItemTypes.Collectable:
                    item = e.Item as CollectablePickup;
                    break;
            }
            // Example: with ItemType Ammo and ItemName "Shells", an AmmoPickup named "Shells"
            // passes and one named "Bullets" is dropped. A HealthPickup was already dropped by the
            // cast. When DMString.IsSpecified rejects the name, only the type test applies.
            if (item != null 
                && ItemName != null 
                && DMString.IsSpecified(ItemName.Value)
                && item.name != ItemName.Value)
            {
                item = null;
            }

            return item;
		}

        public override void Reset()
        {
            AddItemEvent = null;
            RemoveItemEvent = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            GameObject thePlayer = GameObject.FindGameObjectWithTag("Player");
			// Cleared so that, without a player, no inventory from an earlier entry is left for
			// OnExit.
			mInventory = null;
            if (thePlayer != null)
            {
            	mInventory = thePlayer.GetComponent<Inventory>();
            }

            if (mInventory != null)
            {
				mInventory.AddEvent += new Inventory.AddEventHandler(OnAddItem);
				mInventory.RemoveEvent += new Inventory.RemoveEventHandler(OnRemoveItem);
			}
			
            this.Finish();
        }

        public override void OnExit()
        {
            // Base method must be called first.
            base.OnExit();

            if (mInventory != null)
            {
				// Removing with a new delegate works because delegates compare equal when they
				// wrap the same method on the same instance.
				mInventory.AddEvent -= new Inventory.AddEventHandler(OnAddItem);
				mInventory.RemoveEvent -= new Inventory.RemoveEventHandler(OnRemoveItem);
            }
        }
    }
}
