/*
 * Runs the end-of-mission results screen. On its first show it reads the stats, score and
 * inventory models, builds one animated line item per reward, sets the faction or failure visuals
 * and the rival header, and starts CR_Animation. That coroutine types out each line, counts its
 * score and money into the header labels, and scrolls earlier lines down. After a successful
 * mission that does not end the campaign, and with fewer than five documents held, it waits for
 * Continue and then reveals the launch data pieces collected this level. Continue presses step
 * through that wait, then skip the animation, then leave through ShowNextMenu. Flags such as
 * panelInitialized, animationFinished and leaderboardsSeen persist across re-shows, so later shows
 * skip or move on instead of rebuilding.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionCompleteNewMenuPanel : FrontendPanel
{
	/// <summary>
	/// Seconds for each line's score and money count-up. The value is also handed to every line in
	/// Init.
	/// </summary>
	public float MoneyScoreAnimDuration = 1f;
	public float LabelAutotypeDuration = 1f;
	/// <summary>
	/// Pause after a line's text and again after its counters. It is also the time the 150-unit
	/// scroll of earlier lines takes, because the scroll speed is -150 divided by this value.
	/// </summary>
	public float DelayBetweenLabels = 0.15f;
	
	public FrontendLayoutText titleLabel;
	public GameObject linesRoot;
	public GameObject linePrefab;
	/// <summary>
	/// Used instead of linePrefab when the string table language is Japanese; see AddLineItem.
	/// </summary>
	public GameObject linePrefabJap;
	public UILabel playerScoreLabel;
	public UILabel playerMoneyLabel;
	
	/// <summary>
	/// On first show, ShowFail is activated on failure, ShowSOV for East, Tutorial or Mobile
	/// levels, and ShowUS for West levels, with the other two sets deactivated. For any other level
	/// type none of the sets change.
	/// </summary>
	public GameObject[] ShowUS;
	public GameObject[] ShowSOV;
	public GameObject[] ShowFail;
	
	/// <summary>
	/// Toggled as whole sets by ShowSubscreen, so only the active subscreen's cells are visible.
	/// </summary>
	public GameObject[] RewardsShowCells;
	public GameObject[] LaunchDataShowCells;
	public GameObject LaunchDataCell;
	public GameObject NoLaunchDataCell;
	
	public FrontendLayout.LayoutColor NumbersColor;
	/// <summary>
	/// Colors set by UpdatePieces: pieces held before this level, pieces gained this level (success
	/// only), and pieces not yet held. Pieces gained this level are recolored to
	/// ColorCollectedPiece as they are revealed.
	/// </summary>
	public FrontendLayout.LayoutColor ColorCollectedPiece = FrontendLayout.LayoutColor.Base2;
	public FrontendLayout.LayoutColor ColorLevelPiece = FrontendLayout.LayoutColor.Primary3;
	public FrontendLayout.LayoutColor ColorUncollectedPiece = FrontendLayout.LayoutColor.Base4;

	public FrontendMenuItem actionButton;
	public GameObject launchDataPiecePrefab;
	public GameObject piecesRoot;
	public LaunchDataLayoutCell launchDataImageCell;
	public LaunchDataGroup tutorialGroup;
	/// <summary>
	/// Awake prepends tutorialGroup, so groups[0] is the tutorial image and groups[k] for k of 1 or
	/// more covers pieces (k-1)*5 to (k-1)*5+4.
	/// </summary>
	public LaunchDataGroup[] groups;

	public AudioSet SndLaunchDataComplete;
	public AudioSet SndLaunchDataPiece;
	public AudioSet SndSkip;

	bool lastLevelWasTutorial = false;
	/// <summary>
	/// Pieces held before this level, clamped at zero on first show. Together with
	/// piecesCollectedInLevel it marks the range of allPieces gained in this level.
	/// </summary>
	int previousPiecesCount = 0;
	int piecesCollectedInLevel = 0;
	/// <summary>
	/// One sprite per launch data piece in collection order, filled by UpdatePieces and recolored
	/// during the reveal.
	/// </summary>
	UISprite[] allPieces;
	/// <summary>
	/// Index into groups of the image currently on the launch data cell.
	/// </summary>
	int imageIndex = 0;
	/// <summary>
	/// Counts LateUpdate calls since the last show. It is reset in OnPanelShown.
	/// </summary>
	int updateCount = 0;

	//Rival View
	
	public GameObject playerGroup;
	public UILabel playerNameLabel;

	public GameObject rivalGroup;
	public UILabel rivalNameLabel;
	public UILabel rivalScoreLabel;
	
	/// <summary>
	/// Maps normalized time to the lerp factor in CR_BeatRival; the default is linear.
	/// </summary>
	public AnimationCurve RivalAnimCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );

	public UIScrollBar scrollBar;
	public UIDraggablePanel dragPanel;

	public ScoreModel scoreModel 
	{
		get { return GameStateManager.scoreModel; }
	}
	
	public StatsModel statsModel
	{
		get { return GameStateManager.statsModel; }
	}

	public PassportsModel passportsModel
	{
		get { return GameStateManager.passportsModel; }
	}

	public PlayerInventoryModel inventoryModel
	{
		get { return GameStateManager.playerInventoryModel; }
	}

	public EconomyDef economyDef
	{
		get { return EconomyDef.currentEconomy; }
	}

	/// <summary>
	/// Builds an NGUI inline color tag from NumbersColor, wrapping the encoded color in square
	/// brackets.
	/// </summary>
	private string NumberColorTag
	{
		get
		{
			Color numberColor = FrontendLayout.instance.GetColor(NumbersColor);
			return string.Format("[{0}]", NGUITools.EncodeColor(numberColor));
		}
	}

	public bool HasRival
	{
		get { return scoreModel.HasRival; }
	}

	public bool RivalBeat
	{
		// A strict comparison, so a campaign score equal to the rival's does not count as beating
		// them. With no rival, RivalScore is 0.
		get { return RivalScore < scoreModel.CurrentCampaignScore; }
	}

	public string RivalName
	{
		get { return scoreModel.Rival != null ? scoreModel.Rival.displayName : string.Empty; }
	}

	public int RivalScore
	{
		get { return scoreModel.Rival != null ? scoreModel.Rival.score : 0; }
	}

	LaunchDataGroupItem[] _groupItemsData;

	/// <summary>
	/// Runs once per component, so groups grows by exactly one entry, the tutorial group at index
	/// 0. The scroll bar and drag panel stay off until RewardsAnimationFinished.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		LaunchDataGroup[] newGroups = new LaunchDataGroup[groups.Length + 1];
		newGroups[0] = tutorialGroup;
		
		for (var i = 0; i < groups.Length; i++)
		{
			newGroups[i + 1] = groups[i];
		}

		groups = newGroups;

		scrollBar.gameObject.SetActive(false);
		dragPanel.enabled = false;
	}

	/// <summary>
	/// Set only after a full build, so the score lines and piece sprites are created once per panel
	/// instance.
	/// </summary>
	bool panelInitialized = false;
	/// <summary>
	/// Number of launch documents completed in the last level. It drives the completion banner and
	/// the PlayStation route in ShowNextMenu.
	/// </summary>
	int docCompleted = 0;
	bool docBannerShown = false;
	bool rivalBannerShown = false;
	bool leaderboardsSeen = false;
	bool shouldShowLeaderboards = false;
	bool rewardsAnimFinished = false;
	bool animationFinished = false;
	int currentScore;
	int currentMoney;
	AudioSetInstance _music;
	/// <summary>
	/// The first show builds everything and starts the animation. A later show while the animation
	/// is still running skips to its end. Once the leaderboards have been pushed, the next show
	/// leaves at once.
	/// </summary>
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		// Restarting the count means CheckForErrors in LateUpdate only runs from the second frame
		// after each show.
		updateCount = 0;
		
		if (!panelInitialized)
		{
			var prevLevel = LevelFlow.Instance.PreviousLevel;
			if (prevLevel == null)
			{
				Debug.LogError("No previous level defined in LevelFlow when entering MissionCompleteNewMenuPanel!");
				// panelInitialized stays false here, so a later show tries the whole build again.
				ShowNextMenu();
				return;
			}

			var missionSuccess = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success;
			
			lastLevelWasTutorial = prevLevel.LevelType == LevelDef.LevelTypes.Tutorial;

			//Mission Failed
			if (!missionSuccess)
			{
				foreach(GameObject go in ShowFail)
					go.SetActive(true);
				foreach (GameObject go in ShowSOV)
					go.SetActive(false);
				foreach (GameObject go in ShowUS)
					go.SetActive(false);
			}
			//Mission Success
			else
			{
				if (prevLevel.LevelType == LevelDef.LevelTypes.East || prevLevel.LevelType == LevelDef.LevelTypes.Tutorial || prevLevel.LevelType == LevelDef.LevelTypes.Mobile)
				{
					foreach (GameObject go in ShowSOV)
						go.SetActive(true);
					foreach (GameObject go in ShowUS)
						go.SetActive(false);
					foreach (GameObject go in ShowFail)
						go.SetActive(false);
				}
				else if (prevLevel.LevelType == LevelDef.LevelTypes.West)
				{
					foreach (GameObject go in ShowUS)
						go.SetActive(true);
					foreach (GameObject go in ShowSOV)
						go.SetActive(false);
					foreach (GameObject go in ShowFail)
						go.SetActive(false);
				}
				else
				{
					Debug.LogWarning("Unrecognized level type: " + prevLevel.LevelType + "\nAsk Morgan about this!");
				}
			}

			// prevLevel is non-null past the check above, so this is always IsCampaignComplete.
			var campaignComplete = prevLevel != null ? LevelFlow.Instance.IsCampaignComplete : false;
			var inventoryModel = GameStateManager.playerInventoryModel;
			// Exactly five held documents selects the bonus plans label below.
			bool bAllDocumentsPossessed = (inventoryModel.GetPossessedLaunchPlanDocumentCount() == 5);

			// Leaderboards are offered after the campaign ends, or after any failure.
			shouldShowLeaderboards = campaignComplete || LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Failure;

			AchievementManager.EndLevelScore(scoreModel.LastLevelScore);
		
			if(missionSuccess)
			{
				AchievementManager.EndLevelTimeRemaining(scoreModel.RemainingTime);
				AchievementManager.NotSpotted();
				AchievementManager.CompletedLevels(LevelFlow.Instance.LevelIndex);

				if(campaignComplete)
				{
					AchievementManager.CampaignComplete();
				}

				if(LevelFlow.Instance.PreviousLevel != null && LevelFlow.Instance.PreviousLevel.LevelType == LevelDef.LevelTypes.Tutorial)
				{
					AchievementManager.TutorialComplete();
				}
			}

			// Player Name
			playerNameLabel.text = SingletonHttpConnection<CounterSpyApiManager>.instance.displayName;

			// Rival Name and Score
			rivalGroup.SetActive( HasRival || passportsModel.HasRivalPassport() );
			if ( HasRival )
			{
				rivalNameLabel.text = RivalName;
				rivalScoreLabel.text = NumberFormatter.FormatNumber( RivalScore );
			}
			else if ( passportsModel.HasRivalPassport() )
			{
				rivalNameLabel.text = passportsModel.GetRivalName();
				rivalScoreLabel.text = NumberFormatter.FormatNumber( passportsModel.GetRivalPassportScore() );
			}
			else
			{
				Vector3 pos = playerGroup.transform.localPosition;
				pos.y = 0.0f;
				playerGroup.transform.localPosition = pos;
			}


			//Do Scoring
			if(missionSuccess)
			{
				// The money label starts below the current balance by LastLevelTotalMoney, so the
				// money on the lines below counts it back up.
				currentMoney = inventoryModel.Money - inventoryModel.LastLevelTotalMoney;
				UpdateMoneyLabel(currentMoney);

				linesToDisplay = new List<MissionCompleteNewLine>();

				// Spy Cameras
				int numCameras = statsModel.GetCurrentLevel(StatsEventTypes.CameraDestroyed);
				int numArmoredCameras = statsModel.GetCurrentLevel(StatsEventTypes.CameraArmoredDestroyed);

				// Sabotage
				int totalSabotage = statsModel.GetCurrentLevel(StatsEventTypes.LaunchDataCollected);
				if (inventoryModel.GetPossessedLaunchPlanDocumentCount() >= 5)
				{
					totalSabotage = statsModel.GetCurrentLevel(StatsEventTypes.Sabotage);
				}

				// Kills
				int numKills = statsModel.GetCurrentLevel(StatsEventTypes.EnemyKilled);
				// Tranquilized enemies are added to the kill count shown. The kill score itself
				// comes from CurrentLevelKillScore, not from this count.
				numKills += statsModel.GetCurrentLevel(StatsEventTypes.EnemyTranquilized);

				
				// Surrenders
				int numSurrender = statsModel.GetCurrentLevel(StatsEventTypes.EnemySurrendered);


				// COMPUTE SCORES
				int cameraScore = numCameras * scoreModel.GetScoreForEvent(StatsEventTypes.CameraDestroyed);
				cameraScore += numArmoredCameras * scoreModel.GetScoreForEvent(StatsEventTypes.CameraArmoredDestroyed);

				int surrenderScore = numSurrender * scoreModel.GetScoreForEvent(StatsEventTypes.EnemySurrendered);

				int sabotageScore = totalSabotage * scoreModel.GetScoreForEvent(StatsEventTypes.Sabotage);

				int killScore = scoreModel.CurrentLevelKillScore;

				int missionSuccessMoneyBonus = GameStateManager.playerInventoryModel.LastLevelPickupMoney;

				int levelCompleteBonus = missionSuccess ? economyDef.MissionSuccessMoneyBonus : 0;

				// Convert money to Score
				int moneyAsScore = campaignComplete ? ScoreModel.ConvertCampaignMoneyToScore(inventoryModel.Money) : 0;
				
				// Bonus for completing a mission
				int missionSuccessScoreBonus = economyDef.MissionSuccessScoreBonus;
				if (!campaignComplete)
					missionSuccessScoreBonus = 0;
				
				// Sums every score the lines below will count in. The score label starts that far
				// below the campaign score, so it lands on CurrentCampaignScore when the counters
				// finish. Example: a campaign score of 10,000 with 2,500 rewardable starts the
				// label at 7,500.
				int totalRewardableScore = cameraScore + surrenderScore + sabotageScore + killScore + moneyAsScore + missionSuccessScoreBonus;

				currentScore = scoreModel.CurrentCampaignScore - totalRewardableScore;
				UpdateScoreLabel(currentScore);
				
				// --------------UPDATE THE UI LABELS--------------

				// Cameras

				string key = DMUIElement.GetUpperString("STAT_SCORE_SUMMARY_CAMERAS");
				string data = string.Format("x {0}", numCameras + numArmoredCameras);
				// These lines carry a score, with int.MinValue in the money slot.
				MissionCompleteNewLine line = AddLineItem(key, data, int.MinValue, cameraScore);
				// The first line has no separator.
				line.seperatorAlpha = 0;

				// Surrendering

				key = DMUIElement.GetUpperString("STAT_SCORE_SUMMARY_SURRENDERS");
				data = string.Format("x {0}", numSurrender);
				AddLineItem(key, data, int.MinValue, surrenderScore);

				key = DMUIElement.GetUpperString("STAT_SCORE_SUMMARY_KILLS");
				data = string.Format("x {0}", numKills);
				AddLineItem(key, data, int.MinValue, killScore);

				string intelKey = bAllDocumentsPossessed ? "STAT_SCORE_SUMMARY_BONUS_PLANS" : "STAT_SCORE_SUMMARY_LAUNCH_PLANS";
				key = DMUIElement.GetUpperString(intelKey);
				data = string.Format("x {0}", totalSabotage);
				AddLineItem(key, data, int.MinValue, sabotageScore);

				AddLineItem(DMUIElement.GetUpperString("STAT_TOTAL_INTEL_FOUND"), missionSuccessMoneyBonus, int.MinValue);

				// Converts the level score into a money bonus, shown as a money line.
				int scoreBonus = ScoreModel.PerformanceBonusConvertScoreToMoney(scoreModel.LastLevelScore);
				AddLineItem( DMUIElement.GetUpperString( "STAT_SCORE_SUMMARY_SCORE_BONUS" ), scoreBonus, int.MinValue );
				AddLineItem( DMUIElement.GetUpperString( "STAT_SCORE_SUMMARY_LEVEL_COMPLETION" ), levelCompleteBonus, int.MinValue );

				if (campaignComplete)
				{
					key = DMUIElement.GetUpperString("MISSION_REWARDS_FAIL_REMAINING_MONEY");
					// Removes the whole balance from the money counter while adding its score
					// value. simAnim true runs both counters together, and the money label never
					// shows less than zero.
					AddLineItem(key, -inventoryModel.Money, moneyAsScore, true );

					key = DMUIElement.GetUpperString("STAT_SCORE_SUMMARY_OPERATION_COMPLETE");
					AddLineItem(key, int.MinValue, missionSuccessScoreBonus);
				}
			}
			// Mission Failed
			else
			{
				// On failure the money label starts at the full balance. Only the remaining money
				// line moves it.
				currentMoney = inventoryModel.Money;
				UpdateMoneyLabel(currentMoney);

				linesToDisplay = new List<MissionCompleteNewLine>();

				int totalPlans = statsModel.GetCurrentCampaign(StatsEventTypes.LaunchDataCollected);
				int totalInfo = statsModel.GetCurrentCampaign(StatsEventTypes.BlueprintCollected) + statsModel.GetCurrentCampaign(StatsEventTypes.FormulaCollected) + statsModel.GetCurrentCampaign(StatsEventTypes.DossierCollected);

				int moneyAsScore = ScoreModel.ConvertCampaignMoneyToScore(inventoryModel.Money);
				
				int moneyToProvide = moneyAsScore;
				
				// The score label starts below the campaign score by the converted money, which
				// the last line adds back.
				currentScore = scoreModel.CurrentCampaignScore - moneyToProvide;
				UpdateScoreLabel(currentScore);
				
				//SUMMARY
				System.TimeSpan time = System.TimeSpan.FromSeconds(statsModel.GetCurrentCampaign(StatsEventTypes.LevelPlayTime));
				// Plural keys are used only above one, so 0 or 1 hour and 0 or 1 minute use the
				// singular. Example: 3725 seconds gives 01 hours and 02 minutes, with the plural
				// minute key.
				string h = DMUIElement.GetUpperString((int)time.TotalHours > 1 ? "STAT_HOURS_PLURAL" : "STAT_HOURS_SINGULAR");
				string m = DMUIElement.GetUpperString(time.Minutes > 1 ? "STAT_MINUTES_PLURAL" : "STAT_MINUTES_SINGULAR");
				string formattedTime = string.Format("{0:D2} " + h + " {1:D2} " + m, (int)time.TotalHours, time.Minutes);
				string key = DMUIElement.GetUpperString("STAT_TIME_IN_FIELD") +  ": " + formattedTime;
				MissionCompleteNewLine line = AddLineItem(key, int.MinValue, int.MinValue);
				line.seperatorAlpha = 0;

				key = DMUIElement.GetUpperString("MISSION_REWARDS_FAIL_TOTAL_PLANS");
				// Shown against a fixed total of 25 pieces.
				string totalPlansString = string.Format("{0}/{1}", totalPlans, 25);
				AddLineItem(key, totalPlansString, int.MinValue, int.MinValue);

				key = DMUIElement.GetUpperString("MISSION_REWARDS_FAIL_TOTAL_COLLECTIBLES");
				string totalInfoString = "x " + totalInfo;
				AddLineItem(key, totalInfoString, int.MinValue, int.MinValue);

				key = DMUIElement.GetUpperString("MISSION_REWARDS_FAIL_REMAINING_MONEY");
				AddLineItem(key, -inventoryModel.Money, moneyAsScore, true);
			}

			int totalLaunchPieces = inventoryModel.GetPossessedLaunchPlanPieceCount();
			piecesCollectedInLevel = inventoryModel.LastLevelGetCollectedLaunchPlanPieceCount();
			// Example: 12 pieces held, 3 of them from this level, gives 9 held before.
			previousPiecesCount = totalLaunchPieces - piecesCollectedInLevel;
			if (previousPiecesCount < 0)
			{
				previousPiecesCount = 0;
				Debug.LogError(string.Format("Somehow ended up with negative previous launch data count. Total: {0} Last Level: {1}", totalLaunchPieces, piecesCollectedInLevel));
			}

			docCompleted = inventoryModel.LastLevelDocumentCompletedCount();
			// Builds 25 piece sprites laid out in groups of five, coloring those from this level.
			UpdatePieces(piecesRoot, true, previousPiecesCount, piecesCollectedInLevel, 25);
			
			if (lastLevelWasTutorial)
			{
				imageIndex = 0;
			}
			else
			{
				// Integer division happens before FloorToInt, and +1 skips the tutorial entry.
				// Example: 9 previous pieces gives 9/5 = 1, so index 2, the image for pieces 5 to
				// 9. The clamp keeps 25 previous pieces on the last group.
				imageIndex = Mathf.FloorToInt(previousPiecesCount / 5);
				imageIndex++;
				imageIndex = Mathf.Clamp(imageIndex, 0, groups.Length - 1);
			}
			
			launchDataImageCell.SetImageTexture(groups[imageIndex].image);

			// Parts already earned in the current image appear at once. Example: 9 previous pieces
			// shows 4 parts.
			int totalPartsRevealed = previousPiecesCount % 5;
			for (int i = 0; i < totalPartsRevealed; i++)
			{
				launchDataImageCell.allParts[i].ShowPartImmediate();
			}

			panelInitialized = true;

			// Started by name, and stopped by StopAllCoroutines in SkipAnimation. The music starts
			// 0.1 s later through Invoke.
			StartCoroutine("CR_Animation");
			Invoke("PlayMusic", 0.1f);
		}
		else if(!animationFinished)
		{
			SkipAnimation();
		}

		if(leaderboardsSeen)
		{
			// Normally while "pop"ing the leaderboards panel, this panel is re-shown.  It would just play the animation and show the leaderboards panel again.
			// This should cause it to re-snap back to the main menu.  Basically we don't want to keep showing the leaderboards after we've gone to a different panel.
			ShowNextMenu();
		}
	}

	/// <summary>
	/// Jumps the results to their end state: all lines are complete, the labels show the final
	/// balance and campaign score, and on the launch data subscreen all pieces are revealed. Then
	/// CR_Animation_Skipping runs the rest of the flow. StopAllCoroutines only stops coroutines on
	/// this panel; each line handles its own in its SkipAnimation.
	/// </summary>
	private void SkipAnimation()
	{
		StopAllCoroutines();

		ShowRewardsImmediate();

		currentMoney = inventoryModel.Money;
		UpdateMoneyLabel(currentMoney);

		currentScore = scoreModel.CurrentCampaignScore;
		UpdateScoreLabel(currentScore);

		if(currentSubscreen == MissionCompleteSubScreen.LaunchData)
		{
			launchDataImageCell.SkipAnimation();
			ShowLaunchDataImagesImmediate();
		}

		StartCoroutine(CR_Animation_Skipping());

		DMUIManager.instance.Play(SndSkip);
	}

	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);
		// Stops the music started by PlayMusic, so a hidden panel plays nothing.
		if(_music != null)
		{
			DMUIManager.instance.Stop(_music);
			_music = null;
		}
	}

	MissionCompleteSubScreen currentSubscreen;
	BannerPanel currentBanner;

	/// <summary>
	/// Shows one subscreen's cells and hides the other's. After the tutorial the launch data
	/// subscreen shows the no-data cell. Otherwise it stops the success music and plays the entry
	/// sound. Only the Rewards case sets the title.
	/// </summary>
	private void ShowSubscreen(MissionCompleteSubScreen screen)
	{
		bool isLaunch = (screen == MissionCompleteSubScreen.LaunchData);
		bool isRewards = (screen == MissionCompleteSubScreen.Rewards);

		foreach (var go in LaunchDataShowCells)
		{
			go.SetActive(isLaunch);
		}

		foreach (var go in RewardsShowCells)
		{
			go.SetActive(isRewards);
		}

		if (isLaunch)
		{
			if (lastLevelWasTutorial)
			{
				LaunchDataCell.SetActive(false);
				NoLaunchDataCell.SetActive(true);
			}
			else
			{
				LaunchDataCell.SetActive(true);
				NoLaunchDataCell.SetActive(false);

				DMUIManager.instance.Stop(FrontendManager.instance.audioSets.missionSuccessMusic);
				DMUIManager.instance.Play(FrontendManager.instance.audioSets.launchDataEntrySound);
			}
		}

		currentSubscreen = screen;
		switch (currentSubscreen)
		{
			case MissionCompleteSubScreen.Rewards:
				titleLabel.GetComponent<UILabel>().text = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success ?
					DMUIElement.GetUpperString("MENU_MISSION_SUCCESS") : DMUIElement.GetUpperString("MENU_GAME_OVER");
				break;
		}
	}

	private void UpdateScoreLabel(int score)
	{
		// Display only: negative running totals show as 0, while currentScore keeps the real
		// value.
		playerScoreLabel.text = NumberFormatter.FormatNumber(Mathf.Max(0, score));
	}

	public void AddToScoreLabel(int amount, float duration)
	{
		StartCoroutine(CR_ScoreAdd(amount, duration));
	}

	/// <summary>
	/// Counts currentScore up from its value at start by amount, rounding each frame up with
	/// CeilToInt, and the last frame writes the exact total. Example: amount 100 over 1 s shows 50
	/// at t = 0.5. With a duration of zero or less the loop never runs and nothing changes.
	/// </summary>
	private IEnumerator CR_ScoreAdd(int amount, float duration)
	{
		float t = 0;
		int baseScore = currentScore;

		while (t < duration)
		{
			currentScore = baseScore + Mathf.CeilToInt(Mathf.Lerp(0, amount, t / duration));
			
			t += Time.deltaTime;
			if (t >= duration)
			{
				currentScore = baseScore + amount;
			}
			
			UpdateScoreLabel(currentScore);
			
			yield return new WaitForEndOfFrame();
		}
	}

	private void UpdateMoneyLabel(int money)
	{
		playerMoneyLabel.text = NumberFormatter.FormatSoftCurrency(Mathf.Max(0, money));
	}

	public void AddToMoneyLabel(int amount, float duration)
	{
		StartCoroutine(CR_MoneyAdd(amount, duration));
	}

	/// <summary>
	/// Same count-up as CR_ScoreAdd, applied to currentMoney and the money label. A negative amount
	/// counts down, and ceiling rounds toward zero.
	/// </summary>
	private IEnumerator CR_MoneyAdd(int amount, float duration)
	{
		float t = 0;
		int baseMoney = currentMoney;
		
		while (t < duration)
		{
			currentMoney = baseMoney + Mathf.CeilToInt(Mathf.Lerp(0, amount, t / duration));
			
			t += Time.deltaTime;
			if (t >= duration)
			{
				currentMoney = baseMoney + amount;
			}
			
			UpdateMoneyLabel(currentMoney);
			
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Picks one of four tracks from mission success and campaign completion, and keeps the
	/// instance so OnPanelHidden can stop it.
	/// </summary>
	void PlayMusic()
	{
		var prevLevel = LevelFlow.Instance.PreviousLevel;
		var missionSuccess = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success;
		var campaignComplete = prevLevel != null ? LevelFlow.Instance.IsCampaignComplete : false;

		if(missionSuccess)
		{
			if (campaignComplete)
			{
				_music = DMUIManager.instance.Play(FrontendManager.instance.audioSets.campaignSuccessMusic);
			}
			else
			{
				_music = DMUIManager.instance.Play(FrontendManager.instance.audioSets.missionSuccessMusic);
			}
		}
		else
		{
			if (campaignComplete)
			{
				_music = DMUIManager.instance.Play(FrontendManager.instance.audioSets.campaignFailMusic);
			}
			else
			{
				_music = DMUIManager.instance.Play(FrontendManager.instance.audioSets.missionFailMusic);
			}
		}
	}

	List<MissionCompleteNewLine> linesToDisplay;
	List<MissionCompleteNewLine> doneLinesList;
	bool WaitForContinuePressed = false;

	/// <summary>
	/// For each line: show it, type the header and extra info, pause, then run the score and money
	/// counters, together if simultaneousAnim and otherwise score then money. Then every finished
	/// line scrolls down by 150 units, except after the last line.
	/// </summary>
	private IEnumerator CR_Animation()
	{
		ShowSubscreen(MissionCompleteSubScreen.Rewards);

		doneLinesList = new List<MissionCompleteNewLine>();

		foreach (var newLine in linesToDisplay)
		{
			newLine.gameObject.SetActive(true);

			yield return newLine.StartCoroutine(newLine.CR_HeaderAutotype(LabelAutotypeDuration));
			yield return newLine.StartCoroutine(newLine.CR_ExtraInfoAutotype(LabelAutotypeDuration));
			yield return new WaitForSeconds(DelayBetweenLabels);

			if (newLine.simultaneousAnim)
			{
				newLine.StartCoroutine(newLine.CR_Money(MoneyScoreAnimDuration));
			}

			yield return newLine.StartCoroutine(newLine.CR_Score(MoneyScoreAnimDuration));
			if (!newLine.simultaneousAnim)
			{
				yield return newLine.StartCoroutine(newLine.CR_Money(MoneyScoreAnimDuration));
			}

			yield return new WaitForSeconds(DelayBetweenLabels);

			doneLinesList.Add(newLine);
			if(doneLinesList.Count < linesToDisplay.Count)
			{
				// Moves finished lines by step times deltaTime each frame until the total reaches
				// -150. On the frame that overshoots, the excess is removed. Example: going from
				// -140 to -155 gives a remainder of -5, so that frame moves -10 and the total is
				// exactly -150.
				float totalTranslation = -150.0f;
				float step = totalTranslation / DelayBetweenLabels;
				float sum = 0;
				while(sum >= totalTranslation)
				{
					float modVal = step * Time.deltaTime;			
					sum += modVal;
					if(sum < totalTranslation)
					{
						modVal -= sum % totalTranslation;
					}

					foreach(var prevLine in doneLinesList)
					{
						prevLine.transform.localPosition += new Vector3(0, modVal, 0);
					}

					yield return null;
				}
			}
		}

		yield return new WaitForSeconds(DelayBetweenLabels);

		RewardsAnimationFinished();

		// The launch data reveal happens only on success, when the campaign did not end, and with
		// fewer than five documents held.
		bool bShowLaunchData = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success && LevelFlow.Instance.IsCampaignComplete == false;
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		int totalDocs = 5;
		int possessedDocs = inventory.GetPossessedLaunchPlanDocumentCount();
		bShowLaunchData &= (possessedDocs < totalDocs);
		if (bShowLaunchData)
		{
			yield return StartCoroutine(CR_WaitForInput());

			ShowSubscreen(MissionCompleteSubScreen.LaunchData);

			yield return StartCoroutine(CR_LaunchDataImages());
		}

		// From here Continue leaves the panel. After a failure a help event is shown.
		animationFinished = true;
		bool success = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success;
		if (!success)
		{
			HelpEventsModel.Show(HelpEvents.GameoverUnlockInfo);
		}
	}

	/// <summary>
	/// Finishes the flow after a skip. On the Rewards subscreen it can still wait for Continue and
	/// play the launch data reveal; if the reveal was already showing, it ends at once.
	/// </summary>
	IEnumerator CR_Animation_Skipping()
	{
		RewardsAnimationFinished();
		if(currentSubscreen == MissionCompleteSubScreen.Rewards)
		{
			//is success?		
			bool bShowLaunchData = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success && LevelFlow.Instance.IsCampaignComplete == false;
			
			PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
			int totalDocs = 5;
			int possessedDocs = inventory.GetPossessedLaunchPlanDocumentCount();
			bShowLaunchData &= (possessedDocs < totalDocs);
			if (bShowLaunchData)
			{
				yield return StartCoroutine(CR_WaitForInput());
				
				ShowSubscreen(MissionCompleteSubScreen.LaunchData);
				
				yield return StartCoroutine(CR_LaunchDataImages());
			}
		}

		animationFinished = true;
		bool success = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success;
		if (!success)
		{
			HelpEventsModel.Show(HelpEvents.GameoverUnlockInfo);
		}
	}

	private void RewardsAnimationFinished()
	{
		// Called from both the normal and the skipping path. rivalBannerShown keeps the rival
		// banner to one showing, and it never appears after the tutorial.
		rewardsAnimFinished = true;
		scrollBar.gameObject.SetActive(true);
		dragPanel.enabled = true;

		if ( !rivalBannerShown && !lastLevelWasTutorial && passportsModel.HasRivalPassport() )
		{
			rivalBannerShown = true;
			string msg = DMUIElement.GetUpperString( "RIVAL_NOTIFICATION_BEAT_RIVAL_MISSION_REWARD" );
			msg = msg + "\n" + passportsModel.GetRivalName();
			currentBanner = BannerPanel.ShowBanner( "Frontend/RivalBeatBannerPanel", msg, OnBannerComplete_Rival );
		}
	}

	MissionCompleteNewLine AddLineItem(string header, int money, int score, bool simAnim = false)
	{
		return AddLineItem(header, null, money, score, simAnim);
	}

	/// <summary>
	/// Creates a line under linesRoot at the origin with z -5, and adds it to linesToDisplay, which
	/// must already exist. Its final position comes from the scroll steps or from
	/// ShowRewardsImmediate.
	/// </summary>
	MissionCompleteNewLine AddLineItem(string header, string extraInfo, int money, int score, bool simAnim = false)
	{
		var prefab = StringTable.Instance.Language == SystemLanguage.Japanese ? linePrefabJap : linePrefab;
		
		GameObject lineObj = NGUITools.AddChild(linesRoot, prefab);
		lineObj.transform.localPosition = new Vector3(0, 0, -5);
		lineObj.transform.localScale = Vector3.one;
		
		MissionCompleteNewLine line = lineObj.GetComponent<MissionCompleteNewLine>();
		line.Init(header, extraInfo, money, score, MoneyScoreAnimDuration, simAnim, this);

		linesToDisplay.Add(line);
		return line;
	}

	/// <summary>
	/// Spins each frame until OnContinuePressed clears the flag.
	/// </summary>
	private IEnumerator CR_WaitForInput()
	{
		WaitForContinuePressed = true;
		while (WaitForContinuePressed)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Places line i at y = (count - (i + 1)) * -150, the same spot the scroll steps would reach.
	/// Example: three lines end at -300, -150 and 0. The positions do not depend on the outer
	/// loop's line.
	/// </summary>
	private void ShowRewardsImmediate()
	{
		foreach (var line in linesToDisplay)
		{
			line.SkipAnimation();

			float totalTranslation = -150.0f;
			for (int prevIndex = 0; prevIndex < linesToDisplay.Count; prevIndex++)
			{
				var prevLine = linesToDisplay[prevIndex];
				prevLine.transform.localPosition = new Vector3(prevLine.transform.localPosition.x, (linesToDisplay.Count - (prevIndex + 1)) * totalTranslation, prevLine.transform.localPosition.z);
			}
		}
	}
	
	void LateUpdate()
	{
		updateCount++;
		// From the second frame after a show, this calls CheckForErrors every frame.
		if (updateCount >= 2)
		{
			// After losing the game we can return here in corrupted state, so let's cleanup and return to main menu
			FrontendManager.instance.CheckForErrors();
		}
	}

	/// <summary>
	/// After an optional delay, slides the player block to y 0 and the rival block to x 2000 while
	/// fading the rival panel to transparent, shaped by RivalAnimCurve. The end values are written
	/// after the loop in case the last frame stopped short.
	/// </summary>
	IEnumerator CR_BeatRival(float delay, float duration)
	{
		if ( delay > 0.0f )
			yield return new WaitForSeconds( delay );

		Vector3 pGroupBasePos = playerGroup.transform.localPosition;
		Vector3 pGroupTargetPos = pGroupBasePos;
		pGroupTargetPos.y = 0.0f;

		Vector3 rGroupBasePos = rivalGroup.transform.localPosition;
		Vector3 rGroupTargetPos = rGroupBasePos;
		rGroupTargetPos.x = 2000.0f;

		UIPanel panel = rivalGroup.GetComponent<UIPanel>();
		float aFrom = panel.alpha;
		float aTo = 0.0f;

		float t = 0.0f;
		while ( t < duration )
		{
			float tt = RivalAnimCurve.Evaluate( t / duration );

			playerGroup.transform.localPosition = Vector3.Lerp( pGroupBasePos, pGroupTargetPos, tt );
			rivalGroup.transform.localPosition = Vector3.Lerp( rGroupBasePos, rGroupTargetPos, tt );
			panel.alpha = Mathf.Lerp( aFrom, aTo, tt );

			t += Time.deltaTime;
			yield return null;
		}

		playerGroup.transform.localPosition = pGroupTargetPos;
		rivalGroup.transform.localPosition = rGroupTargetPos;
		panel.alpha = aTo;
	}

	/// <summary>
	/// The instant version of CR_LaunchDataImages, used when skipping on the launch data subscreen.
	/// It derives the image from the total piece count rather than from imageIndex's running value.
	/// </summary>
	void ShowLaunchDataImagesImmediate()
	{
		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		int totalPieces = inventory.GetPossessedLaunchPlanPieceCount();
		imageIndex = Mathf.FloorToInt(totalPieces / 5);
		imageIndex++;

		if (lastLevelWasTutorial)
		{
			imageIndex = 0;
		}

		// With under 25 pieces and none from this level, only the red no-plans banner shows.
		if (totalPieces < 25 && piecesCollectedInLevel == 0)
		{
			string bannerText = DMUIElement.GetUpperString("LAUNCH_DATA_DOCUMENT_NONE");
			currentBanner = BannerPanel.ShowBanner("Frontend/LaunchDataRedBannerPanel", bannerText, OnBannerComplete_NoLaunchPlan);
		}
		else
		{
			if (!lastLevelWasTutorial)
			{
				for (int i = previousPiecesCount; i < previousPiecesCount + piecesCollectedInLevel; i++)
				{
					UISprite collectedPiece = allPieces[i];
					collectedPiece.color = FrontendLayout.instance.GetColor(ColorCollectedPiece);
				}
			}

			// A remainder of zero means the last image is complete, so the index goes back to it
			// and all five parts show. Example: 10 pieces gives index 3, then 2, fully shown; 12
			// pieces gives index 3 with 2 parts.
			int partsToPopulate = totalPieces % 5;
			if (partsToPopulate == 0)
			{
				imageIndex--;
				for (int partIndex = 0; partIndex < 5; partIndex++)
				{
					launchDataImageCell.allParts[partIndex].ShowPartImmediate();
				}
			}
			else
			{
				for (int partIndex = 0; partIndex < partsToPopulate; partIndex++)
				{
					launchDataImageCell.allParts[partIndex].ShowPartImmediate();
				}
			}

			imageIndex = Mathf.Clamp(imageIndex, 0, groups.Length - 1);

			launchDataImageCell.SetImageTexture(groups[imageIndex].image);
			launchDataImageCell.SetLabelText(groups[imageIndex].labelKey);

			// With a partial image showing, the completed document is the previous group. Example:
			// 12 pieces with a document finished this level gives the banner for groups[2].
			if (docCompleted > 0 && !docBannerShown)
			{
				if (partsToPopulate > 0)
				{
					imageIndex--;
				}

				var textKey = groups[imageIndex].labelKey + "_COMPLETE";
				string bannerText = DMUIElement.GetUpperString(textKey);
				currentBanner = BannerPanel.ShowBanner("Frontend/LaunchDataCompleteBannerPanel", bannerText, OnBannerComplete);
				docBannerShown = true;
			}
		}
	}

	/// <summary>
	/// For each piece from this level, reveals the first unrevealed part of the current image,
	/// recolors the matching sprite at (imageIndex - 1) * 5 + partIndex, and waits 0.6 s. Filling
	/// the fifth part runs CR_GroupComplete, which moves to the next group only if pieces remain.
	/// Example: 9 previous and 3 new fills part 4, switches to groups[3], then fills parts 0 and 1.
	/// </summary>
	IEnumerator CR_LaunchDataImages()
	{
		launchDataImageCell.SetLabelText(groups[imageIndex].labelKey);

		PlayerInventoryModel inventory = GameStateManager.playerInventoryModel;
		int totalPieces = inventory.GetPossessedLaunchPlanPieceCount();
		if (totalPieces < 25 && piecesCollectedInLevel == 0)
		{
			yield return new WaitForSeconds(0.5f);
			string bannerText = DMUIElement.GetUpperString("LAUNCH_DATA_DOCUMENT_NONE");
			currentBanner = BannerPanel.ShowBanner("Frontend/LaunchDataRedBannerPanel", bannerText, OnBannerComplete_NoLaunchPlan);
		}
		else
		{
			yield return new WaitForSeconds(1f);

			for (int pieceIndex = 0; pieceIndex < piecesCollectedInLevel; pieceIndex++)
			{
				int partIndex = 0;
				LaunchDataImagePart nextPart = launchDataImageCell.allParts[partIndex];
				// After the tutorial there are no piece sprites to recolor, so only image parts
				// are revealed.
				UISprite pieceSprite = lastLevelWasTutorial ? null : allPieces[(imageIndex - 1) * 5 + partIndex];

				while (nextPart.revealed)
				{
					partIndex++;
					nextPart = launchDataImageCell.allParts[partIndex];

					if(!lastLevelWasTutorial)
					{
						pieceSprite = allPieces[(imageIndex - 1) * 5 + partIndex];
					}					
				}
				
				nextPart.ShowPartAnimation(0.5f);
				if(!lastLevelWasTutorial)
				{
					pieceSprite.color = FrontendLayout.instance.GetColor(ColorCollectedPiece);
				}
				DMUIManager.instance.Play(SndLaunchDataPiece);
				yield return new WaitForSeconds(0.6f);

				if (partIndex == launchDataImageCell.allParts.Length - 1)
				{
					bool switchToNextGroup = pieceIndex < piecesCollectedInLevel - 1;
					yield return StartCoroutine(CR_GroupComplete(switchToNextGroup));
					partIndex = 0;
				}
			}

			yield return new WaitForSeconds(DelayBetweenLabels);
		}
	}

	/// <summary>
	/// Plays the completion sound and banner, waits for the banner's duration plus one second,
	/// then, if asked, moves to the next group and plays the change animation while the index stays
	/// in range.
	/// </summary>
	IEnumerator CR_GroupComplete(bool goToNextGroup)
	{
		DMUIManager.instance.Play(SndLaunchDataComplete);
		
		var textKey = groups[imageIndex].labelKey + "_COMPLETE";
		string bannerText = DMUIElement.GetUpperString(textKey);
		currentBanner = BannerPanel.ShowBanner("Frontend/LaunchDataCompleteBannerPanel", bannerText, OnBannerComplete);
		docBannerShown = true;
		
		//wait for banner to time out
		yield return new WaitForSeconds(currentBanner.duration);
		yield return new WaitForSeconds(1f);

		if (goToNextGroup)
		{
			imageIndex++;
			if (imageIndex < groups.Length)
			{
				var nextGroup = groups[imageIndex];
				yield return launchDataImageCell.StartCoroutine(launchDataImageCell.CR_ChangeGroupAnimation(1f, nextGroup.image, nextGroup.labelKey));
			}
		}
	}

	/// <summary>
	/// Rebuilds totalCount sprites under the root's "Pieces" child. It returns early, leaving
	/// allPieces as it was, if that child is missing or inactive. Pieces in [availableCount,
	/// availableCount + lastLevelCount) get the level color only on success. Example: width 20
	/// spaces each piece 25 apart and each group 30 more, so piece 5 sits at x 155.
	/// </summary>
	private void UpdatePieces(GameObject root, bool separateIntoGroups, int availableCount, int lastLevelCount, int totalCount)
	{
		bool missionSuccess = LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success;

		GameObject piecesRoot = DMGameObject.FindChildByName(root, "Pieces");
		if (piecesRoot == null || !piecesRoot.activeInHierarchy)
		{
			return;
		}

		DMGameObject.RemoveAllChildren(piecesRoot);

		allPieces = new UISprite[totalCount];

		for (int i = 0; i < totalCount; i++)
		{
			GameObject newPiece = DMGameObject.Instantiate(piecesRoot, launchDataPiecePrefab, true);
			UISprite pieceSprite = newPiece.GetComponentInChildren<UISprite>();
			pieceSprite.depth = 2;
			allPieces[i] = pieceSprite;

			if (missionSuccess && i < availableCount + lastLevelCount && i >= availableCount)
			{
				pieceSprite.color = FrontendLayout.instance.GetColor(ColorLevelPiece);
			}
			else if (i < availableCount)
			{
				pieceSprite.color = FrontendLayout.instance.GetColor(ColorCollectedPiece);
			}
			else
			{
				pieceSprite.color = FrontendLayout.instance.GetColor(ColorUncollectedPiece);
			}

			int groupId = Mathf.FloorToInt(i / 5);

			float pieceWidth = pieceSprite != null ? pieceSprite.transform.localScale.x : 20f;
			pieceWidth += 5f;
			float seperationWidth = 30f;
			if (separateIntoGroups)
			{
				newPiece.transform.localPosition = new Vector3(i * pieceWidth + (groupId * seperationWidth), 0f, 0f);
			}
			else
			{
				newPiece.transform.localPosition = new Vector3(i * pieceWidth, 0f, 0f);
			}
		}
	}

	void OnScoreReported(HttpResponse response)
	{
		if (!response.success)
		{
			Debug.LogError("Failed to report score to server!  " + response.error);
		}
	}
	
	/// <summary>
	/// Waits 0.5 s before the rival slide when the help event is shown, then clears the banner.
	/// </summary>
	private void OnBannerComplete_Rival()
	{
		if ( HelpEventsModel.Show( HelpEvents.RivalsCorpseInNextLevel ) )
		{
			StartCoroutine( CR_BeatRival( 0.5f, 0.5f ) );
		}
		else
		{
			StartCoroutine( CR_BeatRival( 0.0f, 0.5f ) );
		}
		OnBannerComplete();
	}

	private void OnBannerComplete_NoLaunchPlan()
	{
		HelpEventsModel.Show(HelpEvents.NoLaunchPlansCollected);
		OnBannerComplete();
	}

	private void OnBannerComplete()
	{
		currentBanner = null;
	}

	/// <summary>
	/// Ignored while a banner is up. Otherwise it releases the input wait, skips a running
	/// animation, or leaves once the animation has finished, in that order.
	/// </summary>
	void OnContinuePressed(GameObject button)
	{
		if(currentBanner != null)
			return;

		// continue with the next part of the animation
		if (WaitForContinuePressed)
		{
			WaitForContinuePressed = false;
			DMUIManager.instance.Play(SndSkip);
		}
		// If the second animation is already playing, the only thing we can do is skip the rest of it
		else if(!animationFinished)
		{
			SkipAnimation();
		}
		// If the animation is done, we are fine with going to the next menu
		else
		{
			ShowNextMenu();
		}
	}

	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		if(rewardsAnimFinished)
		{
			// Scrolling by 0.1 per press is enabled after the rewards finish, and only with more
			// than six lines. The key still goes to the base panel.
			if(linesToDisplay.Count > 6)
			{
				if(key == InputVirtualButtons.MenuUp)
				{
					if(state == InputButtonStates.Down)
					{
						scrollBar.scrollValue -= 0.1f;
					}
				}
				if(key == InputVirtualButtons.MenuDown)
				{
					if(state == InputButtonStates.Down)
					{
						scrollBar.scrollValue += 0.1f;
					}			
				}	
			}
		}



		return base.OnVirtualKey(key, state);
	}

	/// <summary>
	/// Pushes the leaderboards once, when they are wanted, the player is online and the service is
	/// available. Otherwise it pops this panel and routes: after the tutorial, main menu then
	/// mission briefing; after a completed document on PlayStation, briefing; after any other
	/// success or a failure, main menu.
	/// </summary>
	void ShowNextMenu()
	{
		if(!leaderboardsSeen && shouldShowLeaderboards && SingletonHttpConnection<CounterSpyApiManager>.instance.online && 
			SingletonHttpConnection<CounterSpyApiManager>.instance.IsServiceAvailable("leaderboards"))
		{
			PushFrontendPanel("Frontend/LeaderboardsMenuPanel", FrontendPanelTransition.Right);
			leaderboardsSeen = true;
		}
		else
		{
			if (LevelFlow.Instance.CurrentLevelCompleteType == LevelCompleteType.Success)
			{
				bool bShowTutorial = false;
				LevelDef prevLevel = LevelFlow.Instance.PreviousLevel;
				if (prevLevel != null)
				{
					bShowTutorial = prevLevel.LevelType == LevelDef.LevelTypes.Tutorial;
				}

				FrontendPanel.PopFrontendPanel();

				if (bShowTutorial)
				{
					FrontendPanel.ShowFrontendPanel("Frontend/MainMenuPanel", FrontendPanelTransition.Right);
					FrontendPanel.PushFrontendPanel("Frontend/MissionBriefingMenuPanel", FrontendPanelTransition.Right);
				}
				else if (docCompleted > 0 && Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Playstation)
				{
					FrontendPanel.PushFrontendPanel("Frontend/MissionBriefingMenuPanel", FrontendPanelTransition.Right);
				}
				else
				{
					FrontendManager.instance.ShowMainMenu();
				}
			}
			else
			{
				FrontendPanel.PopFrontendPanel();
				//SET IT BACK TO THE NORMAL MAIN MENU
				FrontendManager.instance.ShowMainMenu();
			}
		}
	}

	public static void ShowLeaderboards()
	{
		PushFrontendPanel("Frontend/LeaderboardsMenuPanel", FrontendPanelTransition.Right);
	}

	private void DebugPanelShow()
	{
		LevelFlow.Instance.DebugCompleteNextLevel(Random.value < 0.5f);
	}

	#region Inner struct
	
	private struct LaunchDataGroupItem
	{
		public UISprite background;
		public UILabel label;
		public UISprite[] pieces;
		public int piecesCollected;
	}

	#endregion



	#region Inner Classes

	[System.Serializable]
	public class LaunchDataGroup
	{
		public Texture2D image;
		public string labelKey;
	}

	/// <summary>
	/// The two subscreens switched by ShowSubscreen.
	/// </summary>
	private enum MissionCompleteSubScreen
	{
		Rewards,
		LaunchData,
	}
	#endregion
}
