using UnityEngine;

/// <summary>
/// Manage single and multiple selections
/// 
/// Usage:
/// - Attach the script to an empty game object called "Game Manager" and set selection settings
/// - Attach the selection maker to an existing child of "Game Manager" called "Selection Marker"
/// - Set the prefab as the Selection Marker default
/// - Attach a collider to the game object to be selectable
/// - Attach the Selectable script and assign settings
/// - Game objects on the Target group can be selected by holding down the screen by some time
/// </summary>
[AddComponentMenu("Welvidex/Input/SelectionManager")]
public class SelectionManager : MonoBehaviour
{
    /// <summary>
    /// Selection mode
    /// </summary>
    public enum Modes
    {
        Tap,
        Hold
    }

    /// <summary>
    /// Selection groups
    /// </summary>
    public enum Groups
    {
        Movement,
        Target
    }

    /// <summary>
    /// Selection data
    /// </summary>
    private class SelectionData
    {
        public SelectionData() {}

        public GameObject Marker {
            get;
            set;
        }
        public SelectionMarker SelectionMarker {
            get;
            set;
        }
    } // SelectionData

    // The selection sphere radius
    public float SelectionRadius = 1.0f;

    // The time to trigger a selection by holding down
    public float SelectionTapTime = 0.25f;

    // The limit for floor selection
    public float SelectionFloorDist = 2.0f;

    // Is the selection marker enabled?
    public bool SelectionMarkerEnabled = true;

    // The selection marker prefab
    public GameObject SelectionMarker;

    // Selection offset (makes the selection feel like it's above)
    public Vector2 SelectionOffset;

    // Singleton instance
    public static SelectionManager Instance {
        get;
        private set;
    }

    // Selection data
    private SelectionData[] mSelections = new SelectionData[System.Enum.GetValues(typeof(Groups)).Length];

    // Whether a selection has happened
    private bool mDidSelect;

    // Plane representing the gameplay area
    private Plane mGameplayPlane = new Plane(new Vector3(0f, 0f, 1f), 0f);

    // Whether the selection is locked
    private bool mIsSelectionLocked;

    // Camera
    private Camera mActiveCamera;

    // Touch input
    private TouchInput mTouchInput;

    /// <summary>
    /// Get selection state
    /// </summary>
    public GameObject SelectedObject(Groups g)
    {
        // The slots are filled in Start, so calling this before Start throws
        // NullReferenceException.
        if (mSelections[(int)g].SelectionMarker != null)
        {
            return mSelections[(int)g].SelectionMarker.SelectedObject;
        }
        return null;
    }

    /// <summary>
    /// Get current selection position
    /// </summary>
    public Vector3 SelectedPosition(Groups g)
    {
        if (mSelections[(int)g].SelectionMarker != null)
        {
            return mSelections[(int)g].SelectionMarker.SelectedPosition;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Gets whether selection happened
    /// </summary>
    public bool DidSelect()
    {
        return mDidSelect;
    }

    /// <summary>
    /// Whether an object is selected
    /// </summary>
    public bool IsSelection(Groups g)
    {
        return SelectedObject(g) != null;
    }

    /// <summary>
    /// Clear current selection
    /// </summary>
    public void ClearSelection(Groups g) {
        if (mSelections[(int)g].SelectionMarker != null)
        {
            mSelections[(int)g].SelectionMarker.SelectedObject = null;
            mSelections[(int)g].SelectionMarker.SelectedPosition = Vector3.zero;
            mSelections[(int)g].SelectionMarker.transform.position = Vector3.zero;
            // Without a marker prefab, SelectionMarker stays null and clearing does nothing.
            mSelections[(int)g].Marker.SetActive(false);
        }
    }

    /// <summary>
    /// Select at screen
    /// </summary>
    public void SelectAtScreen(Vector2 screenPos, Modes mode, Groups g) {
        SelectionData data = mSelections[(int)g];
        if (!data.SelectionMarker) {
            return;
        }

        // Only hold selections get SelectionOffset. For example, an offset of (0, 40) picks the
        // point 40 pixels above the finger.
        screenPos = GetOffsetPosition(screenPos, mode == Modes.Hold);

        // Search object
        GameObject obj = null;
        Vector3 selectPos = Vector3.zero;
        // Objects win over floor, and floor is tried only on taps. When neither is hit, the marker
        // moves to the gameplay-plane point with no object selected.
        if (ObjectAtScreen(screenPos, g, out obj, out selectPos)
            || (mode == Modes.Tap && FloorAtScreen(screenPos, g, out obj, out selectPos)))
        {
            data.SelectionMarker.transform.position = selectPos;
            data.SelectionMarker.SelectedObject = obj;
            data.SelectionMarker.SelectedPosition = selectPos;
        }
        else
        {
            selectPos = GetGameplayPosition(screenPos);
            data.SelectionMarker.SelectedObject = null;
            data.SelectionMarker.SelectedPosition = selectPos;
            data.SelectionMarker.transform.position = selectPos;
        }

        // Enable marker
        data.Marker.SetActive(SelectionMarkerEnabled);
    }

    /// <summary>
    /// Get gameplay position at screen point
    /// </summary>
    public Vector3 GetGameplayPosition(Vector2 screenPos)
    {
        Ray touchRay = mActiveCamera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, mActiveCamera.nearClipPlane));

        float selectDist = 0f;
        // The raycast fails when the ray is parallel to the plane or the plane lies behind the
        // camera, and the ray origin is returned instead.
        if (mGameplayPlane.Raycast(touchRay, out selectDist))
        {
            Vector3 touchPos = touchRay.origin + touchRay.direction * selectDist;
            return touchPos;
        } else {
            Debug.LogError("Touch ray doesn't intersect with gameplay plane");
            return touchRay.origin;
        }
    }

