using UnityEngine;

/// <summary>
/// Make a game object selectable with the selection manager
/// </summary>
public class Selectable : MonoBehaviour
{
    /// <summary>
    /// Selectable type
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Attach makes the marker attach itself through the object's Attachments component. Floor
        /// makes the marker follow the collider surface below the selected point.
        /// </summary>
        Default = 0,
        Attach = 1,
        Floor = 2
    }

    // Selectable type
    public Type SelectionType;

    // Selectable group
    public SelectionManager.Groups SelectionGroup;
} // Selectable
