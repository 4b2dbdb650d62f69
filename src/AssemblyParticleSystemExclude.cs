/*
 * Marker component with no members; it adds no behavior here.
 */
using UnityEngine;

public class AssemblyParticleSystemExclude : MonoBehaviour
{
}
