/*
 * Drops a pooled decal prefab onto the first surface below this object, raised slightly along the
 * surface normal and oriented to face that normal.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Rendering/Effects/Ground Plane Decal")]
public class GroundPlaneDecal : MonoBehaviour
{
    public GameObject Prefab;

    public float Elevation = 0.01f;
    public float RaycastFrom = -1.0f;
    public float RaycastTo = 5.0f;

    public void CreateDecal()
    {
        if (Prefab == null)
        {
            return;
        }

        UnityEngine.Ray ray = new UnityEngine.Ray();
        ray.direction = UnityEngine.Vector3.down;
        // With RaycastFrom at -1 the ray starts one unit above the object, and its length
        // RaycastTo - RaycastFrom (6 with defaults) reaches five units below.
        ray.origin = transform.position + ray.direction * RaycastFrom;

        RaycastHit hitInfo;
        if (UnityEngine.Physics.Raycast(ray, out hitInfo, RaycastTo - RaycastFrom))
        {
            GunVFXPool.Spawn(Prefab, hitInfo.point + hitInfo.normal * Elevation, UnityEngine.Quaternion.LookRotation(hitInfo.normal));
        }
    }

}
