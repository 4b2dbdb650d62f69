/*
 * Makes an object a defusable trap: interacting opens the shared TrapMenu, and Update polls the
 * menu's state each frame. A defuse completes any Searchable on the object; a failure applies area
 * damage and spawns the explosion; in those cases and when the menu is inactive, Update
 * deinteracts. Deinteract reads the same menu state to record the outcome, send the matching
 * PlayMaker event and hide the menu.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Interactables/Trap")]
public class Trap : Interactable
{
	public bool		IsTrapActive;
	public DamageInfo[]	ExplosionDamage;
	public GameObject	ExplosionEffectPrefab;

	//--------------------------------------------------------------
	public bool	IsDefused {	get; private set; }
	public bool	IsExploded { get; private set; }

	//--------------------------------------------------------------
	public override bool ShouldInteract()
	{
		// A defuse or failure clears IsTrapActive, so the trap stops taking interactions and
		// Searchable can go on to its own search.
		return IsActive && IsTrapActive;
	}
	
	//--------------------------------------------------------------
	public override bool	ShouldDeinteract()
	{
		return !IsInteracting;
	}

	//--------------------------------------------------------------
	public override void Interact( GameObject character )
	{
		// The guard keeps a repeated Interact from reopening the menu.
		if ( !IsInteracting )
		{
			base.Interact( character );
			
			TrapMenu trapMenu = InteractableMenu.MenuDict.Get<TrapMenu>();
			trapMenu.Display();

			SendPmaEvent(PmaActions.TrapEvent.Events.TrapStarted);
		}
	}
	
	//--------------------------------------------------------------
	public override void Deinteract()
	{
		if ( IsInteracting )
		{
			TrapMenu trapMenu = InteractableMenu.MenuDict.Get<TrapMenu>();
			// The menu state is read again here, so the recorded outcome matches the branch Update
			// took.
			switch ( trapMenu.State ) {
			case TrapMenu.States.Defused:
				{
					IsTrapActive = false;
					IsDefused = true;

					SendPmaEvent(PmaActions.TrapEvent.Events.TrapDefused);

					var statsModel = GameStateManager.statsModel;

					if( statsModel   != null )
					{	statsModel.AddEvent( StatsEventTypes.SearchableDefused, 1, gameObject );	}
				}
				break;
			
			case TrapMenu.States.Failed:
				{
					IsTrapActive = false;
					IsExploded = true;

					SendPmaEvent(PmaActions.TrapEvent.Events.TrapTriggered);
				}
				break;
			
			// Leaving while the menu is inactive or active counts as cancelled, and the trap stays
			// armed.
			case TrapMenu.States.Inactive:
			case TrapMenu.States.Active:
				{
					SendPmaEvent(PmaActions.TrapEvent.Events.TrapCanceled);
				}
				break;
			}

			trapMenu.Hide();

			base.Deinteract();
		}
	}

	//--------------------------------------------------------------
	public void Awake()
	{
	}
	
	//--------------------------------------------------------------
	public void Update()
	{
		if ( IsInteracting )
		{
			TrapMenu trapMenu = InteractableMenu.MenuDict.Get<TrapMenu>();
			if ( trapMenu.State == TrapMenu.States.Defused )
			{
				Searchable searchable = GetComponent<Searchable>();
				if ( searchable != null ) {
					// A defuse also completes the search, so loot is handed over without a
					// separate search.
					searchable.SearchSuccess( InteractingCharacter );
				}
				Deinteract();
			}
			else if ( trapMenu.State == TrapMenu.States.Failed )
			{
				// Damage and the effect come before Deinteract, which then marks the trap
				// exploded.
				GameSys.Damage.ApplyInArea( ExplosionDamage, gameObject, transform.position );
				Instantiate( ExplosionEffectPrefab, transform.position, transform.rotation );

				Deinteract();
			}
			else if ( trapMenu.State == TrapMenu.States.Inactive )
			{
				Deinteract();
			}
		}
	}
	
	//--------------------------------------------------------------
	private void OnDrawGizmos()
	{
		if ( IsTrapActive ) {
			Gizmos.DrawIcon( transform.position + Vector3.up * 0.75f, "bomb-iconfinder.com_1310695739_bomb.png" );
		}
	}
	
	//------------------------------------------------------------------
	/// <summary>
	/// Sends a PMA event with our instance as the first parameter.
	/// </summary>
	/// <param name="e">the event enum value</param>
	void	SendPmaEvent( PmaActions.TrapEvent.Events e )
	{
		this.SendPmaEvent<Trap>( (int)e );
	}
}
