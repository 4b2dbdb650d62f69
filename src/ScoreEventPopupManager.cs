/*
 * Turns events from the game's ScoreModel into on-screen score popups. While enabled, the
 * component subscribes to ScoreModel.ScoreEvent and queues each event. Update drains the queue
 * every frame, folding headshot and stealth bonuses into a kill or tranquilize event and building
 * a localized caption with combo markers. Only events with a caption and a positive total reach
 * ScorePopupManager.ShowScorePopup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreEventPopupManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second copy logs an error but still takes over the
    /// reference.
    /// </summary>
    public static ScoreEventPopupManager Instance;

    struct ScorePopupEvent
    {
        public StatsEventTypes type;
        public int score;
        public int stealthCombo;
        public int streakCombo;
        public GameObject refObject;
    }

    /// <summary>
    /// Exists only while enabled with a score model present; ProcessScoreEvent appends to it and
    /// Update empties it.
    /// </summary>
    List<ScorePopupEvent> eventList = null;

    void Awake()
    {
        if (Instance != null)
            Debug.LogError("[ScoreComboManager] Detected more than one instance of ScoreComboManager!");

        Instance = this;
    }

    void OnEnable()
    {
        ScoreModel model = GameStateManager.scoreModel;
        if (model != null)
        {
            // The list is created only when a model exists, which is also the only case in which
            // OnScoreEvent is subscribed and can add to it.
            eventList = new List<ScorePopupEvent>();
            model.ScoreEvent += OnScoreEvent;
        }
    }

    void OnDisable()
    {
        ScoreModel model = GameStateManager.scoreModel;
        if (model != null)
        {
            eventList = null;
            model.ScoreEvent -= OnScoreEvent;
        }

    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        // Events are taken from the front, in the order raised; the merge step below can also
        // remove later entries.
        while (eventList != null && eventList.Count > 0)
        {
            ScorePopupEvent scoreEvent = eventList[0];
            eventList.RemoveAt(0);

            string localizedName = null;
            int totalScore = scoreEvent.score;

            int stealthCombo = scoreEvent.stealthCombo;
            int streakCombo = scoreEvent.streakCombo;

            bool hasHeadshot = false;
            bool hasStealth = false;
            bool hasTranq = false;
            bool hasStealthCombo = false;

            switch (scoreEvent.type)
            {
                case StatsEventTypes.EnemyTranquilized:
                case StatsEventTypes.EnemyKilled:
                    {
                        // Every HeadShot and StealthKill event still queued is folded into this
                        // kill, wherever it sits: kill 100 plus headshot 50 totals 150 with the
                        // headshot caption. index advances only when nothing is removed, since
                        // RemoveAt shifts the next entry into the same slot.
                        if (eventList.Count > 0)
                        {
                            int loopGuard = 0;
                            int index = 0;
                            while (index < eventList.Count)
                            {
                                ++loopGuard;

                                // After 9999 iterations the scan stops and keeps whatever it has
                                // merged so far.
                                if (loopGuard > 9999)
                                {
                                    Debug.LogError("ScoreEventPopupManager: Overflow while looking for subsequent events!");
                                    break;
                                }

                                if (eventList[index].type == StatsEventTypes.HeadShot)
                                {
                                    hasHeadshot = true;
                                    ScorePopupEvent otherEvent = eventList[index];
                                    totalScore += otherEvent.score;
                                    eventList.RemoveAt(index);
                                }
                                else if (eventList[index].type == StatsEventTypes.StealthKill)
                                {
                                    hasStealth = true;
                                    ScorePopupEvent otherEvent = eventList[index];
                                    totalScore += otherEvent.score;
                                    eventList.RemoveAt(index);
                                }
                                else
                                    ++index;
                            }
                        }

                        hasTranq = scoreEvent.type == StatsEventTypes.EnemyTranquilized;

                        // The weak guard string is used when the event has no object or that
                        // object has no AIController.
                        string enemyType = "STAT_SCORE_GUARD_TYPE_WEAK";
                        if (scoreEvent.refObject != null)
                        {
                            AIController ai = scoreEvent.refObject.GetComponent<AIController>();
                            if (ai != null)
                                enemyType = ai.EnemyType;
                        }
                        string guardName = DMUIElement.GetString(enemyType);
                        string killKind = DMUIElement.GetString("STAT_SCORE_KILL");
                        // Only one kind is shown, with headshot ranked above tranquilized and
                        // tranquilized above stealth.
                        if (hasHeadshot)
                            killKind = DMUIElement.GetString("STAT_SCORE_KILL_HEADSHOT");
                        else if (hasTranq)
                            killKind = DMUIElement.GetString("STAT_SCORE_KILL_TRANQUILIZED");
                        else if (hasStealth)
                            killKind = DMUIElement.GetString("STAT_SCORE_KILL_STEALTH");

                        // The bracketed codes are NGUI colour tags closed by [-]. With
                        // stealthCombo 2 and streakCombo 3, the caption reads kind - guard ( x2 x3
                        // ); a streak of 1 adds nothing.
                        string comboOnlyText = string.Empty;
                        if (stealthCombo > 0)
                        {
                            hasStealthCombo = true;
                            comboOnlyText = " [9DCCD4]x" + stealthCombo + "[-]";
                        }

                        string multiplierText = string.Empty;
                        if (streakCombo > 1)
                            multiplierText = " [FDDC70]x" + streakCombo + "[-]";


                        if (comboOnlyText.Length > 0 || multiplierText.Length > 0)
                        {
                            localizedName = string.Format("{0} - {1} ({2}{3} )", killKind, guardName, comboOnlyText, multiplierText);
                        }
                        else
                        {
                            localizedName = string.Format("{0} - {1}", killKind, guardName);
                        }
                    }
                    break;

                case StatsEventTypes.EnemySurrendered:
                    localizedName = DMUIElement.GetString("STAT_SCORE_ENEMY_SURRENDERED");
                    break;

                case StatsEventTypes.Sabotage:
                    localizedName = DMUIElement.GetString("STAT_SCORE_COLLECTED_LAUNCH_PLANS");
                    break;

                case StatsEventTypes.CameraDestroyed:
                    localizedName = DMUIElement.GetString("STAT_SCORE_CAMERA_DESTROYED");
                    break;

                case StatsEventTypes.CameraArmoredDestroyed:
                    localizedName = DMUIElement.GetString("STAT_SCORE_ARMOURED_CAMERA_DESTROYED");
                    break;

                // Other types, including a HeadShot or StealthKill with no kill left to merge
                // into, get no caption and so show no popup.
                default:
                    localizedName = null;
                    totalScore = scoreEvent.score;
                    break;
            }

            // A zero or negative total also skips the popup, even when a caption was built.
            if (totalScore > 0 && localizedName != null)
            {
                ScorePopupManager.ShowScorePopup(localizedName, totalScore, hasStealthCombo);
            }
        }

        if (eventList != null)
            eventList.Clear();
    }

    private void OnScoreEvent(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int score, int stealthCombo, int streakCombo)
    {
        ProcessScoreEvent(type, count, refObject, position, score, stealthCombo, streakCombo);
    }

    private void ProcessScoreEvent(StatsEventTypes type, int count, GameObject refObject, Vector3 position, int score, int stealthCombo, int streakCombo)
    {
        ScorePopupEvent scoreEvent = new ScorePopupEvent();
        scoreEvent.score = score;
        scoreEvent.type = type;
        scoreEvent.stealthCombo = stealthCombo;
        scoreEvent.streakCombo = streakCombo;
        scoreEvent.refObject = refObject;

        // Events are only queued here, so popups are built in Update rather than inside the
        // ScoreModel callback.
        eventList.Add(scoreEvent);
    }
}
