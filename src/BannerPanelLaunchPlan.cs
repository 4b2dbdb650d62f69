/*
 * Shows a banner with one sprite per computer in the level, colouring collected pieces and
 * flashing newly reached ones. On each level start the pieces are spawned under the "Pieces" child
 * and the count of coloured pieces resets. When the banner is shown with reset, or requested again
 * while already open, the collected count from the player inventory drives UpdatePieces, which
 * starts a highlight coroutine per newly reached piece and recentres the row. A static field holds
 * the open banner so a second request refreshes it and restarts its timer instead of opening
 * another.
 */
using System.Collections;
using System.Collections.Generic;

public class BannerPanelLaunchPlan : BannerPanel
{
	public UnityEngine.GameObject PiecesGroup;
	public UnityEngine.GameObject launchDataPiecePrefab;
	public FrontendLayout.LayoutColor ColorUncollected = FrontendLayout.LayoutColor.Base4;
	public FrontendLayout.LayoutColor ColorCollected;
	private UISprite pieceToHighlight;
	private UnityEngine.Vector3 piecesGroupPositionBase;
	private List<UISprite> pieces;
	private int collectedPieces;
	/// <summary>
	/// Set while a banner is shown and cleared when it is hidden, so ShowLaunchPlanBanner can
	/// refresh the open banner instead of creating another.
	/// </summary>
	private static BannerPanelLaunchPlan mCurrentBanner;

	public static void ShowLaunchPlanBanner (string prefabPath, string message, BannerPanelDelegate callback) {
		if (mCurrentBanner != null) {
			// Stops any pending highlight flashes before recolouring, and the new _showTime
			// restarts the timeout checked in Update.
			mCurrentBanner.StopAllCoroutines();
			mCurrentBanner.StartPiecesUpdate();
			mCurrentBanner._showTime = UnityEngine.Time.realtimeSinceStartup;
		} else {
			ShowBanner(prefabPath, message, callback);
		}
	}

	protected override void Awake () {
		base.Awake();

		// Stored so UpdatePieces can recentre from the same base each time rather than shifting
		// the row cumulatively.
		piecesGroupPositionBase = PiecesGroup.transform.localPosition;
		LevelFlow.Instance.RegisterLevelStartEvent(OnLevelStart, false);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (LevelFlow.Instance != null) {
			LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
		}
	}
	public void OnLevelStart(object sender, LevelFlowEventArgs args){
		InitPieces(PiecesGroup, LevelFlow.Instance.CurrentNumComputers);
	}
	public override void OnPanelShown (bool reset) {
		base.OnPanelShown(reset);

		if (reset) {
			StartPiecesUpdate();
		}

		mCurrentBanner = this;
	}

	protected override void ElementHidden () {
		base.ElementHidden();

		mCurrentBanner = null;
	}

	protected override void Update () {
		// Hides after duration seconds of real time since showing, but never while a help dialog
		// is up; a duration or _showTime of zero disables the timeout.
		if (duration > 0 && _showTime > 0 && UnityEngine.Time.realtimeSinceStartup - _showTime > duration && !SingletonMonoBehaviour<HelpManager>.instance.helpDialogShowing) {
			Hide();
		}
	}

	#region Update methods

	private void StartPiecesUpdate(int countOffset = 0) {
		int totalPieceCount = LevelFlow.Instance.CurrentNumComputers;
		int piecesCollected = GameStateManager.playerInventoryModel.LastLevelGetCollectedLaunchPlanPieceCount();
		// collectedPieces is how many sprites are already drawn as collected; UpdatePieces reads
		// it before overwriting it.
		collectedPieces += countOffset;
		UpdatePieces(PiecesGroup, piecesCollected, totalPieceCount);
	}

	private void InitPieces(UnityEngine.GameObject root, int totalCount) {
		UnityEngine.GameObject hook = DMGameObject.FindChildByName(root, "Pieces");
		if (hook == null) {
			UnityEngine.Debug.LogError("Can't find the pieces hook for Launch Data Collected banner!\nAsk Alex about this!");
		} else {
			//Spawn proper number of pieces and position them
			pieces = new List<UISprite>();
			for (int i = 0; i < totalCount; i++) {
				UnityEngine.GameObject piece = DMGameObject.Instantiate(hook, launchDataPiecePrefab, true);
				if (piece != null) {
					piece.transform.localPosition = new UnityEngine.Vector3(i*32, 0, 0);
					UISprite img = piece.FindComponentInChildren<UISprite>();
					if (img != null) {
						img.depth = 2;
						pieces.Add(img);
					}
				}
			}
		}
		// Reset so the first update after level start treats every piece as not yet collected.
		collectedPieces = 0;
	}

	/// <summary>
	/// Sets color of pieces on based on availability/count, and positions them accordingly.
	/// </summary>
	/// <param name="availableCount">Number of pieces that are available to collect. 
	///		If value is not different from previously collected count, won't mark any previously collected as newly available for highlighting</param>
	/// <param name="totalCount">Total number of pieces available on whole level</param>
	private void UpdatePieces(UnityEngine.GameObject root, int availableCount, int totalCount) {
		// Example: with 5 pieces, collectedPieces 1 and a count of 2, availableCount becomes 3, so
		// piece 0 is coloured collected, pieces 1 and 2 flash in, pieces 3 and 4 stay uncollected,
		// and collectedPieces becomes 3.
		availableCount++;//highlight previous, to make pieces never look "discrete" or alone
		if (pieces != null) {
			for (int i = 0; i < pieces.Count; i++) {
				UISprite img = pieces[i];
				if (img != null) {
					if (i < collectedPieces) {
						img.color = FrontendLayout.instance.GetColor(ColorCollected);
					} else {
						img.color = FrontendLayout.instance.GetColor(ColorUncollected);
						if (i < availableCount) {
							StartCoroutine(CR_HighlightPiece(img));
						}
					}
				}
			}
			collectedPieces = availableCount;
		}
		// Returns to the base position before measuring, then shifts left by half the widget
		// bounds width so the row is centred on the base.
		PiecesGroup.transform.localPosition = piecesGroupPositionBase;
		UnityEngine.Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(PiecesGroup.transform);
		UnityEngine.Vector3 newPos = PiecesGroup.transform.localPosition;
		newPos.x -= bounds.extents.x;
		PiecesGroup.transform.localPosition = newPos;
	}

	private IEnumerator CR_HighlightPiece(UISprite piece) {
		// Real-time wait so the delay ignores Time.timeScale; the flicker below uses scaled
		// WaitForSeconds instead.
		yield return StartCoroutine(WaitForSecondsRealTime(1.5f));

		// Eight 0.05 s steps alternating collected and uncollected colours, then the piece settles
		// on collected and the collected sound plays.
		for (int i = 0; i < 8; i++) {
			piece.color = FrontendLayout.instance.GetColor((i & 1) == 0 ? ColorCollected : ColorUncollected);
			yield return new UnityEngine.WaitForSeconds(0.05f);
		}
		piece.color = FrontendLayout.instance.GetColor(ColorCollected);
		SingletonMonoBehaviour<DMUIManager>.instance.Play(HudController.Instance.AudioSets.LaunchPlanCollected);
	}

	/// <summary>
	/// Polls realtimeSinceStartup once per frame until the given seconds have passed.
	/// </summary>
	private IEnumerator WaitForSecondsRealTime(float seconds) {
		float currentTime = UnityEngine.Time.realtimeSinceStartup;
		float endTime = currentTime + seconds;
		while (currentTime < endTime) {
			currentTime = UnityEngine.Time.realtimeSinceStartup;
			yield return null;
		}
	}

	#endregion
}
