/*
 * Shows online leaderboard scores in a recycling scroll list, fetching them in batches through a
 * Leaderboard object and filling cells from its cache. A reset show fills the header with the
 * player's name and scores, clears the list and highlight, selects a board and waits for sign-in.
 * Fetches run only once the player is signed in, one at a time, and each is guarded by a 14-second
 * timeout. A cell whose entry is not cached triggers a fetch. OnScoresLoaded then refreshes the
 * cells, may scroll to the player's row, and on failure shows an error or network dialogs. Held
 * up/down input scrolls at a speed that ramps along a curve, and a hand-built scrollbar follows
 * the list position.
 */
using System;
using UnityEngine;

public class LeaderboardsMenuPanel : FrontendPanel
{
    /// <summary>
    /// Number of score rows visible at once.
    /// </summary>
    private const int VISIBLE_ROWS = 9;

    /// <summary>
    /// Number of entries per range fetch. The range is placed around the list's current position,
    /// with about half the entries before it and half after.
    /// </summary>
    public int ScoresPerRequest = 27;

    public InfiniteScrollList ScrollList;

    public DMUIPanel LoadingPanel;

    public UILabel LoadingLabel;

    public UILabel TopLeftUsername;

    public UILabel TopLeftCurScore;

    public UILabel TopLeftBestScore;

    public UILabel TopOrMyLabel;

    public GameObject FakeScrollbarRoot;

    /// <summary>
    /// Step passed to ScrollList.Scroll. While a direction is held, LateUpdate scales this step by
    /// ScrollingSpeedCurve.
    /// </summary>
    public float ScrollSpeedBase = 0.2f;

    public float ScrollSpeedAccelerationDuration = 4f;

    /// <summary>
    /// Maps the time a direction has been held, as a fraction of ScrollSpeedAccelerationDuration,
    /// to a multiplier on ScrollSpeedBase. The default curve is a flat 1, so there is no ramp
    /// unless the curve is edited.
    /// </summary>
    public AnimationCurve ScrollingSpeedCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

    public Color UserHighlightColor = new Color(0.3134f, 0.3134f, 0.3134f, 1f);

    /// <summary>
    /// Black means the normal colour has not been captured yet. The first time a cell is
    /// highlighted, its original background colour is stored here so it can be restored later.
    /// </summary>
    private Color NonHighlightColor = Color.black;

    private bool _signedIn;

    private bool bOnPlayerCenteredScreen;

    /// <summary>
    /// Asks the next fetch to load entries near the player, and asks OnScoresLoaded to then scroll
    /// to the player's row. It is cleared once that load completes.
    /// </summary>
    private bool bPleaseCenterAroundPlayer;

    private bool bFriendsScores;

    /// <summary>
    /// True while a request is in flight. It blocks new fetches, scrolling input and board
    /// switching until OnScoresLoaded or the timeout clears it.
    /// </summary>
    private bool bIsFetchingScores;

    private Leaderboard leaderboard;

    private UISprite FakeScrollbarFg;

    private UISprite FakeScrollbarBg;

    private float FSHeightBG;

    private float FSHeightFG;

    /// <summary>
    /// Background sprite currently tinted as the player's row, kept so the tint can be undone when
    /// cells are reused or scores reload.
    /// </summary>
    private UISlicedSprite PlayerHighlighted;

    private float mScrollSpeed = 1f;

    /// <summary>
    /// A press sets this to the current real time, and the release handlers set it to 0. LateUpdate
    /// ramps the speed while it is positive and eases the speed back toward ScrollSpeedBase only
    /// while it is negative.
    /// </summary>
    private float mScrollStart = -1f;

    /// <summary>
    /// Set while the panel is hidden. A response arriving then only clears the fetch flag and
    /// timer, and does not touch the list.
    /// </summary>
    private bool IgnoreRequest;

    public AudioSet MoveSound;

    public DMUIButton ButtonScrollUp;

    public DMUIButton ButtonScrollDown;

    private bool bScrollingUp;

    private bool bScrollingDown;

