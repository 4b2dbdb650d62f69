/*
 * Makes an object searchable over time: an interaction starts a timer, and Update drives a
 * progress indicator from elapsed time scaled by the player's search rate. Once progress is full,
 * the optional searched animation plays before Deinteract completes the search. Completion moves
 * the object's inventory to the searcher, swaps materials, plays sounds, starts any SelfDestruct
 * countdown, records stats and fires OnSearched. A category worked out from the inventory and the
 * attached components picks the prompt, indicator, failure sound and stats events. A Trap or
 * ChargeLock on the same object takes the interaction first while it wants it.
 */
using UnityEngine;

#pragma warning disable 618
[AddComponentMenu("Welvidex/Object/Interactables/Searchable")]
[RequireComponent(typeof(InteractionVolume))]
[RequireComponent(typeof(Inventory))]
public class Searchable : Interactable
{
	/// <summary>
	/// Seconds of searching at a skill rate of 1; zero or less makes GetSearchRatio report 1 at
	/// once.
	/// </summary>
	public float		SearchTime = 2.0f;
	public SearchableTypes	SearchType;
	public bool		DeadDropCandidate;
	
	public AudioSet		SearchingSound;
	public AudioSet		SearchedSound;
	public AudioSet		FailedSearchSound;
	public float		SoundVolume = 1.0f;

	public GameObject	SearchableModel;
	public Material		SearchedMaterial;
	public AnimationClip	SearchedAnimation;
	public GameObject	SearchAlignPosition;
	public GameObject	SearchInteractionVolume;
	public bool		EnableInteractionPrompt = true;

	public delegate void SearchedDelegate(Searchable searchable);
	/// <summary>
	/// Invoked with this instance at the end of SearchSuccess; cleared in OnDestroy.
	/// </summary>
	public SearchedDelegate OnSearched {
		get;
		set;
	}

	//------------------------------------------------------------------
	public bool			IsSearched()
	{
		// mSearchBase reaches 1 only in SearchSuccess, and a cancel puts it back to 0, so this is
		// true only after a completed search.
		return mSearchBase >= 1.0f;
	}

	/// <summary>
	/// Progress added to the current search's own elapsed share; 0 until success, then 1.
	/// </summary>
	private float			mSearchBase;
	/// <summary>
	/// Time.time when the current interaction began; GetSearchRatio measures from here.
	/// </summary>
	private float			mSearchStart;
	private SearchingIndicator	mSearchingIndicator;
	private Animation		mAnimComp;
	/// <summary>
	/// Makes sure SearchedAnimation is started once; later frames wait for it to stop.
	/// </summary>
	private bool			mPlayedAnimation;
	private PlayerSkillsModel	mPlayerSkills;

	/// <summary>
	/// Category set by InitStatsType; it chooses the stats events and the failure sound override.
	/// </summary>
	private enum StatsType
	{
		None,
		Locker,
		Health,
		Ammo,
		Computer,
		Safe,
		Corpse
	}

	/// <summary>
	/// Set by InitStatsType when a SelfDestruct is present and no earlier category matched; it
	/// picks the sabotage prompt and indicator.
	/// </summary>
	public bool	IsSabotage			{ get; protected set; }

	public bool	IsSafe				{ get; protected set; }

	public bool	IsHealth			{ get; protected set; }

	public bool	IsAmmo				{ get; protected set; }
	
	//------------------------------------------------------------------
	public override bool	ShouldInteract()
	{
		// A searched object stops offering interaction.
		return IsActive && !IsSearched();
	}

	public override bool	ShouldDeinteract()
	{
		// This check never ends the search; Update calls Deinteract once progress is full.
		return false;
	}

	public override Transform GetPromptIconBaseTransform( Character character )
	{
		// Requires SearchAlignPosition to be assigned.
		return SearchAlignPosition.transform;
	}

	public override InteractPrompt.PromptType GetPromptType()
	{
		// Order matters: a disabled prompt wins, then sabotage, safe and health; ammo and locker
		// searchables get the generic search prompt.
		if ( !EnableInteractionPrompt )
			return InteractPrompt.PromptType.None;
		else if ( IsSabotage )
			return InteractPrompt.PromptType.Sabotage;
		else if ( IsSafe )
			return InteractPrompt.PromptType.Safe;
		else if ( IsHealth )
			return InteractPrompt.PromptType.Health;
		return InteractPrompt.PromptType.Search;
	}

