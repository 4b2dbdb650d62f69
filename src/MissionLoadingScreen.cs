/*
 * Runs a loading panel that freezes gameplay, fills in player and rival score labels, and draws a
 * dotted progress line from an origin marker toward a target marker while the level loads.
 * OnPanelShown saves and slows the physics timestep, disables input, picks one of two map and
 * progress layouts, and places the first dot. Update then reads the load progress each frame and
 * adds more dots. OnPanelHidden or OnDestroy restores the saved timing and re-enables input and
 * cameras.
 */
using System.Linq;
using UnityEngine;

public class MissionLoadingScreen : FrontendPanel
{
    public MissionLoadingScreen() : base()
    {
    }

    /// <summary>
    /// Looks up the level manager on first use and caches it. OnDestroy clears the cache, so a
    /// later lookup searches again.
    /// </summary>
    private ProceduralLevelManager director
    {
        get
        {
            if (_director == null)
            {
                _director = DMGameObject.FindComponent<ProceduralLevelManager>();
            }

            return _director;
        }
    }

    public override void OnPanelShown(bool reset)
    {
        base.OnPanelShown(reset);
        DisableUpdates();
        GameObject progressRootEast = GetChild("East");
        GameObject progressRootWest = GetChild("West");
        // True only when the next level's type is West. In that case the US map and the "West"
        // progress root are shown; otherwise the SOV map and the "East" root are shown.
        bool isEast = LevelFlow.Instance != null && LevelFlow.Instance.NextLevel != null && LevelFlow.Instance.NextLevel.LevelType == LevelDef.LevelTypes.West;
        MapSOV.SetActive(!isEast);
        MapUS.SetActive(isEast);
        _progressRoot = isEast ? progressRootWest : progressRootEast;
        GameObject inactiveProgressRoot = !isEast ? progressRootWest : progressRootEast;
        _progressRoot.SetActive(true);
        inactiveProgressRoot.SetActive(false);
        _progressDotColor = FrontendLayout.LayoutColor.Base1;
        GameObject scoreLabels = GetChild("ScoreLabels");
        UILabel playerNameLabel = DMGameObject.FindChildComponentByName<UILabel>(scoreLabels, "PlayerNameLabel");
        UILabel playerScoreLabel = DMGameObject.FindChildComponentByName<UILabel>(scoreLabels, "PlayerScoreLabel");
        UILabel rivalNameLabel = DMGameObject.FindChildComponentByName<UILabel>(scoreLabels, "RivalNameLabel");
        UILabel rivalScoreLabel = DMGameObject.FindChildComponentByName<UILabel>(scoreLabels, "RivalScoreLabel");
        string playerName = SingletonHttpConnection<CounterSpyApiManager>.initialized ? SingletonHttpConnection<CounterSpyApiManager>.instance.displayName : string.Empty;

        // If the API manager is not initialized or has no display name, the localized score
        // caption is used in place of a name.
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = DMUIElement.GetUpperString("STAT_SCORE");
        }

        playerNameLabel.text = playerName;

        if (GameStateManager.IsInitialized)
        {
            playerScoreLabel.text = NumberFormatter.FormatNumber(GameStateManager.scoreModel.CurrentCampaignScore);
        }
        else
        {
            playerScoreLabel.text = string.Empty;
        }

        // Tutorial levels blank both player labels, overriding the values set above.
        if (LevelFlow.Instance != null && LevelFlow.Instance.NextLevel != null && LevelFlow.Instance.NextLevel.LevelType == LevelDef.LevelTypes.Tutorial)
        {
            playerNameLabel.text = string.Empty;
            playerScoreLabel.text = string.Empty;
        }

        if (GameStateManager.IsInitialized && GameStateManager.scoreModel.HasRival)
        {
            PlayerScore rival = GameStateManager.scoreModel.Rival;
            rivalNameLabel.text = DMUIElement.GetUpperString("STAT_RIVAL") + "        " + rival.displayName;
            rivalScoreLabel.text = NumberFormatter.FormatNumber(rival.score);
        }
        else
        {
            rivalNameLabel.text = string.Empty;
            rivalScoreLabel.text = string.Empty;
        }

        GameObject target = DMGameObject.FindChildByName(_progressRoot, "Target");
        _progressDestination = target.transform.localPosition;
        GameObject origin = DMGameObject.FindChildByName(_progressRoot, isEast ? "West Origin" : "East Origin");
        _progressOrigin = origin.transform.localPosition;
        string targetLabelName = isEast ? "WestTargetLabel" : "EastTargetLabel";

        UILabel nextLevelLabel = DMGameObject.FindChildComponentByName<UILabel>(_progressRoot, targetLabelName);

        if (LevelFlow.Instance != null && LevelFlow.Instance.NextLevel != null)
        {
            nextLevelLabel.text = LevelFlow.Instance.GetLevelName(LevelFlow.Instance.NextLevel);

        }

