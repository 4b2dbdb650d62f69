/*
 * Plays a fixed animation on the CharacterAnim cached in Start whenever Jump is pressed and that
 * animation isn't already running. In ledge mode the play is synced to the nearest ledge in front;
 * otherwise root motion is switched to XZ movement and rotation.
 */
using UnityEngine;

public class CharacterTest : MonoBehaviour {

    private const string animName = "ledge_kill_extra1";
    public bool DebugBreak;
    private CharacterAnim mCharacterAnim;
    bool walkLock = false;
    bool isLedge = true;

    // Use this for initialization
    public void Start () 
    {
        mCharacterAnim = GetComponent<CharacterAnim >();
    }
	
	// Update is called once per frame
	public void Update () 
    {
        if (mCharacterAnim.IsPlaying(animName) || Input.GetButtonDown("Jump")) 
        {
            walkLock = false;

            // The outer test also passes while the animation plays, so this check makes only a
            // Jump press start a new play.
            if (!mCharacterAnim.IsPlaying(animName))
            {
                Transform ledge = null;
                if (isLedge)
                {
                    ledge = FindLedge();
                }

                // In ledge mode nothing plays unless a ledge was found.
                if (!isLedge || ledge != null)
                {
                    if (DebugBreak)
                    {
                        UnityEngine.Debug.Break();
                    }
                    mCharacterAnim.Play(animName);
                    if (isLedge) {
                     mCharacterAnim.StartWorldSync(ledge);   
                    }
                    else 
                    {
                        //transform mode fudge to make this work
                        mCharacterAnim.Mode = RootMotionMode.MovementRotationXZ;
                    }
                    
                }
            }
        }
	}

    Transform FindLedge()
    {
        Vector3 offset = new Vector3(0,1,1);
        // Rotating (0,1,1) by the character's rotation centres the search sphere one unit up and
        // one unit ahead in its facing.
        offset = ( transform.rotation * offset ) + transform.position;

        float closest = float.MaxValue;
        Transform ledge = null;
        foreach( Ledge iter in ComponentIter.OverlapSphere<Ledge>( offset, 3.0f ) )
        {
            Vector3 dir = iter.transform.position - transform.position;
            float dist = dir.sqrMagnitude;
            // Only ledges ahead (positive dot with forward) count, and the nearest wins; with
            // none, null is returned.
            if( Vector3.Dot( dir, transform.forward ) > 0 && dist < closest )
            {
                closest = dist;
                ledge = iter.transform;
            }
        }
        return ledge;
    }
}
