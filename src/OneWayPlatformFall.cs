using UnityEngine;

public class OneWayPlatformFall : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance and FallThroughPlatform share the collider of the platform
    /// trigger most recently entered.
    /// </summary>
    static private Collider mOneWayPlatform;
    private Collider mPlatform;
    private Collider mPlayer;

    static private int mStandingCount = 0;
    private int mInside = 0;
    static public bool IsStanding = false;

    void Start()
    {
		mPlatform = this.transform.parent.gameObject.GetComponent<Collider>();
		mOneWayPlatform = mPlatform;
    }

    void OnTriggerEnter(Collider other)
    {
        mOneWayPlatform = mPlatform;
        mInside++;
        mStandingCount++;
        IsStanding = true;
    }

    void OnTriggerExit(Collider other)
    {
        if (mInside > 0)
        {
            mInside--;
            mStandingCount--;
        }
        IsStanding = mStandingCount > 0;

        // Leaving the trigger undoes FallThroughPlatform for that collider.
        Physics.IgnoreCollision(mPlatform, other, false);

    }

    void OnDisable()
    {
        // No OnTriggerExit comes when the trigger is disabled or destroyed, so what this trigger
        // still counts is dropped here.
        mStandingCount -= mInside;
        mInside = 0;
        IsStanding = mStandingCount > 0;
    }

    static public void FallThroughPlatform(Character character)
    {
        Physics.IgnoreCollision(mOneWayPlatform, character.collider);
    }
}
