/*
 * Plays one body-fall sound per ragdoll. Limb handlers forward their collisions to a root handler,
 * whose first contact after OnStartRagdoll picks the heavy or light sound by fall time.
 */
using UnityEngine;

public class RagdollCollisionHandler : MonoBehaviour
{
    public AudioSet BodyFallSound_Light;
    public AudioSet BodyFallSound_Heavy;
	public float BodyFallHeavyThreshold;

    private RagdollCollisionHandler mRootRagdollCollisionHandler = null;

    private int mRootCollisionCount = 0;

    private float mRagdollStartTime = 0;

    /// <summary>
    /// Also clears the root reference, so on a forwarding handler SetRootRagdollCollisionHandler
    /// must come after OnStartRagdoll.
    /// </summary>
    void Reset()
    {
        mRootCollisionCount = 0;
        mRootRagdollCollisionHandler = null;
    }

    public void OnStartRagdoll()
    {
        Reset();

        mRagdollStartTime = Time.time;
    }

    public void SetRootRagdollCollisionHandler(RagdollCollisionHandler rootRch)
    {
        mRootRagdollCollisionHandler = rootRch;
    }

    public void OnCollisionEnter(Collision collision)
    {
        if (mRootRagdollCollisionHandler != null)
        {
            mRootRagdollCollisionHandler.RagdollCollisionEnter(collision);
        }
    }

    public void RagdollCollisionEnter(Collision collision)
    {
        // Only the first contact plays a sound. Example: threshold 0.8 s and first contact at 1.0
        // s play the heavy sound.
        if (mRootCollisionCount == 0)
        {
            float dropTime = Time.time - mRagdollStartTime;
            AudioSet bodyDropSound = (dropTime >= BodyFallHeavyThreshold) ?
                BodyFallSound_Heavy : BodyFallSound_Light;

            if (bodyDropSound != null)
            {
                bodyDropSound.Play(gameObject);
            }
        }

        mRootCollisionCount++;
    }
}
