using UnityEngine;

/// <summary>
/// Defines hard bounds of different senses for the AI.
/// If the player is outside of the sense bounds they cannot hear or see the AI, regardless
/// of other objects that invalidate LOS and nearby noise level.
/// </summary>
[AddComponentMenu("Welvidex/AI/Sense Bounds")]
public class SenseBounds : MonoBehaviour
{
	public DMBounds Bounds { get { return _bounds; } }
	
    private DMBounds _bounds;
    /// <summary>
    /// Check to make this bounds object active when the AI is in the normal alert state
    /// </summary>
    public bool ActiveWhenNormal = true;
    /// <summary>
    /// Check to make this bounds object active when the AI is anything other than the normal alert state
    /// </summary>
    public bool ActiveWhenAlert = true;

    void Awake()
    {
        _bounds = GetComponent<DMBounds>();
    }

    public bool ActiveForAlertState(AIController.AlertStates alertState)
    {
        switch(alertState)
        {
            case AIController.AlertStates.Normal: return ActiveWhenNormal;
            case AIController.AlertStates.Surprised:
            case AIController.AlertStates.Alert:
            case AIController.AlertStates.Attacking: return ActiveWhenAlert;
            // Any other alert state treats these bounds as inactive.
            default: return false;
        }
    }

    public static Bounds GetCombinedBounds(SenseBounds[] senseBounds, AIController.AlertStates alertState)
    {
        bool initialized = false;
        Bounds combined = new Bounds(Vector3.zero, Vector3.zero);
        if(senseBounds != null)
        {
            foreach(SenseBounds sb in senseBounds)
            {
                if (sb != null && sb.ActiveForAlertState(alertState) && sb.Bounds != null)
                {
                    // The first active bounds seeds the result so the origin is not pulled in.
                    // With none active, a zero-size box at the origin is returned.
                    if (!initialized)
                    {
                        combined = sb.Bounds.GetBoundingBox();
                        initialized = true;
                    }
                    else
                    {
                        combined.Encapsulate(sb.Bounds.GetBoundingBox());
                    }
                }
            }
        }
        return combined;
    }
}
