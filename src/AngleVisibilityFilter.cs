using UnityEngine;

/// <summary>
/// Binds special filters to children that display or hide them depending
/// upon the camera angle.
/// </summary>
[AddComponentMenu("Welvidex/Rendering/Angle Visibility Filter")]
public class AngleVisibilityFilter : MonoBehaviour 
{
    /// <summary>
    /// Inner group for parameterization of the visibility test.
    /// </summary>
    [System.Serializable]
    public class Group
    {
        public Vector3     Forward;
        public float       AngleThreshold;
        public bool        Bidirectional;

        public Renderer[]   Children;
    }

    /// <summary>
    /// Visibility groups to parameterize.
    /// </summary>
    public Group[]  Groups;

    /// <summary>
    /// Parent renderers to out of bounds test.
    /// </summary>
    public Renderer[]    Default;

    /// <summary>
    /// On update, test for visibility.
    /// </summary>
    public bool     Continuous;

    /// <summary>
    /// Set all children visibility state.
    /// </summary>
    public void Start()
    {
        Filter();
    }

    /// <summary>
    /// On re-enable, we have to reset visibility state.
    /// </summary>
    public void OnEnable()
    {
        Filter();
    }

    /// <summary>
    /// Filter the visibility of each configured child.
    /// </summary>
    public void Update()
    {
        if (Continuous)
        {
            Filter();
        }
    }

    /// <summary>
    /// Update the visibility filter.
    /// </summary>
    private void Filter()
    {
        // Use current camera, not the editor one
        Camera forcedCamera = CameraManager.LiveCamera;
        // Falls back to Camera.current. If there is no camera at all, visibility is left as it
        // was.
        if (forcedCamera == null)
        {
            forcedCamera = Camera.current;
        }
        if (forcedCamera == null)
        {
            return;
        }

        // Multiplying by a Vector3 gives w = 0, so Forward is treated as a direction and
        // translation is ignored. In camera space a positive z points back toward the camera.
        Matrix4x4 viewSpace = forcedCamera.worldToCameraMatrix * this.transform.localToWorldMatrix;

        bool anyVisible = false;

        // Enable or disable each group
        foreach (Group group in Groups)
        {
            Vector3 occluderView    = viewSpace * group.Forward;
            // Cosine of the threshold in degrees. For example, 60 gives 0.5, so the group shows
            // when Forward is within 60 degrees of facing the camera. Forward should be unit
            // length after the transform's scale.
            float   viewThreshold   = Mathf.Cos(group.AngleThreshold * Mathf.PI / 180.0f);
            // Bidirectional also accepts Forward pointing away from the camera, within the same
            // cone.
            bool    occluderVisible = (occluderView.z > viewThreshold) || (group.Bidirectional && (occluderView.z < -viewThreshold));

            foreach (Renderer child in group.Children)
            {
                // Null out children allowed
                if (child != null)
                {
                    child.enabled = occluderVisible;
                }
            }

            anyVisible |= occluderVisible;
        }

        // Show default caps only when no group is visible
        foreach (Renderer cap in Default)
        {
            if (cap != null)
            {
                // Caps come on only when every group is hidden, and go off as soon as any group
                // shows.
                cap.enabled = !anyVisible;
            }
        }
    }
}
