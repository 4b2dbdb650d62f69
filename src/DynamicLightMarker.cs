/*
 * Marker component with no code, added through the component menu.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Lights/Dynamic Light (Marker)")]
public class DynamicLightMarker : MonoBehaviour
{
}