	public override Interactable	ValidateInteraction( Character character )
	{
		if ( ShouldInteract() )
		{
			// A Trap that wants interaction comes before a ChargeLock, and either comes before the
			// search itself, so the search starts only once neither wants it.
			var trap = GetComponent<Trap>();
			var chargeLock = GetComponent<ChargeLock>();
			if ( trap != null && trap.ShouldInteract() )
				return trap;
			else if ( chargeLock != null && chargeLock.ShouldInteract() )
				return chargeLock;
			return this;
		}
		return null;
	}

	public override bool	TemporarilyNotInteractable( Character character )
	{
		// Health pickups are refused when the character has no Health or is already at max;
		// CantHeal gives feedback only in the second case.
		if ( IsHealth )
		{
			var health = character.GetComponent<Health>();
			if ( health == null || health.CurrentHealth >= health.MaxHealth )
			{
				if ( health != null )
					health.CantHeal();

				return true;
			}
		}
		else if ( IsAmmo )
		{
			var inven = character.GetComponent<Inventory>();
			// Ammo pickups are refused when SmartAmmoPickup reports that the character can take no
			// more.
			if ( !SmartAmmoPickup.CanGiveAmmoTo(character, inven) )
			{
				inven.CantGetAmmo();

				return true;
			}
		}

		return false;
	}

	public override void	OnFailedInteractAttempt()
	{
		if ( FailedSearchSound != null ) {
			FailedSearchSound.Play( gameObject, SoundVolume );
		}
	}

	public override void	Interact( GameObject character )
	{
		base.Interact( character );
		// base.Interact may decline, so setup runs only when the interaction actually began.
		if ( IsInteracting )
		{
			// The skill model is captured per search so that GetSearchRatio can scale progress by
			// the player's rate.
			mPlayerSkills = GameStateManager.playerSkillsModel;
			mSearchStart = Time.time;
			if ( SearchingSound != null ) {
				SearchingSound.Play( gameObject, SoundVolume );
			}

			// A zero-length search shows no indicator because it completes at the first check.
			if(SearchTime > 0.0f)
			{
				mSearchingIndicator.showing = true;
				mSearchingIndicator.target  = transform;
				mSearchingIndicator.SetProgress( 0f );
			}
			SendPmaEvent(PmaActions.SearchableEvent.Events.SearchStarted);
		}
	}
	
	public override void	Deinteract()
	{
		if ( IsInteracting )
		{
			// Only a looping searching sound needs stopping.
			if ( SearchingSound != null && SearchingSound.Looping ) {
				SearchingSound.StopAll();
			}
			
			// Deinteract both completes and cancels: full progress means success, and anything
			// less throws progress away so the next search starts from zero.
			float ratio = GetSearchRatio();
			if ( ratio >= 1.0f )
			{
				SearchSuccess(InteractingCharacter);
			}
			else
			{
				mSearchBase = 0.0f;

				SendPmaEvent(PmaActions.SearchableEvent.Events.SearchCanceled);
			}

			// The indicator is hidden whatever the outcome.
			if( mSearchingIndicator != null )
			{	
				SingletonMonoBehaviour<DMUIManager>.instance.Hide( mSearchingIndicator );
			}
			
			// base.Deinteract runs after SearchSuccess, which reads InteractingCharacter.
			base.Deinteract();
		}
	}

	//------------------------------------------------------------------
	public override CSInteract	GetInteractState( Character character )
	{
		return character.State<CSSearch>();
	}

	//------------------------------------------------------------------
	public virtual void	SearchSuccess( GameObject character )
	{
		// Also called by Trap after a defuse. Loot packs are added to this inventory first, then
		// the character's inventory takes the contents through Transfer.
		var searchableInventory = GetComponent<Inventory>();
		var characterInventory	= character.GetComponent<Inventory>();
		if ( searchableInventory != null && characterInventory != null ) {
			searchableInventory.AddLootPack( character );
			characterInventory.Transfer( searchableInventory );
		}
		
		// Marks the object searched, so ShouldInteract refuses further searches.
		mSearchBase = 1f;
		if ( SearchedMaterial != null ) {
			if ( renderer != null ) {
				renderer.material = SearchedMaterial;
			}
			
			// bit hacky but whatever...
			foreach ( Renderer rend in GetComponentsInChildren<Renderer>() ) {
				rend.material = SearchedMaterial;
			}
		}
		
		if ( SearchedSound != null ) {
			SearchedSound.Play( gameObject, SoundVolume );
		}
		
		// Searching an object with SelfDestruct arms its countdown, with the searcher as
		// instigator.
		var selfDestruct = GetComponent<SelfDestruct>();
		if ( (bool)(Object)selfDestruct ) {
			selfDestruct.StartCountdown( character );
		}
		
		var statsModel = GameStateManager.statsModel;			
		
		if( statsModel != null )
		{
			// The Health, Ammo, Safe and None categories record no searched event.
			switch (mStatsType) {
				case	StatsType.Computer:		statsModel.AddEvent( StatsEventTypes.Sabotage, 1, gameObject ); break;
				case	StatsType.Locker:		statsModel.AddEvent( StatsEventTypes.SearchableSearched, 1, gameObject ); break;
				case	StatsType.Corpse:		statsModel.AddEvent( StatsEventTypes.CorpseSearched, 1, gameObject ); break;
			}
		}
		SendPmaEvent(PmaActions.SearchableEvent.Events.SearchFinished);
		
		// Listeners run last, after loot, visuals, sounds and stats are done.
		if( OnSearched != null ) {	OnSearched( this );	}
	}

