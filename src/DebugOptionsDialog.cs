/*
 * Builds a debug menu as a draggable grid of labelled buttons, each tied by name to a handler on
 * this same component. UpdateGrid fills _debugOptions in display order, UpdateGridCell labels cell
 * N from entry N, and GridCellPressed dispatches the stored method name through Unity's
 * SendMessage. The handlers cheat campaign progress, unlock content, alter the save state and call
 * backend endpoints, and most then report through a frontend dialog. While the panel is visible
 * the help-dialog feature is forced on, and its earlier setting is put back when the panel is
 * hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DebugOptionsDialog : DraggableGridMenuPanel {

	/// <summary>
	/// Pairs a button label with the exact name of a parameterless handler in this class; a name
	/// that matches no method reaches no handler when pressed.
	/// </summary>
	public class DebugOption {
		public string method;
		public string title;

		public DebugOption(string method, string title) {
			this.method = method;
			this.title = title;
		}
	}

	/// <summary>
	/// Rebuilt on every UpdateGrid; an entry's index is the cell.order used both to label and to
	/// dispatch that cell.
	/// </summary>
	List<DebugOption> _debugOptions = new List<DebugOption>();

	/// <summary>
	/// Holds the help-dialog flag as it was when the panel was shown, so hiding restores the
	/// player's own setting.
	/// </summary>
	bool _disableHelpDialogs;

	public DebugOptionsDialog() : base() {}

	override public void OnPanelShown(bool reset) {
		base.OnPanelShown(reset);

		// Don't save the last state of this menu when it is hidden.
		shouldSaveOnPanelHidden = false;

		// Capture happens before the overwrite on the next line; OnPanelHidden relies on this
		// having run first.
		_disableHelpDialogs = Configuration.IsEnabled(Configuration.Features.DisableHelpDialogs);
		Configuration.SetEnabled(Configuration.Features.DisableHelpDialogs, true);
	}

	override public void OnPanelHidden(bool forward) {
		base.OnPanelHidden(forward);
		Configuration.SetEnabled(Configuration.Features.DisableHelpDialogs, _disableHelpDialogs);
	}

	void OnCancelPressed(GameObject button) {
		DMUIManager.instance.HidePopup();
	}

	void OnRestartGame() {
		FrontendManager.instance.ShowDialog("RESET GAME", "Do you want to restart the game?  This resets the agency as well as the current spy.", OnConfirmRestartGame, null);
	}

	void OnConfirmRestartGame(ConfirmDialog dialog, GameObject button) {
		FrontendManager.instance.HideDialog();
		GameStateManager.Instance.ResetGame();
	}

	void OnUnlockAll() {
		CompleteAllFiles(CollectableFileTypes.Blueprint);
		CompleteAllFiles(CollectableFileTypes.Dossier);
		CompleteAllFiles(CollectableFileTypes.Formula);

		PlayerInventoryModel model = GameStateManager.playerInventoryModel;

		// Each press raises DebugMoney by 10000, and removing the whole balance then adding
		// DebugMoney leaves money equal to that running total, e.g. 20000 after two presses
		// starting from zero.
		model.DebugMoney += 10000;
		model.RemoveMoney(model.Money);
		model.AddMoney(model.DebugMoney);
		FrontendManager.instance.ShowDialog("Unlocked Collectables!", string.Format("All collectables unlocked and starting money set to {0}",model.DebugMoney), null);
	}

	void OnUnlockDifficulty() {
		LevelFlow.Instance.UnlockCampaignDifficulty(2);
		FrontendManager.instance.ShowDialog("Unlocked All Difficulties!", "All difficulty levels avalable when starting a new campaign.", null);
	}

	/// <summary>
	/// Marks every file of one type complete when the file model exists, then copies the player's
	/// state into the local bank model when both models exist.
	/// </summary>
	void CompleteAllFiles(CollectableFileTypes type) {
		CollectableFileModel fileModel = GameStateManager.collectableFileModel;
		if(fileModel != null) {
			fileModel.CompleteAllFiles(type);
		}
		LocalBankModel bankModel = GameStateManager.localBankStateModel;
		PlayerInventoryModel player = GameStateManager.playerInventoryModel;
		if(bankModel != null && player != null) {
			bankModel.UpdateFromPlayer(player.gameObject);
		}
	}

	void OnWinLevel() {
		OnSkipLevel(true);
	}

	void OnLoseLevel() {
		OnSkipLevel(false);
	}

	void OnWinEastLevel() {
		OnSkipLevel(LevelDef.LevelTypes.East, true);
	}

	void OnWinWestLevel() {
		OnSkipLevel(LevelDef.LevelTypes.West, true);
	}

	void OnLoseEastLevel() {
		OnSkipLevel(LevelDef.LevelTypes.East, false);
	}

	void OnLoseWestLevel() {
		OnSkipLevel(LevelDef.LevelTypes.West, false);
	}


	/// <summary>
	/// Completes whichever level type LevelFlow reports as next, and does nothing when there is no
	/// LevelFlow.
	/// </summary>
	void OnSkipLevel(bool success) {
		if(LevelFlow.Instance != null) {
			OnSkipLevel(LevelFlow.Instance.DebugGetNextLevelType(), success);
		}
	}

	void OnSkipLevel(LevelDef.LevelTypes type, bool success) {
		// UpdateDialogContent is called only when the debug completion returns true.
		if (LevelFlow.Instance != null && LevelFlow.Instance.DebugCompleteNextLevel(type, success)) {
			UpdateDialogContent();
		}
	}

	void OnAudioDebug() {
		string debugElementName = "Audio";
		if(DMUIDebugManager.instance.IsShowingDebugElement(debugElementName)) {
			DMUIDebugManager.instance.HideDebugElement(debugElementName);
		} else {
			DMUIDebugManager.instance.ShowDebugElement(debugElementName);
		}
	}

	void OnToggleLargestAssemblies() {
		// Flips the static flag, then calls UpdateDialogContent so the menu can show the new
		// (ON)/(OFF) state.
		ProceduralLevelManager.AlwaysSelectLargestAssemblies = !ProceduralLevelManager.AlwaysSelectLargestAssemblies;
		UpdateDialogContent();
	}

	void OnForceConflicted() {
		string hash = GameStateManager.sharedStateModel.GameStateHash;
		if(!string.IsNullOrEmpty(hash) && hash.Length > 3) {
			// Reorders the stored hash so it no longer matches: for length 8, i is 4, characters 4
			// to 6 are followed by characters 0 to 2, so abcdefgh becomes efgabc. Hashes of three
			// characters or fewer are left as they are.
			int i = hash.Length/2;
			hash = hash.Substring(i, hash.Length - 1 - i) + hash.Substring(0,hash.Length/2-1);
			GameStateManager.sharedStateModel.GameStateHash = hash;
		}
		// Clearing the uploaded flag and then saving memory and disk stores the altered hash
		// locally.
		GameStateManager.sharedStateModel.GameStateUploaded = false;
		GameStateManager.Instance.SaveToMemory();
		GameStateManager.Instance.SaveToDisk(GameStateSaveMode.MemoryToDisk);
		FrontendManager.instance.ShowDialog("Conflicted Save...", "Changed local game state hash to cause a conflict on next save.", null);
	}

	void OnForceGameStateUpload() {
		GameStateManager.Instance.SaveToServer();
		FrontendManager.instance.ShowDialog("Uploading Save...", "This would confirm we saved to the backend if Morgan had implemented that callback. Hope it worked!", null);
	}

	void OnForceGameStateDownload() {
		GameStateManager.Instance.LoadFromServer();
		FrontendManager.instance.ShowDialog("Downloading Save...", "This would confirm we loaded from the backend if Morgan had implemented that callback. Hope it worked!", null);
	}

	void OnPing() {
			// The dialog appears only when the callback fires, with its text chosen from
			// response.success.
			SingletonHttpConnection<CounterSpyApiManager>.instance.Get("ping", (HttpResponse response) => {
					FrontendManager.instance.ShowDialog("Ping finished!", response.success ? "Successful ping" : "Ping failed", null);
				});
	}

	void OnHighScore() {
		// Submits 99999, or 100 above the stored best when that is already 99999 or more, so the
		// new score always beats the local one.
		int newScore = 99999;
		int highScore = GameStateManager.scoreModel.GetHighScore(0);
		if(highScore >= newScore) {
			newScore = highScore + 100;
		}
		GameStateManager.scoreModel.SetHighScore(0, newScore);
		// The third argument is 1 + newScore/100000 with integer division: 99999 gives 1, and
		// 100099 gives 2.
		SingletonHttpConnection<CounterSpyApiManager>.instance.ReportScore(ScoreModel.GetLeaderboardIdForDifficulty(0), newScore,1+newScore/100000, (HttpResponse response) => {
			FrontendManager.instance.ShowDialog("Score Submitted", response.success ? "Score updated!" : "Backend sucks", null);
			});
	}

	void OnResetScore() {
		GameStateManager.scoreModel.SetHighScore(0, 0);
	}

	void OnSessionReset() {
		SingletonHttpConnection<CounterSpyApiManager>.instance.ExpireSession();
		FrontendManager.instance.ShowDialog("Session Reset", "You better hope Morgan coded this right", null);
	}

	void OnSocialSignout() {
		// Toggles the fake sign-in flag, so a second press restores it.
		SingletonMonoBehaviour<SocialServicePSN>.instance.fakeSignInState = !SingletonMonoBehaviour<SocialServicePSN>.instance.fakeSignInState;
	}

	void OnSpamSignature() {
		FrontendManager.instance.ShowDialog("Generating Garbage", "Kicked off junk coroutine. Have fun crashing!", null);
		StartCoroutine(SignatureCoroutine());
	}

	/// <summary>
	/// Runs 1000 iterations 0.1 seconds apart, about 100 seconds in all, calling CalculateSignature
	/// each time; as a coroutine of this component it stops if its GameObject is deactivated.
	/// </summary>
	IEnumerator SignatureCoroutine() {
		int i = 0;
		while(i < 1000) {
			DMDebug.Log("Signature away~!");
			SingletonHttpConnection<CounterSpyApiManager>.instance.CalculateSignature("argle bargle fargle gargle");
			yield return new WaitForSeconds(0.1f);
			i++;
		}
	}

	
	override public void UpdateGrid(DMUIDraggableGrid grid) {
		base.UpdateGrid(grid);
		// Clear first, because this runs on every refresh and options would otherwise pile up.
		_debugOptions.Clear();
		if(LevelFlow.Instance != null) {
			LevelDef nextLevel = LevelFlow.Instance.GetNextCampaignLevel ();
			// When the next campaign level is a tutorial, the only level option is a skip, which
			// wins the level through OnWinLevel.
			if(nextLevel != null && nextLevel.LevelType == LevelDef.LevelTypes.Tutorial){
				_debugOptions.Add(new DebugOption("OnWinLevel", "SKIP TUTORIAL"));
			}
			else {
				LevelPersistence levelInfo = LevelFlow.Instance.PersistenceState as LevelPersistence;
				if(levelInfo != null) {
					string easelabel = null;
					string westlabel = null;
					// The mission number is LevelIndex+1 in an active campaign, e.g. index 2 gives
					// MISSION 3; otherwise it is 1.
					if(LevelFlow.Instance.CampaignState == LevelFlowCampaignStates.Active) {
						easelabel = "EAST MISSION "+ (levelInfo.LevelIndex+1).ToString();
						westlabel = "WEST MISSION "+ (levelInfo.LevelIndex+1).ToString();
					} else {
						easelabel = "EAST MISSION "+ 1.ToString();
						westlabel = "WEST MISSION "+ 1.ToString();
					}
					_debugOptions.Add(new DebugOption("OnWinEastLevel", "WIN " + easelabel));
					// West win and lose options are left out on the mobile gameplay platform.
					if(Configuration.Instance.InitialState.GameplayPlatform != Configuration.GameplayPlatforms.Mobile) {
						_debugOptions.Add(new DebugOption("OnWinWestLevel", "WIN " + westlabel));
					}
					
					_debugOptions.Add(new DebugOption("OnLoseEastLevel", "LOSE " + easelabel));
					if(Configuration.Instance.InitialState.GameplayPlatform != Configuration.GameplayPlatforms.Mobile) {
						_debugOptions.Add(new DebugOption("OnLoseWestLevel", "LOSE " + westlabel));
					}
				}
			}
		}
		_debugOptions.Add(new DebugOption("OnRestartGame", "RESTART GAME"));
		_debugOptions.Add(new DebugOption("OnUnlockAll", "UNLOCK COLLECTIONS"));
		_debugOptions.Add(new DebugOption("OnUnlockDifficulty", "UNLOCK DIFFICULTY"));
		_debugOptions.Add(new DebugOption("OnAudioDebug", "DEBUG AUDIO"));
		// The label reflects the flag at build time, so it changes only when the grid is rebuilt.
		string alwaysSelct = ProceduralLevelManager.AlwaysSelectLargestAssemblies ? "(ON)" : "(OFF)";
		_debugOptions.Add(new DebugOption("OnToggleLargestAssemblies", "USE LARGEST ASSEMBLIES " + alwaysSelct));
		_debugOptions.Add(new DebugOption("OnForceConflicted", "MARK SAVE CONFLICTED"));
		_debugOptions.Add(new DebugOption("OnForceGameStateUpload", "UPLOAD SAVE TO SERVER"));
		_debugOptions.Add(new DebugOption("OnForceGameStateDownload", "DOWNLOAD SAVE FROM SERVER"));
		_debugOptions.Add(new DebugOption("OnPing", "PING BACKEND SERVER"));
		_debugOptions.Add(new DebugOption("OnHighScore", "SUBMIT HIGH SCORE"));
		_debugOptions.Add(new DebugOption("OnResetScore", "RESET LOCAL SCORE"));
		_debugOptions.Add(new DebugOption("OnSessionReset", "RESET BACKEND SESSION"));
		_debugOptions.Add(new DebugOption("OnSocialSignout", "TOGGLE EDITOR PSN SIGN IN"));
		_debugOptions.Add(new DebugOption("OnSpamSignature", "MAKE TONS OF CRYPTO GARBAGE"));
	}
	
	override public GameObject GetGridCellPrefab() {
		return DMUIManager.LoadPrefab("Frontend/GridCells/DebugMenuGridCell");
	}
	
	override public UIGrid.Arrangement GetGridDragDirection() {
		return UIGrid.Arrangement.Vertical;
	}
	
	override public UIGrid.Arrangement GetGridCellArrangement() {
		return UIGrid.Arrangement.Horizontal;
	}
	
	/// <summary>
	/// Three cells per horizontal row, with rows stacking in the vertical drag direction.
	/// </summary>
	override public int GetMaxGridCellsPerLine() {
		return 3;
	}
	
	override public int GetGridCellCount() {
		return _debugOptions.Count;
	}
	
	override public void UpdateGridCell(DMUIGridCell cell) {
		// cell.order indexes _debugOptions directly, so it relies on the cell count from
		// GetGridCellCount matching the list built in UpdateGrid.
		DebugOption item = _debugOptions[cell.order];
		
		if(item != null) {
			cell.SetLabel(item.title);
		}
	}
	
	override public bool GridCellPressed(DMUIGridCell cell) {
		DebugOption item = _debugOptions[cell.order];
		
		if(item != null) {
			// SendMessage calls the method with this name on every component of this GameObject.
			SendMessage(item.method);
		}
		// Returns true for every press, whether or not an option was dispatched.
		return true;
	}
	
}
