/*
 * Controls Time.timeScale for slow-motion effects: immediate changes, timed interpolations,
 * delayed shifts queued by start time, and pausing. All timing uses Time.realtimeSinceStartup so
 * it is unaffected by the scale it changes. Update applies the next due queued shift and advances
 * any running interpolation. Pause freezes the scale at 0, and Unpause moves every stored start
 * time forward by the paused time so shifts resume where they stopped.
 */
using UnityEngine;
using System.Collections.Generic;

public class DramaTime : SingletonMonoBehaviour<DramaTime> {
    public bool affectAudio;

    private bool _paused;
    private float _pausedAt;
    private float _pausedTimeScale;

    private List<DramaTimeMoment> _moments = new List<DramaTimeMoment>();

    /// <summary>
    /// Zero means no interpolation is running; Unpause and Update test for a positive value.
    /// </summary>
    private float targetTimeShiftStartedAt { get; set; }

    private float targetTimeShiftDuration { get; set; }

    private float previousTimeScale { get; set; }

    public float targetTimeScale { get; protected set; }

    public bool IsPaused { get { return _paused; } }

    public void Pause() {
        // Repeated calls are ignored so the saved scale isn't overwritten with 0.
        if (_paused) {
            return;
        }

        _paused = true;
        _pausedAt = Time.realtimeSinceStartup;
        _pausedTimeScale = Time.timeScale;
        Time.timeScale = 0f;
    }

    public void Unpause() {
        if (!_paused) {
            return;
        }

        _paused = false;
        float pausedDuration = Time.realtimeSinceStartup - _pausedAt;

        // For example, a shift started at 10 s and paused at 11 s for 3 s moves its start to 13 s,
        // so one second has still elapsed on resume.
        if (targetTimeShiftStartedAt > 0f) {
            targetTimeShiftStartedAt += pausedDuration;
        }

        for (int c = _moments.Count - 1; c >= 0; c--) {
            _moments[c].startAt += pausedDuration;
        }

        Time.timeScale = _pausedTimeScale;
    }

    public void ChangeTimeScale(float timeScale) {
        ShiftTimeScale(timeScale, 0f);
    }

    /// <summary>
    /// With a positive duration the scale doesn't change now; Update interpolates from the scale at
    /// call time. A zero or negative duration applies at once and cancels any running shift. Audio
    /// pitch is set to the target right away in both cases.
    /// </summary>
    public void ShiftTimeScale(float timeScale, float shiftDuration) {
        if (shiftDuration > 0f) {
            targetTimeScale = timeScale;
            targetTimeShiftStartedAt = Time.realtimeSinceStartup;
            targetTimeShiftDuration = shiftDuration;
            previousTimeScale = Time.timeScale;
        }
        else {
            targetTimeShiftStartedAt = 0f;
            Time.timeScale = timeScale;
        }

        if (affectAudio) {
            AudioSetManager.Instance.SetGlobalPitchModifier(timeScale);
        }
    }

    public void QueueShiftTimeScale(float delay, float timeScale, float shiftDuration) {
        if (delay > 0f) {
            DramaTimeMoment moment = new DramaTimeMoment();
            moment.startAt = Time.realtimeSinceStartup + delay;
            moment.timeScale = timeScale;
            moment.shiftDuration = shiftDuration;

            // Keeps the queue sorted by start time by inserting after the last moment that starts
            // strictly earlier, so a new moment goes ahead of existing ones with the same start
            // time.
            for (int c = _moments.Count - 1; c >= 0; c--) {
                if (_moments[c].startAt < moment.startAt) {
                    _moments.Insert(c + 1, moment);
                    return;
                }
            }

            _moments.Insert(0, moment);
        }
        else {
            // A delay of zero or less skips the queue and shifts at once.
            ShiftTimeScale(timeScale, shiftDuration);
        }
    }

    public void ClearQueue() {
        // Drops pending moments but leaves any running interpolation going.
        _moments.Clear();
    }

    private void Update() {
        if (_paused) {
            return;
        }

        // At most one queued moment starts per frame.
        if (_moments.Count > 0) {
            DramaTimeMoment nextMoment = _moments[0];
            if (Time.realtimeSinceStartup >= nextMoment.startAt) {
                ShiftTimeScale(nextMoment.timeScale, nextMoment.shiftDuration);
                _moments.RemoveAt(0);
            }
        }

        if (targetTimeShiftStartedAt > 0f) {
            float elapsedTimeShiftDuration = Time.realtimeSinceStartup - targetTimeShiftStartedAt;
            // Example: from 1 toward 0.25 over 1 s, 0.5 s in gives ratio 0.5 and scale 0.625.
            // Clamp01 makes any overshoot land exactly on 1 so the shift ends.
            float ratio = Mathf.Clamp01(elapsedTimeShiftDuration / targetTimeShiftDuration);
            Time.timeScale = Mathf.Lerp(previousTimeScale, targetTimeScale, ratio);
            if (ratio == 1f) {
                targetTimeShiftStartedAt = 0f;
            }
        }
    }

    /// <summary>
    /// A pending shift request; startAt is in realtimeSinceStartup seconds.
    /// </summary>
    private class DramaTimeMoment {
        public float startAt;
        public float timeScale;
        public float shiftDuration;
    }
}
