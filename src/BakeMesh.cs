using UnityEngine;

/**
* Behaviour which specifies an Object should be destroyed as a combined Mesh
* at runtime.  Should be applied to the root prefab object.
*/
[AddComponentMenu("Welvidex/Systems/Level Bake/Bake Mesh")]
public class BakeMesh : MonoBehaviour
{
}
