/*
 * Shows a popup with a rival's name and score, a bar whose width follows a 0–1 percent and a
 * strike-through animation. SetLabels fills the labels and resizes the frame and bars to fit the
 * text. UpdatePercent then adjusts the bar. RivalBeatAnimation plays the strike-through, hides the
 * popup through DMUIManager and then calls the supplied callback.
 */
using UnityEngine;
using System.Collections;

public class RivalMilestonePopup : DMUIElement
{
    private const float BEAT_DURATION = 3.5f;

    public float OnScreenDuration = 4.0f;
    public float Padding = 8.0f;
    public float BorderSize = 10.0f;

    public Transform LabelsRoot = null;
    public UISprite Background = null;
    public UISprite Border = null;
    public Transform StrikePercent = null;
    public Transform BeatPercentSlider = null;

    public UITweener BeatTween = null;

    public void SetLabels(string rivalName, int score)
    {
        SetLabel("Label RivalName", rivalName);
        SetLabel("Label Score", NumberFormatter.FormatNumber(score));
        UpdateSize();
    }


    public void UpdatePercent(float percent)
    {
        if (BeatPercentSlider != null)
        {
            Vector3 scale = BeatPercentSlider.transform.localScale;
            // The bar shrinks as percent grows: 0.25 leaves x at 0.75, and out-of-range values are
            // clamped first, so 1.2 gives 0.
            scale.x = 1.0f - Mathf.Clamp01(percent);
            BeatPercentSlider.transform.localScale = scale;
        }
    }

    public delegate void BeatAnimationFinished();
    private BeatAnimationFinished mCallback = null;

    public void RivalBeatAnimation(BeatAnimationFinished endCallback)
    {
        mCallback = endCallback;

        // Stopping and starting by name means a repeat call restarts the sequence rather than
        // running two, and only the latest callback is kept.
        StopCoroutine("CR_BeatAnimation");
        StartCoroutine("CR_BeatAnimation");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    private void UpdateSize()
    {
        if (LabelsRoot != null && Background != null && Border != null)
        {
            // Widths come from the labels' half-width: with extents.x 50, Padding 8 and BorderSize
            // 10, the background is 116, the border 136, both percent bars 100 and both
            // strike-through bars 108.
            Bounds labelBounds = NGUIMath.CalculateRelativeWidgetBounds(LabelsRoot);

            Vector3 backgroundScale = Background.transform.localScale;
            backgroundScale.x = (labelBounds.extents.x + Padding) * 2.0f;
            Background.transform.localScale = backgroundScale;

            Vector3 borderScale = Border.transform.localScale;
            borderScale.x = (labelBounds.extents.x + Padding + BorderSize) * 2.0f;
            Border.transform.localScale = borderScale;

            // The bars are looked up by child name, so these objects must keep these exact names.
            Transform percentBG = DMGameObject.FindChildByName(this.gameObject, "BeatPercent BG").transform;
            Vector3 backScale = percentBG.transform.localScale;
            backScale.x = labelBounds.extents.x * 2.0f;
            percentBG.transform.localScale = backScale;

            Transform percentFG = DMGameObject.FindChildByName(this.gameObject, "BeatPercent FG").transform;
            Vector3 foreScale = percentFG.transform.localScale;
            foreScale.x = labelBounds.extents.x * 2.0f;
            percentFG.transform.localScale = foreScale;

            Transform strikeThroughBG = DMGameObject.FindChildByName(this.gameObject, "Strike Through BG").transform;
            Vector3 strikeBGScale = strikeThroughBG.transform.localScale;
            strikeBGScale.x = (labelBounds.extents.x + Padding/2.0f) * 2.0f;
            strikeThroughBG.transform.localScale = strikeBGScale;

            Transform strikeThroughFG = DMGameObject.FindChildByName(this.gameObject, "Strike Through FG").transform;
            Vector3 strikeFGScale = strikeThroughFG.transform.localScale;
            strikeFGScale.x = (labelBounds.extents.x + Padding/2.0f) * 2.0f;
            strikeThroughFG.transform.localScale = strikeFGScale;
        }
    }

    private IEnumerator CR_BeatAnimation()
    {
        // StrikePercent's x-scale runs from 1 down to 0 over half a second, then the popup stays
        // up for BEAT_DURATION before hiding.
        BeatTween.Play(true, true);

        float t = 0.0f;
        float dur = 0.5f;
        while (t < dur)
        {
            t += Time.deltaTime;
            

            Vector3 scale = StrikePercent.transform.localScale;
            scale.x = 1.0f - Mathf.Clamp01(t / dur);
            StrikePercent.transform.localScale = scale;

            yield return null;
        }

        yield return new WaitForSeconds(BEAT_DURATION);

        // Hiding comes before the callback, so the callback runs only after the whole sequence has
        // finished.
        DMUIManager.instance.Hide((DMUIElement)this);

        if (mCallback != null)
            mCallback();
    }
}
