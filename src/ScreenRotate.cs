/*
 * Empty component with no behaviour; it only adds an Add Component menu entry.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/Screen Rotate")]
public class ScreenRotate : MonoBehaviour {
}
