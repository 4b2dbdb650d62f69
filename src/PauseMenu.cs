/*
 * Draws a debug pause menu with immediate-mode GUI calls each OnGUI pass: a default page that
 * restarts the level, opens the features page or loads scene 0, and a features page that toggles
 * each configuration feature and tunes aim rate, camera size and which skinned mesh is active. The
 * ShowMenu property ties visibility to game time, pausing on open and unpausing on close. While a
 * page is drawn, its screen rectangle is registered once with TouchInput as an ignore area, and it
 * is removed when the page is left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A basic pause menu.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Pause Menu")]
public class PauseMenu : MonoBehaviour {
    /// <summary>
    /// Determines the ggui state.
    /// </summary>
    public enum Modes {
        Default,
        Features
    }

    public UnityEngine.Font DefaultFont;
    public UnityEngine.Font SmallFont;

    /// <summary>
    /// Rects are in GUI coordinates; Start converts the two menu rects to screen space for the
    /// touch ignore areas.
    /// </summary>
    public Rect PauseButtonRect = new Rect(5, 5, 30, 15);
    public Rect DefaultMenuRect = new Rect(5, 5, 100, 55);
    public Rect FeaturesMenuRect = new Rect(5, 5, 150, 100);
    public float LineHeight = 25f;
    public float ButtonHeight = 20f;
    public float ButtonWidth = 30f;
    public float BorderWidth = 10f;
    public float GameOverDelay = 1f;

    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    public Modes Mode { get; set; }
    /// <summary>
    /// Gets the instance.
    /// </summary>
    public static PauseMenu Instance {
        get { return mInstance; }
    }

    private bool showMenu = false;
    private Vector2 mScrollPosition = Vector2.zero;
    /// <summary>
    /// Guards against adding the same ignore rectangle to TouchInput on every OnGUI call; cleared
    /// whenever a page is left.
    /// </summary>
    private bool mAddedIgnore = false;
    /// <summary>
    /// Set by the first Start; later instances only log an error and never replace it.
    /// </summary>
    private	static PauseMenu mInstance = null;
    private Rect mScrDefaultMenuRect;
    private Rect mScrFeaturesMenuRect;
    private List<GameObject> mActivationMeshes;
    private int mActivationIndex;

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="PauseMenu"/> should show the menu.
    /// </summary>
    /// <value><c>true</c> if show menu; otherwise, <c>false</c>.</value>
    public bool ShowMenu {
        get {
            return showMenu;
        }
        // Setting the value also pauses or unpauses DramaTime, so even setting false on a closed
        // menu calls Unpause.
        set {
            showMenu = value;
            if (showMenu) {
                DramaTime.instance.Pause();
            } else {
                DramaTime.instance.Unpause();
            }
        }			
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start() {
        if (mInstance == null) {
            mInstance = this;
        } else {
            Debug.LogError("Multiple PauseMenu instances created.");
        }

        DMGui.DefaultFont = DefaultFont;
        DMGui.SmallFont = SmallFont;
        DMGui.Init();

        // Computed once here, so later changes to the menu rects are not reflected in the ignore
        // areas.
        mScrDefaultMenuRect = TouchInput.GUIRectToScreen(DefaultMenuRect);
        mScrFeaturesMenuRect = TouchInput.GUIRectToScreen(FeaturesMenuRect);

        // Starts hidden and unpaused, with Features as the page shown on next open.
        Reset();
    }

    /// <summary>
    /// Ons the GUI.
    /// </summary>
    private void OnGUI() {
        if (ShowMenu) {
            switch (Mode) {
            case Modes.Default:
                MenuDefault();
                break;
            case Modes.Features:
                MenuFeatures();
                break;
            }
        }
    }

    /// <summary>
    /// Reset this menu to default.
    /// </summary>
    private void Reset() {
        ShowMenu = false;
        // Reopening the menu always lands on the features page, not the default one.
        Mode = Modes.Features;
        mAddedIgnore = false;
    }

    /// <summary>
    /// Menus the default.
    /// </summary>
    private void MenuDefault() {
        if (!mAddedIgnore && TouchInput.Instance != null) {
            TouchInput.Instance.AddIgnoreRectangle(mScrDefaultMenuRect);
            mAddedIgnore = true;
        }

        Rect lineRect = DefaultMenuRect;

        DMGui.Box(lineRect, "Menu");
        // Rows start one LineHeight below the box title and are inset by BorderWidth on each side.
        lineRect.x += BorderWidth;
        lineRect.y += LineHeight;
        lineRect.width -= BorderWidth * 2;
        lineRect.height = ButtonHeight;

        // Reset runs before the reload so time is unpaused and the menu closed in the reloaded
        // scene.
        if (DMGui.Button(lineRect, "Restart")) {
            Reset();
            Application.LoadLevel(Application.loadedLevel);
        }
        lineRect.y += LineHeight;
        // Leaves this page's ignore area and clears the flag so the features page registers its
        // own on the next pass.
        if (DMGui.Button(lineRect, "Features")) {
            Mode = Modes.Features;
            if (TouchInput.Instance != null) {
                TouchInput.Instance.RemoveIgnoreRectangle(mScrDefaultMenuRect);
            }
            mAddedIgnore = false;
        }
        lineRect.y += LineHeight;
        if (DMGui.Button(lineRect, "Quit to Main Menu")) {
            Reset();
            // Loads scene index 0 after closing and unpausing the menu.
            Application.LoadLevel(0);
        }
        lineRect.y += LineHeight;
    }

    /// <summary>
    /// Menus the features.
    /// </summary>
    private void MenuFeatures() {
        Configuration.Features[] enumValues = (Configuration.Features[])Enum.GetValues(typeof(Configuration.Features));
        // Sizes the box for every enum value plus four extra rows; with LineHeight 25, BorderWidth
        // 10 and 5 values this gives 25*9+10 = 235.
        float height = LineHeight * (enumValues.Length + 4) + BorderWidth;
        FeaturesMenuRect.height = height;
        Rect lineRect = FeaturesMenuRect;

        if (!mAddedIgnore && TouchInput.Instance != null) {
            TouchInput.Instance.AddIgnoreRectangle(mScrFeaturesMenuRect);
            mAddedIgnore = true;
        }

        DMGui.Box(lineRect, "Features");
        lineRect.y += LineHeight;
        lineRect.height -= LineHeight;

        Rect viewRect = lineRect;
        // Widens the scroll area by BorderWidth so its scrollbar sits beside the content rather
        // than over it.
        lineRect.width += BorderWidth;
        viewRect.y = viewRect.x = 0;
        // Scrollable content is eight rows taller than the enum count to fit the sensitivity,
        // camera, mesh and Done rows.
        viewRect.height = LineHeight * (enumValues.Length + 8);
        mScrollPosition = DMGui.BeginScrollView(lineRect, mScrollPosition, viewRect);
        lineRect.x += BorderWidth;
        // Label column width: with FeaturesMenuRect width 150, BorderWidth 10 and ButtonWidth 30,
        // it is 160 - 60 = 100, and the On/Off button column starts right after it.
        lineRect.width -= (BorderWidth * 3) + ButtonWidth;
        lineRect.height = ButtonHeight;
        viewRect = lineRect;
        viewRect.x = lineRect.x + lineRect.width;
        viewRect.width = ButtonWidth;


        foreach(var feature in enumValues) {
            // Invalid is skipped here but still counted in the heights above.
            if (feature != Configuration.Features.Invalid) {
                DMGui.Label(lineRect, feature.ToString() + ":");
                if (DMGui.Button(viewRect, Configuration.IsEnabled(feature) ? "On" : "Off")) {
                    Configuration.SetEnabled(feature, !Configuration.IsEnabled(feature));
                }
                lineRect.y += LineHeight;
                viewRect.y += LineHeight;
            }
        }

        // Sensitivity Adjust
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        // Sensitivity row is drawn only when an object tagged Player with a PlayerController
        // exists.
        PlayerController playerCont = (player != null) ? player.GetComponent<PlayerController>() : null;
        if (playerCont != null) {
            lineRect.width = FeaturesMenuRect.width - (BorderWidth * 2);
            DMGui.Label(lineRect, "Aim Touch Rate:");
            DMGui.Label(viewRect, playerCont.CurrentAimAdjustSettings.AimTouchRate.ToString());
            lineRect.y += LineHeight / 2;
            // Each slider row spends half a line on the label and half on the scrollbar, so it
            // uses one LineHeight in total.
            playerCont.CurrentAimAdjustSettings.AimTouchRate = DMGui.HorizontalScrollbar(lineRect, playerCont.CurrentAimAdjustSettings.AimTouchRate, 1f, 0f, 200f);
            lineRect.y += LineHeight / 2;
            viewRect.y += LineHeight;
        }

        // Camera Size
        Camera cam = (Camera)FindObjectOfType(typeof(Camera));
        if (cam != null) {
            DMGui.Label(lineRect, "Camera Size:");
            DMGui.Label(viewRect, cam.orthographicSize.ToString());
            lineRect.y += LineHeight / 2;
            // Orthographic size is clamped by the scrollbar to the range 1 to 20.
            cam.orthographicSize = DMGui.HorizontalScrollbar(lineRect, cam.orthographicSize, 1f, 1f, 20f);
            lineRect.y += LineHeight / 2;
            viewRect.y += LineHeight;
        }

        // Activate Mesh
        DMGui.Label(lineRect, "Activate Mesh:");
        if (DMGui.Button(viewRect, "Next")) {
            NextActivationMesh();
        }
        lineRect.y += LineHeight;
        viewRect.y += LineHeight;
        if (DMGui.Button(lineRect, "Reset")) {
            ResetActivationMesh();
        }
        lineRect.y += LineHeight;
        viewRect.y += LineHeight;

        // Closes the menu and unpauses; the scroll view is still ended below on this pass.
        if (DMGui.Button(lineRect, "Done")) {
            if (TouchInput.Instance != null) {
                TouchInput.Instance.RemoveIgnoreRectangle(mScrFeaturesMenuRect);
            }
            Reset();
        }

        DMGui.EndScrollView();
    }

    /// <summary>
    /// Disables a mesh in the current level and then iterates the index to the next mesh.
    /// </summary>
    private void NextActivationMesh() {
        // The mesh list is collected once from every skinned mesh renderer in the scene and reused
        // until ResetActivationMesh clears it.
        if (mActivationMeshes == null) {
            mActivationMeshes = new List<GameObject>();
            mActivationIndex = -1;

            object[] objectList = FindObjectsOfType(typeof(SkinnedMeshRenderer));
            foreach(SkinnedMeshRenderer meshRend in objectList) {
                mActivationMeshes.Add(meshRend.gameObject);
            }
        }

        // Index starts at -1, so the first press shows mesh 0; with 3 meshes presses go 0, 1, 2,
        // 0, and every other mesh is deactivated.
        mActivationIndex = (mActivationIndex + 1) % mActivationMeshes.Count;
        for(int i = 0; i < mActivationMeshes.Count; ++i) {
            GameObject meshObj = mActivationMeshes[i];
            meshObj.SetActive(i == mActivationIndex);
            if (i == mActivationIndex) {
                DMDebug.Log("Activating: {0}", meshObj.name);
            }
        }
    }

    /// <summary>
    /// Activates all meshes. Resets the NextMeshDeactivated function.
    /// </summary>
    private void ResetActivationMesh() {
        // Reactivates every cached mesh and drops the list, so the next press rescans the scene
        // and starts again from mesh 0.
        if (mActivationMeshes != null) {
            foreach(GameObject meshObj in mActivationMeshes) {
                meshObj.SetActive(true);
                DMDebug.Log("Resetting: {0}", meshObj.name);
            }
            mActivationMeshes = null;
        }
    }
}
