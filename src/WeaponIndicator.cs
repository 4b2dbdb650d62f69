/*
 * Keeps the HUD's weapon readout in step with the player's gun: weapon sprite, ammo count or
 * infinite-ammo icon, low and empty ammo indicators, and a four-slot direction pad. Each frame
 * Update picks the gun to show and calls ChangeGun when it differs from the one shown, otherwise
 * UpdateGun. The weaponSet getter also caches _character, which UpdateGun needs to read reserve
 * ammo. OnLevelStarted records which of the four weapon slots are filled, and UpdateGun uses that
 * to choose each pad button's state.
 */
using UnityEngine;

public class WeaponIndicator : MonoBehaviour {

	public AmmoBulletsDisplay ammoDisplay;
	public AmmoAnimation[] lowTotalAmmoTweens;
	public UILabel ammoLabel;
	public UISprite infiniteAmmoSprite;
	public UISprite weaponSprite;
	public DirectionPad directionPad;
	public UITweener[] AmmoFullAnim;

	/// <summary>
	/// Clip fraction at or below which the clip counts as low (0.2 means 2 of 10 rounds).
	/// </summary>
	public float lowClipAmmoRatio = 0.2f;
	/// <summary>
	/// Fraction of the ammo store maximum at or below which the total counts as low.
	/// </summary>
	public float lowTotalAmmoRatio = 0.9f;

	private Character _character;
	private Gun _currentGun;
	private int _displayedAmmo = 0;
	private int _displayedTotalAmmo = 0;
	private bool _showingLowClipAmmo = false;
	private bool _showingLowTotalAmmo = false;
	/// <summary>
	/// Per-slot flags for slots 0 to 3, filled at level start; null until then.
	/// </summary>
	private bool[] _equippedWeapon;
	private PlayerController _player;
	private Inventory _inventory;
	private WeaponSet _weaponSet;
    private HudThreatTimer mHudThreatTimer;

	public PlayerController player
	{
		get
		{
			if (_player == null)
			{
				var playerObject = GameObject.FindGameObjectWithTag("Player");
				if (playerObject != null)
				{
					this._player = playerObject.GetComponent<PlayerController>();
				}
			}
			return _player;
		}
	}

	public Inventory inventory
	{
		get
		{
			if(_inventory == null && player != null)
			{
				this._inventory = player.GetComponent<Inventory>();
			}
			return _inventory;
		}
	}

	/// <summary>
	/// Character is cached alongside the weapon set, so it stays null until an inventory is found.
	/// </summary>
	public WeaponSet weaponSet
	{
		get
		{
			if(_weaponSet == null && inventory != null)
			{
				this._character = inventory.GetComponent<Character>();
				this._weaponSet = inventory.GetItemSet<WeaponSet>();
			}
			return _weaponSet;
		}
	}
    
    public PlayerInventoryModel inventoryModel
	{
		get
		{
			return GameStateManager.playerInventoryModel;
		}
	}

    HudThreatTimer HudThreatTimerInstance
    {
        get
        {
            if (mHudThreatTimer == null)
                mHudThreatTimer = HudThreatTimer.Instance;
            return mHudThreatTimer;
        }
    }

    void Start()
    {
        LevelFlow.Instance.RegisterStartEvent(OnLevelStarted);
    }

