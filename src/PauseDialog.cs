/*
 * Runs the pause panel. On showing, it pauses audio and drama time. When shown, it refreshes the
 * title, score, money, equipped skills and launch plan pieces. It also handles resume and abort.
 * Awake builds the piece sprites once, and each later show only recolours them. Hiding the panel
 * backwards undoes the pause, but moving forward to another panel keeps it.
 */
using System.Collections.Generic;
using UnityEngine;


public class PauseDialog : DMUIPanel 
{
	public GameObject launchDataPrefab;

	// Basic Score display
	public GameObject scoreCellRival;
	public UILabel playerScore;
	public UILabel playerName;
	public UILabel rivalScore;
	public UILabel rivalName;

	// Player money
	public UILabel moneyLabel;
	
	// Alternate Basic score display
	public GameObject scoreCellNoRival;
	public UILabel playerScoreNR;
	public UILabel playerNameNR;

	public GameObject TitleDefault;					// Title for purist english version
	public GameObject TitleMobileJapan;				// Title for mobile version in Japanese

	
	private GameObject launchDataRoot;
	/// <summary>
	/// Stays null if no "Pieces" child was found, and UpdatePieces then does nothing.
	/// </summary>
	private List<UISprite> _pieces;

	private PlayerSkillsModel skillsModel { get { return GameStateManager.playerSkillsModel; } }
	private StatsModel statsModel { get { return GameStateManager.statsModel; } }
	private ScoreModel scoreModel { get { return GameStateManager.scoreModel; } }
	private PlayerInventoryModel inventoryModel { get { return GameStateManager.playerInventoryModel; } }

	/// <summary>
	/// Sets both how many piece sprites Awake creates and the range that UpdatePieces colours.
	/// </summary>
	private int totalLaunchPlanPieces { get { return 25; } }	// Yes, no magic numbers but this is the total amount of these in the game.

