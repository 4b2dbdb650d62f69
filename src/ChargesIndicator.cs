/*
 * Shows the player's charge count each frame as "x" followed by the number, and dims the sprite to
 * half alpha when the count is zero. The player controller and its inventory are looked up lazily
 * and cached, so until both exist the label reads "x0".
 */
using UnityEngine;

public class ChargesIndicator : MonoBehaviour
{
    public UILabel chargesLabel = null;
    public UISprite chargesSprite = null;

    private PlayerController _player;
    public PlayerController player
    {
        get
        {
            // The search by the "Player" tag runs only while nothing is cached, so it repeats
            // every frame until a player object exists.
            if (_player == null)
            {
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                if (playerGO != null)
                {
                    _player = playerGO.GetComponent<PlayerController>();
                }
            }
            return _player;
        }
    }

    private Inventory _inventory;
    public Inventory inventory
    {
        get
        {
            if (_inventory == null && player != null)
            {
                _inventory = player.GetComponent<Inventory>();
            }
            return _inventory;
        }
    }

    void Update()
    {
        int numCharges = 0;
        if (inventory)
        {
            numCharges = inventory.NumCharges;
        }
        chargesLabel.text = "x" + numCharges;
        chargesSprite.alpha = numCharges > 0 ? 1.0f : 0.5f;
    }
}
