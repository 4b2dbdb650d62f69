/*
 * Declares an empty ShortcutMarker subclass that adds no members of its own.
 */
using UnityEngine;

public class CustomMarker : ShortcutMarker {
}