    void OnDestroy()
    {
        if (LevelFlow.Instance != null)
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStarted);
    }

    /// <summary>
    /// Marks slots holding an equipped weapon as inactive and empty slots as disabled.
    /// </summary>
    void OnLevelStarted(object sender, LevelFlowEventArgs e)
    {
        if (directionPad)
        {
            _equippedWeapon = new bool[4];
            for (int index = 0; index < 4; ++index)
            {
                var weapon = inventoryModel.GetEquippedInSlot(InventorySlot.Weapon, index);
                if (weapon != null)
                {
                    _equippedWeapon[index] = true;
                    directionPad.SetButtonState(index, DirectionPad.ButtonState.Inactive);
                }
                else
                {
                    directionPad.SetButtonState(index, DirectionPad.ButtonState.Disabled);
                }
            }
        }
    }

	void Update()
	{
		var set = weaponSet;
		if(set != null && set.SelectedGun != null)
		{
			Gun selectedGun = set.SelectedGun;

			// A pending weapon change request takes precedence, so the readout shows the requested
			// gun before the switch completes.
			if(player.ChangeWeaponRequested && inventoryModel != null)
			{
				var equippedWeapon = inventoryModel.GetEquippedInSlot(InventorySlot.Weapon, player.ChangeWeaponRequestedIndex);
				if(equippedWeapon != null)
				{
					var gun = set.GetWeapon(equippedWeapon) as Gun;
					if(gun != null)
					{
						selectedGun = gun;
					}
				}
			}

			if(_currentGun != selectedGun)
			{
				ChangeGun(selectedGun);
			}
			else
			{
				UpdateGun();
			}
		}
		else
		{
			ClearGun();
		}

        //Show a bars animation whenever you find ammo if 
        //the player already has the max ammo for the equipped weapon
        if (inventory != null && inventory.AmmoFullWhenSearched)
            DMUIManager.SetTweensActive(AmmoFullAnim, true);
	}

	void ClearGun()
	{
		ammoLabel.enabled = false;
		weaponSprite.enabled = false;
	}

	void ChangeGun(Gun gun)
	{
		ClearGun();
		_currentGun = gun;
		
		var item = gun.GetComponent<InventoryItem>();
		var spriteName = item.Definition.SpriteName;

		ammoLabel.enabled = true;
		// -1 never matches real ammo, so the next UpdateGun always redraws the numbers.
		_displayedAmmo = -1;
		_displayedTotalAmmo = -1;

		var defaultSprite = "Weapon_" + spriteName;

		weaponSprite.spriteName = defaultSprite;
		weaponSprite.MakePixelPerfect();
		weaponSprite.enabled = true;
	}

    void UpdateGun()
    {
        // Update numbers
        int clipAmmo = _currentGun.CurrentAmmo;
        // int.MaxValue stands for infinite reserve when there is no character or ammo store to
        // read.
        int totalAmmo = int.MaxValue; // No reserve, infinite ammo
        if (_character != null && _character.AmmoStore != null)
        {
            totalAmmo = _character.AmmoStore.GetAmmoCount(_currentGun.AmmoType);
        }

        // Shown total is clip plus reserve. Example: 6 in the clip and 30 in reserve shows 36;
        // infinite reserve stays int.MaxValue.
        int displayAmmo = (totalAmmo < int.MaxValue) ? clipAmmo + totalAmmo : totalAmmo;

        // The ammo display and indicators are only refreshed when clip or total changes. The
        // direction pad below is updated every frame.
        if (_displayedAmmo != clipAmmo || _displayedTotalAmmo != displayAmmo)
        {
            _displayedAmmo = clipAmmo;
            _displayedTotalAmmo = displayAmmo;

            float ratio = (float)clipAmmo / (float)_currentGun.ClipSize;
            bool lowClipAmmo = (ratio <= lowClipAmmoRatio);
            
            if (ammoDisplay)
            {
                ammoDisplay.SetValues(clipAmmo,
                    (totalAmmo == int.MaxValue) ? int.MaxValue : _currentGun.ClipSize);
            }

            bool showingLowTotalAmmo = false;
            bool showingZeroTotalAmmo = false;
            
            {
                if (displayAmmo == int.MaxValue)
                {
                    //Infinite Clip
                    infiniteAmmoSprite.enabled = true;
                    ammoLabel.enabled = false;
                }
                else
                {
                    ammoLabel.text = NumberFormatter.FormatNumber(displayAmmo);
                    infiniteAmmoSprite.enabled = false;
                    ammoLabel.enabled = true;

                    // Example: a total of 36 against a store maximum of 90 gives 0.4, which is at
                    // or below 0.9, so the low ammo indicator turns on. A total of 0 switches to
                    // the empty indicator instead.
                    float totalRatio = (float)displayAmmo / 
                        (float)_character.AmmoStore.GetAmmoMax(_currentGun.AmmoType);
                    showingLowTotalAmmo = (totalRatio <= lowTotalAmmoRatio);
                    showingZeroTotalAmmo = (displayAmmo == 0);
                }
                HudThreatTimerInstance.lowAmmoIndicator.SetActive(showingLowTotalAmmo && !showingZeroTotalAmmo);
                HudThreatTimerInstance.emptyAmmoIndicator.SetActive(showingZeroTotalAmmo);
            }
            if (ammoDisplay)
            {
                // Low clip is not flagged when all ammo is gone or while reloading.
                ammoDisplay.SetLowAmmo(lowClipAmmo && !showingZeroTotalAmmo && !_currentGun.Reloading);
            }
        }        
            

        if (directionPad)
        {
            // The current gun's slot is shown as active; other slots filled at level start are
            // inactive, and the rest are disabled.
            var equippedSlotIndex = inventoryModel.GetEquippedSlotIndex(_currentGun.Definition);
            for (int i = 0; i < 4; ++i)
            {
                if (equippedSlotIndex == i)
                {
                    directionPad.SetButtonState(i, DirectionPad.ButtonState.Active);
                }
                else if (_equippedWeapon != null && _equippedWeapon[i])
                {
                    directionPad.SetButtonState(i, DirectionPad.ButtonState.Inactive);
                }
                else
                {
                    directionPad.SetButtonState(i, DirectionPad.ButtonState.Disabled);
                }
            }
        }
    }

	/// <summary>
	/// Sets the Active flag of every animation in the array to the given state.
	/// </summary>
	void SetAmmoAnimations(AmmoAnimation[] animations, bool state)
	{
		foreach(var animation in animations)
		{
			animation.Active = state;
		}
	}
}