    private ScoreModel scoreModel
    {
        get
        {
            return GameStateManager.scoreModel;
        }
    }

    private int ScoreCount
    {
        get
        {
            if (leaderboard == null)
            {
                return 0;
            }
            // The count follows the board in view: the friends count on the friends board, the
            // overall total otherwise.
            return bFriendsScores ? leaderboard.FriendsScoreCount : leaderboard.TotalScoresCount;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        leaderboard = new Leaderboard();
        InitFakeScrollbar();
    }

    private void OnEnable()
    {
        // The handlers are attached in OnEnable and removed in OnDisable, so the list reaches this
        // panel only while the component is enabled.
        ScrollList.CellDataRequest += OnCellDataRequest;
        ScrollList.CellDataUpdate += OnCellDataUpdate;
        ScrollList.CellDataForceUpdate += OnCellDataForceUpdate;
    }

    private void OnDisable()
    {
        ScrollList.CellDataRequest -= OnCellDataRequest;
        ScrollList.CellDataUpdate -= OnCellDataUpdate;
        ScrollList.CellDataForceUpdate -= OnCellDataForceUpdate;
    }

    private bool OnCellDataRequest(int scoreIndex)
    {
        // Tells the list whether a row exists; valid indices run from 0 to ScoreCount minus one.
        return scoreIndex >= 0 && scoreIndex < ScoreCount;
    }

    private void OnCellDataUpdate(int scoreIndex, GameObject cellObject)
    {
        // An out-of-range row is blanked. An in-range row with no cached entry
        // shows "???" and rank index+1 until its data arrives.
        bool outOfRange = scoreIndex < 0 || scoreIndex >= ScoreCount;
        string displayName = (!outOfRange) ? "???" : string.Empty;
        string rankText = (!outOfRange) ? string.Format("{0}.", scoreIndex + 1) : string.Empty;
        int score = 0;
        LeaderboardEntry leaderboardEntry = null;
        // On the friends board the cache is queried even for out-of-range indices. On the global
        // board only in-range rows are queried, with the index cast to uint.
        if (bFriendsScores)
        {
            leaderboardEntry = leaderboard.EntryForFriendFromCache(scoreIndex);
        }
        else if (!outOfRange)
        {
            leaderboardEntry = leaderboard.EntryFromCache((uint)scoreIndex);
        }
        if (leaderboardEntry != null)
        {
            displayName = leaderboardEntry.DisplayName;
            score = leaderboardEntry.Score;
            rankText = string.Format("{0}.", leaderboardEntry.Rank);
        }
        else if (!outOfRange)
        {
            // An uncached row starts a fetch. FetchScores returns early while a fetch is running
            // or before sign-in, so many uncached rows in one refresh cause at most one request.
            FetchScores();
        }
        GameObject rankLabel = DMGameObject.FindChildByName(cellObject, "RankLabel");
        GameObject nameLabel = DMGameObject.FindChildByName(cellObject, "NameLabel");
        FakeFixedWidthScore scoreLabel = DMGameObject.FindComponentInChildren<FakeFixedWidthScore>(cellObject);
        GameObject separator = DMGameObject.FindChildByName(cellObject, "Background Separator");
        // Out-of-range rows hide the score and separator, which leaves the row empty.
        scoreLabel.gameObject.SetActive(!outOfRange);
        separator.SetActive(!outOfRange);
        rankLabel.GetComponent<UILabel>().text = rankText;
        nameLabel.GetComponent<UILabel>().text = displayName;
        GameObject background = DMGameObject.FindChildByName(cellObject, "Background");
        UISlicedSprite backgroundSprite = background.GetComponent<UISlicedSprite>();
        // The player's own row is tinted. The first time this happens, the cell's current colour
        // is saved as NonHighlightColor.
        if (leaderboard.IsPlayerDisplayName(displayName))
        {
            if (NonHighlightColor.Equals(Color.black))
            {
                NonHighlightColor = backgroundSprite.color;
            }
            backgroundSprite.color = UserHighlightColor;
            PlayerHighlighted = backgroundSprite;
        }
        else if (backgroundSprite.color.Equals(UserHighlightColor))
        {
            // A reused cell that still carries the tint but now shows another player gets its
            // normal colour back and is no longer tracked.
            backgroundSprite.color = NonHighlightColor;
            if (backgroundSprite == PlayerHighlighted)
            {
                PlayerHighlighted = null;
            }
        }
        if (scoreLabel != null)
        {
            scoreLabel.SetText(NumberFormatter.FormatNumber(score));
        }
    }

    private void OnCellDataForceUpdate(int scoreIndex, GameObject cellObject)
    {
        // Blanks a cell without looking up any data: it empties the rank and name labels and hides
        // the score and separator.
        GameObject rankLabel = DMGameObject.FindChildByName(cellObject, "RankLabel");
        GameObject nameLabel = DMGameObject.FindChildByName(cellObject, "NameLabel");
        FakeFixedWidthScore scoreLabel = DMGameObject.FindComponentInChildren<FakeFixedWidthScore>(cellObject);
        GameObject separator = DMGameObject.FindChildByName(cellObject, "Background Separator");
        scoreLabel.gameObject.SetActive(false);
        separator.SetActive(false);
        rankLabel.GetComponent<UILabel>().text = string.Empty;
        nameLabel.GetComponent<UILabel>().text = string.Empty;
    }

    private void UpdateScrollList()
    {
        ScrollList.UpdateVisibleCells();
    }

    public override void OnPanelShown(bool reset)
    {
        base.OnPanelShown(reset);
        // Cleared on every show so responses are handled again.
        IgnoreRequest = false;
        if (reset)
        {
            // Sign-in is confirmed again on each reset, and fetches stay blocked until OnSignedIn
            // reports success.
            _signedIn = false;
            if (TopLeftUsername != null)
            {
                TopLeftUsername.text = SingletonHttpConnection<CounterSpyApiManager>.instance.displayName;
            }
            if (TopLeftCurScore != null && scoreModel != null)
            {
                int currentCampaignScore = scoreModel.CurrentCampaignScore;
                TopLeftCurScore.text = NumberFormatter.FormatNumber(currentCampaignScore);
            }
            if (TopLeftBestScore != null && scoreModel != null)
            {
                int highScore = scoreModel.GetHighScore(0);
                TopLeftBestScore.text = NumberFormatter.FormatNumber(highScore);
            }
            RemoveMyScoreHighlight();
            ScrollList.ForceResetPanel();
            bOnPlayerCenteredScreen = false;
            bPleaseCenterAroundPlayer = false;
            // Passing true requests the friends board, but SelectLeaderboard switches it to the
            // global board on mobile. Its fetch returns early at this point because _signedIn was
            // just cleared.
            SelectLeaderboard(true);
            // The sign-in wait is registered last, so the board state is already set when
            // OnSignedIn fetches.
            SingletonMonoBehaviour<SocialManager>.instance.WaitUntilSignedIn(OnSignedIn, true);
        }
    }

    public override void OnPanelHidden(bool forward)
    {
        base.OnPanelHidden(forward);
        IgnoreRequest = true;
    }

    private void OnSignedIn(bool signedIn)
    {
        if (signedIn)
        {
            _signedIn = true;
            FetchScores();
            HelpEventsModel.Show(HelpEvents.LeaderboardsMenu);
        }
    }

    private void FetchScores()
    {
        // No fetch happens before sign-in, and none overlaps a fetch that is already running.
        if (!_signedIn || bIsFetchingScores)
        {
            return;
        }
        bIsFetchingScores = true;
        string upperString = DMUIElement.GetUpperString("LOADING_SCORES");
        ShowLoadingPanel(upperString);
        // The friends board fetches friend entries, a pending request to center on the player
        // fetches entries near the player, and otherwise a range around the list position is
        // fetched.
        if (bFriendsScores)
        {
            leaderboard.EntriesForFriends(OnScoresLoaded);
        }
        else if (bPleaseCenterAroundPlayer)
        {
            leaderboard.EntriesNearPlayer(OnScoresLoaded);
        }
        else
        {
            // With 27 per request and VirtualIndex 40, first is 40 + 1 - 13 = 28 and last is 55.
            // At VirtualIndex 0, first is -12.
            int first = ScrollList.VirtualIndex + 1 - ScoresPerRequest / 2;
            int last = first + ScoresPerRequest;
            leaderboard.EntriesInRange(first, last, OnScoresLoaded);
        }
        // The timeout is armed after the request has been started.
        HandleTimeout();
    }

    private void HandleTimeout()
    {
        CancelInvoke("TimeoutFetch");
        // Cancelling first means only one timeout is ever pending. If it fires after 14 seconds,
        // TimeoutFetch ends the fetch as a failure.
        Invoke("TimeoutFetch", 14f);
    }

    private void CancelTimeout()
    {
        CancelInvoke("TimeoutFetch");
    }

    private void TimeoutFetch()
    {
        CancelInvoke("TimeoutFetch");
        // If the response already arrived, OnScoresLoaded has cleared the flag and cancelled this
        // invoke, so nothing happens here.
        if (bIsFetchingScores)
        {
            // The leaderboard's pending request is cleared, then the normal failure path runs.
            leaderboard.clearPending();
            bIsFetchingScores = false;
            OnScoresLoaded(false);
        }
    }

    private void FakeFetchScores()
    {
    }

    protected override void Update()
    {
        base.Update();
        // An on-screen button held down keeps scrolling every frame, but only after a press has
        // set the matching scrolling flag.
        if (ButtonScrollUp.pressed)
        {
            OnSelectUpHeld();
        }
        else if (ButtonScrollDown.pressed)
        {
            OnSelectDownHeld();
        }
    }

    private void LateUpdate()
    {
        // Each frame the speed moves 20 times deltaTime of the way back toward base. At 60 fps
        // that is about a third of the remaining gap per frame.
        if (mScrollStart < 0f && mScrollSpeed > ScrollSpeedBase)
        {
            mScrollSpeed = Mathf.Lerp(mScrollSpeed, ScrollSpeedBase, 20f * Time.deltaTime);
        }
        else if (mScrollStart > 0f)
        {
            // With a 4-second duration, holding for 2 seconds gives t = 0.5, so the speed becomes
            // ScrollSpeedBase times the curve's value at 0.5.
            float t = (Time.realtimeSinceStartup - mScrollStart) / ScrollSpeedAccelerationDuration;
            t = Mathf.Clamp01(t);
            mScrollSpeed = ScrollSpeedBase * ScrollingSpeedCurve.Evaluate(t);
        }
        if (ScoreCount > 0)
        {
            // The thumb position is the virtual index divided by the score count, so index 50 of
            // 200 gives 0.25.
            float scrollValue = (float)ScrollList.VirtualIndex / (float)ScoreCount;
            SetFakeScrollbarValue(scrollValue);
            FakeScrollbarFg.alpha = 1f;
        }
        else if (ScoreCount <= 0)
        {
            FakeScrollbarFg.alpha = 0f;
        }
    }

    private void InitFakeScrollbar()
    {
        // The background's local y scale is kept as the full track length, used to size and place
        // the thumb.
        FSHeightBG = DMGameObject.FindChildByName(FakeScrollbarRoot, "Background").transform.localScale.y;
        FakeScrollbarFg = DMGameObject.FindChildByName(FakeScrollbarRoot, "Foreground").GetComponent<UISprite>();
        FakeScrollbarBg = DMGameObject.FindChildByName(FakeScrollbarRoot, "Background").GetComponent<UISprite>();
    }

    private void UpdateFakeScrollBarSize()
    {
        Vector3 localScale = FakeScrollbarBg.transform.localScale;
        if (ScoreCount > VISIBLE_ROWS)
        {
            // Thumb height is the track height times the visible fraction, with a minimum of 16.
            // For a track of 300, 9 of 90 scores gives 30, while 9 of 1000 gives 2.7, which is
            // raised to 16.
            localScale.y = Mathf.Max(16f, Mathf.Min(1f, (float)VISIBLE_ROWS / ScoreCount) * FSHeightBG);
        }
        else
        {
            localScale.y = FSHeightBG;
        }
        // The thumb takes the background's x and z scale along with the computed y.
        FakeScrollbarFg.transform.localScale = localScale;
    }

    private void SetFakeScrollbarValue(float scrollValue)
    {
        scrollValue = Mathf.Clamp01(scrollValue);
        // The thumb moves down from 0 by that fraction of the track, so 0.25 on a track of 300
        // gives y = -75.
        float thumbY = 0f - FSHeightBG * scrollValue;
        Vector3 localPosition = FakeScrollbarFg.transform.localPosition;
        localPosition.y = thumbY;
        FakeScrollbarFg.transform.localPosition = localPosition;
    }

    public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
    {
        // While a fetch runs, up and down input is ignored here, but the key is still passed to
        // the base class.
        if (!bIsFetchingScores)
        {
            switch (key)
            {
                case InputVirtualButtons.MenuUp:
                    switch (state)
                    {
                        case InputButtonStates.Pressed:
                            OnSelectUpPressed(null);
                            break;
                        case InputButtonStates.Down:
                            OnSelectUpHeld();
                            break;
                        case InputButtonStates.Released:
                            OnSelectUpReleased();
                            break;
                    }
                    break;
                case InputVirtualButtons.MenuDown:
                    switch (state)
                    {
                        case InputButtonStates.Pressed:
                            OnSelectDownPressed(null);
                            break;
                        case InputButtonStates.Down:
                            OnSelectDownHeld();
                            break;
                        case InputButtonStates.Released:
                            OnSelectDownReleased();
                            break;
                    }
                    break;
            }
        }
        return base.OnVirtualKey(key, state);
    }

    private void OnSelectUpPressed(GameObject button)
    {
        // Scrolling starts only when no fetch is running, at least a screen's worth of scores
        // exists and the list actually moves. Then the ramp timer starts, the move sound plays and
        // the held flag is set.
        if (!bIsFetchingScores && ScoreCount >= VISIBLE_ROWS && ScrollList.Scroll(0f - mScrollSpeed))
        {
            mScrollStart = Time.realtimeSinceStartup;
            DMUIManager.instance.Play(MoveSound, true);
            bScrollingUp = true;
        }
    }

    private void OnSelectUpHeld()
    {
        if (bScrollingUp)
        {
            // Holding only continues a scroll that a successful press started.
            ScrollList.Scroll(0f - mScrollSpeed);
        }
    }

    private void OnSelectUpReleased()
    {
        bScrollingUp = false;
        mScrollStart = 0f;
    }

    private void OnSelectDownPressed(GameObject button)
    {
        if (!bIsFetchingScores && ScoreCount >= VISIBLE_ROWS && ScrollList.Scroll(mScrollSpeed))
        {
            mScrollStart = Time.realtimeSinceStartup;
            DMUIManager.instance.Play(MoveSound, true);
            bScrollingDown = true;
        }
    }

    private void OnSelectDownHeld()
    {
        if (bScrollingDown)
        {
            ScrollList.Scroll(mScrollSpeed);
        }
    }

    private void OnSelectDownReleased()
    {
        bScrollingDown = false;
        mScrollStart = 0f;
    }

    private void SwitchLeaderboard()
    {
        if (!bIsFetchingScores)
        {
            if (TopOrMyLabel != null)
            {
                TopOrMyLabel.text = DMUIElement.GetUpperString("LEADERBOARD_MYSCORE");
                bOnPlayerCenteredScreen = false;
            }
            // Switches between the friends and global boards, resetting the label because
            // switching leaves the player-centered view.
            SelectLeaderboard(!bFriendsScores);
        }
    }

    private void OnSelectLeftPressed(GameObject button)
    {
        SwitchLeaderboard();
    }

    private void OnSelectRightPressed(GameObject button)
    {
        SwitchLeaderboard();
    }

    private void OnSquaredPressed(GameObject button)
    {
        // Turning centering on makes the next fetch load entries near the player and scroll to
        // them. Turning it off reloads from the top of the board.
        bOnPlayerCenteredScreen = !bOnPlayerCenteredScreen;
        if (TopOrMyLabel != null)
        {
            TopOrMyLabel.text = ((!bOnPlayerCenteredScreen) ? DMUIElement.GetUpperString("LEADERBOARD_MYSCORE") : DMUIElement.GetUpperString("LEADERBOARD_TOPSCORES"));
        }
        bPleaseCenterAroundPlayer = bOnPlayerCenteredScreen;
        // Re-selecting the current board resets the list to the top and fetches again.
        SelectLeaderboard(bFriendsScores);
    }

    private void SelectLeaderboard(bool friends)
    {
        // The list goes back to the top before the fetch, so a range fetch is centered at the
        // start.
        ScrollList.SetVirtualIndex(0);
        // On mobile the friends board is never used.
        if (Configuration.Instance != null && Configuration.Instance.CurrentGameplayPlatform == Configuration.GameplayPlatforms.Mobile)
        {
            bFriendsScores = false;
        }
        else
        {
            bFriendsScores = friends;
        }
        FetchScores();
    }

    public void OnScoresLoaded(bool success)
    {
        // The fetch flag and timer are cleared first, even when the panel is hidden and the result
        // is then ignored.
        bIsFetchingScores = false;
        CancelTimeout();
        if (IgnoreRequest)
        {
            return;
        }
        // The old highlight is dropped and every cell is redrawn from the updated cache.
        RemoveMyScoreHighlight();
        ScrollList.ForceUpdateCells();
        if (success && bPleaseCenterAroundPlayer)
        {
            if (leaderboard.PlayerOrdinal >= 0)
            {
                // Near the top the list stays at index 0. Otherwise the player gets four rows
                // above; ordinal 20 gives index 16, which puts the player in the middle of the
                // nine visible rows.
                if (ScoreCount < VISIBLE_ROWS || leaderboard.PlayerOrdinal < VISIBLE_ROWS)
                {
                    ScrollList.SetVirtualIndex(0);
                }
                else
                {
                    ScrollList.SetVirtualIndex(leaderboard.PlayerOrdinal - 4);
                }
            }
            bPleaseCenterAroundPlayer = false;
        }
        // On failure the loading panel stays up with a "no scores" message. If the player is
        // offline or the leaderboards or sessions service is unavailable, this panel is popped and
        // network error dialogs are shown.
        if (!success)
        {
            string upperString = DMUIElement.GetUpperString("NO_SCORES_FOUND");
            ShowLoadingPanel(upperString);
            if (!SingletonHttpConnection<CounterSpyApiManager>.instance.online || !SingletonHttpConnection<CounterSpyApiManager>.instance.IsServiceAvailable("leaderboards") || !SingletonHttpConnection<CounterSpyApiManager>.instance.IsServiceAvailable("sessions"))
            {
                SingletonMonoBehaviour<DMUIManager>.instance.PopPanel();
                SingletonMonoBehaviour<FrontendManager>.instance.ShowNetworkErrorDialogs();
            }
        }
        else
        {
            // On success the thumb is resized to the new count, the loading panel is hidden and
            // the visible cells are refreshed.
            UpdateFakeScrollBarSize();
            HideLoadingPanel();
            UpdateScrollList();
        }
    }

    private void ShowLoadingPanel(string labelText = null)
    {
        DMUIManager.instance.Show(LoadingPanel);
        // A null label leaves the current text in place.
        if (labelText != null)
        {
            LoadingLabel.text = labelText;
        }
    }

    private void HideLoadingPanel()
    {
        DMUIManager.instance.Hide(LoadingPanel);
    }

    private void RemoveMyScoreHighlight()
    {
        if (PlayerHighlighted != null)
        {
            // Restores the colour saved when the highlight was first applied.
            PlayerHighlighted.color = NonHighlightColor;
            PlayerHighlighted = null;
        }
    }
}
