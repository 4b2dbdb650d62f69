using UnityEngine;

/**
* Behaviour which specifies that vertex winding order should be tested and fixed
* at bake time for this mesh and children.
*/
[AddComponentMenu("Welvidex/Systems/Level Bake/Winding Test")]
public class WindingTest : MonoBehaviour
{
}
