/*
 * Marks a place where a corpse prefab is created at this object's position and rotation, and warns
 * if the new object lacks a PlayerCorpseSearchable. The editor draws it as a red unit cube.
 */
using UnityEngine;

public class PlayerCorpseSpawnPoint : MonoBehaviour {

    public void Spawn (string userId, GameObject corpsePrefab) {
        var spawned = Instantiate(corpsePrefab, transform.position, transform.rotation) as GameObject;

        var corpse = spawned.GetComponent<PlayerCorpseSearchable>();

        if (corpse == null)
        {
            Debug.LogWarning("Failed to find PlayerCorpseSearchable component on this corpse!");
        }
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, Vector3.one);
    }

}