	//------------------------------------------------------------------
	void	Awake()
	{
		// The stats type comes first because InitSearchingIndicator reads IsSabotage and IsSafe.
		InitStatsType();
		InitSearchingIndicator();
	}

	void	InitSearchingIndicator()
	{
		string searchingIndicatorName = string.Empty;
		// Sabotage beats safe, and every other category shares the generic indicator.
		if( IsSabotage )
			searchingIndicatorName = "Mission/Indicators/SabotagingIndicator";
		else if( IsSafe )
			searchingIndicatorName = "Mission/Indicators/SearchingSafeIndicator";
		else
			searchingIndicatorName = "Mission/Indicators/SearchingIndicator";

		if( DMString.IsSpecified( searchingIndicatorName ) )
		{
			// The reference is set up before the element is looked up; if the element is missing,
			// mSearchingIndicator stays null.
			SingletonMonoBehaviour<DMUIManager>.instance.InitReference( searchingIndicatorName );

			GameObject searchingIndicatorObject = SingletonMonoBehaviour<DMUIManager>.instance.GetElementObject( searchingIndicatorName );

			if( searchingIndicatorObject != null )
				mSearchingIndicator = searchingIndicatorObject.GetComponent< SearchingIndicator >();
		}
	}

	//------------------------------------------------------------------
	public override void	Start()
	{
		base.Start();
		
		mSearchBase = 0.0f;

		// Falls back to an Animation on a child when the object itself has none.
		mAnimComp = animation != null ? animation : DMGameObject.FindComponentInChildren<Animation>(gameObject);
		mPlayedAnimation = false;

		// Run again here because ApplyOverrideHacks, called next, reads mStatsType.
		InitStatsType();
		ApplyOverrideHacks();
	}

	void	InitStatsType()
	{
		// Both flags are cleared because this runs from Awake, Start and RegisterSpawnedEvent.
		IsHealth = false;
		IsAmmo = false;

		bool hasContents = false;

		Inventory inventory = GetComponent<Inventory>();
		if( inventory != null )
		{
			// Any initial item, item id, loot pack or level loot pack counts as contents; with
			// none, the category is None.
			if(  inventory.InitialInventory.Length > 0
			  || inventory.InitialInventoryIds.Count > 0
			  || inventory.LootPacks.Length > 0
			  || inventory.LevelLootPacks.Length > 0 )

			{
				hasContents = true;
				
				IsHealth = inventory.HasItemInLoot( "HEALTH_PICKUP_01" );
				IsAmmo	 = inventory.HasItemInLoot( "SMART_AMMO_PICKUP_01" );
			}
		}

		// Order settles ties: health, ammo, safe (ChargeLock), corpse, computer (SelfDestruct),
		// then locker. For example, an object with health loot and a ChargeLock is Health, not
		// Safe.
		if( !hasContents )
		{	mStatsType = StatsType.None;	}
		else if( IsHealth )
		{	mStatsType = StatsType.Health;	}
		else if( IsAmmo )
		{	mStatsType = StatsType.Ammo;	}
		else if( GetComponent<ChargeLock>() != null)
		{
			mStatsType = StatsType.Safe;
			IsSafe = true;
		}
		else if( GetComponent<PlayerCorpse>() != null)
		{	mStatsType = StatsType.Corpse;	}
		else if( GetComponent<SelfDestruct>() != null )
		{
			mStatsType = StatsType.Computer;
			IsSabotage = true;
		}
		else
		{	mStatsType = StatsType.Locker;	}
	}

