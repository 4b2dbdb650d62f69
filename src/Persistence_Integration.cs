/*
 * Drives one scripted pass through the level flow and checks, after each transition, which
 * game-state models keep their data and which roll back. RunTests is a coroutine that polls each
 * frame for level-flow events reported by the base class, then calls one validator per model for
 * the current phase: Start, PreQuit, Quit, Level1, Summary, Level2 and End. Several validators
 * also change state (stat events, inventory, pickups, ammo), so each phase's expected values are
 * the previous phase's values plus or minus those changes, and the calls must stay in the order
 * RunTests makes them. The validators read the definitions and objects that OnStart resolves and
 * spawns. A failed check is logged as an error and the run continues.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Places the component under this path in Unity's Add Component menu.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Integration Tests/Persistence Integration")]
public class Persistence_Integration : LevelFlow_IntegrationBase
{
    // Game Data
    public GameObject AIPrefab = null;
    /// <summary>
    /// The checks expect this level to stay locked until the game level is won and to be started by
    /// LoadNextLevel; every LevelFlow validator checks its started, completed and available flags.
    /// </summary>
    public string PreconditionLevelDefId = "INTEG_LEVELFLOW_GAME_2";
    /// <summary>
    /// Item 1 is possessed in the first level and is expected to survive a win; item 2 is added
    /// only in the lost level and is expected to be gone afterwards.
    /// </summary>
    public string InventoryItemDefId1 = "PLAYER_PISTOL_02";
    public string InventoryItemDefId2 = "PLAYER_PISTOL_03";
    /// <summary>
    /// Possessed and equipped alongside the persistent items; the Quit and Summary checks expect it
    /// to be absent again.
    /// </summary>
    public string NonPersistentItemDefId = "GUARD_AK1";
    /// <summary>
    /// The two blueprints make up one collectable set in these checks: the set counts as complete
    /// only once both have been picked up.
    /// </summary>
    public string BlueprintPickupDefId1 = "BLUEPRINT_AK47_TEST_A_01";
    public string BlueprintPickupDefId2 = "BLUEPRINT_AK47_TEST_A_02";
    /// <summary>
    /// Expected to stay locked until the completed blueprint set is researched in level 2.
    /// </summary>
    public string UnlockedItemDefId = "PLAYER_AK1";

    // Def Objects
    private LevelDef mPreconditionLevelDef = null;
    private InventoryItemDef mInventoryItemDef1 = null;
    private InventoryItemDef mInventoryItemDef2 = null;
    private InventoryItemDef mNonPersistentItemDef = null;
    private CollectableFileDef mBlueprintPickupDef1 = null;
    private CollectableFileDef mBlueprintPickupDef2 = null;
    /// <summary>
    /// Scene instance built from blueprint def 1 in OnStart and never given to the player; it is
    /// only the key passed to IsSetComplete and ResearchSet.
    /// </summary>
    private CollectableFilePickup mBlueprintPickup1 = null;
    private InventoryItemDef mUnlockedItemDef = null;

    // Object References
    GameObject mAIGameObject = null;

    /*===============================================================
	| CORE FUNCTIONS
	'=============================================================*/
    /// <summary>
    /// Integration test runner.
    /// </summary>
    public override IEnumerator RunTests()
    {
        // Wait for setup completion
        while ( !IsEvent(Events.OnFrontendStart) )
            yield return new WaitForEndOfFrame();
        // Waits one more frame after the event has been seen before any game state is touched.
        yield return new WaitForEndOfFrame();
        

        // Verify levelflow is in frontend model
        ValidateLevelFlowMode( LevelFlowModes.Frontend );

        // Reset the game state
        GameStateManager.Instance.ResetState(false);
        // ResetState(false) is expected to leave the campaign New; the default checks below assume
        // nothing from an earlier run remains.
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.New );

        ////////////////////////////////////////////
        // Verify all games states are at defaults
        ////////////////////////////////////////////
        ValidateLevelFlow_Start();
        // At this point every counter, flag and item is expected at its default.
        ValidateStatsModel_Start();
        ValidateScoreModel_Start();
        ValidatePlayerInventoryModel_Start();
        ValidatePlayerSkillsModel_Start();
        ValidateAmmoStore_Start();
        ValidateLocalBank_Start();

        ////////////////////////////////////////////
        // Load level and update model data
        ////////////////////////////////////////////
        DMDebug.Log("Persistence_Integration: Load level '{0}'", mGameLevelDef.SceneFile);
        // The first load waits for OnLevelSpawned before OnLevelStart; later loads wait only for
        // OnLevelStart.
        mLevelFlow.LoadLevel(mGameLevelDef);

        // Wait for level load.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelSpawned))
            yield return new WaitForEndOfFrame();

        // Wait for level start.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelStart))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level 1 Start");

        // Verify levelflow is in level model
        ValidateLevelFlowMode( LevelFlowModes.Level );
        // Loading a level moves the campaign from New to Active.
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Active );
        // Order matters inside each phase: the stats validator fires the kill events that the
        // score check right after it expects to see, and the inventory and skills validators
        // change state before checking it.
        ValidateStatsModel_PreQuit();
        ValidateScoreModel_PreQuit();
        ValidatePlayerInventoryModel_PreQuit();
        ValidatePlayerSkillsModel_PreQuit();
        ValidateAmmoStore_PreQuit();
        ValidateLocalBank_PreQuit();

        // Quit the level
        mLevelFlow.QuitLevel();
        // A quit rather than an ended level: the campaign is expected to become Complete and the
        // data changed in this level to be discarded.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnFrontendStart))
            yield return new WaitForEndOfFrame();

        // Verify levelflow is in frontend model
        ValidateLevelFlowMode( LevelFlowModes.Frontend );
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Complete );

        ////////////////////////////////////////////
        // Quit and restart campaign
        ////////////////////////////////////////////
        DMDebug.Log("Persistence_Integration: Quit Level 1");
        // Inventory, ammo and blueprint progress are expected back at defaults, while stats, the
        // last score and the level's started flag keep what the quit level set.
        ValidateLevelFlow_Quit();
        ValidateStatsModel_Quit();
        ValidateScoreModel_Quit();
        ValidatePlayerInventoryModel_Quit();
        ValidatePlayerSkillsModel_Quit();
        ValidateAmmoStore_Quit();
        ValidateLocalBank_Quit();

        // Start campaign to restart persistent data
        GameStateManager.Instance.StartCampaign(0, null);
        // The Level1 checks expect this to zero the current-campaign stats while the lifetime
        // totals stay.
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.New );

        ////////////////////////////////////////////
        // Load level and update model data
        ////////////////////////////////////////////
        DMDebug.Log("Persistence_Integration: Load level '{0}'", mGameLevelDef.SceneFile);
        // Same game level loaded again, now with the persisted data from the quit run.
        mLevelFlow.LoadLevel(mGameLevelDef);

        // Wait for level start.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelStart))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level 1 after campaign restart");

        // Verify levelflow is in level model
        ValidateLevelFlowMode( LevelFlowModes.Level );
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Active );
        ValidateLevelFlow_Level1();
        ValidateStatsModel_Level1();
        ValidateScoreModel_Level1();
        ValidatePlayerInventoryModel_Level1();
        ValidatePlayerSkillsModel_Level1();
        ValidateAmmoStore_Level1();
        ValidateLocalBank_Level1();

        // Win level.
        mLevelFlow.SetLevelSuccess(LevelCompleteType.Success);
        // The success event is expected while still in Level mode; EndLevel below then returns to
        // the frontend.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelSuccess))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level 1 Win");
        ValidateLevelFlowMode( LevelFlowModes.Level );

        // End level
        mLevelFlow.EndLevel();

        // Wait for frontend start.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnFrontendStart))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Frontend restart after win");

        // Verify levelflow is in frontend model
        ValidateLevelFlowMode( LevelFlowModes.Frontend );
        // A won level keeps the campaign Active, unlike the earlier quit which completed it.
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Active );
        // Summary is where persistence across a win is checked: item 1 stays, money and the
        // non-persistent item go, ammo keeps 90 and the bank holds blueprint 1.
        ValidateLevelFlow_Summary();
        ValidateStatsModel_Summary();
        ValidateScoreModel_Summary();
        ValidatePlayerInventoryModel_Summary();
        ValidatePlayerSkillsModel_Summary();
        ValidateAmmoStore_Summary();
        ValidateLocalBank_Summary();

        ////////////////////////////////////////////
        // Load level and update model data
        ////////////////////////////////////////////
        mLevelFlow.LoadNextLevel();

        // Wait for level start.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelStart))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level 2 Start");

        // Verify levelflow is in level model
        ValidateLevelFlowMode( LevelFlowModes.Level );
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Active );
        // LoadNextLevel is expected to have started the precondition level, so the Level2 checks
        // treat it as started and available.
        ValidateLevelFlow_Level2();
        ValidateStatsModel_Level2();
        ValidateScoreModel_Level2();
        ValidatePlayerInventoryModel_Level2();
        ValidatePlayerSkillsModel_Level2();
        ValidateAmmoStore_Level2();
        ValidateLocalBank_Level2();

        // Lose level.
        mLevelFlow.SetLevelSuccess(LevelCompleteType.Failure);
        // A failed level is expected to finish the campaign at once, before EndLevel is called.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelFail))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level 2 Lose");

        // Potentially complete the campaign
        ValidateLevelFlowMode( LevelFlowModes.Level );
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Complete );

        // End level
        DMDebug.Log("Persistence_Integration: Finish Level");
        // Ending a failed level goes through OnLevelEnd before the frontend starts.
        mLevelFlow.EndLevel();

        // Wait for level end.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnLevelEnd))
            yield return new WaitForEndOfFrame();
        DMDebug.Log("Persistence_Integration: Level End");

        // Wait for campaign cleanup and frontend start.
        while (!IsEvent( LevelFlow_IntegrationBase.Events.OnFrontendStart))
            yield return new WaitForEndOfFrame();

        // Verify levelflow is in frontend model
        ValidateLevelFlowMode( LevelFlowModes.Frontend );
        ValidateLevelFlowCampaignState( LevelFlowCampaignStates.Complete );
        // End checks that the lost level's changes are rolled back: item 2, the unlock and the 15
        // removed rounds are gone, while its stat events still count.
        ValidateLevelFlow_End();
        ValidateStatsModel_End();
        ValidateScoreModel_End();
        ValidatePlayerInventoryModel_End();
        ValidatePlayerSkillsModel_End();
        ValidateAmmoStore_End();
        ValidateLocalBank_End();

        // Print success state
        DMDebug.Log("Persistence_Integration: All tests complete.");
    }

    /// <summary>
    /// Resolves every definition by id, builds the blueprint key object and spawns the AI object
    /// for RunTests to use; returns false when the precondition level, either item def, either
    /// blueprint def or the unlocked item def is missing.
    /// </summary>
    public override bool OnStart()
    {
        // Reveal game level, we need it unhidden for some validation
        mGameLevelDef.Hidden = false;

        // Gather test objects
        mPreconditionLevelDef = DefinitionManager.Get<LevelDef>(PreconditionLevelDefId);
        DMDebug.ValidateObject(mPreconditionLevelDef, "Persistence_Integration: Couldn't find Precondition level def.");

        // Get def objects
        mInventoryItemDef1 = DefinitionManager.Get<InventoryItemDef>(InventoryItemDefId1);
        mInventoryItemDef2 = DefinitionManager.Get<InventoryItemDef>(InventoryItemDefId2);
        DMDebug.ValidateObject(mInventoryItemDef1, "Persistence_Integration: Couldn't find Inventory Item Def 1.");
        DMDebug.ValidateObject(mInventoryItemDef2, "Persistence_Integration: Couldn't find Inventory Item Def 2.");

        // Get non persistent item def
        mNonPersistentItemDef = DefinitionManager.Get<InventoryItemDef>(NonPersistentItemDefId);
        DMDebug.ValidateObject(mNonPersistentItemDef, "Persistence_Integration: Couldn't find Non Persistent Inventory Item Def.");

        // Get pickup def objects
        mBlueprintPickupDef1 = DefinitionManager.Get<CollectableFileDef>(BlueprintPickupDefId1);
        mBlueprintPickupDef2 = DefinitionManager.Get<CollectableFileDef>(BlueprintPickupDefId2);
        DMDebug.ValidateObject(mBlueprintPickupDef1, "Persistence_Integration: Couldn't find Blueprint pickup Def 1.");
        DMDebug.ValidateObject(mBlueprintPickupDef2, "Persistence_Integration: Couldn't find Blueprint pickup Def 2.");
        // CreatePickupFromDefinition returns null for a missing def, and the as cast gives null if
        // the created InventoryItem is not a CollectableFilePickup.
        mBlueprintPickup1 = CreatePickupFromDefinition(mBlueprintPickupDef1) as CollectableFilePickup;

        // cache objects.
        mUnlockedItemDef = DefinitionManager.Get<InventoryItemDef>(UnlockedItemDefId);
        DMDebug.ValidateObject(mUnlockedItemDef, "Persistence_Integration: Couldn't find Unlocked Item Def.");

        // Used just to get an AI guid instantiated
        mAIGameObject = Instantiate(AIPrefab) as GameObject;
        // DontDestroyOnLoad keeps the AI object alive through the level loads and the return to
        // the frontend, since kill events in several phases reference it.
        DontDestroyOnLoad(mAIGameObject);

        // Validate test data.
        bool valid = true;
        // Each && short-circuits, so once one check fails the rest are skipped and valid stays
        // false.
        valid = valid && mPreconditionLevelDef != null;
        valid = valid && mInventoryItemDef1 != null && mInventoryItemDef2 != null;
        valid = valid && mBlueprintPickupDef1 != null && mBlueprintPickupDef2 != null;
        valid = valid && mUnlockedItemDef != null;
        return valid;
    }

    /*===============================================================
	| LEVEL FLOW FUNCTIONS
	'=============================================================*/

    public void ValidateLevelFlow_Start()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, false);
        ValidateIsLevelCompleted( mGameLevelDef, false);
        // The game level starts available while the precondition level is locked.
        ValidateIsLevelAvailable( mGameLevelDef, true);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, false);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, false);
    }

    /// <summary>
    /// After quitting, the game level counts as started but is neither completed nor available.
    /// </summary>
    public void ValidateLevelFlow_Quit()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, true);
        ValidateIsLevelCompleted( mGameLevelDef, false);
        ValidateIsLevelAvailable( mGameLevelDef, false);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, false);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, false);
    }

    /// <summary>
    /// After StartCampaign the started flag survives but the game level is available again.
    /// </summary>
    public void ValidateLevelFlow_Level1()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, true);
        ValidateIsLevelCompleted( mGameLevelDef, false);
        ValidateIsLevelAvailable( mGameLevelDef, true);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, false);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, false);
    }

    /// <summary>
    /// Winning the game level is expected to make the precondition level available and the game
    /// level unavailable.
    /// </summary>
    public void ValidateLevelFlow_Summary()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, true);
        ValidateIsLevelCompleted( mGameLevelDef, true);
        ValidateIsLevelAvailable( mGameLevelDef, false);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, false);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, true);
    }

    /// <summary>
    /// Checked after LoadNextLevel, which is expected to have started the precondition level.
    /// </summary>
    public void ValidateLevelFlow_Level2()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, true);
        ValidateIsLevelCompleted( mGameLevelDef, true);
        ValidateIsLevelAvailable( mGameLevelDef, false);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, true);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, true);
    }

    /// <summary>
    /// After losing, the precondition level stays started but incomplete and is no longer
    /// available, in line with the Complete campaign state.
    /// </summary>
    public void ValidateLevelFlow_End()
    {
        // Game level
        ValidateIsLevelStarted( mGameLevelDef, true);
        ValidateIsLevelCompleted( mGameLevelDef, true);
        ValidateIsLevelAvailable( mGameLevelDef, false);

        // Precondition level
        ValidateIsLevelStarted( mPreconditionLevelDef, true);
        ValidateIsLevelCompleted( mPreconditionLevelDef, false);
        ValidateIsLevelAvailable( mPreconditionLevelDef, false);
    }

    /// <summary>
    /// Each level helper queries LevelFlow.Instance again for the message, and logs instead of
    /// throwing so later checks still run.
    /// </summary>
    private void ValidateIsLevelStarted(LevelDef level, bool state)
    {
        if (LevelFlow.Instance.IsLevelStarted(level) != state)
        {
            // {0} is the actual value, {1} the expected one and {2} the level.
            DMDebug.LogError("Persistence_Integration: Invalid IsLevelStarted state for {2}. Got {0} expected {1}.",
                LevelFlow.Instance.IsLevelStarted(level), state, level);
        }
    }

    private void ValidateIsLevelCompleted(LevelDef level, bool state)
    {
        if (LevelFlow.Instance.IsLevelCompleted(level) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsLevelCompleted state for {2}. Got {0} expected {1}.",
                LevelFlow.Instance.IsLevelCompleted(level), state, level);
        }
    }

    private void ValidateIsLevelAvailable(LevelDef level, bool state)
    {
        if (LevelFlow.Instance.IsLevelAvailable(level) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsLevelAvailable state for {2}. Got {0} expected {1}.",
                LevelFlow.Instance.IsLevelAvailable(level), state, level);
        }
    }

    /*===============================================================
	| STATS MODEL FUNCTIONS
	'=============================================================*/
    private StatsModel GetStatsModel()
    {
        return GameStateManager.statsModel;
    }

    /// <summary>
    /// Every counter and both accuracies are expected at 0 after ResetState.
    /// </summary>
    public void ValidateStatsModel_Start()
    {
        ValidateStatsTotal( StatsEventTypes.ShotFired, 0);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 0);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 0);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 0);
        ValidateStatsLast( StatsEventTypes.ShotHit, 0);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 0);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        // With 0 shots fired both accuracies are expected to read 0.
        ValidateTotalAccuracy(0);
        ValidateLastAccuracy(0);
    }

    /// <summary>
    /// Validation of stats 
    /// </summary>
    public void ValidateStatsModel_PreQuit()
    {
        // Fire some stat events
        GetStatsModel().AddEvent(StatsEventTypes.ShotFired, 10);
        GetStatsModel().AddEvent(StatsEventTypes.ShotHit, 5);
        // Kills carry the AI object as their source; ValidateScoreModel_PreQuit runs right after
        // and expects a last score of 40.
        GetStatsModel().AddEvent(StatsEventTypes.EnemyKilled, 2, mAIGameObject);

        ValidateStatsTotal( StatsEventTypes.ShotFired, 10);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 5);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 2);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 5);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 2);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        // Accuracy is a whole percentage of hits over shots: 5 / 10 = 50.
        ValidateTotalAccuracy(50);
        ValidateLastAccuracy(50);
    }

    /// <summary>
    /// Validation of stats quit
    /// </summary>
    public void ValidateStatsModel_Quit()
    {
        // Quitting keeps both the totals and the current-campaign values from the quit level.
        ValidateStatsTotal( StatsEventTypes.ShotFired, 10);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 5);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 2);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 5);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 2);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);
    }

    /// <summary>
    /// Validation of stats
    /// </summary>
    public void ValidateStatsModel_Level1()
    {
        // After StartCampaign the totals carry over while the current-campaign values start at 0.
        ValidateStatsTotal( StatsEventTypes.ShotFired, 10);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 5);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 2);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 0);
        ValidateStatsLast( StatsEventTypes.ShotHit, 0);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 0);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        // Total stays 50 from 5 / 10; with no shots yet this campaign the current accuracy reads
        // 0.
        ValidateTotalAccuracy(50);
        ValidateLastAccuracy(0);

        // Fire some stat events
        GetStatsModel().AddEvent(StatsEventTypes.ShotFired, 10);
        GetStatsModel().AddEvent(StatsEventTypes.ShotHit, 8);
        GetStatsModel().AddEvent(StatsEventTypes.EnemyKilled, 1, mAIGameObject);

        // Totals add on top of the carried values: 10 + 10 = 20 shots, 5 + 8 = 13 hits, 2 + 1 = 3
        // kills.
        ValidateStatsTotal( StatsEventTypes.ShotFired, 20);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 13);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 3);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 8);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 1);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        // 13 / 20 = 65 percent overall and 8 / 10 = 80 percent this campaign.
        ValidateTotalAccuracy(65);
        ValidateLastAccuracy(80);
    }

    /// <summary>
    /// Validation of stats summary
    /// </summary>
    public void ValidateStatsModel_Summary()
    {
        // Winning keeps every value reached in Level1.
        ValidateStatsTotal( StatsEventTypes.ShotFired, 20);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 13);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 3);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 8);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 1);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        ValidateTotalAccuracy(65);
        ValidateLastAccuracy(80);
    }

    /// <summary>
    /// Validation of stats
    /// </summary>
    public void ValidateStatsModel_Level2()
    {
        // Values carry unchanged from the win; the two kills fired at the end of this method come
        // after the checks and first show in ValidateScoreModel_Level2 and the End checks.
        ValidateStatsTotal( StatsEventTypes.ShotFired, 20);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 13);
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 3);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 8);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 1);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        ValidateTotalAccuracy(65);
        ValidateLastAccuracy(80);

        // Fire some stat events
        GetStatsModel().AddEvent(StatsEventTypes.EnemyKilled, 2, mAIGameObject);
    }

    /// <summary>
    /// Validation of stats
    /// </summary>
    public void ValidateStatsModel_End()
    {
        ValidateStatsTotal( StatsEventTypes.ShotFired, 20);
        ValidateStatsTotal( StatsEventTypes.ShotHit, 13);
        // The two kills from the lost level still count, 3 + 2 = 5 total and 1 + 2 = 3 this
        // campaign, so a failure does not roll stat events back.
        ValidateStatsTotal( StatsEventTypes.EnemyKilled, 5);
        ValidateStatsTotal( StatsEventTypes.HeadShot, 0);

        ValidateStatsLast( StatsEventTypes.ShotFired, 10);
        ValidateStatsLast( StatsEventTypes.ShotHit, 8);
        ValidateStatsLast( StatsEventTypes.EnemyKilled, 3);
        ValidateStatsLast( StatsEventTypes.HeadShot, 0);

        ValidateTotalAccuracy(65);
        ValidateLastAccuracy(80);
    }

    /// <summary>
    /// Lifetime totals come from GetTotal.
    /// </summary>
    private void ValidateStatsTotal(StatsEventTypes type, int val)
    {
        if (GetStatsModel().GetTotal(type) != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid StatsTotal({0}). Got {1} expected {2}.",
                type, GetStatsModel().GetTotal(type), val);
        }
    }

    /// <summary>
    /// Current-campaign values come from GetCurrentCampaign.
    /// </summary>
    private void ValidateStatsLast(StatsEventTypes type, int val)
    {
        if (GetStatsModel().GetCurrentCampaign(type) != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid StatsLast({0}). Got {1} expected {2}.",
                type, GetStatsModel().GetCurrentCampaign(type), val);
        }
    }

    /// <summary>
    /// Compared as a whole number against TotalAccuracy.
    /// </summary>
    private void ValidateTotalAccuracy(int val)
    {
        if (GetStatsModel().TotalAccuracy != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid TotalAccuracy. Got {0} expected {1}.",
                GetStatsModel().TotalAccuracy, val);
        }
    }

    /// <summary>
    /// Compared as a whole number against CurrentCampaignAccuracy.
    /// </summary>
    private void ValidateLastAccuracy(int val)
    {
        if (GetStatsModel().CurrentCampaignAccuracy != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid LastAccuracy. Got {0} expected {1}.",
                GetStatsModel().CurrentCampaignAccuracy, val);
        }
    }

    /*===============================================================
	| SCORE MODEL FUNCTIONS
	'=============================================================*/
    private ScoreModel GetScoreModel()
    {
        return GameStateManager.scoreModel;
    }

    /// <summary>
    /// Score phases check only LastLevelScore; the expected value depends on the kills fired just
    /// before, since RunTests calls the stats validator first in each phase.
    /// </summary>
    public void ValidateScoreModel_Start()
    {
        ValidateLastScore(0);
    }

    public void ValidateScoreModel_PreQuit()
    {
        // Read after the two kills fired in ValidateStatsModel_PreQuit.
        ValidateLastScore(40);
    }

    public void ValidateScoreModel_Quit()
    {
        // Quitting does not clear the last score.
        ValidateLastScore(40);
    }

    public void ValidateScoreModel_Level1()
    {
        // Read after the single kill fired in ValidateStatsModel_Level1.
        ValidateLastScore(20);
    }

    public void ValidateScoreModel_Summary()
    {
        // The win leaves the score at 20.
        ValidateLastScore(20);
    }

    public void ValidateScoreModel_Level2()
    {
        // Read after the two kills fired at the end of ValidateStatsModel_Level2.
        ValidateLastScore(60);
    }
    public void ValidateScoreModel_End()
    {
        // Losing leaves the score at 60.
        ValidateLastScore(60);
    }

    private void ValidateLastScore(int val)
    {
        if (GetScoreModel().LastLevelScore != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid LastScore. Got {0} expected {1}.",
                GetScoreModel().LastLevelScore, val);
        }
    }
    /*===============================================================
	| PLAYER INVENTORY MODEL FUNCTIONS
	'=============================================================*/
    private PlayerInventoryModel GetPlayerInventoryModel()
    {
        return GameStateManager.playerInventoryModel;
    }

    /// <summary>
    /// Neither test item is owned or equipped and money is 0 after the reset.
    /// </summary>
    public void ValidatePlayerInventoryModel_Start()
    {
        ValidateIsItemPossessed( mInventoryItemDef1, false);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, false);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(0);
    }

    /// <summary>
    /// Possesses, equips and adds money on the live model and checks the changes are visible
    /// straight away; ValidatePlayerInventoryModel_Quit expects all of them gone.
    /// </summary>
    public void ValidatePlayerInventoryModel_PreQuit()
    {
        GetPlayerInventoryModel().Possess(mInventoryItemDef1);
        GetPlayerInventoryModel().Equip(mInventoryItemDef1);
        GetPlayerInventoryModel().AddMoney(100);

        // Add a non persistent item.
        GetPlayerInventoryModel().Possess(mNonPersistentItemDef);
        GetPlayerInventoryModel().Equip(mNonPersistentItemDef);

        ValidateIsItemPossessed( mInventoryItemDef1, true);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, true);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(100);
        ValidateIsItemPossessed( mNonPersistentItemDef, true);
        ValidateIsItemEquipped( mNonPersistentItemDef, true);
    }

    /// <summary>
    /// The quit is expected to discard everything PreQuit added, the non-persistent item included.
    /// </summary>
    public void ValidatePlayerInventoryModel_Quit()
    {
        // Verify default state
        ValidateIsItemPossessed( mInventoryItemDef1, false);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, false);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(0);
        ValidateIsItemPossessed( mNonPersistentItemDef, false);
        ValidateIsItemEquipped( mNonPersistentItemDef, false);
    }

    /// <summary>
    /// Item 1 is possessed but not equipped here, and the Summary check expects exactly that state
    /// after the win.
    /// </summary>
    public void ValidatePlayerInventoryModel_Level1()
    {
        GetPlayerInventoryModel().Possess(mInventoryItemDef1);
        GetPlayerInventoryModel().AddMoney(100);

        // Add a non persistent item.
        GetPlayerInventoryModel().Possess(mNonPersistentItemDef);
        GetPlayerInventoryModel().Equip(mNonPersistentItemDef);

        ValidateIsItemPossessed( mInventoryItemDef1, true);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, false);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(100);
        ValidateIsItemPossessed( mNonPersistentItemDef, true);
        ValidateIsItemEquipped( mNonPersistentItemDef, true);
    }

    /// <summary>
    /// After the win item 1 stays possessed, while the 100 money and the non-persistent item are
    /// expected to be cleared.
    /// </summary>
    public void ValidatePlayerInventoryModel_Summary()
    {
        ValidateIsItemPossessed( mInventoryItemDef1, true);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, false);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(0);
        ValidateIsItemPossessed( mNonPersistentItemDef, false);
        ValidateIsItemEquipped( mNonPersistentItemDef, false);
    }

    /// <summary>
    /// Item 1 is carried in from level 1 and only equipped here; item 2 and 100 money are new in
    /// this level.
    /// </summary>
    public void ValidatePlayerInventoryModel_Level2()
    {
        GetPlayerInventoryModel().Equip(mInventoryItemDef1);
        GetPlayerInventoryModel().Possess(mInventoryItemDef2);
        GetPlayerInventoryModel().AddMoney(100);

        ValidateIsItemPossessed( mInventoryItemDef1, true);
        ValidateIsItemPossessed( mInventoryItemDef2, true);
        ValidateIsItemEquipped( mInventoryItemDef1, true);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(100);
    }
    /// <summary>
    /// After the loss the model matches the post-win state: item 1 possessed and unequipped, no
    /// item 2 and money 0.
    /// </summary>
    public void ValidatePlayerInventoryModel_End()
    {
        ValidateIsItemPossessed( mInventoryItemDef1, true);
        ValidateIsItemPossessed( mInventoryItemDef2, false);
        ValidateIsItemEquipped( mInventoryItemDef1, false);
        ValidateIsItemEquipped( mInventoryItemDef2, false);
        ValidatePlayerMoney(0);
    }

    private void ValidateIsItemPossessed(InventoryItemDef item, bool state)
    {
        if (GetPlayerInventoryModel().IsPossessed(item) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsItemPossessed state for {2}. Got {0} expected {1}.",
                GetPlayerInventoryModel().IsPossessed(item), state, item);
        }
    }

    private void ValidateIsItemEquipped(InventoryItemDef item, bool state)
    {
        if (GetPlayerInventoryModel().IsEquipped(item) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsEquipped state for {2}. Got {0} expected {1}.",
                GetPlayerInventoryModel().IsEquipped(item), state, item);
        }
    }

    private void ValidatePlayerMoney(int val)
    {
        if (GetPlayerInventoryModel().Money != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid Player Money. Got {0} expected {1}.",
                GetPlayerInventoryModel().Money, val);
        }
    }

    /*===============================================================
	| PLAYER SKILLS MODEL FUNCTIONS
	'=============================================================*/
    private PlayerSkillsModel GetPlayerSkillsModel()
    {
        return GameStateManager.playerSkillsModel;
    }

    /// <summary>
    /// Simulates a player pickup by spawning the def's instance and adding its InventoryItem to the
    /// Inventory on the first PlayerController found; it needs a loaded level with a player, since
    /// with none player is null and GetComponent throws.
    /// </summary>
    private void PickupFromDefinition(PickupDef pickup)
    {
        GameObject instance = pickup.CreateInstance();
        PlayerController player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
        Inventory inventory = player.GetComponent<Inventory>();
        inventory.Add(instance.GetComponent<InventoryItem>());
    }

    /// <summary>
    /// Builds an instance without giving it to the player; a null def gives null.
    /// </summary>
    private InventoryItem CreatePickupFromDefinition(PickupDef pickup)
    {
        if (pickup != null)
        {
            GameObject instance = pickup.CreateInstance();
            return instance.GetComponent<InventoryItem>();
        }
        return null;
    }

    public void ValidatePlayerSkillsModel_Start()
    {
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    /// <summary>
    /// Picking up both blueprints completes the set but does not unlock the item; unlocking needs
    /// ResearchSet.
    /// </summary>
    public void ValidatePlayerSkillsModel_PreQuit()
    {
        PickupFromDefinition(mBlueprintPickupDef1);
        PickupFromDefinition(mBlueprintPickupDef2);
        ValidateIsComplete(mBlueprintPickup1, true);
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    public void ValidatePlayerSkillsModel_Quit()
    {
        // Quitting drops the collected blueprints, so the set is incomplete again.
        ValidateIsComplete(mBlueprintPickup1, false);
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    public void ValidatePlayerSkillsModel_Level1()
    {
        // Only blueprint 1 is collected in level 1, so the set stays incomplete.
        PickupFromDefinition(mBlueprintPickupDef1);
        ValidateIsComplete(mBlueprintPickup1, false);
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    public void ValidatePlayerSkillsModel_Summary()
    {
        // Still incomplete after the win; blueprint 1 now shows in the local bank instead.
        ValidateIsComplete(mBlueprintPickup1, false);
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    public void ValidatePlayerSkillsModel_Level2()
    {
        // Blueprint 2 plus blueprint 1 kept from the win completes the set, still without an
        // unlock.
        PickupFromDefinition(mBlueprintPickupDef2);
        ValidateIsComplete(mBlueprintPickup1, true);
        ValidateIsUnlocked( mUnlockedItemDef, false);

        // Add the pickup, should get a skill researched from def
        GetCollectableFileModel().ResearchSet(mBlueprintPickup1);

        // Researching the completed set is expected to unlock the item while the set stays
        // complete.
        ValidateIsComplete(mBlueprintPickup1, true);
        ValidateIsUnlocked( mUnlockedItemDef, true);
    }

    public void ValidatePlayerSkillsModel_End()
    {
        // The unlock from the lost level is expected to be rolled back.
        ValidateIsUnlocked( mUnlockedItemDef, false);
    }

    private void ValidateIsUnlocked(InventoryItemDef item, bool state)
    {
        if (GetPlayerSkillsModel().IsUnlocked(item) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsUnlocked state for {2}. Got {0} expected {1}.",
                GetPlayerSkillsModel().IsUnlocked(item), state, item);
        }
    }

    /*===============================================================
	| COLLECTABLE FILE MODEL FUNCTIONS
	'=============================================================*/
    private CollectableFileModel GetCollectableFileModel()
    {
        return GameStateManager.collectableFileModel;
    }

    /// <summary>
    /// The set is looked up by the pickup instance built in OnStart, not by a def.
    /// </summary>
    private void ValidateIsComplete(CollectableFilePickup item, bool state)
    {
        if (GetCollectableFileModel().IsSetComplete(item) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsComplete state for {2}. Got {0} expected {1}.",
                GetCollectableFileModel().IsSetComplete(item), state, item);
        }
    }

    /*===============================================================
	| AMMO STORE MODEL FUNCTIONS
	'=============================================================*/
    private AmmoStore GetAmmoStore()
    {
        // Ammo counts live in the AmmoStore held as the model's PersistenceState; the as cast
        // gives null if that state is another type.
        AmmoStoreModel model = GameStateManager.ammoStoreModel;
        return model.PersistenceState as AmmoStore;
    }

    public void ValidateAmmoStore_Start()
    {
        // Pistol is expected at int.MaxValue in every phase, while AK47 starts at 0.
        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        ValidateAmmo( AmmoTypes.AK47, 0);
    }

    public void ValidateAmmoStore_PreQuit()
    {
        // Entering the level is expected to give 60 AK47 rounds before the 30 added here: 60 + 30
        // = 90.
        ValidateAmmo( AmmoTypes.AK47, 60);

        GetAmmoStore().AddAmmo( AmmoTypes.AK47, 30);

        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        ValidateAmmo( AmmoTypes.AK47, 90);
    }

    public void ValidateAmmoStore_Quit()
    {
        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        // Quitting resets AK47 to 0.
        ValidateAmmo( AmmoTypes.AK47, 0);
    }

    public void ValidateAmmoStore_Level1()
    {
        // The same 60 on entry after the campaign restart, then 60 + 30 = 90.
        ValidateAmmo( AmmoTypes.AK47, 60);

        GetAmmoStore().AddAmmo( AmmoTypes.AK47, 30);

        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        ValidateAmmo( AmmoTypes.AK47, 90);
    }

    public void ValidateAmmoStore_Summary()
    {
        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        // The win keeps all 90 rounds.
        ValidateAmmo( AmmoTypes.AK47, 90);
    }

    public void ValidateAmmoStore_Level2()
    {
        // 90 - 15 = 75 during the lost level.
        GetAmmoStore().RemoveAmmo( AmmoTypes.AK47, 15);

        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        ValidateAmmo( AmmoTypes.AK47, 75);
    }

    public void ValidateAmmoStore_End()
    {
        ValidateAmmo( AmmoTypes.Pistol, int.MaxValue);
        // After the loss AK47 is back at the 90 kept by the win.
        ValidateAmmo( AmmoTypes.AK47, 90);
    }
    
    private void ValidateAmmo(AmmoTypes type, int val)
    {
        if (GetAmmoStore().GetAmmoCount(type) != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid AmmoCount for {2}. Got {0} expected {1}.",
                GetAmmoStore().GetAmmoCount(type), val, type);
        }
    }

    /*===============================================================
	| LOCAL BANK MODEL FUNCTIONS
	'=============================================================*/
    private LocalBankModel GetLocalBank()
    {
        return GameStateManager.localBankStateModel;
    }

    /// <summary>
    /// The bank is empty and money reads 1000 at the start.
    /// </summary>
    public void ValidateLocalBank_Start()
    {
        // Validate defaults, should be empty bank.
        ValidateIsItemInBank(mBlueprintPickupDef1, false);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1000);
    }

    /// <summary>
    /// Nothing is banked during a level; blueprints only show in the bank after a win.
    /// </summary>
    public void ValidateLocalBank_PreQuit()
    {
        // Validate defaults, clean run.
        ValidateIsItemInBank(mBlueprintPickupDef1, false);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1000);
    }

    public void ValidateLocalBank_Quit()
    {
        // Validate defaults, clean run.
        ValidateIsItemInBank(mBlueprintPickupDef1, false);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1000);
    }

    public void ValidateLocalBank_Level1()
    {
        // Validate defaults, clean run.
        ValidateIsItemInBank(mBlueprintPickupDef1, false);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1000);
    }

    /// <summary>
    /// After the win blueprint 1 is banked and money is expected at 1350.
    /// </summary>
    public void ValidateLocalBank_Summary()
    {
        ValidateIsItemInBank(mBlueprintPickupDef1, true);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1350);
    }

    public void ValidateLocalBank_Level2()
    {
        ValidateIsItemInBank(mBlueprintPickupDef1, true);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1350);
    }
    /// <summary>
    /// Losing level 2 does not bank blueprint 2 and leaves money at 1350.
    /// </summary>
    public void ValidateLocalBank_End()
    {
        ValidateIsItemInBank(mBlueprintPickupDef1, true);
        ValidateIsItemInBank(mBlueprintPickupDef2, false);
        ValidateMoney(1350);
    }

    /// <summary>
    /// Reads PlayerInventoryModel.Money, the same property ValidatePlayerMoney checks.
    /// </summary>
    private void ValidateMoney(int val)
    {
        if (GetPlayerInventoryModel().Money != val)
        {
            DMDebug.LogError("Persistence_Integration: Invalid Money in PlayerInventoryModel. Got {0} expected {1}.",
                GetPlayerInventoryModel().Money, val);
        }
    }

    /// <summary>
    /// CollectableFileDef values are passed here, so that type converts to InventoryItemDef.
    /// </summary>
    private void ValidateIsItemInBank(InventoryItemDef item, bool state)
    {
        if (GetLocalBank().IsCollected(item) != state)
        {
            DMDebug.LogError("Persistence_Integration: Invalid IsCollected state in LocalBank. Got {0} expected {1}.",
                GetLocalBank().IsCollected(item), state);
        }
    }
}
