/*
 * Turns gameplay stat events into points and keeps the level and campaign score totals, the high
 * scores and a leaderboard rival in a ScorePersistence object, which the PersistentModel base
 * reaches through PersistenceState. Init runs from Awake: it caches the other models, builds
 * lookup tables from the ScoreDef definitions and subscribes to the stats model. Each stats event
 * then goes from OnStatsEvent into AddEvent, which updates the counts and the stealth and streak
 * combos, prices the event with GetScoreForEvent and adds the result to the level score.
 * OnLevelStart clears the level totals and combos, OnLevelEnd applies the end-level bonuses and
 * adds the level score to the campaign total, and OnCampaignEnd records the high score and reports
 * it. Update ends the kill streak once its timer runs out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Welvidex/Systems/Stats/Score Model")]
public class ScoreModel : PersistentModel
{
	/// <summary>
	/// Size of the HighScores array, so difficulty indices run from 0 to 2.
	/// </summary>
	public const int DIFFICULTY_LEVEL_COUNT = 3;
	
	/// <summary>
	/// OnStatsEvent is subscribed to this model's StatsEvent in Init, and OnLevelEnd finalizes it
	/// before the bonuses are applied.
	/// </summary>
	private StatsModel mStatsModel;
	/// <summary>
	/// Receives the performance money bonus and supplies the money that is turned back into score.
	/// </summary>
	private PlayerInventoryModel mInventory;
	/// <summary>
	/// Supplies a multiplier for every priced event in GetScoreForEvent; Init does not check it for
	/// null, so scoring needs it set.
	/// </summary>
	private PlayerSkillsModel mSkills;
	
	/// <summary>
	/// Every score property reads from this object, and OnLoadGame can replace it through the
	/// PersistenceState setter.
	/// </summary>
	private ScorePersistence mPersistence = new ScorePersistence();

	private static HttpResponseDelegate hw;

	/// <summary>
	/// Points for stat events that are neither enemy events nor searchable events, keyed by event
	/// type.
	/// </summary>
	private Dictionary<StatsEventTypes, ScoreDef> mStatsPointsTable;
	/// <summary>
	/// Points for the five enemy event types; GetScoreForEvent also applies the AI's ScoreBonus to
	/// these.
	/// </summary>
	private Dictionary<StatsEventTypes, ScoreDef> mEnemyPointsTable;
	/// <summary>
	/// Searchable points, keyed first by the searched or defused event and then by the searchable's
	/// type.
	/// </summary>
	private Dictionary<StatsEventTypes, Dictionary<SearchableTypes, ScoreDef>> mSearchablePointsTable;
	/// <summary>
	/// LevelComplete definitions keyed by bonus, read by the Get...Bonus methods.
	/// </summary>
	private Dictionary<ScoreBonuses, ScoreDef> mLevelBonuses;
	/// <summary>
	/// Per-level count for each StatsEventTypes value, indexed by the enum's integer value and
	/// rebuilt in InitPointsTables.
	/// </summary>
	private int[] mLevelCounts;
	/// <summary>
	/// Point breakdown indexed by ScoreBonuses and IndividualScoreBonuses values, cleared whenever
	/// the tables are rebuilt.
	/// </summary>
	private int[] mBonusScores;

	/// <summary>
	/// Consecutive kills made while no enemy was aware of the player; it goes back to 0 on
	/// detection, on a kill while seen, or at level start.
	/// </summary>
	private int stealthComboCount = 0;
	/// <summary>
	/// When true, each streak kill extends the running timer instead of restarting it.
	/// </summary>
	private readonly bool streakTimerStacks;
	/// <summary>
	/// Seconds that a streak kill adds to the streak timer, or sets it to.
	/// </summary>
	private readonly float streakTimerAddAmount = 1.5f;
	/// <summary>
	/// Time.time at which the streak expires; zero means no streak timer is running.
	/// </summary>
	private float streakTimerEndTime = 0;
	/// <summary>
	/// Kills in the current streak; AddToStreak raises it and ResetStreak clears it.
	/// </summary>
	private int streakCount = 0;
	
	public ScoreModel() { }

	/// <summary>
	/// Falls back to difficulty 0 when there is no level flow or no current level.
	/// </summary>
	public static int DifficultyLevel {
		get {
			return LevelFlow.Instance != null && LevelFlow.Instance.CurrentLevel != null
				? LevelFlow.Instance.CurrentLevel.DifficultyLevel
				: 0;
		}
	}

	/// <summary>
	/// Always uses the board for difficulty 0, matching OnCampaignEnd's use of high score slot 0.
	/// </summary>
	public static string GetActiveLeaderboardId() {
		return GetLeaderboardIdForDifficulty(0);
	}

	/// <summary>
	/// Example: difficulty 0 formats 1 as "01", giving "leaderboard_01_" followed by the
	/// lower-cased platform enum name.
	/// </summary>
	public static string GetLeaderboardIdForDifficulty(int difficulty) {
		string platform = Configuration.Instance.InitialState.GameplayPlatform.ToString().ToLower();
		return "leaderboard_" + (difficulty + 1).ToString("d2") + "_" + platform;
	}

	public int GetHighScore(int difficulty) {
		return mPersistence.GetHighScore(difficulty);
	}

	public void SetHighScore(int difficulty, int score) {
		mPersistence.SetHighScore(difficulty, score);
	}

	public int CurrentCampaignScore { get { return mPersistence.CurrentCampaignScore; } }
	public int LastCampaignScore { get { return mPersistence.LastCampaignScore; } }
	public int CurrentLevelScore { get { return mPersistence.CurrentLevelScore; } }
	public int CurrentLevelKillScore { get { return mPersistence.CurrentLevelKillScore; } }
	public int LastLevelScore { get { return mPersistence.LastLevelScore; } }
	public int LastRawScore { get { return mPersistence.LastRawScore; } }
	public bool IsNewHighScore { get { return mPersistence.IsNewHighScore; } }
	/// <summary>
	/// A rival counts only when one is stored and its valid flag is set.
	/// </summary>
	public bool HasRival { get { return mPersistence.Rival != null && mPersistence . Rival . valid; } }
	public PlayerScore Rival { get { return mPersistence.Rival; } }
	public ScoreEventHandler ScoreEvent { get; set; }
	
	public int InitialThreatLevel { get { return mPersistence.InitialThreatLevel; } set { mPersistence.InitialThreatLevel = value; } }
	public int FinalThreatLevel { get { return mPersistence.FinalThreatLevel; } set { mPersistence.FinalThreatLevel = value; } }
	public float RemainingTime { get { return mPersistence.RemainingTime; } set { mPersistence.RemainingTime = value; } }

	/// <summary>
	/// Indexes the persisted array by the enum's integer value; OnLoadGame keeps that array as long
	/// as the enum.
	/// </summary>
	public int GetBonus(ScoreBonuses bonus) {
		return mPersistence.LevelBonuses[(int)bonus];
	}

	/// <summary>
	/// Sums the persisted bonus entry of every ScoreBonuses value.
	/// </summary>
	public int GetTotalBonus() {
		int total = 0;
		foreach(ScoreBonuses kValue in Enum.GetValues(typeof(ScoreBonuses))) {
			total += GetBonus(kValue);
		}
		return total;
	}

	public override Type PersistenceType { get { return typeof(ScorePersistence); } }

	/// <summary>
	/// The setter casts, so any state assigned here must be a ScorePersistence.
	/// </summary>
	public override Persistence PersistenceState {
		get { return mPersistence; }
		protected set { mPersistence = (ScorePersistence)value; }
	}

	/// <summary>
	/// Gives 0 and ignores writes until InitPointsTables has created the counts array.
	/// </summary>
	public int SabotageCount {
		get { return mLevelCounts != null ? mLevelCounts[(int)StatsEventTypes.Sabotage] : 0; }
		set {
			if(mLevelCounts != null) {
				mLevelCounts[(int)StatsEventTypes.Sabotage] = value;
			}
		}
	}
	
	public int LaunchDataCollectedCount {
		get { return mLevelCounts != null ? mLevelCounts[(int)StatsEventTypes.LaunchData] : 0; }
	}

	/// <summary>
	/// Picks a ScoreDef by event kind: enemy events come from the enemy table and take the AI's
	/// ScoreBonus as a multiplier, searchable events come from the nested table by SearchType, and
	/// all other events come from the stats table. Count times Value is rounded, then multiplied by
	/// the skill modifier and rounded again. Kills, tranquilizes and headshots are then multiplied
	/// by both combos. Example: Value 10, ScoreBonus 1.5, skill modifier 1 gives 15; with stealth
	/// combo 2 and streak 3 it becomes 90.
	/// </summary>
	public int GetScoreForEvent(StatsEventTypes type, int count = 1, GameObject refObject = null, int level = 0) {
		int score = 0;
		float multiplier = 1.0f;
		ScoreDef pointValue = null;

		switch(type) {
		case StatsEventTypes.HeadShot:
		case StatsEventTypes.StealthKill:
		case StatsEventTypes.EnemyKilled:
		case StatsEventTypes.EnemyKilledNoDamage:
		case StatsEventTypes.EnemyTranquilized:
			// A missing entry leaves pointValue null, so the score stays 0 even though the
			// multiplier steps still run.
			mEnemyPointsTable.TryGetValue(type, out pointValue);
			if(refObject != null) {
				AIController ai = refObject.GetComponent<AIController>();
				if(ai != null) {
					multiplier = ai.ScoreBonus;
				}
			}
			break;
		case StatsEventTypes.SearchableSearched:
		case StatsEventTypes.SearchableDefused:
			// Uses Unity's object truth test, so a destroyed object counts as absent.
			if(refObject) {
				Searchable searchable = refObject.GetComponent<Searchable>();
				if(searchable != null) {
					Dictionary<SearchableTypes, ScoreDef> typeValues = null;
					if(mSearchablePointsTable.TryGetValue(type, out typeValues)) {
						typeValues.TryGetValue(searchable.SearchType, out pointValue);
					}
				}
			}
			else {
				Debug.LogWarning("No Searchable object was passed in as reference parameter to ScoreModel!");
			}
			break;
		default:
			mStatsPointsTable.TryGetValue(type, out pointValue);
			break;
		}

		if(pointValue != null) {
			score = Mathf.RoundToInt(count * pointValue.Value);
		}

		// Applied to every event type, including those with no table entry.
		multiplier *= mSkills.GetScoreModifierForEvent(type);

		score = Mathf.RoundToInt(multiplier * score);

		// StealthKill and EnemyKilledNoDamage are not multiplied by the combos here.
		if(type == StatsEventTypes.EnemyKilled || type == StatsEventTypes.EnemyTranquilized || type == StatsEventTypes.HeadShot) {
			score = MultiplyByUndetectedKillsMultiplier(score, stealthComboCount);
			score = MultiplyByStreakMultiplier(score, streakCount);
		}

		return score;
	}
	
	/// <summary>
	/// A count of 0 or 1 leaves the score as it is; from 2 upward it scales linearly, so a count of
	/// 3 triples it.
	/// </summary>
	private int MultiplyByStreakMultiplier(int baseScore, int comboCount) {
		if(comboCount <= 1) {
			return baseScore;
		}
		else {
			return( baseScore * comboCount );
		}
	}

	/// <summary>
	/// Same rule as the streak multiplier, but fed with the stealth combo count.
	/// </summary>
	private int MultiplyByUndetectedKillsMultiplier(int baseScore, int comboCount) {
		if(comboCount <= 1) {
			return(baseScore);
		}
		else {
			return( baseScore * comboCount );
		}
	}

	/// <summary>
	/// Combos are updated before pricing, so each kill counts toward its own multipliers. Example:
	/// the first unseen kill sets both combos to 1, so no multiplier applies; a second one sets
	/// both to 2, so its score is multiplied by 4.
	/// </summary>
	public void AddEvent(StatsEventTypes type, int count, GameObject refObject, Vector3 position) {
		// Throws if InitPointsTables has not run, since the counts array would be null.
		mLevelCounts[(int)type] += count;

		if(type == StatsEventTypes.EnemyKilled || type == StatsEventTypes.EnemyTranquilized) {
			AddToStreak();
			// Any enemy aware of the player at the moment of the kill resets the stealth combo.
			int numEnemiesAware = Senses.GetNumEnemiesAwareOfPlayer();
			if(numEnemiesAware == 0) {
				stealthComboCount ++;
			}
			else {
				stealthComboCount = 0;
			}
		}
		else if(type == StatsEventTypes.SensedByEnemy) {
			stealthComboCount = 0;
		}

		// The HUD gets both combo values on every event, even ones that leave the combos
		// unchanged.
		ScorePopupManager.UpdateStealthCombo(stealthComboCount);
		ScorePopupManager.UpdateStreakCombo(streakCount);
		
		int level = DifficultyLevel;
		
		int score = GetScoreForEvent(type, count, refObject, level);
		AddScore(score);
		AddKillScore(type, score);
		
		// The death position is recorded only while the new-high-score flag is set.
		if(type == StatsEventTypes.PlayerDeath && mPersistence . IsNewHighScore && LevelFlow.Instance != null) {
			mPersistence.DeathPosition = position;
			mPersistence.DeathLevel = LevelFlow.Instance.CurrentLevel;
			mPersistence.DeathLevelIndex = LevelFlow.Instance.LevelIndex;
		}
		
		// Listeners hear only about events that changed the score.
		if(ScoreEvent != null && score != 0) {
			ScoreEvent(type, count, refObject, position, score, stealthComboCount, streakCount);
		}

		/* Record point breakdown */
		mBonusScores[(int)ScoreBonuses.TotalEnemyPoints] += score;
		// TotalEnemyPoints, just above, receives the score of every event type; this switch adds
		// the per-category totals on top.
		switch(type) {
		case StatsEventTypes.HeadShot:
		case StatsEventTypes.StealthKill:
		case StatsEventTypes.EnemyKilled:
		case StatsEventTypes.EnemyKilledNoDamage:
			mBonusScores[(int)IndividualScoreBonuses.MaxEnemyKillPoints] += score;
			break;
		case StatsEventTypes.EnemySpawned:
			// Records the most this spawned enemy could be worth by summing its price for a plain
			// kill, a stealth kill and a tranquilize, at the current combo values.
			mBonusScores[(int)IndividualScoreBonuses.MaxEnemySpawnedPoints] += (
				GetScoreForEvent(StatsEventTypes.EnemyKilled, 1, refObject, level) +
				GetScoreForEvent(StatsEventTypes.StealthKill, 1, refObject, level) +
				GetScoreForEvent(StatsEventTypes.EnemyTranquilized, 1, refObject, level)
			);
			break;
		case StatsEventTypes.SearchableSearched:
			mBonusScores[(int)ScoreBonuses.TotalSearchedPoints] += score;
			break;
		case StatsEventTypes.Sabotage:
			mBonusScores[(int)ScoreBonuses.TotalSabotagedPoints] += score;
			break;
		}
	}
	
	/// <summary>
	/// Saves the score before any bonus as LastRawScore. On success it pays out part of the level
	/// score as money. On failure, or when the campaign is complete, it turns all held money into
	/// score. A successful final level adds the mission bonus. Example: with a conversion factor of
	/// 0.1, a level score of 1234 pays floor(123.4) = 123.
	/// </summary>
	public void AddEndLevelBonus(LevelCompleteType completeType) {
		mPersistence.LastRawScore = CurrentLevelScore;
		
		if(completeType == LevelCompleteType.Success) {
			int moneyBonus = PerformanceBonusConvertScoreToMoney(CurrentLevelScore);
			mInventory.AddMoney(moneyBonus);
		}

		// Uses the inventory total after any success money bonus above has been added.
		if(completeType == LevelCompleteType.Failure || (completeType == LevelCompleteType.Success && LevelFlow.Instance.IsCampaignComplete)) {
			int moneyBonus = ConvertCampaignMoneyToScore(mInventory.Money);
			AddScore(moneyBonus);
		}

		// Checks LevelFlow's own complete type, not the completeType argument.
		if(LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success
		   && LevelFlow.Instance.CurrentLevel != null
		   && LevelFlow.Instance.CurrentLevel.IsFinal) {
			AddScore(EconomyDef.currentEconomy.MissionSuccessScoreBonus);
		}
		
		if(completeType == LevelCompleteType.Success) {
			SetValuesForLevelEndBonuses();

			// Only the two achievement bonuses act here; all other values pass through the switch.
			foreach(ScoreBonuses kBonus in Enum.GetValues(typeof(ScoreBonuses))) {
				switch(kBonus) {
				case ScoreBonuses.AllObjectsSearched:
					// Needs at least one search, and equal searched and defused counts.
					if(mLevelCounts[(int)StatsEventTypes.SearchableSearched] > 0 &&
					   mLevelCounts[(int)StatsEventTypes.SearchableSearched] == mLevelCounts[(int)StatsEventTypes.SearchableDefused]) {
						AchievementManager.AllObjectsSearched();
					}
					break;
				case ScoreBonuses.AllObjectsSabotaged:
					if(mLevelCounts[(int)StatsEventTypes.Total] > 0 &&
					   mLevelCounts[(int)StatsEventTypes.Total] == mLevelCounts[(int)StatsEventTypes.Sabotage]) {
						AchievementManager.AllObjectsSabotaged();
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Multiplies the Threat breakdown entry by the ThreatBonus value and rounds it, e.g. 4 times
	/// 25.0 gives 100; gives 0 when there is no definition.
	/// </summary>
	public int GetThreatBonusScore() {
		ScoreDef bonus = null;
		if(mLevelBonuses.TryGetValue(ScoreBonuses.ThreatBonus, out bonus)) {
			return Mathf.RoundToInt(mBonusScores[(int)ScoreBonuses.Threat] * bonus.Value);
		}
		return 0;
	}

	/// <summary>
	/// Returns the raw multiplier, or 0 when no UndetectedKills definition exists.
	/// </summary>
	public float GetUndetectedKillBonusMultiplier() {
		ScoreDef bonus = null;
		if(mLevelBonuses.TryGetValue(ScoreBonuses.UndetectedKills, out bonus)) {
			return bonus.Value;
		}
		return 0;
	}

	/// <summary>
	/// Floors Value times the money picked up last level, e.g. 0.5 times 75 gives 37.
	/// </summary>
	public int GetCollectedMoneyBonus() {
		ScoreDef bonus = null;
		if(mLevelBonuses.TryGetValue(ScoreBonuses.CollectedMoney, out bonus)) {
			return Mathf.FloorToInt(bonus.Value * mInventory.LastLevelPickupMoney);
		}
		return 0;
	}
	
	/// <summary>
	/// Uses the first ThreatMeter found in the scene and changes nothing if there is none. Below
	/// the maximum threat, the remaining time is the full threat timer duration; at the maximum it
	/// is the level timer's remaining time, rounded down.
	/// </summary>
	private void SetValuesForLevelEndBonuses() {
		ThreatMeter threatMeter =  UnityEngine.Object.FindObjectOfType(typeof(ThreatMeter)) as ThreatMeter;
		if(threatMeter != null) {
			FinalThreatLevel = Mathf.FloorToInt(threatMeter.CurrentThreatValue);
			if(threatMeter.CurrentThreatValue < threatMeter.MaxThreatValue) {
				RemainingTime = threatMeter.FullThreatTimerDuration;
			}
			else {
				LevelTimer levelTimer = UnityEngine.Object.FindObjectOfType(typeof(LevelTimer)) as LevelTimer;
				if(levelTimer != null) {
					RemainingTime = Mathf.FloorToInt(levelTimer.TimeRemaining);
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps HighScores and LastCampaignScore, so those outlast a campaign reset.
	/// </summary>
	public void ResetCampaignScore() {
		mPersistence.CurrentLevelScore = 0;
		mPersistence.CurrentLevelKillScore = 0;
		mPersistence.LastLevelScore = 0;
		mPersistence.CurrentCampaignScore = 0;
		mPersistence.IsNewHighScore = false;
		mPersistence.LevelBonuses = new int[Enum.GetValues(typeof(ScoreBonuses)).Length];

		ClearRival();
	}

	/// <summary>
	/// After the base load, resizes LevelBonuses to the enum's length and keeps the overlapping
	/// entries; e.g. 5 saved entries and 7 enum values copy 5 and leave the last 2 at zero.
	/// </summary>
	public override bool OnLoadGame(Hashtable loaded) {
		if(!base.OnLoadGame(loaded)) {
			return(false);
		}

		// Make sure array sizes match our enums. Update if not (can come in handy after an update).
		int lengthOfEnum = Enum.GetValues(typeof(ScoreBonuses)).Length;
		if(mPersistence.LevelBonuses.Length != lengthOfEnum) {
			int[] tempValues = mPersistence.LevelBonuses;
			mPersistence.LevelBonuses = new int[ lengthOfEnum ];
			Array.Copy(tempValues, mPersistence.LevelBonuses, Math.Min(tempValues.Length, lengthOfEnum));
		}

		return(true);
	}

	/// <summary>
	/// Every campaign start wipes the campaign scores, whatever the difficulty or defaults.
	/// </summary>
	public override void OnCampaignStart(int campaignDifficulty, PersistenceDefaults defaults) {
		ResetCampaignScore();
	}

	/// <summary>
	/// Copies the rival's five fields into a new PlayerScore held in persistence.
	/// </summary>
	public void UpdateRival(RivalManager.RivalData rivalData) {
		PlayerScore rival = new PlayerScore();
		rival.userId = rivalData.userId;
		rival.displayName = rivalData.displayName;
		rival.username = rivalData.username;
		rival.score = rivalData.score;
		rival.rank = rivalData.rank;
		mPersistence.Rival = rival;
	}

	/// <summary>
	/// Stores an empty PlayerScore instead of null, so Rival stays non-null and HasRival rests on
	/// its valid flag.
	/// </summary>
	public void ClearRival() {
		mPersistence.Rival = new PlayerScore();
	}

	/// <summary>
	/// Compares and writes only high score slot 0, then reports the campaign score and level index
	/// with an empty callback, so the response is ignored.
	/// </summary>
	public override void OnCampaignEnd(PersistenceDefaults defaults) {
		mPersistence.LastCampaignScore = CurrentCampaignScore;
		
		int highestScore = GetHighScore(0);
		if(mPersistence.CurrentCampaignScore > highestScore) {
			mPersistence.IsNewHighScore = true;
			SetHighScore(0, mPersistence.CurrentCampaignScore);
		}

		string leaderboardId = GetActiveLeaderboardId();
		SingletonHttpConnection<CounterSpyApiManager>.instance.ReportScore(leaderboardId, mPersistence.CurrentCampaignScore, LevelFlow.Instance.LevelIndex, delegate(HttpResponse response) {});
	}

	/// <summary>
	/// Clears the level scores and both combos. Invoke finds ShowRivalHelpDialog by its string
	/// name, so renaming that method silently stops the dialog.
	/// </summary>
	public override void OnLevelStart() {
		base.OnLevelStart();
		
		mPersistence.CurrentLevelScore = 0;
		mPersistence.CurrentLevelKillScore = 0;
		stealthComboCount = 0;
		ResetStreak();
		if(RivalCorpseInNextLevel()) {
			Invoke("ShowRivalHelpDialog", 3);
		}
	}

	/// <summary>
	/// Plays a combo sound at streaks of 2, 3 and 4 or more. It then extends the running timer or
	/// restarts it. Example: without stacking, a kill at time 10 expires the streak at 11.5, and
	/// another kill at 11 moves that to 12.5.
	/// </summary>
	private void AddToStreak() {
		streakCount ++;
		if(HudController.Instance != null) {
			if(streakCount == 2) {
				DMUIManager.instance.Play(HudController.Instance.AudioSets.StreakCombo_02);
			}
			else if(streakCount == 3) {
				DMUIManager.instance.Play(HudController.Instance.AudioSets.StreakCombo_03);
			}
			else if(streakCount > 3) {
				DMUIManager.instance.Play(HudController.Instance.AudioSets.StreakCombo_04);
			}
		}
		if(streakTimerEndTime > 0f && streakTimerStacks) {
			streakTimerEndTime += streakTimerAddAmount;
		}
		else {
			streakTimerEndTime = Time.time + streakTimerAddAmount;
		}
	}

	/// <summary>
	/// The fail sound plays only when a streak of at least 2 is lost.
	/// </summary>
	private void ResetStreak() {
		if(streakCount > 1 && HudController.Instance != null) {
			DMUIManager.instance.Play(HudController.Instance.AudioSets.StreakComboFail);
		}

		streakCount = 0;
		streakTimerEndTime = 0;
		ScorePopupManager.UpdateStreakCombo(streakCount);
	}

	private void ShowRivalHelpDialog() {
		HelpEventsModel.Show(HelpEvents.MissionCompleteMenuRival);
	}

	/// <summary>
	/// Aborted or unreconciled levels lose their score before the base call, but the end-level
	/// bonuses are added afterward. The level score then moves into the campaign total and is
	/// zeroed. A pending rival corpse is cleared; otherwise, beating the rival's score arranges one
	/// for the next level.
	/// </summary>
	public override void OnLevelEnd(LevelCompleteType completeType, bool reconcile) {
		bool reconcileScores = reconcile && completeType != LevelCompleteType.Abort;

		if(!reconcileScores) {
			mPersistence.CurrentLevelScore = 0;
		}
		base.OnLevelEnd(completeType, reconcileScores);
		
		/* Finalize stats model */
		mStatsModel.FinalizeLevel();
		
		/* Bonus points for surviving level, etc. */
		AddEndLevelBonus(LevelFlow.Instance.CurrentLevelCompleteType);
		
		/* Add level points to campaign totals */
		mPersistence.LastLevelScore = CurrentLevelScore;
		// The campaign total includes the end-level bonuses added just above.
		mPersistence.CurrentCampaignScore += CurrentLevelScore;
		
		/* Reset counters */
		mPersistence.CurrentLevelScore = 0;

		if(RivalCorpseInNextLevel()) {
			GameStateManager.passportsModel.ClearRivalCorpse();
		}
		else if(HasRival && mPersistence.CurrentCampaignScore > Rival.score) {
			EnableCorpseInNextLevel();
		}
	}

	/// <summary>
	/// Returns a negative reduction capped at the maximum. Example: factor 0.01, maximum 20 and
	/// score 3000 floor to 30, which is capped to 20 and returned as -20.
	/// </summary>
	public static int ConvertLevelScoreToReadinessReduction(int score) {
		return -Mathf.Min(EconomyDef.currentEconomy.MaxReadinessReduction, Mathf.FloorToInt(score * EconomyDef.currentEconomy.LevelScoreToReadinessReduction));
	}
	
	/// <summary>
	/// Floors money times the campaign conversion factor.
	/// </summary>
	public static int ConvertCampaignMoneyToScore(int money) {
		return Mathf.FloorToInt(money * EconomyDef.currentEconomy.CampaignMoneyToScore);
	}
	
	public static int PerformanceBonusConvertScoreToMoney(int score) {
		return Mathf.FloorToInt(score * EconomyDef.currentEconomy.ScoreToMoneyPerformanceBonus);
	}

	/// <summary>
	/// Hides the base Awake and runs only Init.
	/// </summary>
	public new void Awake() {
		Init();
	}
	
	/// <summary>
	/// Subscribed here and removed in OnDestroy, so the points tables are rebuilt each time the
	/// frontend ends.
	/// </summary>
	public void Start() {
		if(LevelFlow.Instance != null) {
			LevelFlow.Instance.FrontendEndEvent += OnFrontendEnd;
		}
	}
	
	private void Init() {
		mStatsModel = GameStateManager.statsModel;
		mInventory = GameStateManager.playerInventoryModel;
		mSkills = GameStateManager.playerSkillsModel;

		InitPointsTables();

		if(mStatsModel != null) {
			mStatsModel.StatsEvent += OnStatsEvent;
		}
	}

	/// <summary>
	/// A zero end time means no streak is running, so nothing expires.
	/// </summary>
	private new void Update() {
		if(streakTimerEndTime > 0 && Time.time > streakTimerEndTime) {
			ResetStreak();
		}
	}

	private void OnFrontendEnd(object sender, LevelFlowEventArgs args) {
		InitPointsTables();
	}
	
	public void OnDestroy() {
		if(LevelFlow.Instance != null) {
			LevelFlow.Instance.FrontendEndEvent -= OnFrontendEnd;
		}
	}

	/// <summary>
	/// Rebuilds all tables and clears the counts and breakdown arrays. A later definition for the
	/// same key overwrites an earlier one. Definitions outside the two handled categories are
	/// ignored.
	/// </summary>
	private void InitPointsTables() {
		mStatsPointsTable = new Dictionary<StatsEventTypes, ScoreDef>(StatsEventTypesComparer.Instance);
		mEnemyPointsTable = new Dictionary<StatsEventTypes, ScoreDef>(StatsEventTypesComparer.Instance);
		mSearchablePointsTable = new Dictionary<StatsEventTypes, Dictionary<SearchableTypes, ScoreDef>>(StatsEventTypesComparer.Instance);
		mLevelBonuses = new Dictionary<ScoreBonuses, ScoreDef>(ScoreBonusesComparer.Instance);
		
		mLevelCounts = new int[Enum.GetValues(typeof(StatsEventTypes)).Length];
		mBonusScores = new int[Enum.GetValues(typeof(ScoreBonuses)).Length];
		
		foreach(ScoreDef definition in DefinitionManager.GetDefinitions<ScoreDef>()) {
				switch(definition.ScoreCategory) {
				case ScoreCategories.StatsEvent:
					switch(definition.ScoreEvent) {
					case StatsEventTypes.HeadShot:
					case StatsEventTypes.StealthKill:
					case StatsEventTypes.EnemyKilled:
					case StatsEventTypes.EnemyKilledNoDamage:
					case StatsEventTypes.EnemyTranquilized:
						mEnemyPointsTable[definition.ScoreEvent] = definition;
						break;
					case StatsEventTypes.SearchableSearched:
					case StatsEventTypes.SearchableDefused:
						if(!mSearchablePointsTable.ContainsKey(definition.ScoreEvent)) {
							// Creates the inner table the first time a definition for that
							// searchable event appears.
							mSearchablePointsTable[definition.ScoreEvent] = new Dictionary<SearchableTypes, ScoreDef>(SearchableTypesComparer.Instance);
						}
						mSearchablePointsTable[definition.ScoreEvent][definition.SearchableType] = definition;
						break;
					default:
						mStatsPointsTable[definition.ScoreEvent] = definition;
						break;
					}
					break;
				case ScoreCategories.LevelComplete:
					mLevelBonuses[definition.ScoreBonus] = definition;
					break;
				}
		}
	}
	
	private void AddScore(int score) {
		mPersistence.CurrentLevelScore += score;
	}

	/// <summary>
	/// EnemyKilledNoDamage is left out here, though the breakdown counts it as kill points.
	/// </summary>
	private void AddKillScore(StatsEventTypes eventType, int score) {
		switch(eventType) {
		case StatsEventTypes.HeadShot:
		case StatsEventTypes.StealthKill:
		case StatsEventTypes.EnemyKilled:
		case StatsEventTypes.EnemyTranquilized:
			mPersistence.CurrentLevelKillScore += score;
			break;
		}
	}
	
	/// <summary>
	/// Adds score directly, skipping multipliers and the breakdown, and tells listeners it was a
	/// LevelsPlayed event with stealth combo 0 and streak 1.
	/// </summary>
	public void DebugAddScore(int score) {
		Debug.LogWarning("Debug: Adding debug score: " + score);
		AddScore(score);
		if(ScoreEvent != null && score > 0) {
			ScoreEvent(StatsEventTypes.LevelsPlayed, 1, null, Vector3.zero, score, 0, 1);
		}
	}
	
	private void OnStatsEvent(object sender, StatsEventArgs e) {
		AddEvent(e.Type, e.Count, e.RefObject, e.Position);
	}

	/// <summary>
	/// Passes the rival to the passports model and then clears it, so each rival is used only once.
	/// </summary>
	public void EnableCorpseInNextLevel() {
		PassportsModel passportsModel = GameStateManager.passportsModel;
		if(HasRival && passportsModel != null) {
			passportsModel.SetBeatRival(Rival.userId, Rival.displayName, Rival.score);
			
			ClearRival();
		}
	}

	public bool RivalCorpseInNextLevel() {
		PassportsModel passportsModel = GameStateManager.passportsModel;
		return passportsModel != null && passportsModel.WillSpawnCorpse();
	}

}

/// <summary>
/// Holds the persisted score state; ScoreModel reads and writes these public fields directly.
/// </summary>
public class ScorePersistence : Persistence
{
	public int[] HighScores;
	public int CurrentCampaignScore;
	public int LastCampaignScore;
	public int CurrentLevelScore;
	public int CurrentLevelKillScore;
	public int LastLevelScore;
	public int LastRawScore;
	public bool IsNewHighScore;
	public Vector3 DeathPosition;
	public LevelDef DeathLevel;
	public int DeathLevelIndex;
	public int InitialThreatLevel;
	public int FinalThreatLevel;
	public float RemainingTime;
	
	public int[] LevelBonuses;
	public PlayerScore Rival;
	
	public ScorePersistence() { }
	
	/// <summary>
	/// Returns 0 when no array exists or the index is past its end.
	/// </summary>
	public int GetHighScore(int difficulty) {
		if(HighScores != null && HighScores.Length > difficulty) {
			return HighScores[ difficulty ];
		}
		return 0;
	}
	
	/// <summary>
	/// Under the condition below, it rebuilds HighScores at DIFFICULTY_LEVEL_COUNT entries and
	/// copies the old values across before writing the score.
	/// </summary>
	public void SetHighScore(int difficulty, int score) {
		// Make sure array sizes match number of possible Dynamode options. Update if not (can come in handy after an update).
		if(HighScores == null || HighScores.Length <= ScoreModel.DIFFICULTY_LEVEL_COUNT) {
			int[] tempValues = HighScores;
			HighScores = new int[ ScoreModel.DIFFICULTY_LEVEL_COUNT ];
			if(tempValues != null) {
				for(int i = 0; i < tempValues.Length; i ++) {
					HighScores[i] = tempValues[i];
				}
			}
		}
		HighScores[ difficulty ] = score;
	}
	
	/// <summary>
	/// Threat levels start at 1 instead of 0, and the high score and bonus arrays are allocated at
	/// full size.
	/// </summary>
	public override void Reset(PersistenceDefaults defaults) {
		HighScores = new int[ ScoreModel.DIFFICULTY_LEVEL_COUNT ];
		CurrentCampaignScore = 0;
		LastCampaignScore = 0;
		CurrentLevelScore = 0;
		CurrentLevelKillScore = 0;
		LastLevelScore = 0;
		LastRawScore = 0;
		IsNewHighScore = false;
		DeathPosition = Vector3.zero;
		DeathLevel = null;
		DeathLevelIndex = 0;
		InitialThreatLevel = 1;
		FinalThreatLevel = 1;
		RemainingTime = 0;
		LevelBonuses = new int[Enum.GetValues(typeof(ScoreBonuses)).Length];
		Rival = new PlayerScore();
	}
}

/// <summary>
/// Compares enum values directly and hashes them by their integer value.
/// </summary>
class StatsEventTypesComparer : IEqualityComparer<StatsEventTypes>
{
	public static readonly StatsEventTypesComparer Instance = new StatsEventTypesComparer();
	
	public bool Equals(StatsEventTypes x, StatsEventTypes y) { return x == y; }
	public int GetHashCode(StatsEventTypes obj) { return (int)obj; }
}

/// <summary>
/// Carries one stats event and its running totals; OnStatsEvent passes only Type, Count, RefObject
/// and Position on to AddEvent.
/// </summary>
public class StatsEventArgs : EventArgs
{
	public StatsEventTypes Type;
	public int Count;
	public GameObject RefObject;
	public Vector3 Position;
	public int TotalEvents;
	public int CurrentCampaignEvents;
	public int CurrentLevelvents;
	
	public StatsEventArgs(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int totalEvents, int campaignEvents, int levelEvents) {
		Type = type;
		Count = count;
		RefObject = refObject;
		Position = position;
		TotalEvents = totalEvents;
		CurrentCampaignEvents = campaignEvents;
		CurrentLevelvents = levelEvents;
	}
}