    /// <summary>
    /// Update selection
    /// </summary>
    public void UpdateSelection() {
        bool hasSelectTarget = true;
        bool hasMovementTarget = true;

        // A new touch 0 resets mDidSelect.
        if (mTouchInput.IsPressed(0))
        {
            // Clear selection flag on start touch
            mDidSelect = false;
        }

        // Order matters: cancel first, then tap release, then hold. A release within
        // SelectionTapTime is therefore always handled as a tap.
        if (mTouchInput.IsCancel()) {
            // Clear any selection upon cancel
            ClearSelection(Groups.Movement);
            ClearSelection(Groups.Target);
            mDidSelect = false;
        }
        else if (mTouchInput.IsReleased(0) && mTouchInput.TouchTime(0) <= SelectionTapTime
                 && mTouchInput.TouchDelta(0).sqrMagnitude < mTouchInput.HoldMaxMove * mTouchInput.HoldMaxMove)
        {
            // Select if touch is release on under time and the touch didn't move too much
            if (hasSelectTarget && SelectedObject(Groups.Target) == null) {
                // A tap needs release within SelectionTapTime and movement under HoldMaxMove. For
                // example, a HoldMaxMove of 10 allows a squared delta below 100.
                SelectAtScreen(mTouchInput.TouchPosition(0), Modes.Tap, Groups.Target);

                if (SelectedObject(Groups.Target) != null) {
                    mDidSelect = true;
                    mIsSelectionLocked = true;
                }
            }

            // Movement is only tried if the target tap selected nothing, so one tap selects at
            // most one group.
            if (hasMovementTarget && !mDidSelect)
            {
                SelectAtScreen(mTouchInput.TouchPosition(0), Modes.Tap, Groups.Movement);

                if (SelectedObject(Groups.Movement) != null) {
                    mDidSelect = true;
                }
                else
                {
                    ClearSelection(Groups.Movement);
                }
            }
        } else if (hasSelectTarget && mTouchInput.IsDown(0)
                  && mTouchInput.TouchTime(0) > SelectionTapTime
                  && (mTouchInput.TouchDelta(0).sqrMagnitude < mTouchInput.HoldMaxMove * mTouchInput.HoldMaxMove || mDidSelect)
                  && !mIsSelectionLocked)
        {
            // This runs every frame while held, so the target follows the finger. Once mDidSelect
            // is set, the movement limit no longer applies. A locked selection blocks this.
            SelectAtScreen(mTouchInput.TouchPosition(0), Modes.Hold, Groups.Target);

            mDidSelect = true;
        }
        else if (mTouchInput.IsReleased(0) && SelectedObject(Groups.Target) != null) {
            // Releasing with a target selected locks it, so later holds do not replace it.
            mIsSelectionLocked = true;
        }

        // Clear selection if finger is released and there is no selection
        if (mTouchInput.IsReleased(0) && SelectedObject(Groups.Target) == null)
        {
            ClearSelection(Groups.Target);
            mDidSelect = false;
        }

        // Unlock locked selection
        if (SelectedObject(Groups.Target) == null) {
            // The lock lasts only while a target object is selected.
            mIsSelectionLocked = false;
        }
    }

