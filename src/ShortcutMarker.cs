/*
 * Empty Unity component that CustomMarker and RoomMarker derive from without adding members.
 */
using UnityEngine;

public class ShortcutMarker : MonoBehaviour 
{
}
