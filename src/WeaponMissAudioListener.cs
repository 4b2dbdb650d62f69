using UnityEngine;

/// <summary> Audio listener for miss audio cues of weapons. </summary>
/// <remarks> Miss audio cues are Bullet-By, Ricochet, etc (audio cues that involve some sort of
///           impact near the NPC or playe). </remarks>
public class WeaponMissAudioListener : MonoBehaviour
{
    /// <summary> Transform to use as this listener's listen point. </summary>
    public Transform ListenPoint;

    /// <summary> Bullet By - Close (Bullet By with some sort of whip-type sound). </summary>
    public AudioSet BulletBySoundClose;
    /// <summary> Bullet By - Far (Bullet By from a distance, with only a soft impact or sniper bullet-crack). </summary>
    public AudioSet BulletBySoundFar;
    /// <summary> Ricochet sound a projectile hits something and rebounds (i.e. hits a character, also for bullet hitting world,
    /// but of course that considered an "impact" not a miss). </summary>
    public AudioSet BulletRicochetSound;

    /// <summary> Maximum distance to allow close-range Bullet By sound. </summary>
    public float BulletByCloseDistance = 1.0f;
    /// <summary> Maximum distance to play Bullet By sound. </summary>
    public float BulletByFarDistance = 2.0f;
    /// <summary> Bullet Ricochet sound range. </summary>
    public float RicochetDistance = 5.0f;

    /// <summary> Do object initialization now that we're created. </summary>
    public void Awake()
    {
        OnCreated();
    }

    /// <summary> Do object initialization now that we're created. </summary>
    public void OnCreated()
    {
    }

    /// <summary> Check if a the line will play a bullet by sound. </summary>
    /// <param name="start">Start location of the line.</param>
    /// <param name="end">End location of the line.</param>
    public bool CheckBulletBy( Vector3 start, Vector3 end )
    {
        // Without a listen point no bullet-by is reported, and the caller gets false.
        if ( ListenPoint == null )
        {
            Debug.LogError( "Bullet By Listener is missing a ListenPoint transform, will not work." );
            return false;
        }

        Vector3 listenPosition = ListenPoint.position;
        // Ranges are squared so the segment distance can be compared without a square root. For
        // example, the default far range of 2.0 becomes 4.0.
        float closeDistToSqr = BulletByCloseDistance * BulletByCloseDistance;
        float farDistToSqr = BulletByFarDistance * BulletByFarDistance;
        float lineOffset;
        DMLineSegment lineSegment = new DMLineSegment( start, end - start );
        float distanceToSqr = DMLineSegment.SqrDistance( lineSegment, listenPosition, out lineOffset );
        // An offset of exactly 0.0 or 1.0 is rejected even inside range. With the defaults, a pass
        // 1.5 away plays the far sound, 0.5 away plays the close one, and 2.0 or more plays
        // nothing.
        if ( lineOffset != 1.0f &&
             lineOffset != 0.0f &&
             distanceToSqr < farDistToSqr )
        {
            // If the close set is missing, a close pass falls back to the far sound.
            if ( ( distanceToSqr < closeDistToSqr ) && ( BulletBySoundClose != null ) )
            {
                BulletBySoundClose.Play( ListenPoint.gameObject );
            }
            else if ( BulletBySoundFar != null )
            {
                BulletBySoundFar.Play( ListenPoint.gameObject );
            }
            // Returns true for any pass in range, even when no sound set is assigned.
            return true;
        }
        return false;

    }

    /// <summary> Play the miss sound for the weapon. </summary>
    /// <param name="end">The location of the impact. </param>
    /// <param name="missCollider">The collider of what the bullet has hit. </param>
    public void HandleMissImpact( Vector3 end, Collider missCollider )
    {
        // Needs both a collider and a ricochet set. This range check is inclusive, unlike the
        // bullet-by checks.
        if ( missCollider != null && BulletRicochetSound != null )
        {
            if ( ( end - ListenPoint.position ).sqrMagnitude <= RicochetDistance * RicochetDistance )
            {
                BulletRicochetSound.Play( ListenPoint.gameObject );
            }
        }
    }
}