	protected override void Awake()
	{
		base.Awake();

		launchDataRoot = GetChild("Launch Data");
		InitPieces(launchDataRoot, totalLaunchPlanPieces);
	}

	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);
		
		// Any controller rumble is stopped while the game sits paused.
		RumbleManager.StopRumble();

		// The other updates do not depend on the title, so their order among themselves is free.
		InitTitle();		// First, decide which title to show
		UpdateScore();
		UpdateMoney();
		UpdateSkills();
		
		PlayerInventoryModel pim = GameStateManager.playerInventoryModel;
		int launchPlanPieces = pim.GetPossessedLaunchPlanPieceCount();

		UpdatePieces(launchDataRoot, launchPlanPieces, totalLaunchPlanPieces);
	}

	void OnResume()
	{
		SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();
	}

	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);

		// A forward hide means another panel is opening on top, so the pause and the audio pause
		// are kept.
		if(forward)
		{
			// Returning somewhere else so don't unlock audio or pause DT
		}
		else
		{
			SingletonMonoBehaviour<DramaTime>.instance.Unpause();
			PauseAudio(false);
		}
	}

	public override void ElementShowing()
	{
		base.ElementShowing();

		// Audio and drama time are paused as the panel starts showing, before OnPanelShown runs.
		PauseAudio(true);
		
		SingletonMonoBehaviour<DramaTime>.instance.Pause();

	}

	void PauseAudio(bool pause)
	{
		// The audio manager may not exist, in which case audio pausing is skipped.
		AudioSetManager asm = AudioSetManager.Instance;
		if(asm != null)
		{
			if(pause)
				asm.PauseAll(AudioSetInstance.PauseCauses.PauseMenu);
			else
				asm.UnPauseAll(AudioSetInstance.PauseCauses.PauseMenu);
		}

	}

	void UpdateSkills()
	{
		// Each equip slot anchor under this panel refreshes its own equipment display.
		EquipSlotAnchor[] equipSlotAnchors = GetComponentsInChildren<EquipSlotAnchor>();
		foreach (EquipSlotAnchor equipSlotAnchor in equipSlotAnchors)
			equipSlotAnchor.UpdateEquipment();
	}

	// Since in 2014, it was decided that this panel would display a slightly
	// different title for the mobile JP platform version than the
	// the purist english one.
	void InitTitle()
	{
		// Only the mobile platform combined with Japanese as the string table language selects the
		// alternate title.
		bool mobileJapanTitleSwap = false;		// False means use Default title.

		Configuration config = Configuration.Instance;
		if(config.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
		{
			StringTable tableInstance = StringTable.Instance;
			if(tableInstance.Language == SystemLanguage.Japanese)
			{
				mobileJapanTitleSwap = true;
			}
		}

		if(TitleDefault != null)
			TitleDefault.SetActive(!mobileJapanTitleSwap);
		if(TitleMobileJapan != null)
			TitleMobileJapan.SetActive(mobileJapanTitleSwap);
	}

	void InitPieces(GameObject root, int totalCount)
	{
		GameObject srcPiece = DMGameObject.FindChildByName(root, "Pieces");

		if (srcPiece == null)
			return;

		_pieces = new List<UISprite>();
		for (int i = 0; i < totalCount; ++i)
		{
			GameObject newPiece = DMGameObject.Instantiate(srcPiece, launchDataPrefab, true);
			// Pieces go five to a group along one line. With row = floor(i / 5), x = 20 * i + 20 *
			// row, so i = 4 sits at 80 and i = 5 at 120, which leaves a wider gap between groups
			// while y stays 0.
			int row = Mathf.FloorToInt((float)i / 5f);
			newPiece.transform.localPosition = new Vector3(20 * i + row * 20, 0f, 0f);
			UISprite sprite = newPiece.GetComponentInChildren<UISprite>();
			// Sets every piece sprite to the same drawing depth.
			sprite.depth = 2;

			_pieces.Add(sprite);
		}
	}

	void UpdatePieces(GameObject root, int availableCount, int totalCount)
	{
		if (_pieces != null)
		{
			for (int i = 0; i < _pieces.Count; ++i)
			{
				UISprite piece = _pieces[i];
				if (piece != null)
				{
					// Pieces are lit in index order. With 7 pieces owned, indices 0 to 6 get the
					// highlight colour and 7 to 24 get the dimmer one.
					FrontendLayout.LayoutColor layoutColor = (i < availableCount) ? FrontendLayout.LayoutColor.HighlightBase : FrontendLayout.LayoutColor.DimmerHighlight; 
					piece.color = FrontendLayout.instance.GetColor(layoutColor);
				}
			}
		}
	}

	void UpdateScore()
	{
		// If there is a rival, show one format - if not another, basic format

		if (scoreModel.HasRival)
		{
			scoreCellRival.SetActive(true);
			scoreCellNoRival.SetActive(false);

			// The shown score adds the level in progress to the campaign total.
			playerScore.text = NumberFormatter.FormatNumber(scoreModel.CurrentCampaignScore + scoreModel.CurrentLevelScore);
	
			string playerDisplayName = SingletonHttpConnection<CounterSpyApiManager>.instance.displayName;
			// A null name becomes empty, so the label is always overwritten.
			if (string.IsNullOrEmpty(playerDisplayName))
				playerDisplayName = string.Empty;
			playerName.text = playerDisplayName;

			rivalScore.text = NumberFormatter.FormatNumber(scoreModel.Rival.score);
			rivalName.text = scoreModel.Rival.displayName;
		}
		else	// No rival
		{
			scoreCellRival.SetActive(false);
			scoreCellNoRival.SetActive(true);
			
			playerScoreNR.text = NumberFormatter.FormatNumber(scoreModel.CurrentCampaignScore + scoreModel.CurrentLevelScore);

			string playerDisplayName = SingletonHttpConnection<CounterSpyApiManager>.instance.displayName;
			// Without a rival, a null name leaves whatever text the label already had.
			if (playerDisplayName != null)
				playerNameNR.text = playerDisplayName;
		}
	}

	void UpdateMoney()
	{
		moneyLabel.text = NumberFormatter.FormatSoftCurrency(inventoryModel.Money);
	}

	void OnAbortPressed()
	{
		// The popup is cast with as, so the calls below rely on the prefab holding a
		// ConfirmDialog.
		ConfirmDialog confirm = SingletonMonoBehaviour<DMUIManager>.instance.ShowPopup("Frontend/ConfirmDialog2Choice") as ConfirmDialog;
		confirm.Show(GetUpperString("BUTTON_ABORT"), GetUpperString("ABORT_MISSION_MESSAGE"), OnAbortConfirmed, null);
		confirm.HACK_MarkAsLevelQuitDialog();
	}

	void OnAbortConfirmed(ConfirmDialog dialog, GameObject button)
	{
		// Cancel is disabled on the dialog before the level quit starts.
		dialog.HACK_DisableCancel();
		LevelFlow.Instance.QuitLevel();
	}
}