    /// <summary>
    /// Initialize singleton
    /// </summary>
    public void Awake() {
        // Create singleton instance
        if (Instance == null) {
            // Set in Awake so other scripts' Start can use it. A second instance logs an error and
            // the first one is kept.
            Instance = this;
        } else {
            Debug.LogError("Multiple SelectionManager instances created.");
        }
    }

    public void Start() {
        // Find camera
        mActiveCamera = (Camera)FindObjectOfType(typeof(Camera));
        if (!mActiveCamera) {
            Debug.LogError("SelectionManager: Couldn't find a camera");
        }

        // Find touch input
        mTouchInput = (TouchInput)FindObjectOfType(typeof(TouchInput));
        if (!mTouchInput)
        {
            Debug.LogError("SelectionManager: Couldn't find TouchInput");
        }

        // Initialize all selection data
        foreach (Groups group in System.Enum.GetValues(typeof(Groups))) {
            SelectionData data = new SelectionData();
            mSelections[(int)group] = data;
            if (SelectionMarker != null) {
                // Each group gets its own marker instance. Without a prefab, the select methods
                // return early for every group.
                data.Marker = (GameObject)Instantiate(SelectionMarker);
                data.SelectionMarker = data.Marker.GetComponent<SelectionMarker>();
            }
            // Every marker starts hidden and empty.
            ClearSelection(group);
        }

        if (SelectionMarker == null) {
            Debug.LogError("SelectionManager: Missing SelectionMarker prefab");
        }
    }

    private Vector2 GetOffsetPosition(Vector2 screenPos, bool offset) {
        if (offset) {
            return screenPos + SelectionOffset;
        } else {
            return screenPos;
        }
    }

    private bool ObjectAtScreen(Vector2 screenPos, Groups g, out GameObject obj, out Vector3 pos) {
        obj = null;
        pos = Vector3.zero;

        Ray touchRay = mActiveCamera.ScreenPointToRay(new Vector3(screenPos.x,
                                                                  screenPos.y,
                                                                  mActiveCamera.nearClipPlane));
        // Scan objects on ray
        RaycastHit[] predictedPositionHits = Physics.SphereCastAll(touchRay, SelectionRadius);
        float nearestDist = Mathf.Infinity;
        foreach (RaycastHit hit in predictedPositionHits)
        {
            // Get selectable object/attachment
            GameObject hitObject = hit.collider.gameObject;
            Selectable shape = hitObject.GetComponent<Selectable>();
            if (shape != null && shape.SelectionGroup == g && hit.distance < nearestDist)
            {
                nearestDist = hit.distance;
                obj = hitObject;
                pos = hit.point;
            }
        }

        return obj != null;
    }

    private bool FloorAtScreen(Vector2 screenPos, Groups g, out GameObject obj, out Vector3 pos) {
        obj = null;
        pos = Vector3.zero;

        Vector3 touchPos = GetGameplayPosition(screenPos);
        // Casts straight down from the plane point, up to SelectionFloorDist (for example 2
        // units). Only Floor selectables of the same group count.
        Ray touchRay = new Ray(touchPos, Vector3.down);

        RaycastHit hit;
        if (Physics.SphereCast(touchRay, SelectionRadius, out hit, SelectionFloorDist)) {
            GameObject hitCollider = hit.collider.gameObject;
            Selectable shape = hit.collider.gameObject.GetComponent<Selectable>();
            if (shape && shape.SelectionType == Selectable.Type.Floor && shape.SelectionGroup == g) {
                obj = hitCollider;
                pos = hit.point;
            }
        }

        return obj != null;
    }
} // SelectionManager
