using UnityEngine;

/**
* Behaviour which specifies that the Object, and any children should be moved
* under the containing prefab at bake time. (Finalized UnityEngine.Objects are
* under the root object by default.)
*/
[AddComponentMenu("Welvidex/Systems/Level Bake/Prefab Cleanup Marker")]
public class PrefabCleanupMarker : MonoBehaviour
{
}
