using UnityEngine;

/// <summary>
/// Receives animation events from the scanning movement and passes them to the parent camera, if
/// one is set.
/// </summary>
[AddComponentMenu("Welvidex/Object/Sensors/Security Camera Events")]
public class SecurityCameraEvents : MonoBehaviour
{
    /// <summary>
    /// This object aims/scans with a movement, and this allows
    /// then to send events to play matching sounds.
    /// 
    /// Just a class to endpoint animation events, eventually passing along
    /// to the parent camera or silently ignoring.
    /// 
    /// </summary>
    public SecurityCameraEvents()
    {
    }

    /// <summary>
    /// End of movement.
    /// </summary>
    /// <param name="ae"></param>
    public void AnimEventMovement(AnimationEvent ae)
    {
        // ParentCamera is assigned from outside, and until it is set, movement events are dropped
        // without effect.
        if (ParentCamera)
        {
            ParentCamera.PlayMovementSound();
        }
    }

    public SecurityCamera ParentCamera { get; set; }
}
