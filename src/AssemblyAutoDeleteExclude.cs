/*
 * Empty component with no fields or methods, serving only as a tag.
 */
using UnityEngine;

public class AssemblyAutoDeleteExclude : MonoBehaviour
{
}
