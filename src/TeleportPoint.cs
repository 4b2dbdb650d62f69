/*
 * Steps an object through the scene's teleport points in TeleportID order, keeping the last ID
 * reached in a static shared by all callers. Next picks the smallest ID above the current one and
 * previous picks the largest ID below it. With no candidate, nothing moves and the ID is
 * unchanged.
 */
using UnityEngine;

public class TeleportPoint : MonoBehaviour 
{
    public static int CurrentTeleportID = -1;

    public int TeleportID;

    public static void TeleportToNextPoint(GameObject toTeleport)
    {
        TeleportPoint tp = GetNextTeleportPoint();

        if (tp != null)
        {
            TeleportTo(toTeleport, tp);
        }
    }

    public static void TeleportToPreviousPoint(GameObject toTeleport)
    {
        TeleportPoint tp = GetPreviousTeleportPoint();

        if (tp != null)
        {
            TeleportTo(toTeleport, tp);
        }
    }

    static TeleportPoint GetNextTeleportPoint()
    {
        TeleportPoint next = null;

        object[] allTeleporters = FindObjectsOfType(typeof(TeleportPoint));

        foreach (object o in allTeleporters)
        {
            TeleportPoint tp = (TeleportPoint)o;

            if (tp != null && tp.TeleportID > CurrentTeleportID)
            {
                // With IDs 0, 2 and 5 and a current ID of 2, next picks 5. Among points sharing an
                // ID, the first one found is used, and the others are never reached.
                if (next == null || tp.TeleportID < next.TeleportID)
                {
                    next = tp;
                }
            }
        }

        return next;
    }

    static TeleportPoint GetPreviousTeleportPoint()
    {
        TeleportPoint prev = null;

        // The ID starts at -1, meaning no point has been visited yet, so there is nothing to go
        // back to.
        if (CurrentTeleportID < 0)
            return null;

        object[] allTeleporters = FindObjectsOfType(typeof(TeleportPoint));

        foreach (object o in allTeleporters)
        {
            TeleportPoint tp = (TeleportPoint)o;

            if (tp != null && tp.TeleportID < CurrentTeleportID)
            {
                if (prev == null || tp.TeleportID > prev.TeleportID)
                {
                    prev = tp;
                }
            }
        }

        return prev;
    }

    static void TeleportTo(GameObject toTeleport, TeleportPoint tp)
    {
        toTeleport.transform.position = tp.transform.position;
        CurrentTeleportID = tp.TeleportID;
    }
}