        // Dot count is the path length divided by the fixed 50-unit spacing, rounded up. For
        // example, a 230-unit path gives 4.6, which rounds up to 5 dots.
        _originToTargetVec = _progressDestination - _progressOrigin;
        _originToTargetDistance = _originToTargetVec.magnitude;
        _numberOfTotalProgressDots = Mathf.CeilToInt(_originToTargetDistance / _distanceBetweenProgressDots);
        // Resetting the progress and the shown count lets a reused panel start a fresh path. The
        // call below always places the origin dot, because at zero progress one dot is due.
        _storedProgress = 0f;
        _numberOfProgressDotsShown = 0;
        _progressStarted = true;
        AddProgressDots();
    }

    public override void OnPanelHidden(bool bForward)
    {
        EnableUpdates();
    }

    private void AddProgressDots()
    {
        // Shows one dot more than the filled fraction of the total. With 5 total dots, progress
        // 0.45 gives floor(2.25)+1 = 3 dots. Only progress 1.0 reaches 6, which is the only value
        // that adds the extra finish dot.
        int maxDotsToShow = Mathf.FloorToInt(_storedProgress * _numberOfTotalProgressDots) + 1;

        while (_numberOfProgressDotsShown < maxDotsToShow)
        {
            bool isFinalDot = _numberOfProgressDotsShown == _numberOfTotalProgressDots;
            bool isPenultimateDot = _numberOfProgressDotsShown == _numberOfTotalProgressDots - 1;
            GameObject newDot = DMGameObject.Instantiate(_progressRoot, isFinalDot ? finishedDotPrefab : progressDotPrefab, true);
            newDot.transform.localPosition = _progressOrigin;

            // Dot i is placed i/(total-1) of the way along the path. With 5 total dots, dot 1 sits
            // at 1/4 and dot 4 lands on the target itself. The finish dot is then pinned exactly
            // to the target.
            if (_numberOfProgressDotsShown >= 1)
            {
                int divisor = _numberOfTotalProgressDots - 1;
                int dividend = _numberOfProgressDotsShown;
                newDot.transform.localPosition += _originToTargetVec * ((float)dividend / (float)divisor);

                if (isFinalDot)
                {
                    newDot.transform.localPosition = _progressOrigin + _originToTargetVec;
                }
            }

            UISprite newDotSprite = newDot.GetComponentInChildren<UISprite>();
            newDotSprite.color = FrontendLayout.instance.GetColor(_progressDotColor);

            // The dot at index total-1 already lands on the target, so it is hidden and does not
            // show under the finish marker.
            if (isPenultimateDot)
            {
                newDotSprite.alpha = 0f;
            }

            // The finish dot appears only at full progress. It is drawn at double size, and the
            // target particle effects are switched off.
            if (isFinalDot)
            {
                newDot.transform.localScale *= 2f;

                if (targetParticlesUS != null)
                {
                    targetParticlesUS.SetActive(false);
                }

                if (targetParticlesSOV != null)
                {
                    targetParticlesSOV.SetActive(false);
                }
            }

            _numberOfProgressDotsShown++;
        }
    }

    protected override void Update()
    {
        base.Update();

        if (!_progressStarted)
        {
            return;
        }

        // The live camera is disabled on every frame while the panel shows, so a camera that
        // becomes active during loading is also turned off.
        if (showing && CameraManager.LiveCamera)
        {
            CameraManager.LiveCamera.enabled = false;
        }

        // The unity null check skips the lookup if the manager is missing or destroyed. Mathf.Max
        // keeps progress from going backward, so dots are never removed.
        if (director)
        {
            _storedProgress = Mathf.Max(_storedProgress, director.GetLoadProgress());
        }

        AddProgressDots();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Restoring here as well as in OnPanelHidden brings back the time settings and input if
        // the panel is destroyed without being hidden.
        EnableUpdates();
        _director = null;
    }

    private void DisableUpdates()
    {
        // The flag makes repeated calls harmless. Without it, a second call would save the
        // already-changed 10-second timestep as the original value.
        if (!_updatesDisabled)
        {
            _updatesDisabled = true;
            _savedOriginalPhysicsTimestepDelta = Time.fixedDeltaTime;
            _savedOriginalMaxTimestepDelta = Time.maximumDeltaTime;
            // A 10-second fixed step makes physics updates almost stop while loading. The maximum
            // delta is saved and restored but is not changed here.
            Time.fixedDeltaTime = 10f;

            if (InputMap.Instance != null)
            {
                InputMap.Instance.Enabled = false;
            }
        }
    }

    private void EnableUpdates()
    {
        if (_updatesDisabled)
        {
            _updatesDisabled = false;

            if ((bool)CameraManager.LiveCamera)
            {
                CameraManager.LiveCamera.enabled = true;
            }

            if ((bool)CameraManager.PostEffectCamera)
            {
                CameraManager.PostEffectCamera.enabled = true;
            }

            Time.fixedDeltaTime = _savedOriginalPhysicsTimestepDelta;
            Time.maximumDeltaTime = _savedOriginalMaxTimestepDelta;
            InputMap.Instance.Enabled = true;
        }
    }

    public GameObject MapSOV;
    public GameObject MapUS;
    public GameObject progressDotPrefab;
    public GameObject finishedDotPrefab;
    public GameObject targetParticlesUS;
    public GameObject targetParticlesSOV;

    private const float _distanceBetweenProgressDots = 50f;
    private float _distanceToTarget;
    private FrontendLayout.LayoutColor _progressDotColor;
    private bool _progressStarted;
    private float _storedProgress;
    private GameObject _progressRoot;
    private Vector3 _progressOrigin;
    private Vector3 _progressDestination;
    private Vector3 _originToTargetVec;
    private float _originToTargetDistance;
    private int _numberOfTotalProgressDots;
    private int _numberOfProgressDotsShown;
    private ProceduralLevelManager _director;
    private bool _updatesDisabled;
    private float _savedOriginalPhysicsTimestepDelta;
    private float _savedOriginalMaxTimestepDelta;
}
