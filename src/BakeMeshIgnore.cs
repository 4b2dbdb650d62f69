using UnityEngine;

/**
* Behaviour which specifies that a Mesh should not be destroyed at bake time.
* Should be applied to child objects of root objects with the BakeMesh behaviour.
*/
[AddComponentMenu("Welvidex/Systems/Level Bake/Bake Mesh Ignore")]
public class BakeMeshIgnore : MonoBehaviour
{
}
