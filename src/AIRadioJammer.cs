using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages a single radio jamming zone, all AI will be forced to stop radioing
/// while in range of this jammer.
/// </summary>
public class AIRadioJammer : MonoBehaviour
{
    public static List<AIRadioJammer> AllJammers = new List<AIRadioJammer>();
    private BoxCollider mCollider;

    void Awake()
    {
        mCollider = GetComponent<BoxCollider>();
        AllJammers.Add(this);
    }
    void OnDestroy()
    {
        AllJammers.Remove(this);
    }

    public static bool IsPositionJammed(Vector3 pos)
    {
        if(AllJammers != null)
        {
            for(int i = 0; i < AllJammers.Count; i++)
            {
                AIRadioJammer jammer = AllJammers[i];
                // Disabled or inactive jammers stay in the list, so they are skipped here.
                if(jammer != null && jammer.enabled && jammer.gameObject.activeInHierarchy && jammer.IsJammed(pos))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsJammed(Vector3 pos)
    {
        if(mCollider != null)
        {
            // Collider bounds are world-space and axis-aligned, so a rotated box jams a larger
            // region than it shows. Without a BoxCollider, a jammer never jams.
            if(mCollider.bounds.Contains(pos))
            {
                return true;
            }
        }
        return false;
    }
}