	//------------------------------------------------------------------
	void	ApplyOverrideHacks()
	{
		// Ammo and health searchables swap FailedSearchSound for the HUD's full-ammo or
		// full-health error, which OnFailedInteractAttempt plays.
		switch( mStatsType )
		{
		case	StatsType.Ammo:
			if( HudController.Instance != null )
				FailedSearchSound = HudController.Instance.AudioSets.ErrorAmmoFull;
			break;
		case	StatsType.Health:
			if( HudController.Instance != null )
				FailedSearchSound = HudController.Instance.AudioSets.ErrorHealthFull;
			break;
		}
	}

	//-------------------------
	bool	mHasRegisteredSpawn;
	/// <summary>
	/// Records the spawn stats event once. If no stats model exists yet, it subscribes OnLevelStart
	/// once so it can retry at level start. The return value says whether the spawn is recorded.
	/// </summary>
	public bool	RegisterSpawnedEvent()
	{
		if( mHasRegisteredSpawn == false )
		{
			var statsModel = StatsModel.GetStatsModel();
			if( statsModel   != null )
			{
				InitStatsType();
				
				switch( mStatsType )
				{
				// Only computers and lockers count as spawned.
				case	StatsType.Computer:		statsModel.AddEvent( StatsEventTypes.SabotageSpawned, 1, gameObject ); break;
				case	StatsType.Locker:		statsModel.AddEvent( StatsEventTypes.SearchableSpawned, 1, gameObject ); break;
				}
				
				mHasRegisteredSpawn = true;
			}
			else if( mHasRegisteredForStart == false )
			{
				if( LevelFlow.Instance != null )
					LevelFlow.Instance.RegisterStartEvent( OnLevelStart );

				mHasRegisteredForStart = true;
			}
		}

		return mHasRegisteredSpawn;
	}
	
	bool mHasRegisteredForStart = false;
	void	OnEnable()
	{
		// Each enable tries to register; once registered, this call does nothing.
		RegisterSpawnedEvent();
	}

	void		OnLevelStart( object sender, LevelFlowEventArgs e )
	{
		RegisterSpawnedEvent();
	}

	//-------------------------
	StatsType mStatsType;



	public 		override void	OnDestroy()
	{
		base.OnDestroy();
		
		// Removes the level-start retry so that LevelFlow holds no handler on a destroyed object.
		if( LevelFlow.Instance != null )
			LevelFlow.Instance.DeRegisterStartEvent( OnLevelStart );

		OnSearched = null; 
	}
	
	//------------------------------------------------------------------
	public void	Update()
	{
		if ( IsInteracting )
		{
			// For example, with SearchTime 2 and rate 1.5, one second in gives 1.5 / 2 = 0.75.
			float ratio = GetSearchRatio();
			if( mSearchingIndicator != null )
			{	
				mSearchingIndicator.SetProgress( ratio );
			}
			
			// At full progress, the searched animation plays once and Deinteract waits until it
			// stops; with no clip or Animation, it deinteracts at once.
			if ( ratio >= 1.0f )
			{
				if ( SearchedAnimation != null && mAnimComp != null ) {
					if ( !mPlayedAnimation ) {
						mPlayedAnimation = true;
						mAnimComp.Play( SearchedAnimation.name );
					} else if ( !mAnimComp.IsPlaying( SearchedAnimation.name ) ) {
						Deinteract();
					}
				} else {
					Deinteract();
				}
			}
		}
	}
	
	//------------------------------------------------------------------
	void	OnDrawGizmos()
	{
		// Editor icon 1.5 units above the object.
		Gizmos.DrawIcon( transform.position + Vector3.up * 1.5f, "search.png" );
	}
	
	//------------------------------------------------------------------
	private float	GetSearchRatio()
	{
		// Elapsed seconds times the skill rate, divided by SearchTime, added to mSearchBase and
		// capped at 1. For example, 3 s at rate 0.5 with SearchTime 2 gives 0.75. A SearchTime of
		// zero or less counts as done.
		float progress = Time.time - mSearchStart;
		
		if ( mPlayerSkills != null ) {
			progress *= mPlayerSkills.GetSearchableRate( SearchType );
		}
		
		return SearchTime > 0 ? Mathf.Min( mSearchBase + progress / SearchTime, 1.0f ) : 1.0f;
	}
	
	//------------------------------------------------------------------
	/// <summary>
	/// Sends a PMA event with our instance as the first parameter.
	/// </summary>
	/// <param name="e">the event enum value</param>
	void	SendPmaEvent( PmaActions.SearchableEvent.Events e )
	{
		this.SendPmaEvent<Searchable>( (int)e );
	}
}
