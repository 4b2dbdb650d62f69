/*
 * Marker component on an A* target object that links back to the agent that owns it.
 */
using UnityEngine;


public class AstarPathTarget : MonoBehaviour
{
    public GameObject Owner;

    public AstarPathTarget() { }
}
