using UnityEngine;

public class DamageVFXPoolTracker : MonoBehaviour
{
    private Transform mTarget;
    private Vector3 mPositionOffset;
    private Quaternion mRotationOffset;

    public SpawnPool Pool { get; set; }

    public void Track(Transform target, Vector3 posOffset, Quaternion rotOffset)
    {
        mTarget = target;
        mPositionOffset = posOffset;
        mRotationOffset = rotOffset;
    }

    public void Reset()
    {
        mTarget = null;
    }

    // The pool sends this as the effect goes back, so a later spawn that is not tracked keeps
    // neither this target nor the pool that despawns it.
    public void OnDespawned()
    {
        Reset();
        Pool = null;
    }

    /// <summary>
    /// Runs in LateUpdate so the effect follows the target after this frame's Update and animation.
    /// The offset is in the target's local frame, and rotOffset is applied about world axes after
    /// the target's rotation. A destroyed or cleared target despawns the effect when Pool is set.
    /// </summary>
    public void LateUpdate()
    {
        if (mTarget != null)
        {
            Vector3 pos = mTarget.position + mTarget.rotation * mPositionOffset;
            Quaternion rot = mRotationOffset * mTarget.rotation;

            transform.position = pos;
            transform.rotation = rot;
        }
        else if (Pool != null)
        {
            Pool.Despawn(transform);
        }
    }
}
