/*
 * Shows a set of progress sliders while the menu is displayed, filling them to SearchRatio every
 * frame and registering itself in MenuDict for the lifetime of the object. When FlickerTime is
 * positive, one slider is hidden at a time and the hidden one changes every FlickerTime seconds.
 */
using UnityEngine;
using System;

[AddComponentMenu("Welvidex/Menus/Searchable Menu")]
public class SearchableMenu : InteractableMenu {
    public UISlider[] ProgressBars;
    public float FlickerTime;

    private float mLastFlicker;
    private int mFlickerIndex;

    public float SearchRatio { get; set; }

    public override void Display() {
        // Display and Hide both reset progress to zero so a new search starts empty.
        SearchRatio = 0f;
        mLastFlicker = 0f;
        SetSliderValues(SearchRatio);
        SetSlidersActive(true);
        base.Display();
    }
    public override void Hide() {
        base.Hide();
        SearchRatio = 0f;
        SetSliderValues(SearchRatio);
        SetSlidersActive(false);
    }

    public override void OnAwoken() {
        base.OnAwoken();
        MenuDict.Add<SearchableMenu>(this);
    }

    public override void OnStarted() {
        base.OnStarted();
        SetSlidersActive(false);
    }
    public override void OnDestroyed() {
        MenuDict.Remove<SearchableMenu>();
        base.OnDestroyed();
    }
    public void Update() {
        if (IsDisplayed) {
            SetSliderValues(SearchRatio);
            SetSlidersActive(true);
        }
    }

    private void SetSliderValues(float val) {
        if (ProgressBars != null) {
            foreach(UISlider slider in ProgressBars) {
                if (slider != null) {
                    slider.sliderValue = val;
                }
            }
        }
    }
    private void SetSlidersActive(bool active) {
        // Picks a new hidden slider index that always differs from the previous one: with 4
        // sliders and previous index 2, Range returns 0 to 2, mapped to 0, 1 or 3.
        if (FlickerTime > 0f && mLastFlicker + FlickerTime < Time.time) {
            mLastFlicker = Time.time;
            int newFlicker = UnityEngine.Random.Range(0, ProgressBars.Length - 1);
            mFlickerIndex = (newFlicker < mFlickerIndex) ? newFlicker : newFlicker + 1;
        }

        if (ProgressBars != null) {
            int sliderIndex = 0;
            foreach(UISlider slider in ProgressBars) {
                if (slider != null) {
                    // Index is counted for null slots too, so the flicker index refers to
                    // positions in ProgressBars.
                    bool sliderActive = active && (FlickerTime <= 0f || sliderIndex != mFlickerIndex);
                    slider.gameObject.SetActive(sliderActive);
                }
                sliderIndex++;
            }
        }
    }
}
