/*
 * Empty marker component, listed in the component menu, with no behaviour.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Character/Character Spawn Point Helper")]
public class CharacterSpawnPointHelper : MonoBehaviour
{

}
