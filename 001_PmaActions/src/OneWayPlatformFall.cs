using UnityEngine;

public class OneWayPlatformFall : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and FallThroughPlatform share the collider set by whichever Start
    /// ran last.
    /// </summary>
    static private Collider mOneWayPlatform;
    private Collider mPlayer;

    static public bool IsStanding = false;

    void Start()
    {
		mOneWayPlatform = this.transform.parent.gameObject.GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider other)
    {
        IsStanding = true;
    }

    void OnTriggerExit(Collider other)
    {
        IsStanding = false;

        // Leaving the trigger undoes FallThroughPlatform for that collider.
        Physics.IgnoreCollision(mOneWayPlatform, other, false);

    }

    static public void FallThroughPlatform(Character character)
    {
        Physics.IgnoreCollision(mOneWayPlatform, character.collider);
    }
}
