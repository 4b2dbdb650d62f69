/*
 * Lets colliders pass through a platform: entering this trigger makes physics ignore collisions
 * between the parent's collider and the entering collider, and leaving restores them.
 */
using UnityEngine;

/// <summary>
/// A one-way platform.
/// </summary>
[AddComponentMenu("Welvidex/Object/Platforms/OneWayPlatform")]
public class OneWayPlatform : MonoBehaviour
{
    private Collider mOneWayPlatform;
    private Collider mPlayer;

    void Start()
    {
		// The solid collider sits on the parent object, not on this trigger.
		this.mOneWayPlatform = this.transform.parent.gameObject.GetComponent<Collider>();
    }

    void OnDrawGizmos()
    {
        // Draw the sprite icon on top of the platform's transform position
        Gizmos.DrawIcon(this.transform.position + new Vector3(0, 2f, 0), "OneWayPlatform.png");
    }

    void OnTriggerEnter(Collider other)
    {
        if (this.mOneWayPlatform)
        {
            // The two-argument overload ignores the pair until OnTriggerExit re-enables it.
            Physics.IgnoreCollision(this.mOneWayPlatform, other);
        }
    }

    void OnTriggerExit(Collider other)
    {
		if (this.mOneWayPlatform)
        {
            Physics.IgnoreCollision(this.mOneWayPlatform, other, false);
        }
    }
}
